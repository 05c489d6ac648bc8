/*
 * Extends the trial flow for the temple game. Ending a trial removes symbol click handlers and
 * hides the banner. A cancelled trial also resets the floor.
 */
using System.Collections;

namespace QuateVia.ingame {
	public class TempleGameTrialBehaviour : BaseTrialBehaviour {
		private TempleGame templeGame;
		protected override void Awake() {
			base.Awake();

			templeGame = baseModule as TempleGame;
		}

		protected override IEnumerator PlayTrialEndAnimationRoutine() {
			yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());

			// Reset floor if trial was canceled
			if(templeGame.trialResult == TrialResult.Canceled) {
				// This runs only after the base end animation has finished, and it animates the
				// floor tiles with 0.
				yield return StartCoroutine(templeGame.AnimateFloorTiles(0));
			}
		}

		protected internal override void EndTrial() {
			// Handlers are removed before base.EndTrial, so symbols cannot be clicked while the
			// trial shuts down.
			foreach(var templeSymbol in templeGame.TrialSymbols) {
				templeSymbol.RemoveClickHandlers();
			}

			base.EndTrial();
			templeGame.SetBannerVisible(false);
		}
	}
}
