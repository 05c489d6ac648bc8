// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
namespace UnityEngine.UI
{
    /// <summary>
    /// Rebuilds layouts in Unity. The stand-in lays nothing out, except that a rebuild gives a
    /// HorizontalLayoutGroup whose ContentSizeFitter fits its width to the preferred size that
    /// width: its padding, the preferred widths (LayoutElement) of its active children and the
    /// spacing between them.
    /// </summary>
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            ContentSizeFitter fitter = layoutRoot.GetComponent<ContentSizeFitter>();
            HorizontalLayoutGroup group = layoutRoot.GetComponent<HorizontalLayoutGroup>();
            if (fitter == null || group == null || fitter.horizontalFit != ContentSizeFitter.FitMode.PreferredSize)
            {
                return;
            }
            float width = group.padding.left + group.padding.right;
            int count = 0;
            foreach (Transform child in layoutRoot)
            {
                LayoutElement element = child.GetComponent<LayoutElement>();
                if (child.gameObject.activeSelf)
                {
                    width += (element != null ? element.preferredWidth : 0f) + (count++ > 0 ? group.spacing : 0f);
                }
            }
            layoutRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }
    }
}
