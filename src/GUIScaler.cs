using UnityEngine;

/// <summary>
/// Provides method to scale GUI skin so that GUI texts etc. look consistent
/// among different screen sizes, and also on mobiles (where DPI is much larger).
/// 
/// Works at least with Unity 4.6 and 5.2 with the old GUI.
/// </summary>
public class GUIScaler
{
	public GUIScaler()
	{
	}

	/// <summary>
	/// When creating a GUISkin at runtime, use this method to retrieve scaled version of it.
	/// </summary>
	/// <returns>The skin scaled.</returns>
	public static GUISkin GetSkinScaled(GUISkin skin)
	{
		if (skin == null)
		{
			return null;
		}

		// A screen height of 768 pixels is the reference size; for example, 1536 pixels gives
		// scale 2.
		float scale = Screen.height / 768.0f;
		// The skin is cloned so the shared asset is not scaled cumulatively on every call.
		GUISkin result = GameObject.Instantiate(skin);
		Scale(result.toggle, scale);
		Scale(result.button, scale);
		Scale(result.textField, scale);
		Scale(result.textArea, scale);
		Scale(result.label, scale);
		Scale(result.box, scale);
		Scale(result.horizontalSlider, scale);
		Scale(result.horizontalSliderThumb, scale);
		Scale(result.verticalSlider, scale);
		Scale(result.verticalSliderThumb, scale);
		Scale(result.horizontalScrollbar, scale);
		Scale(result.horizontalScrollbarLeftButton, scale);
		Scale(result.horizontalScrollbarRightButton, scale);
		Scale(result.horizontalScrollbarThumb, scale);
		Scale(result.verticalScrollbar, scale);
		Scale(result.verticalScrollbarUpButton, scale);
		Scale(result.verticalScrollbarDownButton, scale);
		Scale(result.verticalScrollbarThumb, scale);
		Scale(result.scrollView, scale);
		return result;
	}

	private static void Scale(GUIStyle style, float scale)
	{
		style.fixedWidth *= scale;
		style.fixedHeight *= scale;
		style.fontSize = (int)(style.fontSize * scale);
		// Overflow values are truncated to whole pixels, so small offsets can round down to zero
		// at scales below 1.
		style.overflow = new RectOffset(
			(int)(style.overflow.left * scale), (int)(style.overflow.right * scale),
			(int)(style.overflow.top * scale), (int)(style.overflow.bottom * scale));
		style.contentOffset = new Vector2(style.contentOffset.x * scale, style.contentOffset.y * scale);
	}

	/// <summary>
	/// Manual helper method for scaling a value
	/// </summary>
	/// <param name="v">Value to be scaled.</param>
	/// <returns>Screen scaled value.</returns>
	public static int GetScreenScaledValue(int v)
	{
		// The multiply happens in int before the division, so v times the height must fit in an
		// int; for example, 100 at 1080 gives 140.
		return (int)(v * Screen.height / 768.0f);
	}
}
