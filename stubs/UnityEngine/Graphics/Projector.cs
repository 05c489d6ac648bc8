// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>Holds a projector's material and frustum; nothing is projected.</summary>
    public sealed class Projector : Behaviour
    {
        public Material material { get; set; }

        public float nearClipPlane { get; set; } = 0.1f;

        public float farClipPlane { get; set; } = 100f;

        public float fieldOfView { get; set; } = 60f;

        public float aspectRatio { get; set; } = 1f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 2f;

        public int ignoreLayers { get; set; }
    }
}
