// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>
    /// The screen size that cameras project onto: Screen.width × Screen.height.
    /// </summary>
    internal static class GraphicsScreen
    {
        internal static int Width
        {
            get { return 1920; }
        }

        internal static int Height
        {
            get { return 1080; }
        }
    }
}
