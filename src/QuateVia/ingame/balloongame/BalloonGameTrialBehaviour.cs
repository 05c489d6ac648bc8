/*
 * Ends a trial by yielding one frame at a time until trialAnimPlaying clears, then resetting all
 * trial items through the factory.
 */
using System.Collections;

namespace QuateVia.ingame.balloongame
{
	/// <summary>
	/// Handles Trial Events, mostly animations.
	/// </summary>
	public class BalloonGameTrialBehaviour : BaseTrialBehaviour
	{
		public int minimumItemsPerTrial = 1;

		protected override IEnumerator PlayTrialEndAnimationRoutine()
		{
			while (trialAnimPlaying)
				yield return null;
			baseModule.trialItemFactory.ResetTrialItems();
		}
	}
}
