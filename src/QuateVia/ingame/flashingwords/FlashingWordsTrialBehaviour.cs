/*
 * Sets trial timing for the flashing words game: the first trial starts with the caller's delay,
 * and every later one with defaultTrialDelay. At trial end it waits until the word animation
 * clears trialAnimPlaying, resets each active trial object through the module, then pauses for
 * defaultTrialDelay.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.flashingwords
{
    public class FlashingWordsTrialBehaviour : BaseTrialBehaviour
    {
        private WaitForSeconds trialEndWait;
        private bool firstTrial = true;

        protected override void Awake()
        {
            base.Awake();

            // Cached once, so changes to defaultTrialDelay after Awake do not affect the end
            // pause.
            trialEndWait = new WaitForSeconds(defaultTrialDelay);
        }

        protected internal override IEnumerator StartTrialRoutine(float startDelay = 0)
        {
            if (firstTrial)
            {
                firstTrial = false;
                return base.StartTrialRoutine(startDelay);
            }
            return base.StartTrialRoutine(defaultTrialDelay);
        }

        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            while (trialAnimPlaying) yield return null;

            if (baseModule.trialItemFactory != null)
            {
                for (int i = baseModule.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
                {
                    var trialObj = baseModule.trialItemFactory.activeTrialObjects[i];
                    var gameObject = trialObj.gameObject;

                    if (!gameObject.activeSelf) continue;

                    baseModule.FadeAndResetTrialItem(gameObject);
                }
            }

            yield return trialEndWait;
        }
    }
}
