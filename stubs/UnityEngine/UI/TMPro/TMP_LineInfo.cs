// Stand-in for TextMesh Pro (TMPro): not Unity's code.
namespace TMPro
{
    /// <summary>One line of a laid-out text.</summary>
    public struct TMP_LineInfo
    {
        public int characterCount;
        public int spaceCount;
        public int wordCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float length;
        public float lineHeight;
        public float ascender;
        public float baseline;
        public float descender;
        public float width;
        public Extents lineExtents;
    }
}
