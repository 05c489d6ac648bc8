/*
 * Sets up a pause overlay whose buttons depend on the chosen menu variant, and pauses the game
 * while it is shown. Start picks the quit button's icon and which of the quit and change-player
 * buttons appear. OnShowMenu sets the INGAME_PAUSE pause and subscribes ResumeGame to the menu
 * manager's leaving-menus event. ResumeGame lifts that pause and unsubscribes itself, so the game
 * stays paused until the menus are left.
 */
using QuateVia;
using UnityEngine;

namespace QuateVia.ui.menus
{
	public class PauseMenu : BaseMenu
	{
		public MenuType menuType;
		public GameObject buttons;
		public GameObject quitButton;
		public GameObject changePlayerButton;
		public GameObject infoButton;
		public UnityEngine.UI.Image quitButtonIcon;
		public Sprite mapSprite;
		/// <summary>
		/// ExitConfirmationMenu and PlayerSelectorExitMenu have no case in Start, so their buttons
		/// keep the state set in the scene.
		/// </summary>
		public enum MenuType {InGamePauseMenu, PlayerSelectorExitMenu, LevelSelectorPauseMenu, ExitConfirmationMenu, MinimalPauseMenu, };

		void Start()
		{
			switch(menuType)
			{
				case MenuType.InGamePauseMenu:
					game.LevelSelectorType levelMap = game.GameSettings.levelSelection.levelSelector;
					// Only the MAP and ADVENTURE_MAP selectors get mapSprite on the quit button;
					// with no sprite assigned, the existing icon stays.
					if( levelMap == game.LevelSelectorType.MAP || levelMap == game.LevelSelectorType.ADVENTURE_MAP)
					{
						if(mapSprite != null)
						{
							quitButtonIcon.sprite = mapSprite;
						}
					}
					break;
				case MenuType.LevelSelectorPauseMenu:
					quitButton.SetActive(false);
					changePlayerButton.SetActive(true);
					break;
				case MenuType.MinimalPauseMenu:
					quitButton.SetActive(false);
					changePlayerButton.SetActive(false);
					break;
			}
		}
		
		internal override void OnShowMenu() 
		{
			MenuManager.Instance.OnLeavingMenusListener += this.ResumeGame;
			QuateVia.Game.SetPaused(true, PauseCause.INGAME_PAUSE);
			
			// The info button stays visible only for LevelSelectorPauseMenu when
			// showPlayerInfoMenu is on; every other variant hides it if it is assigned.
			if(menuType != MenuType.LevelSelectorPauseMenu || (menuType == MenuType.LevelSelectorPauseMenu && !game.GameSettings.uiSettings.showPlayerInfoMenu))
			{
				if (infoButton != null)
				{
					infoButton.SetActive(false);
				}
			}
			
			if(menuType == MenuType.InGamePauseMenu)
			{
				// The buttons object needs a direct child named SettingsButton; otherwise Find
				// returns null and this line throws.
				buttons.transform.Find("SettingsButton").gameObject.SetActive(false);
				if (infoButton != null)
				{
					infoButton.SetActive(false);
				}
			}
			
			if(!game.GameSettings.uiSettings.ShowFeedbackScreen || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
			{
				Transform feedbackButtonTransform = base.transform.FindTransformInChildren("FeedbackButton");
				if (feedbackButtonTransform != null)
				{
					feedbackButtonTransform.gameObject.SetActive(false);
				}
			}
		}
		
		internal override void OnHideMenu()
		{
			if(menuType == MenuType.InGamePauseMenu)
			{
				// Only this variant unsubscribes here; other variants keep ResumeGame subscribed
				// until the leaving event fires and it removes itself.
				MenuManager.Instance.OnLeavingMenusListener -= this.ResumeGame;
			}
		}
		
		void ResumeGame(GameObject lastMenu)
		{
			// It removes itself first, so a later leaving event does not unpause the game a second
			// time.
			MenuManager.Instance.OnLeavingMenusListener -= ResumeGame;
			QuateVia.Game.SetPaused(false, PauseCause.INGAME_PAUSE);
			
		}
		public void CloseAllMenus()
		{
			MenuManager.Instance.CloseAllMenus();
		}
	}
}
