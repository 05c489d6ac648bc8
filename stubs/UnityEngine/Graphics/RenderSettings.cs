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

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; } = 300f;
    }
}
