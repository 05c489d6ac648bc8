// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>The scene's lighting and fog settings, held for the code that reads them back.</summary>
    public sealed class RenderSettings : Object
    {
        private RenderSettings()
        {
        }

        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;

        public static float ambientIntensity { get; set; } = 1f;

        public static bool fog { get; set; }

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; } = 300f;

        public static float fogDensity { get; set; } = 0.01f;

        public static Material skybox { get; set; }
    }
}
