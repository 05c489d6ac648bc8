/*
 * Replaces the font of text meshes with a custom font or with a default font loaded from
 * Resources. Awake does this once per instance. The built-in Arial font and the default font are
 * cached in static fields shared by every instance, so only the first successful Awake loads them.
 * If either font is missing, Awake logs an error and returns without touching any text. Otherwise
 * Awake collects the target text meshes and OverrideFonts applies the font to them.
 */
using UnityEngine;

public class FontConfig : MonoBehaviour {
	public static readonly string defaultFontName = "LiberationSans-Bold";

	private static Font unityDefaultFont = null;
	private static Font defaultFont = null;

	[Tooltip("Set a custom font to use here, if you want to override the default font above.")]
	public Font customFont;

	[Tooltip("Target text mesh to apply the font for. If set, other text meshes in gameobject (or its children) won't be touched.")]
	public TextMesh targetText;

	[Tooltip("If true, font (default or custom) will be set no matter if it was the default Arial or something else.")]
	public bool alwaysApplyFont = true;
	public bool findChildTexts = true;

	private TextMesh[] texts;

	void Awake() {
		if (!unityDefaultFont) {
			unityDefaultFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
			if (!unityDefaultFont) {
				Debug.LogError("Did not find the default Arial font!");
				return;
			}
		}

		if (!defaultFont) {
			defaultFont = Resources.Load<Font>("fonts/" + defaultFontName);
			if (!defaultFont) {
				Debug.LogError("Did not find default font: fonts/" + defaultFontName);
				return;
			}
		}

		bool error = false;
		if (targetText) {
			texts = new TextMesh[] { targetText };
		}
		else if (findChildTexts) {
			// Without includeInactive this skips disabled children, which is why the error below
			// suggests setting Target Text.
			texts = gameObject.GetComponentsInChildren<TextMesh>();
			if (texts == null || texts.Length == 0) {
				error = true;
			}
		}
		else {
			texts = new TextMesh[] { GetComponent<TextMesh>() };
			if (!texts[0]) {
				error = true;
			}
		}
		if (error) {
			Debug.LogError("Did not find any text meshes! Consider setting 'Target Text' if text mesh is initially disabled.");
			return;
		}

		OverrideFonts();
	}

	private void OverrideFonts() {
		Font newFont = customFont ? customFont : defaultFont;

		for (int t = 0; t < texts.Length; t++) {
			TextMesh tm = texts[t];
			// With alwaysApplyFont off, only meshes still on built-in Arial change, so fonts
			// chosen by hand are kept.
			if (alwaysApplyFont || tm.font == unityDefaultFont) {
				tm.font = newFont;
				// The renderer's material is swapped too, because a text mesh draws glyphs from
				// its font's material texture.
				tm.GetComponent<Renderer>().sharedMaterial = newFont.material;
			}
		}
	}
}
