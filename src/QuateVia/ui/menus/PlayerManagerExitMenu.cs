/*
 * A menu in the player manager that leads back to the player selector and lets a non-local user
 * toggle the player-manager password prompt. The toggle is read from the user's settings on show
 * and written back on hide and before exit. Local users never see it.
 */
using QuateVia.game;
using QuateVia.user;

using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
	/// <summary>
	/// The menu that appears when "Change Player" button is pressed
	/// in the player manager screen.
	/// </summary>
	public class PlayerManagerExitMenu : BaseMenu
	{
		[SerializeField]
		Toggle askForPasswordToggle = null;

		internal override void OnShowMenu() 
		{
			base.OnShowMenu();

			if (!QuateVia.game.GameSettings.uiSettings.ShowFeedbackScreen)
			{
				Transform feedbackButtonTransform = base.transform.FindTransformInChildren("FeedbackButton");
				if (feedbackButtonTransform != null)
				{
					feedbackButtonTransform.gameObject.SetActive(false);
				}
			}

			if (!UserHandler.Instance.CurrentUser.isLocal)
			{
				askForPasswordToggle.isOn = UserHandler.Instance.CurrentUser.settings.askForPlayerManagerPassword;
			}
			else
			{
				// This hides the toggle's parent object rather than the toggle itself.
				askForPasswordToggle.transform.parent.gameObject.SetActive(false);
			}
		}
		
		internal override void OnHideMenu()
		{
			base.OnHideMenu();
			
			SavePrefs(false);
		}
		
		void SavePrefs(bool exit)
		{
			if (!UserHandler.Instance.CurrentUser.isLocal)
			{
				// Only non-local users have the setting written, matching the toggle being hidden
				// for local users.
				UserHandler.Instance.CurrentUser.settings.askForPlayerManagerPassword = askForPasswordToggle.isOn;
			}
		}

		public void ExitToPlayerSelector()
		{
			SavePrefs(true);
			QuateVia.Game.Instance.ActivateModule(SceneName.PlayerSelector);
		}
	}
}
