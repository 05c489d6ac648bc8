// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
namespace UnityEngine.UI
{
    /// <summary>A row or column layout: holds its spacing and child settings.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }
}
