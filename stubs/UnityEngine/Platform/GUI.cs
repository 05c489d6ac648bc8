// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine
{
    /// <summary>
    /// Immediate-mode GUI. The stand-in's frame loop never calls OnGUI and draws nothing: controls
    /// report no click and scroll views keep their position.
    /// </summary>
    public class GUI
    {
        private static GUISkin currentSkin;

        public static GUISkin skin
        {
            get
            {
                if (currentSkin == null)
                {
                    currentSkin = new GUISkin();
                }
                return currentSkin;
            }
            set { currentSkin = value; }
        }

        public static void Label(Rect position, string text)
        {
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }
    }
}
