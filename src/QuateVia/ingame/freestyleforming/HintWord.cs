/*
 * A word tile that blinks from a given color and pops down from 1.2 scale over half a second,
 * stopping its earlier tweens first.
 */
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.freestyleforming
{
	public class HintWord : MonoBehaviour
	{
		public Image image;
		public TMP_Text text;

		public bool isKnown { get; set; }

		private int blinkTweenID;
		private int animTweenID;

		private Color? origColor;

		private void OnDestroy()
		{
			StopTweens();
		}

		public void AnimateBlink(Color color)
		{
			StopTweens();

			// The color is captured on the first blink and restored before later ones, so an
			// interrupted tween's color never becomes the base.
			if (!origColor.HasValue)
			{
				origColor = image.color;
			}
			else
			{
				image.color = origColor.Value;
			}

			blinkTweenID = GoKitLite.instance.GraphicColorFrom(image, 0.5f, color).getId();

			transform.localScale = Vector3.one;
			animTweenID = GoKitLite.instance.scaleFrom(transform, 0.5f, new Vector3(1.2f, 1.2f, 1.2f)).setEaseFunction(GoKitLiteEasing.Back.EaseInOut).getId();
		}

		private void StopTweens()
		{
			if (GoKitLite.HasInstance)
			{
				// Zero marks no running tween, and each ID is cleared so the same tween is not
				// stopped twice.
				if (blinkTweenID > 0)
				{
					GoKitLite.instance.stopTween(blinkTweenID);
					blinkTweenID = 0;
				}

				if (animTweenID > 0)
				{
					GoKitLite.instance.stopTween(animTweenID);
					animTweenID = 0;
				}
			}
		}
	}
}
