/*
 * Drives a freestyle sentence trial. When the trial becomes active, it has the module set up its
 * word holders. The hint target is the active sentence object whose original index equals the
 * sentence panel's first free slot. At trial end, it resets items and word holders if
 * reallyFinished is set; otherwise it animates clearing the panel.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.ingame.sentenceforming;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia.ingame.freestyleforming
{
	public class FreestyleTrialBehaviour : BaseTrialBehaviour
	{
		[Header("FreestyleTrialBehaviour")]
		[SerializeField] private SentencePanel sentencePanel;

		public bool reallyFinished { get; set; }

		protected override void Start()
		{
			base.Start();

			trialEvents.TrialActiveEvent += () =>
			{
				((ISentenceFormingModule)baseModule).SetupWordHolders();
			};
		}



		public override BaseTrialObject GetTargetAnswerObject(bool target, bool testClickability)
		{
			int firstFreePosIndex = sentencePanel.GetFirstFreePosIndex();
			// A negative index means no free slot, so null is returned; with target false, no item
			// matches either.
			if (firstFreePosIndex >= 0)
			{
				for (var item = 0; item < baseModule.trialItemFactory.activeTrialObjects.Count; item++)
				{
					SentenceTrialObject trialObject = (SentenceTrialObject)baseModule.trialItemFactory.activeTrialObjects[item];

					if (target && trialObject.Item.originalIndex == firstFreePosIndex)
					{
						return trialObject;
					}
				}
			}

			return null;
		}

		protected override IEnumerator PlayTrialEndAnimationRoutine()
		{
			if (reallyFinished)
			{
				baseModule.trialItemFactory.ResetTrialItems();
                ((SentenceItemFactory)baseModule.trialItemFactory).ResetWordHolders();
            }
			else
			{
				yield return ((FreestyleForming)baseModule).sentencePanel.RemoveAll(Color.white, null);
			}
			yield return null;
		}
	}
}
