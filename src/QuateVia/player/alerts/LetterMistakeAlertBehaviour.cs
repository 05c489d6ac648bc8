/*
 * Renders a letter-mistakes alert as one row per mistake, cloned from the first child of
 * mistakesArea, which is destroyed once all clones exist.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.player.alerts
{
	public class LetterMistakeAlertBehaviour : CustomAlertBehaviour
	{
		[SerializeField]
		private Image icon;

		[SerializeField]
		[Space]
		private RectTransform mistakesArea;

		[SerializeField]
		private AnimationCurve severityColorCurve;

		[SerializeField]
		private Color severityColorHigh = Color.red;

		[SerializeField]
		private Color severityColorLow = Color.white;

		public override void PopulateWithAlert(Alert alert)
		{
			// Any other alert type throws InvalidCastException.
			LetterMistakesAlert letterMistakesAlert = (LetterMistakesAlert)alert;
			GameObject template = mistakesArea.GetChild(0).gameObject;
			for (int i = 0; i < letterMistakesAlert.Mistakes.Count; i++)
			{
				LetterMistakeAlertProcessor.LetterMistake letterMistake = letterMistakesAlert.Mistakes[i];
				// Maps 6% or less to 0 and 100% to 1, clamped; e.g. 0.53 gives (0.53 - 0.06) /
				// 0.94 = 0.5 before the curve reshapes it into the colour blend.
				float severity = Mathf.InverseLerp(0.06f, 1f, letterMistake.wrongPercentage);
				severity = severityColorCurve.Evaluate(severity);
				GameObject mistakeObject = Object.Instantiate(template);
				LetterMistakePair pair = mistakeObject.GetComponent<LetterMistakePair>();
				pair.ballImage.color = Color.Lerp(severityColorLow, severityColorHigh, severity);
				pair.letterText.text = $"{letterMistake.letter},{letterMistake.mistake}";
				pair.percentageText.SetText("{0:0} %", letterMistake.wrongPercentage * 100f);
				// worldPositionStays false keeps the template's local layout values under the new
				// parent.
				mistakeObject.transform.SetParent(mistakesArea, worldPositionStays: false);
			}
			Object.Destroy(template);
		}

		public override void SetIcon(Sprite iconSprite, Color iconColor)
		{
			icon.sprite = iconSprite;
			icon.color = iconColor;
		}
	}
}
