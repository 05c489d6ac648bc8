// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code. Nothing is drawn: the cursor
// set last is only kept.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public class Cursor
    {
        internal static Texture2D s_Texture;
        internal static Vector2 s_Hotspot;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            s_Texture = texture;
            s_Hotspot = hotspot;
        }
    }
}
