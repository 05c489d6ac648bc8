// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Sizes its RectTransform to its content in Unity; the stand-in holds the fit modes.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        protected ContentSizeFitter()
        {
        }

        public FitMode horizontalFit
        {
            get { return m_HorizontalFit; }
            set { m_HorizontalFit = value; }
        }

        public FitMode verticalFit
        {
            get { return m_VerticalFit; }
            set { m_VerticalFit = value; }
        }
    }
}
