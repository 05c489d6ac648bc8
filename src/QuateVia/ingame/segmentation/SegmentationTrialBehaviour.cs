/*
 * Ends a segmentation trial by showing smoke puffs, then waits for the task's item-hiding routine,
 * which runs with a 0.66 second delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame.segmentation
{
    public class SegmentationTrialBehaviour : TextClickingTrialBehaviour
    {
        protected override IEnumerator PlayTrialEndAnimationRoutine()
        {
            ((SegmentationTask)baseModule).ShowSmokePuffs();
            // Only a correct first answer uses the correct-trial feedback flag; any other result
            // uses the wrong-trial one.
            var showCorrect = baseModule.trialResult == TrialResult.CorrectOnFirst ?
                feedback.HasCorrectTrialFeedback : feedback.HasWrongTrialFeedback;
            yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(showCorrect, 0.66f));
        }
    }
}
