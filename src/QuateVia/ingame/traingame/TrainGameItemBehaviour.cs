/*
 * Handles clicks on train carts: each click disables the cart, marks it right or wrong and passes
 * the outcome to TrainGame.ItemClicked, and correct clicks also go to HandleCorrectAnswer.
 */
using UnityEngine;

namespace QuateVia.ingame.traingame
{
	public class TrainGameItemBehaviour : BaseItemBehaviour
	{
		TrainGame game;

		protected override void Awake()
		{
			base.Awake();

			game = (TrainGame)baseModule;
		}

		protected internal override void CorrectItemClicked(GameObject item)
		{
			TrainTrialObject obj = item.GetComponent<TrainTrialObject>();

			item.SetClickable(false);
			obj.MarkAnswer(true);
			game.ItemClicked(item, true);

			HandleCorrectAnswer(obj);
		}

		protected internal override void WrongItemClicked(GameObject item)
		{
			TrainTrialObject obj = item.GetComponent<TrainTrialObject>();

			item.SetClickable(false);
			obj.MarkAnswer(false);
			game.ItemClicked(item, false);
		}

		/// <summary>
		/// True in every case; TrainGame ends the trial by counting correct answers.
		/// </summary>
		public override bool HasMoreCorrectAnswers()
		{
			return true;
		}
	}
}
