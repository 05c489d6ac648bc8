// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using UnityEngine;

namespace TMPro
{
    /// <summary>A TextMesh Pro text in the world (drawn by a MeshRenderer in Unity).</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : TMP_Text
    {
        [SerializeField] private int m_sortingOrder;

        protected TextMeshPro()
        {
        }

        /// <summary>The drawing order of the text's renderer in its sorting layer.</summary>
        public int sortingOrder
        {
            get { return m_sortingOrder; }
            set { m_sortingOrder = value; }
        }
    }
}
