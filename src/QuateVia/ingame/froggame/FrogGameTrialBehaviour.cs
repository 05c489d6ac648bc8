using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.froggame
{

    /// <summary>
    /// This class handles animations and triggers needed by the FrogGame module
    /// </summary>
    public class FrogGameTrialBehaviour : BaseTrialBehaviour {

        /// <summary>
        /// Remove previous level flowers
        /// </summary>
        private void ClearFlowers() {
            var module = (FrogGame) baseModule;
            // Previous flowers are replaced, not accumulated, so only the last round's flowers are
            // kept for removal.
            module.previousFlowers.Clear();
            // Copy before clearing: the two lists must not share items after this, and clearing
            // first would leave nothing to move.
            module.previousFlowers.AddRange(module.flowers);
            module.flowers.Clear();
            // Move flowers out of the can
            for (var i = 0; i < module.previousFlowers.Count; i++) {
                var flower = module.previousFlowers[i];
                module.trialItemFactory.SetTrialItemParent(flower.transform, false, true);
            }
        }

        /// <summary>
        /// Waits for the trial animation to finish, then clears the flowers
        /// </summary>
        /// <returns></returns>
        protected override IEnumerator PlayTrialEndAnimationRoutine() {
            // Clearing while the trial animation still runs would pull flowers out mid-animation.
            while (trialAnimPlaying) {
                yield return null;
            }
            ClearFlowers();
            yield return null;
        }
        
        protected internal override IEnumerator StartTrialRoutine(float startDelay) {
            // The instruction plays only after the base start routine has fully finished.
            yield return StartCoroutine(base.StartTrialRoutine(startDelay));
            ((FrogGame) baseModule).PlayTrialInstruction(0f, null, false);
        }
    }

}
