// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>3D text: holds its text and style; nothing is drawn.</summary>
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "Hello World";

        public Font font { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; } = FontStyle.Normal;

        public float characterSize { get; set; } = 1f;

        public float offsetZ { get; set; }

        public bool richText { get; set; } = true;

        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;

        public TextAlignment alignment { get; set; } = TextAlignment.Left;

        public Color color { get; set; } = Color.white;
    }
}
