/*
 * Plays a picture-location game automatically. A coroutine loops until it is stopped and first
 * tries to click a random clickable. If nothing was clicked and a trial is active, it moves a
 * movable item onto a background through the module's LocateItem. Each pass then pauses for 0 to
 * 0.5 seconds.
 */
using System.Collections;
using UnityEngine;
using QuateVia.adaptation;
using QuateVia.ingame;

public class PictureLocationRobot : TestRobot
{
	/// <summary>
	/// Null when _module is not a PictureLocationGame, because the as-cast yields null rather than
	/// throwing.
	/// </summary>
	public QuateVia.ingame.PictureLocationGame PictureLocationModule { get { return _module as QuateVia.ingame.PictureLocationGame; } }

	protected override IEnumerator TryToFindTargetAnswer()
	{
		while(true)
		{
			if (trialBehaviour != null)
			{
				bool performCorrectClick = false;
				// Try to click clickable first: (for example when trial is finished (score instead of next button))
				performCorrectClick = ClickRandomClickable();

				if(!performCorrectClick &&  
					PictureLocationModule.activeTrial != null && 
					PictureLocationModule.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active)
				{
					// True when the draw falls below performanceChance; the searches below then
					// accept only the current item and current background, and otherwise take the
					// first movable item and the first background. E.g. performanceChance 0.8 with
					// a draw of 0.3 gives true.
					bool performWrongClick = Random.Range(0f, 1f) < performanceChance;
					PictureLocationGameAdaptation game = PictureLocationModule.adaptation as QuateVia.adaptation.PictureLocationGameAdaptation;

					// Find correct movable item:
					PictureLocationGameItem[] items = FindObjectsOfType<PictureLocationGameItem>();
					PictureLocationGameItem locatableItem = null;
					foreach (PictureLocationGameItem obj in items)
					{
						if (obj.movable && (obj.itemModel == game.CurrentItem || !performWrongClick)) {
							locatableItem = obj;
							break;
						}
					}

					// Find correct background:
					PictureLocationGame.PictureLocationGameBackground background = null;
					foreach (PictureLocationGame.PictureLocationGameBackground obj in PictureLocationModule.backs)
					{
						if (obj.model == game.CurrentBack || !performWrongClick) {
							background = obj;
							break;
						}
					}

					// If correct item is found, locate it on target background:
					if (locatableItem != null && background != null)
					{
						PictureLocationModule.LocateItem(background, locatableItem.gameObject, true);
					}
				}
			}

			yield return new WaitForSeconds(Random.Range(0.0f, 0.5f));
		}
	}

}
