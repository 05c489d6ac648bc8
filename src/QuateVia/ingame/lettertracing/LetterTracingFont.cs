/*
 * Asset grouping plain and overlay materials with a TextMeshPro font for letter tracing.
 */
using UnityEngine;
using TMPro;

namespace QuateVia.ingame.lettertracing
{
    [CreateAssetMenu()]
    public class LetterTracingFont : ScriptableObject
    {
        public Material fontMaterialPlain;
        public Material fontMaterialOverlay;
        public TMP_FontAsset fontAsset;
    }
}
