// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using UnityEngine;

namespace TMPro
{
    /// <summary>Where one character of a laid-out text stands (local coordinates of the text's transform).</summary>
    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public int pageNumber;
        public int vertexIndex;
        public int materialReferenceIndex;
        public bool isVisible;
        public float xAdvance;
        public float ascender;
        public float descender;
        public Vector3 bottomLeft;
        public Vector3 topLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
        public Color32 color;
        public TMP_Vertex vertex_BL;
        public TMP_Vertex vertex_TL;
        public TMP_Vertex vertex_TR;
        public TMP_Vertex vertex_BR;
    }
}
