// Stand-in for the Unity engine: not Unity's code. The frame's delta time for the math defaults
// (SmoothDamp without a deltaTime argument), read from UnityEngine.Time (written by the core part).
using System.Reflection;

namespace UnityEngine
{
    internal static class FrameTime
    {
        private static PropertyInfo deltaTimeProperty;
        private static bool looked;

        internal static float DeltaTime
        {
            get
            {
                if (!looked)
                {
                    looked = true;
                    System.Type time = typeof(FrameTime).Assembly.GetType("UnityEngine.Time");
                    deltaTimeProperty = time == null ? null : time.GetProperty("deltaTime", BindingFlags.Public | BindingFlags.Static);
                }
                return deltaTimeProperty == null ? 0f : (float)deltaTimeProperty.GetValue(null);
            }
        }
    }
}
