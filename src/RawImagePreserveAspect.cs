using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class RawImagePreserveAspect : MonoBehaviour
{
	[Tooltip("Area that defines the dimensions we need to fit in. Should be the parent!")]
	public RectTransform fitIntoArea;

	private Rect originalArea;

	[Tooltip("If true, the area above is resized to fit the content, with optional padding.")]
	public bool resizeAreaToContent = false;

	[System.Serializable]
	public struct Padding
	{
		public float top;
		public float bottom;
		public float left;
		public float right;
	}

	public Padding padding;

	bool readyToFit = false;

	void Start() {
		if (fitIntoArea) {
			// The area's size is captured only once, so every later fit uses the size it had at
			// Start, even after resizeAreaToContent has changed it.
			originalArea = fitIntoArea.rect;
		}

		readyToFit = true;
		PerformFit();
	}

	void OnEnable() {
		PerformFit();
	}

	private void PerformFit() {
		RectTransform t = GetComponent<RectTransform>();

		// OnEnable runs before Start, so fitting waits until originalArea has been captured.
		if (!readyToFit || !t || !fitIntoArea) return;

		Rect fitInto = originalArea;
		RawImage rawImg = GetComponent<RawImage>();

		if (rawImg == null || rawImg.texture == null) {
			return;
		}

		// reset the anchors and pivot of the target to its center
		float textureWidth = rawImg.texture.width;
		float textureHeight = rawImg.texture.height;
		t.anchorMin = t.anchorMax = new Vector2(0.5f, 0.5f); // make sure Rect tx calc is relative to the parent's center
		t.pivot = new Vector2(0.5f, 0.5f); // pivot of the fit image should be in the center, for rotation
		t.sizeDelta = new Vector2(textureWidth, textureHeight); // will give us the correct rect

		// calculate the scale - we need to get it to fit into the available area
		float widthScale = fitInto.width / textureWidth;
		float heightScale = fitInto.height / textureHeight;

		// The smaller scale keeps the whole texture inside the area. For example, a 400x200 area
		// and a 100x100 texture give min(4,2) = 2.
		float scaleToUse = Mathf.Min(widthScale, heightScale);

		t.localScale = new Vector3(scaleToUse, scaleToUse, scaleToUse);

		// resize the parent rect to fit the new, smaller target
		if (resizeAreaToContent) {
			Rect targetRect = t.rect;

			// t.rect is in unscaled local units, so it is scaled here to match the displayed size.
			targetRect.x *= scaleToUse;
			targetRect.y *= scaleToUse;
			targetRect.width *= scaleToUse;
			targetRect.height *= scaleToUse;

			fitIntoArea.anchorMin = fitIntoArea.anchorMax = new Vector2(0.5f, 0.5f); // make sure the area is still anchored to its center
			fitIntoArea.offsetMin = new Vector2(-targetRect.width * 0.5f - padding.left, -targetRect.height * 0.5f - padding.bottom);
			fitIntoArea.offsetMax = new Vector2(targetRect.width * 0.5f + padding.right, targetRect.height * 0.5f + padding.top);
		}
	}
}
