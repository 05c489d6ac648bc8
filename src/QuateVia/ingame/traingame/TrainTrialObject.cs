/*
 * Represents one train cart. TrainGame calls AnimateTrainCart each frame to spin its wheels, rock
 * it and play feedback, and MarkAnswer to show the right or wrong marker, which starts a pulse or
 * a one-second swing.
 */
using TMPro;
using UnityEngine;
using System;
using UnityEngine.UI;
using QuateVia.adaptation;

namespace QuateVia.ingame.traingame
{
	public class TrainTrialObject : SimpleTrialObject
	{
		[Header("Train Trial Object")]
		[SerializeField] GameObject correctMarker;
		[SerializeField] GameObject wrongMarker;

		[SerializeField] ScriptableCurve swingAnimCurve;
		[SerializeField] Transform[] wheels;

		public bool Marked { get; set; } = false;
		public float WheelRotation { get; set; } = 0;
		public bool Pulsing { get; set; } = false;

		float time = 0;
		bool wrongAnswerAnim = false;

		public void AnimateTrainCart(float trainSpeed)
		{
			// Wheels turn 50 degrees per unit travelled and wrap after 360.
			WheelRotation += 50.0f * trainSpeed;

			if (WheelRotation > 360)
				WheelRotation -= 360;

			foreach (Transform trainWheel in wheels)
				trainWheel.eulerAngles = new Vector3(0, 0, WheelRotation);

			// simulate the rounded bottom of the train
			transform.localEulerAngles = new Vector3(Mathf.Sin((transform.position.x + 100.0f) * 0.85f) * 1.0f, 0, 0);

			if (Pulsing)
			{
				// pulsate the correct train carts to point out a victory
				time += Time.deltaTime * 10;

				// Scale stays within 2.5% of 1 and cycles at 10 radians per second.
				float scale = 1.0f + (Mathf.Sin(time) * 0.025f);

				transform.localScale = new Vector3(scale, scale, scale);
			}
			else if (wrongAnswerAnim)
			{
				// swing a wrongly clicked train cart
				time += Time.deltaTime;

				// The swing follows the curve for 1 s, scaled by 5 degrees, and overrides the
				// rocking tilt; afterwards rotation resets to identity.
				if (time >= 1.0f)
				{
					wrongAnswerAnim = false;
					transform.localRotation = Quaternion.identity;
				}
				else
					transform.localEulerAngles = new Vector3(swingAnimCurve.curve.Evaluate(time) * 5.0f, 0, 0);
			}
		}

		public void MarkAnswer(bool correct)
		{
			Marked = true;
			correctMarker.SetActive(correct);
			wrongMarker.SetActive(!correct);

			Pulsing = correct;

			if (!correct)
			{
				time = 0;
				wrongAnswerAnim = true;
			}
		}

		/// <summary>
		/// Clears the markers and flags so that a pooled cart starts unmarked when reused.
		/// </summary>
		public override void ResetTrialObject()
		{
			base.ResetTrialObject();
			correctMarker.SetActive(false);
			wrongMarker.SetActive(false);
			Marked = false;
			Pulsing = false;
			time = 0;
		}
	}
}
