// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using UnityEngine;

namespace TMPro
{
    /// <summary>A TextMesh Pro font. The stand-in draws no text: the asset holds its material.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }
}
