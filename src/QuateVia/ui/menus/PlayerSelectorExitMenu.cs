using QuateVia;
using QuateVia.game;

using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
	/// <summary>
	/// The menu that appears when "Change Player" button is pressed
	/// in the player selector screen.
	/// </summary>
	public class PlayerSelectorExitMenu : BaseMenu
	{
		internal override void OnShowMenu() 
		{
			// Play pauses while this menu is open and resumes when all menus are left.
			QuateVia.Game.SetPaused(true, PauseCause.INGAME_PAUSE);

			// As in the pause menu, feedback is hidden on iPhone and macOS players as well as when
			// the setting is off.
			if(!QuateVia.game.GameSettings.uiSettings.ShowFeedbackScreen || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
			{
				Transform feedbackButtonTransform = base.transform.FindTransformInChildren("FeedbackButton");
				if (feedbackButtonTransform != null)
				{
					feedbackButtonTransform.gameObject.SetActive(false);
				}
			}
		}

		internal override void OnLeavingMenus()
		{
			QuateVia.Game.SetPaused(false, PauseCause.INGAME_PAUSE);
		}
	}
}
