/*
 * Centres content of a given width in a horizontal layout group by setting equal left and right
 * padding.
 */
using UnityEngine;
using UnityEngine.UI;

public static class HorizontalLayoutGroupExtensions {
	public static void SetAutoPadding(this HorizontalLayoutGroup horizontalGroup, float contentElementWidth){
		RectOffset rects = horizontalGroup.padding;
		float parentRectWidth = ((RectTransform)horizontalGroup.transform.parent).rect.width;
		// A parent 800 wide with an element 200 wide gives 300 on each side.
		rects.left = (int) (parentRectWidth*0.5f - contentElementWidth*0.5f);
		rects.right = (int) (parentRectWidth*0.5f - contentElementWidth*0.5f);
		horizontalGroup.padding= rects;
	}
}
