/*
 * Sets equal left and right padding so that an element of the given width sits centred within the
 * parent's width. Example: a parent of 800 and an element of 200 give 300 on each side, truncated
 * to int.
 */
using UnityEngine;
using UnityEngine.UI;

public static class HorizontalLayoutGroupExtensions {
    public static void SetAutoPadding(this HorizontalLayoutGroup horizontalGroup, float contentElementWidth) {
        RectOffset padding = horizontalGroup.padding;
        float parentWidth = ((RectTransform)horizontalGroup.transform.parent).rect.width;
        padding.left = (int)(parentWidth * 0.5f - contentElementWidth * 0.5f);
        padding.right = (int)(parentWidth * 0.5f - contentElementWidth * 0.5f);
        horizontalGroup.padding = padding;
    }
}
