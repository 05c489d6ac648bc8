/*
 * Adapts the base item click handling to the temple game. Correct and wrong clicks play the
 * clicked trial object's own animation, and the TempleGame then plays an answer animation at that
 * object's tile. A wrong click also tints the object's billboard. Disabling an item waits at least
 * one second. Re-enabling items and the forced-correct step after a wrong answer both wait until
 * the trial animation has stopped.
 */
using System.Collections;

namespace QuateVia.ingame {
	public class TempleGameItemBehaviour : BaseItemBehaviour {
		private TempleGame templeGame;
		[UnityEngine.Header("Temple Game Item Behaviour")]
		[UnityEngine.SerializeField]
		private UnityEngine.Color wrongColor = UnityEngine.Color.white;

		protected override void Awake() {
			base.Awake();

			// The cast gives null when baseModule is not a TempleGame, and every later call
			// through templeGame then throws.
			templeGame = baseModule as TempleGame;
		}

		protected internal override void CorrectItemClicked(UnityEngine.GameObject gameItem) {
			base.CorrectItemClicked(gameItem);

			var trialObject = gameItem.GetComponent<TempleTrialObject>();
			// Clicked objects without a TempleTrialObject still get the base handling but no
			// temple animation.
			if(trialObject != null) {
				trialObject.CorrectAnim();
				templeGame.PlayCorrectAnswerAnim(trialObject, trialObject.Tile.transform.position);
			}
		}

		protected internal override void WrongItemClicked(UnityEngine.GameObject gameItem) {
			base.WrongItemClicked(gameItem);

			var trialObject = gameItem.GetComponent<TempleTrialObject>();
			if(trialObject != null) {
				trialObject.WrongAnim();
				trialObject.BillboardColor = wrongColor;
				templeGame.PlayWrongAnswerAnim(trialObject, trialObject.Tile.transform.position, trialObject.Tile);
			}
		}

		protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime = 0.6f, float delay = 0) {
			// Mathf.Max raises the delay to at least one second: a delay of 0 becomes 1, while 2.5
			// stays 2.5.
			base.DisableTrialItem(itemObject, fadeTime, UnityEngine.Mathf.Max(delay, 1));
		}

		protected override IEnumerator EnableItemsAfterDelay(float delay) {
			if(delay > 0) {
				yield return new UnityEngine.WaitForSeconds(delay);
			}
			// This polls once per frame, so items are never re-enabled while a trial animation is
			// still running. The base routine is then passed 0 so it adds no second wait.
			while(templeGame.trialBehaviour.trialAnimPlaying) {
				yield return null;
			}
			yield return base.EnableItemsAfterDelay(0f);
		}

		protected override void ScheduleForceCorrectAfterWrong() {
			StartCoroutine(ScheduleForceCorrectAfterWrongRoutine());
		}

		private IEnumerator ScheduleForceCorrectAfterWrongRoutine() {
			// The order is the configured wait after a wrong answer, then the end of any trial
			// animation, then AfterWrongAnswersFaded.
			yield return new UnityEngine.WaitForSeconds(QuateVia.game.GameSettings.generalSettings.defaultWaitAfterWrong);
			while(templeGame.trialBehaviour.trialAnimPlaying) {
				yield return null;
			}
			AfterWrongAnswersFaded();
		}
	}
}
