/// <summary>
/// How the camera target follows the player inside a CameraZone. Free is the default value, so a
/// new zone follows freely until another mode is chosen.
/// </summary>
public enum CameraFollowMode
{
    Free,
    LockedVertical,
    LockedHorizontal,
    StaticPosition
}
