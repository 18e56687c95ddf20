// Stand-in for the Unity engine (not the engine): Camera, Cursor and Gizmos (values held, nothing drawn).
namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c != null && c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public partial class Cursor
    {
        public static bool visible { get; set; } = true;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            currentTexture = texture;
        }

        // Host part: the last SetCursor texture, so the host can read back the cursor.
        public static Texture2D currentTexture;
    }

    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
