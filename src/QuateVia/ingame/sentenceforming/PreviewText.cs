using UnityEngine;

namespace QuateVia.ingame.sentenceforming
{
    /// <summary>
    /// Exposes the text of a serialized TextMeshPro UI component as read-only.
    /// </summary>
    public class PreviewText : MonoBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshProUGUI tmp;

        public string text => tmp.text;
    }
}
