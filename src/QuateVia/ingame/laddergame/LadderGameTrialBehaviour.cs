/*
 * After a trial, waits for the level animation to finish. After the last trial only, it plays the
 * ghost cinematics with true, then runs the base end-of-trial animation.
 */
using UnityEngine;
using System.Collections;

namespace QuateVia.ingame.laddergame
{
	public class LadderGameTrialBehaviour : BaseTrialBehaviour {
		
		protected override IEnumerator PlayTrialEndAnimationRoutine () {
            LadderGame game = (LadderGame)baseModule;

            while (game.levelAnimPlaying) yield return null;

            if (baseModule.trialCountBehaviour.GetTrialsLeft(true) == 0)
            {
                yield return StartCoroutine(game.PlayGhostCinematics(true));
            }

            yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());
		}
	}
}
