// Stand-in for the Unity engine: not Unity's code.
namespace UnityEngine
{
    /// <summary>A font asset. The stand-in draws no text, so a font holds only its name and material.</summary>
    public sealed class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        /// <summary>The material that text in this font is drawn with.</summary>
        public Material material { get; set; }
    }
}
