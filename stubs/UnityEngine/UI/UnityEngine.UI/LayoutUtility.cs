// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
namespace UnityEngine.UI
{
    /// <summary>
    /// The layout sizes of an object: a LayoutElement's set size wins, else the largest that its
    /// text or image components give (the stand-in's estimates).
    /// </summary>
    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect)
        {
            return GetPreferred(rect, true);
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            return GetPreferred(rect, false);
        }

        private static float GetPreferred(RectTransform rect, bool horizontal)
        {
            if (rect == null)
            {
                return 0f;
            }
            LayoutElement element = rect.GetComponent<LayoutElement>();
            if (element != null && element.isActiveAndEnabled && !element.ignoreLayout)
            {
                float set = horizontal ? element.preferredWidth : element.preferredHeight;
                if (set >= 0f)
                {
                    return set;
                }
            }
            float size = 0f;
            // Only TMP_Text, Text and Image are asked here; Unity asks every ILayoutElement,
            // including layout groups, and returns the larger of the minimum and preferred sizes.
            foreach (Component component in rect.GetComponents<Component>())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                float value = 0f;
                if (component is TMPro.TMP_Text)
                {
                    var tmp = (TMPro.TMP_Text)component;
                    value = horizontal ? tmp.preferredWidth : tmp.preferredHeight;
                }
                else if (component is Text)
                {
                    var text = (Text)component;
                    value = horizontal ? text.preferredWidth : text.preferredHeight;
                }
                else if (component is Image)
                {
                    var image = (Image)component;
                    value = horizontal ? image.preferredWidth : image.preferredHeight;
                }
                size = Mathf.Max(size, value);
            }
            return size;
        }
    }
}
