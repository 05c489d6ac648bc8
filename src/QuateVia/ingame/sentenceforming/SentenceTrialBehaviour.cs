/*
 * Prepares the word slots when a trial becomes active, finds the tile that belongs in the first
 * free slot, and clears tiles and slots when a trial ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;

namespace QuateVia.ingame.sentenceforming
{
	public class SentenceTrialBehaviour : BaseTrialBehaviour
	{
		[Header("SentenceTrialBehaviour")]
		[SerializeField]
		private SentencePanel sentencePanel;

		protected override void Start()
		{
			base.Start();
			// Assumes the module implements ISentenceFormingModule; the cast throws otherwise.
			trialEvents.TrialActiveEvent += () => {
				((ISentenceFormingModule)baseModule).SetupWordHolders();
			};
		}

		/// <summary>
		/// Returns the tile whose originalIndex equals the first free slot index. It returns null
		/// when no slot is free, when target is false, or when no tile matches; testClickability is
		/// not used.
		/// </summary>
		public override BaseTrialObject GetTargetAnswerObject(bool target, bool testClickability)
		{
			int index = sentencePanel.GetFirstFreePosIndex();
			if (index >= 0)
            {
				for(int i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++)
                {
					SentenceTrialObject item = (SentenceTrialObject)baseModule.trialItemFactory.activeTrialObjects[i];
					if (target && item.Item.originalIndex == index)
                    {
						return item;
                    }
                }
            }
			return null;
		}

		/// <summary>
		/// Plays no animation: it resets the tiles, then the slots, and yields a single frame.
		/// </summary>
		protected override IEnumerator PlayTrialEndAnimationRoutine()
		{
			baseModule.trialItemFactory.ResetTrialItems();
			((SentenceItemFactory)baseModule.trialItemFactory).ResetWordHolders();
			yield return null;
		}
	}
}
