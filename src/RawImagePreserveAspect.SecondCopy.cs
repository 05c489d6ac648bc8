/*
 * Gives a RawImage its texture's pixel size, centres it, and scales it uniformly so it fits inside
 * fitIntoArea while keeping its aspect ratio. Optionally, it then resizes fitIntoArea around the
 * scaled image plus padding. The area's rect is captured once at Start and reused, so later
 * resizes of the area don't feed back into the fit. Fitting runs at Start and on each enable after
 * that.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class RawImagePreserveAspect : MonoBehaviour {

	[System.Serializable]
	public struct Padding {
		public float top;
		public float bottom;
		public float left;
		public float right;
	}
	
	[Tooltip("Area that defines the dimensions we need to fit in. Should be the parent!")]
	public RectTransform fitIntoArea;
	Rect originalArea;

	[Tooltip("If true, the area above is resized to fit the content, with optional padding.")]
	public bool resizeAreaToContent;
	public Padding padding;

	bool readyToFit;

	void Start () {
		if (fitIntoArea) {
			originalArea = fitIntoArea.rect;
		}
		// OnEnable runs before Start on the first enable, so this flag holds off fitting until
		// originalArea has been captured.
		readyToFit = true;
		PerformFit();
	}

	void OnEnable() {
		PerformFit();
	}

	void PerformFit() {
		RectTransform rt = GetComponent<RectTransform>();
		if (!readyToFit || !rt || !fitIntoArea) {
			return;
		}

		Rect area = originalArea;

		RawImage rawImage = GetComponent<RawImage>();
		if (rawImage == null || rawImage.texture == null) {
			return;
		}
		float width = rawImage.texture.width;
		float height = rawImage.texture.height;

		rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
		rt.sizeDelta = new Vector2(width, height);

		float xFactor = area.width / width; 
		float yFactor = area.height / height;

		// Example: a 400x300 area and an 800x400 texture give factors of 0.5 and 0.75; taking the
		// smaller, 0.5, keeps the whole image inside the area.
		float scale = Mathf.Min(xFactor, yFactor);
		rt.localScale = new Vector3(scale, scale, scale);

		if (resizeAreaToContent) {
			Rect bounds = rt.rect;
			bounds.x *= scale;
			bounds.y *= scale;
			bounds.width *= scale;
			bounds.height *= scale;

			fitIntoArea.anchorMin = fitIntoArea.anchorMax = new Vector2(0.5f, 0.5f);
			fitIntoArea.offsetMin = new Vector2(-bounds.width * 0.5f - padding.left, -bounds.height * 0.5f - padding.bottom);
			fitIntoArea.offsetMax = new Vector2(bounds.width * 0.5f + padding.right, bounds.height * 0.5f + padding.top);
		}
	}
}
