// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine
{
    /// <summary>The stand-in draws nothing, so a screenshot writes no file.</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            CaptureScreenshot(filename, 1);
        }

        public static void CaptureScreenshot(string filename, int superSize)
        {
        }
    }
}
