// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>Holds its settings; there is no trail to clear.</summary>
    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public bool emitting { get; set; } = true;

        public bool autodestruct { get; set; }

        public int positionCount
        {
            get { return 0; }
        }

        public void Clear()
        {
        }
    }
}
