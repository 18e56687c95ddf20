using UnityEngine;

/// <summary>
/// Central lookup for the Player-tagged object. The found player is kept until it is destroyed
/// (for example by a scene load), then the tag is searched again, so a player that survives the
/// load is returned as the same object and a scene's own player is found after it.
/// </summary>
public static class PlayerManager
{
    private static GameObject player;

    public static GameObject GetPlayer()
    {
        // A destroyed object compares equal to null, so a stale reference is dropped here.
        if (player == null)
        {
            player = GameObject.FindGameObjectWithTag("Player");
        }
        return player;
    }
}
