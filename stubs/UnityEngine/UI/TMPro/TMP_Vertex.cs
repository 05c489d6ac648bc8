// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using UnityEngine;

namespace TMPro
{
    /// <summary>One corner of a character's quad.</summary>
    public struct TMP_Vertex
    {
        public Vector3 position;
        public Color32 color;
    }
}
