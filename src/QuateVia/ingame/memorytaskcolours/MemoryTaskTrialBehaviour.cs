/*
 * Runs a memory trial in which the trial items stay disabled while the trial's instruction sound
 * plays, and only then become active along with the flower button. The start routine resets a
 * global order counter, runs the base start, then polls a flag that the sound callback clears.
 * Ending the trial makes the button unclickable again.
 */
using System.Collections;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
    public class MemoryTaskTrialBehaviour : BaseTrialBehaviour
    {
        private MemoryTaskColours module;
        public MemoryTaskTrialBehaviour()
        {
        }

        public bool IsPlayingInstruction { get; private set; }

        protected override void Awake()
        {
            IsPlayingInstruction = false;
            base.Awake();

            // Set after base.Awake so baseModule is already available.
            module =  baseModule as MemoryTaskColours;
        }

        public override BaseTrialObject GetTargetAnswerObject(bool target)
        {
			if (baseModule.trialItemFactory != null)
			{
				BaseTrialObject bto = base.GetTargetAnswerObject (target);

				if (bto != null) {
					return bto;
				}

				// When the base finds no target, the first object in the factory's active list is
				// returned, but only while its state is ACTIVE.
				if (baseModule.GetActiveIngameObjectsCount () > 0) {
					BaseTrialObject bto2 = baseModule.trialItemFactory.activeTrialObjects [0];
					if (bto2.ItemState == BaseTrialObject.TrialItemState.ACTIVE) {
						return bto2;
					}
				}
			}

            return null;
        }

        void SetItemsState(BaseTrialObject.TrialItemState newState)
        {
            for (var i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; i++)
            {
                baseModule.trialItemFactory.activeTrialObjects[i].ItemState = newState;
            }
        }
        
        protected internal override void EndTrial()
        {
            module.flowerButton.SetClickable(false);
            base.EndTrial();
        }

        protected internal override IEnumerator StartTrialRoutine(float startDelay = 0f)
        {
            QuateVia.adaptation.TrialItemWithOrder.globalOrder = 0;

            yield return StartCoroutine(base.StartTrialRoutine(startDelay));
            // Stops here if the base routine ended the level or left no active trial.
            if (baseModule.levelEnded || baseModule.activeTrial == null) yield break;


            SetItemsState(BaseTrialObject.TrialItemState.DISABLED);
            IsPlayingInstruction = true;
            // With no instructions the wait below is skipped; otherwise the listener clears the
            // flag once the sound fires.
            var playingSounds = baseModule.activeTrial.HasInstructions();

            SoundListener instructionPlayedHandler = delegate (QueuedSound evt)
            {
                playingSounds = false;
            };

			
			baseModule.PlayTrialInstruction(0f, instructionPlayedHandler, false);

			// Checks the flag once per frame.
			while (playingSounds)
			{
				yield return null;
			}
                        	
			IsPlayingInstruction = false;
            // Items become answerable only after the instruction wait.
            SetItemsState(BaseTrialObject.TrialItemState.ACTIVE);
            module.flowerButton.SetClickable(true);
        }
    }
}
