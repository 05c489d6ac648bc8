/*
 * Shows the current player's expanded card over the game, loading its scene the first time it is
 * asked for. OpenPlayerCard closes the other menus and pauses, and for non-local users it may
 * first run PasswordChecker. PrepareOrOpenCard then either starts LoadExpandedCardScene on the
 * game module or, once loaded, calls ExpandCard. The load finds the canvas root, wires CloseCard
 * to the card's close event and opens the card. While the card is open, OnEscPressed listens for
 * escape, and CloseCard lifts the pause and removes that handler.
 */
using QuateVia;
using QuateVia.connection;
using QuateVia.game;
using QuateVia.player;
using QuateVia.user;
using UnityEngine;
using QuateVia.ui.menus;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
	/// <summary>
	/// A submenu for seamless navigation from the pause menu
	/// to the expanded player card and back if the
	/// "Player Info screen" button is pressed while already paused
	/// through an escape press.
	/// </summary>
	public class PlayerInfoSubmenu : BaseMenu
	{
		[SerializeField]
		private Button playerCardButton = null;

		[SerializeField]
		private Button knownLettersButton = null;
		
		[SerializeField]
		private Button progressButton = null;
		
		private GameObject expandedCardScreen = null;
		private PlayerManagerExpandedElement expandedCard = null;
		/// <summary>
		/// This is set before the load starts and stays true even if the canvas or card is not
		/// found. Later requests go to ExpandCard, which returns while IsPlayerCardReady is false.
		/// </summary>
		private bool expandedCardLoaded = false;

		public bool IsPlayerCardReady =>
			expandedCardScreen != null && expandedCard != null;

		void Awake()
		{
			// Without configured letterScreenLetters, the known-letters button is hidden for the
			// menu's lifetime.
			if(QuateVia.game.GameSettings.generalSettings.letterScreenLetters == null)
			{
				knownLettersButton.gameObject.SetActive(false);
			}

			if(!QuateVia.game.GameSettings.adventureMapSettings.collectProgress)
			{
				progressButton.gameObject.SetActive(false);
			}
		}
		
		internal override void OnShowMenu()
		{
			Player p = PlayerHandler.CurrentPlayer;
			
			// The card button is usable only when the current player exists and has both progress
			// and progressOverview.
			playerCardButton.interactable = p != null && p.progress != null && p.progressOverview != null;
		}

		public void OpenPlayerCard()
		{
			//Close escpe menu(s) if it's open.
			MenuManager.Instance.CloseAllMenus();
			
			QuateVia.Game.SetPaused(true, PauseCause.INGAME_PAUSE);

			if (UserHandler.Instance.CurrentUser.isLocal)
			{
				PrepareOrOpenCard();
			}
			else
			{
				// A password is asked only in isEkapeli games when the user setting is on and the
				// player has no passCode. Any result other than OK lifts the pause set above.
				if (QuateVia.game.GameSettings.isEkapeli && UserHandler.Instance.CurrentUser.settings.askForPlayerManagerPassword &&
					string.IsNullOrEmpty(PlayerHandler.CurrentPlayer.passCode))
				{
					PasswordChecker.PasswordCheck(delegate(PasswordChecker.PasswordResult result) {
						if (result == PasswordChecker.PasswordResult.OK)
						{
							PrepareOrOpenCard();
						}
						else
						{
							QuateVia.Game.SetPaused(false, PauseCause.INGAME_PAUSE);
						}
					});
				}
				else
				{
					PrepareOrOpenCard();
				}
			}
		}
		
		void PrepareOrOpenCard()
		{
			if (!expandedCardLoaded)
			{
				GameModule.FindModule().StartCoroutine(LoadExpandedCardScene());
			}
			else
			{
				ExpandCard();
			}
		}
		
		void ExpandCard()
		{
			// It returns when the card is not loaded or is already active, so repeated opens never
			// add OnEscPressed twice.
			if (!IsPlayerCardReady ||expandedCard.gameObject.activeInHierarchy)
			{
				return;
			}

			QuateVia.Game.SetPaused(true, PauseCause.INGAME_PAUSE);

			GInput.OnEscapePressedEvent += OnEscPressed;
			expandedCardScreen.SetActive(true);
			expandedCard.gameObject.SetActive(true);
			expandedCard.SetupExpandedCard(null, expandedCard.dummyPlayerCard);
			expandedCard.AnimateIn(expandedCard.transform.position);
		}
		
		void CloseCard()
		{
			QuateVia.Game.SetPaused(false, PauseCause.INGAME_PAUSE);
			GInput.OnEscapePressedEvent -= OnEscPressed;
			expandedCard.gameObject.SetActive(false);
			expandedCardScreen.SetActive(false);
		}
		
		IEnumerator LoadExpandedCardScene()
		{
			QuateVia.Game.SetPaused(true, PauseCause.INGAME_PAUSE);

			expandedCardLoaded = true;

			ProgressDialogUI.ShowProgressDialog(null, true, false);
			// The additive load keeps the running game scene, and the progress dialog covers the
			// wait.
			yield return SceneManager.LoadSceneAsync("PlayerManagerExpandedCard", LoadSceneMode.Additive);
			
			Scene cardScene = SceneManager.GetSceneByName("PlayerManagerExpandedCard");
			GameObject[] objects = cardScene.GetRootGameObjects();

			//Given it should only include content prefab that contains child components & scripts.
			foreach(GameObject go in objects)
			{
				// The first root object with a Canvas becomes the card screen and is rendered by
				// the GUI camera.
				Canvas canvas = go.GetComponent<Canvas>();
				if (canvas != null)
				{
					canvas.worldCamera = QuateVia.Game.GetGUICamera();
					expandedCardScreen = go;
					break;
				}
			}
			
			ProgressDialogUI.CloseProgressDialog();
			
			if (expandedCardScreen == null)
			{
				Debug.LogError("Didn't find our expanded card canvas!");
				yield break;
			}
			
			expandedCard = expandedCardScreen.GetComponentInChildren<PlayerManagerExpandedElement>(true);
			
			if (expandedCard == null)
			{
				Debug.LogError("Didn't find the expanded card instance!");
				yield break;
			}
			
			expandedCard.OnExpandedCardClosed += CloseCard;
			
			// CloseCard deactivates the freshly loaded card and unpauses, so ExpandCard's active
			// check passes and it pauses again when it opens the card.
			CloseCard();

			expandedCard.dummyPlayerCard.Init(PlayerHandler.CurrentPlayer, null);

			ExpandCard();
		}
		
		/// <summary>
		/// Returns true only when it closed a visible card; otherwise it leaves escape unhandled.
		/// </summary>
		bool OnEscPressed()
		{
			if (expandedCard != null && expandedCardScreen != null 
				&& expandedCardScreen.activeInHierarchy && expandedCard.gameObject.activeInHierarchy)
			{
				expandedCard.CloseExpandedCard();
				return true;
			}
			return false;
		}
	}
}
