/*
 * Handles answers in a phonology trial. After the base click handling, it plays correct or wrong
 * feedback and then tutorial sounds, and pauses the hourglass first if the module is set to stop
 * it during instructions.
 */
using System.Collections;
using QuateVia.game.Logging;
using UnityEngine;

namespace QuateVia.ingame
{
	/// <summary>
	/// This specific class handles behaviour of the clicked or marked (with Prompt Arrow) SpriteTrialObject
	/// </summary>
	public class PhonologyTestItemBehaviour : BaseItemBehaviour
	{
		PhonologyTest module;

		private void Start()
		{
			module = baseModule as PhonologyTest;
		}

		protected internal override void CorrectItemClicked(GameObject gameItem)
		{
			base.CorrectItemClicked (gameItem);
			StartCoroutine (PlayTrialEnd(true));
		}

		protected internal override void WrongItemClicked(GameObject gameItem)
		{
			base.WrongItemClicked (gameItem);
			StartCoroutine (PlayTrialEnd(false));
		}

		/// <summary>
		/// Both sound sets go through the module's indicator helper, which keeps levelAnimPlaying
		/// raised while each set plays. The trial end routine waits on that flag.
		/// </summary>
		IEnumerator PlayTrialEnd(bool correct)
		{
			if (module.StopHourglassDuringInstruction)
				module.pauseTimeOutTimer = true;
			if (correct) {
				yield return StartCoroutine (module.PlayFeedbackCorrectSounds());
			}else{
				yield return StartCoroutine (module.PlayFeedbackWrongSounds());
			}
		
			yield return StartCoroutine(module.PlayTutorialSounds());
		}
	}
}
