/*
 * Makes questionnaire items vanish at once: disabling or marking an item resets it through the
 * module with zero fade time and zero delay. When wrong answers end by showing the correct one,
 * the end-of-trial routine waits two extra seconds before it clears trialAnimPlaying.
 */
using System.Collections;
using UnityEngine;
using QuateVia.ingame;

namespace QuateVia.ingame
{
	public class QuestionnaireItemBehaviour : BaseItemBehaviour
	{
		private QuestionnaireGame _module;
		public QuestionnaireGame Module
		{
			get
			{
				if (_module == null)
				{
					_module = baseModule as QuestionnaireGame;
				}

				return _module;
			}
		}

		protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0f)
		{
			// The fadeTime and delay that the caller passes are ignored here.
			base.DisableTrialItem(itemObject, 0, 0);
			baseModule.FadeAndResetTrialItem(itemObject.gameObject, false, 0, 0);
		}

		protected override void MarkSelectedItem(BaseTrialObject trialObject)
		{
			baseModule.FadeAndResetTrialItem(trialObject.gameObject, false, 0, 0);
		}

		protected override IEnumerator ShowCorrectAnswersAndEndTrial()
		{
			yield return StartCoroutine(base.ShowCorrectAnswersAndEndTrial());
			if (baseModule.trialBehaviour.feedback.wrong == TrialWrongFeedback.EndShowCorrect)
			{
				yield return new WaitForSeconds(2);
			}

			baseModule.trialBehaviour.trialAnimPlaying = false;
		}
	}
}
