// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using UnityEngine;

namespace TMPro
{
    /// <summary>A colour gradient preset asset: the colours of the four corners.</summary>
    public class TMP_ColorGradient : ScriptableObject
    {
        public Color topLeft = Color.white;
        public Color topRight = Color.white;
        public Color bottomLeft = Color.white;
        public Color bottomRight = Color.white;
    }
}
