/*
 * Routes bubble clicks to BubbleGame.ItemClicked and counts correct clicks, wrong clicks and
 * missed targets (the last bumped by BubbleGame.Update). BubbleGameTrialBehaviour reads these
 * counts at trial end and then calls ResetCounters.
 */
using QuateVia.adaptation;

namespace QuateVia.ingame.bubblegame {

	using UnityEngine;

	public class BubbleGameItemBehaviour : BaseItemBehaviour {

		public int CorrectClicks { get; set; }
		public int WrongClicks { get; set; }
		public int MissedTargets { get; set; }

		BubbleGame game;

		protected override void Awake() {
			base.Awake();
			game = (BubbleGame)baseModule;
		}


		protected internal override void CorrectItemClicked(GameObject item) {
			var bubble = item.GetComponent<BaseTrialObject>();
			// The bubble is made unclickable before the game handles it, so one target cannot be
			// counted twice.
			SetCanClickItem(bubble, false);
			item.SetClickable(false);
			game.ItemClicked(item, true);
			HandleCorrectAnswer(bubble);
			CorrectClicks++;
		}

		internal void ResetCounters() {
			MissedTargets = WrongClicks = CorrectClicks = 0;
		}

		/// <summary>
		/// The selected bubble gets the highlighted sprite in the correct color, with plain white
		/// text.
		/// </summary>
		protected override void MarkSelectedItem(BaseTrialObject trialObject) {
			var b = trialObject as BubbleTrialObject;
			b.IgnoreDisabledGreyout = true;
			b.BackSprite = game.highlightedBubbleSprite;
			b.BackSpriteColor = game.correctBubbleColor;
			b.text.color = Color.white;
			b.text.enableVertexGradient = false;
		}

		protected internal override void WrongItemClicked(GameObject item) {
			game.ItemClicked(item, false);
			HandleWrongAnswer(item);
			WrongClicks++;
		}

		/// <summary>
		/// Left empty; BubbleGame.ItemClicked already gives the wrong-click feedback and removes
		/// the bubble.
		/// </summary>
		protected override void HandleWrongAnswer(GameObject clickedObject) {
		}

		public override bool HasMoreCorrectAnswers() {
			return true;
		}
	}
}
