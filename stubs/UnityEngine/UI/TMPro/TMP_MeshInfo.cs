// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using UnityEngine;

namespace TMPro
{
    /// <summary>The vertices of a text's character quads, four a visible character, and their colours.</summary>
    public struct TMP_MeshInfo
    {
        public int vertexCount;
        public Vector3[] vertices;
        public Color32[] colors32;
    }
}
