/*
 * Runs the player selection screen as a game module. It gathers the current user's group of
 * players, builds a horizontally scrolling row of avatar tiles and hands the chosen player on to
 * the level selector. Start checks local mode, expiry and the EULA, then LoadPlayers shows locally
 * stored players at once; for an online user, coroutines fetch groups and profiles from the server
 * and retry with waits that grow as the square of the try count. While the screen is open, Update
 * works through two queues of players with unsynched game data or logs, one upload at a time. A
 * selection loads the player on a thread-pool thread, and ModuleEndRoutine waits on that load
 * state before starting the level selector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.avatar;
using QuateVia.connection;
using QuateVia.files;
using QuateVia.game;
using QuateVia.ValtaNix.serialization;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.playerregistration;
using QuateVia.sound;
using QuateVia.ui.menus;
using QuateVia.user;
using QuateVia.RobotRunner;
using Prime31.GoKitLite;
using Localization;

namespace QuateVia.playerselector
{
	/// <summary>
	/// Loads player datas and shows player selector
	/// </summary>
	public class PlayerSelector : GameModule
	{
		[Header("PlayerSelector")]
		public Canvas playersCanvas;
		public Canvas buttonsCanvas;
		public Canvas searchFieldCanvas;

		[Header("Player selection")]
		[SerializeField]
		RectTransform playersHolder;

		[SerializeField]
		ScrollRect playersScroll;

		[SerializeField]
		GameObject playerGroupPanel;

		[SerializeField]
		AudioClip chosenSound;

		[Header("UI")]
		[SerializeField]
		RectTransform newPlayerButton;

		[SerializeField]
		GameObject newPlayerTooltipPrefab;

		[SerializeField]
		RectTransform playerManagerButton;

		[SerializeField]
		Camera playersCamera;

		[SerializeField]
		Camera thumbNailCamera;

		[SerializeField]
		Renderer background;

		[SerializeField]
		GameObject expirationInfo;

		[SerializeField]
		GameObject GiveLicenseCodeButton;

		[SerializeField]
		GameObject exitInfoText;

		[SerializeField]
		GameObject loggedUserPanel;

		/// <summary>
		/// x is the smallest and y the largest tile scale. UpdateAvatarScale blends between them by
		/// how near a tile is to the horizontal centre of the players camera.
		/// </summary>
		[SerializeField]
		Vector2 minMaxSize = new Vector2(0.7f, 1.1f);

		private enum PlayerDataLoadedState { unknown, loading, loaded, failed }
		/// <summary>
		/// PlayerAlreadySelected treats loading and loaded as a committed selection, which blocks
		/// list rebuilds and the group panel. ModuleEndRoutine polls this value, which the worker
		/// thread in PlayerSelected sets. Only loaded lets ModuleEndRoutine go on to the level
		/// selector.
		/// </summary>
		private PlayerDataLoadedState selectedPlayerDataLoaded = PlayerDataLoadedState.unknown;

		/// <summary>
		/// Per-user file of recently chosen player IDs, newest first. It is read by
		/// LoadLatestPlayersFile and written by SaveLatestPlayersFile.
		/// </summary>
		private const string latestPlayersFileName = "LatestPlayers";
		private List<long> storedLatestPlayers;

		/// <summary>
		/// Player data in the order tiles were added. AddToPlayersPanel and AddPlayer fill this
		/// list and playerAvatars in step, so the same index refers to the same player in both.
		/// </summary>
		private List<Player> playersList = null;
		private List<Player> searchedPlayers = null;
		private List<SelectablePlayer> allSelectablePlayers;
		private List<PlayerAvatar> playerAvatars;

		[Header("Prefabs")]
		public SelectablePlayer playerPrefab;
		public SelectablePlayer newPlayerButtonInScroll;
		public GameObject avatarPrefab;
		[SerializeField]
		private GameObject avatarReplacementPrefab;
		[SerializeField]
		private GameObject newPlayerParticles;
		[SerializeField]
		private GameObject playerSelectedParticles;
		[SerializeField]
		private GameObject spotlightSprite;

		[Header("Search")]
		[SerializeField]
		private GameObject searchField;

		/// <summary>
		/// True while a non-empty search term is active. UpdateVisibility then shows only tiles
		/// whose player is in searchedPlayers.
		/// </summary>
		private bool searchUpdated;

		[Header("Server connectivity")]
		public GameObject IncomingPlayerShareNotification;

		[SerializeField] ServerAnimation serverAnimation;
		[SerializeField] GameObject loadingIcon;

		[Header("EULA (for non-server games)")]
		[SerializeField] GameObject eulaScreen;

		/// <summary>
		/// Shared progress of the player list load. MustWaitForPlayerLoad holds a selection back
		/// while this is Loading and the connection is up.
		/// </summary>
		public static LoadingStatus loadingStatus { get; set; }

		/// <summary>
		/// Active tiles in row order. autoScroll's target and centre indexes refer to positions in
		/// this list, not in allSelectablePlayers.
		/// </summary>
		internal List<SelectablePlayer> visibleSelectablePlayers { get; set; }

		public ScrollRectAutoScroll autoScroll { get; private set; }

		/// <summary>
		/// Set when a server fetch or upload could not be done. ServerProcessing and
		/// MustWaitForPlayerLoad stop waiting on work while the matching flag is set.
		/// </summary>
		public bool UnableToLoadPlayerProfilesFromServer { get; private set; } = false;
		public bool UnableToSendPlayerDataToServer { get; private set; } = false;
		public bool UnableToSendLogDataToServer { get; private set; } = false;

		/// <summary>
		/// Read by PlayersAdded, which animates the tile at visible index 1, spawns particles and
		/// then clears the flag.
		/// </summary>
		internal static bool highlightNewPlayer;
		internal string serverErrorText;

		Coroutine playerCreationCoroutine;

		/// <summary>
		/// Time of the last server load, set in OnlinePlayerIDsLoaded. LoadPlayers refetches only
		/// when more than a minute has passed. ForcePlayersReload resets it to zero ticks, so the
		/// next load always refetches.
		/// </summary>
		static DateTime lastServerLoad = new DateTime(0);

		public static void ForcePlayersReload()
		{
			lastServerLoad = new DateTime(0);
		}

		public static void StartPlayerSelector()
		{
			// The test robot is switched on only while a batch robot run is going, and off
			// otherwise, before the module is activated.
			if (RobotBatchRunner.isRunning)
			{
				((Ekapeli)Game.Instance).SetTestRobotActive(true);
			}
			else
			{
				((Ekapeli)Game.Instance).SetTestRobotActive(false);
			}

			Game.Instance.ActivateModule(SceneName.PlayerSelector);
		}

		/// <summary>
		/// Shows locally stored players at once. For an online user it then either refetches
		/// groups, when the last fetch is over a minute old, or only queues unsynched data of the
		/// current group. Local users are marked Loaded straight away and may get the new-player
		/// hint.
		/// </summary>
		void LoadPlayers()
		{
			loadingStatus = LoadingStatus.Loading;

			User user = UserHandler.Instance.CurrentUser;
			IncomingPlayerShareNotification.SetActive(false);
			playerManagerButton.gameObject.SetActive(false);
			// Groupless players are put into a group first, so the list built on the next line
			// includes them.
			ConvertGrouplessPlayers();
			ShowCurrentPlayerGroupPlayers(true);

			var timeSinceServerLoad = DateTime.Now - lastServerLoad;

			if (GameSettings.onlineSettings.useServers && user.isLocal == false)
			{
				user.settings.LoadFromServer();
				// Example: a reload 30 seconds after the last fetch skips the server and counts as
				// Loaded at once. After 90 seconds, groups and then profiles are fetched again.
				if (timeSinceServerLoad.TotalMinutes > 1)
				{
					EnablePlayerGroupSelector();
					StartUpdatePlayerGroupsFromServer(user, 0);
				}
				else
				{
					loadingStatus = LoadingStatus.Loaded;
					EnablePlayerGroupSelector();
					foreach (Player writtenByAnyoneelseRecently in UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers)
					{
						QueuePlayerDataSendIfNeeded(writtenByAnyoneelseRecently);
					}
				}
			}
			else
			{
				loadingStatus = LoadingStatus.Loaded;
				ShowNewPlayerHint();
			}
		}

		/// <summary>
		/// The group panel stays hidden once a player has been picked, so a late server reply
		/// cannot reopen it over the selection animation.
		/// </summary>
		void EnablePlayerGroupSelector()
		{
			ShowPlayerManagerButton();
			if (PlayerAlreadySelected() == false && playerGroupPanel != null)
			{
				playerGroupPanel.SetActive(true);
			}
		}

		/// <summary>
		/// A null user means the current user. tryCount sets the backoff that the routine waits
		/// before fetching.
		/// </summary>
		public void StartUpdatePlayerGroupsFromServer(User user, int tryCount)
		{
			if(user == null)
			{
				user = UserHandler.Instance.CurrentUser;
			}
			StartCoroutine(UpdatePlayerGroupsFromServerRoutine(user, tryCount));
		}
		
		private IEnumerator UpdatePlayerGroupsFromServerRoutine(User user, int tryCount)
		{
			// The wait is tryCount squared, in seconds: tries 0, 1, 2 and 3 wait 0, 1, 4 and 9
			// seconds. It counts down one second at a time, so regained internet reachability can
			// end it early and reset the try count.
			float waitSeconds = (float) tryCount * (float) tryCount;

			while (waitSeconds > 0)
			{
				yield return new WaitForSeconds(1f);
				waitSeconds--;

				if (CheckConnection.InternetReachable && !internetReachableLastTime)
				{
					tryCount = 0;
					waitSeconds = 0;
				}

				// internetReachableLastTime is shared with the profile routine and both send
				// methods, so whichever runs first after reconnecting sees the change from
				// unreachable to reachable.
				internetReachableLastTime = CheckConnection.InternetReachable;
			}

			// No fetch is started once ExitModule has run.
			if(isExitingGame)
			{
				yield break;
			}

			if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable)
			{
				Debug.Log("Fetching player groups for user " + user.UserName);
				GameServer.Instance.QueueNetworkCall(() =>
				{
					GameServer.Instance.GetGroupsAndPlayers((groupsResult, statusByte, players, groupNames) =>
					{
						try
						{
							// The reply can arrive after this component was destroyed. Unity's
							// overloaded == makes this == null true then, and the reply is
							// ignored.
							if (this == null || isExitingGame)
							{
								return;
							}

							UnableToLoadPlayerProfilesFromServer = false;

							if (groupsResult == GraphoStatusCode.OK)
							{
								// Bit 0 of the status byte turns on the incoming share
								// notification. The other bits are not read here.
								if ((statusByte & 1) != 0)
								{
									ShowIncomingShareNotification();
								}

								GroupsLoaded(user, players);
							}
							else
							{
								HandleGroupFetchError(user, groupsResult, tryCount);
							}
						}
						catch(Exception ie)
						{
							Debug.LogException(ie);
						}
					});
				}, 5);
			}
			else
			{
				RetryUpdatePlayerGroupsFromServer(user, tryCount);
			}
		}

		private void ShowIncomingShareNotification()
		{
			Debug.Log("Incoming pending shares!");
			IncomingPlayerShareNotification.SetActive(true);
		}

		private void GroupsLoaded(User user, List<Player> players)
		{
			// The group list is repopulated before the selector is enabled. Profile loading then
			// starts from the returned players.
			PlayerGroupList.PopulateListStatic();
			EnablePlayerGroupSelector();
			Debug.Log(string.Format("Loading players from server, user {0}, group {1}", user.UserName, user.CurrentGroup.groupName));
			OnlinePlayerIDsLoaded(players);
		}

		/// <summary>
		/// NoConnection retries with a longer backoff, an invalid refresh token sends the user to
		/// the login module, and any other status shows an error dialog.
		/// </summary>
		private void HandleGroupFetchError(User user, GraphoStatusCode groupsResult, int tryCount)
		{
			if (groupsResult == GraphoStatusCode.NoConnection)
			{
				Debug.Log("No server connection");
				RetryUpdatePlayerGroupsFromServer(user, tryCount);
			}
			else if (groupsResult == GraphoStatusCode.InvalidRefreshToken)
			{
				Debug.Log("Invalid refresh token, logging out");
				Ekapeli.EkapeliInstance.ActivateModule(SceneName.LoginScreen);
			}
			else
			{
				Debug.LogWarning("Failed to get player groups " + groupsResult);
				MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerGroupLoadingFailed", "Servers") + "\n" + groupsResult, null);
				loadingStatus = LoadingStatus.FailedFromServer;
				// Make it possible to play in weird way (to demo with an account that can't login anymore)
				EnablePlayerGroupSelector();
			}
		}

		private void RetryUpdatePlayerGroupsFromServer(User user, int tryCount)
		{
			// The new coroutine waits at least one second before it can report, because tryCount +
			// 1 squared is at least 1. So the flag below is always set before any retry result
			// arrives.
			StartUpdatePlayerGroupsFromServer(user, tryCount + 1);
			UnableToLoadPlayerProfilesFromServer = true;
		}

		/// <summary>
		/// Records the load time, queues unsynched data for each server player and asks the server
		/// to refresh their profiles. For online users it also tries to register local players that
		/// are not yet registered.
		/// </summary>
		void OnlinePlayerIDsLoaded(List<Player> onlinePlayers)
		{
			try
			{
				lastServerLoad = DateTime.Now;
				for (int i = 0; i < onlinePlayers.Count; i++)
				{
					QueuePlayerDataSendIfNeeded(onlinePlayers[i]);
				}

				if (onlinePlayers.Count > 0)
				{
					Debug.Log("Updating " + onlinePlayers.Count + " player profiles");
					StartCoroutine(UpdatePlayerProfilesFromServerRoutine(onlinePlayers, 0));
				}
				else
				{
					Debug.Log("All profiles up to date");
				}

				if(UserHandler.Instance.CurrentUser.isLocal == false)
				{
					foreach (Player localPlayerWithoutRegistration in UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers)
					{
						if (localPlayerWithoutRegistration.IsRegistered == false)
						{
							//Player loaded a local player where a server profile is also available. This is most likely a player that was created without
							//a research code being active. So we'll now try to add the research code automatically.
							localPlayerWithoutRegistration.LoadLocalData();
							// On OK, AutoRegisterLocalPlayerCallback reloads the player's local
							// data and uploads it in full.
							PlayerHandler.RegisterLocalPlayer(localPlayerWithoutRegistration, localPlayerWithoutRegistration.playerID, localPlayerWithoutRegistration.ResearchCode, AutoRegisterLocalPlayerCallback, null);
						}
					}
					//If there are local-only players in an online user, open dialogs to allow the user to fix local player assignments
					PlayerAdopter.OpenPlayerAdopterIfRequired(onlinePlayers.Count);
				}

			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private IEnumerator UpdatePlayerProfilesFromServerRoutine(List<Player> playersToUpdate, int tryCount)
		{
			// Same backoff as the group routine: tryCount squared in seconds, cut short when
			// internet reachability returns.
			float waitSeconds = tryCount * tryCount;

			while(waitSeconds > 0)
			{
				yield return new WaitForSeconds(1f);
				waitSeconds--;

				if(CheckConnection.InternetReachable && !internetReachableLastTime)
				{
					tryCount = 0;
					waitSeconds = 0;
				}

				internetReachableLastTime = CheckConnection.InternetReachable;
			}


			if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable)
			{
				GameServer.Instance.QueueNetworkCall(() =>
				{
					GameServer.Instance.UpdatePlayerProfiles(playersToUpdate, (result, updatedPlayers) =>
						{
							if (this == null)
							{
								return;
							}

							// Only OK marks loading finished and rebuilds tiles without forcing
							// positions. NoConnection retries with the next try count. Other
							// errors stop here and keep the status text in serverErrorText.
							if (result == GraphoStatusCode.OK)
							{
								loadingStatus = LoadingStatus.Loaded;
								ShowCurrentPlayerGroupPlayers(false);
								ShowNewPlayerHint();
							}
							else if (result == GraphoStatusCode.InvalidRefreshToken)
							{
								Debug.Log("Invalid refresh token, logging out");
								Ekapeli.EkapeliInstance.ActivateModule(SceneName.LoginScreen);
							}
							else if(result == GraphoStatusCode.NoConnection)
							{
								loadingStatus = LoadingStatus.FailedFromServer;
								StartCoroutine(UpdatePlayerProfilesFromServerRoutine(playersToUpdate, tryCount + 1));
								UnableToLoadPlayerProfilesFromServer = true;
							}
							else
							{
								Debug.LogError("Failed to load player profiles! " + result);
								loadingStatus = LoadingStatus.FailedFromServer;
								serverErrorText = result.ToString();
								UnableToLoadPlayerProfilesFromServer = true;
							}
						});
				}, 10);
			}
			else
			{
				// Without both server connections no call is made and the routine restarts with
				// one more try, so the waits grow as 1, 4, 9 seconds and so on until both are
				// available.
				StartCoroutine(UpdatePlayerProfilesFromServerRoutine(playersToUpdate, tryCount + 1));
			}
		}

		# region Data transmission

		/// <summary>
		/// Players waiting for a game data upload and for a log upload. QueuePlayerDataSendIfNeeded
		/// adds each player at most once, and the head entry is the one the send methods work on.
		/// </summary>
		private List<Player> playersWithDataToSend = new List<Player>();
		private List<Player> playersWithLogsToSend = new List<Player>();
		/// <summary>
		/// True while a send from the matching queue is in flight. The sent callbacks clear it. It
		/// keeps each queue to one send at a time, and for game data it also feeds
		/// MustWaitForPlayerLoad.
		/// </summary>
		private bool sendingPlayerDataNow;
		private bool sendingLogDataNow;
		/// <summary>
		/// Seconds left before the next upload attempt. Game data and logs share this timer: a
		/// failure in either queue delays both.
		/// </summary>
		private float waitSecondsBeforeSendingMore = 0;
		private bool internetReachableLastTime;

		/// <summary>
		/// Consecutive send failures, shared by both queues. It sets the backoff, and a success in
		/// either queue resets it to 0.
		/// </summary>
		private int playerDataSendFailedCount;

		void QueuePlayerDataSendIfNeeded(Player localPlayer)
		{
			// Read-only players are never queued for either upload.
			if(localPlayer.readOnly)
			{
				return;
			}

			if (localPlayer.HasUnsynchedGameData() && !playersWithDataToSend.Contains(localPlayer))
			{
				playersWithDataToSend.Add(localPlayer);
			}
			if (localPlayer.HasUnSynchedLogs(true) && !playersWithLogsToSend.Contains(localPlayer))
			{
				playersWithLogsToSend.Add(localPlayer);
			}
		}

		/// <summary>
		/// Earlier player data did not have a group ID. Find all players without a group ID and put
		/// them to the "local groupless" group and save group changes.
		/// </summary>
		static void ConvertGrouplessPlayers()
		{
			try
			{
				// User 0 is taken here rather than the current user, so groupless players go into
				// user 0's current group whoever is logged in.
				User user = UserHandler.Instance.GetUser(0);
				IList<long> playerIDs = PlayerHandler.GetAllLocalPlayerIDs();

				if (playerIDs != null && playerIDs.Count > 0)
				{
					List<long> IDsInGroups = PlayerGroup.GetAllPlayerIDsInGroups();

					for (int i = 0; i < playerIDs.Count; i++)
					{
						long playerID = playerIDs[i];
						if (IDsInGroups.Contains(playerID) == false)
						{
							//Add ungrouped player (upgrade stuff) to local user
							var ungroupedPlayer = PlayerHandler.LoadPlayer(playerID);
							if (ungroupedPlayer != null)
							{
								user.CurrentGroup.AddPlayer(ungroupedPlayer);
								Debug.Log("Added player " + playerID + " to local user");
							}
							else
							{
								Debug.LogWarning(
									"Player ID " + playerID + " was listed by PlayerGroup.GetAllPlayersInGroups but couldn't be loaded");
							}
						}
					}

					// The group file is written whenever the group has any players, even if this
					// pass added none.
					if (user.CurrentGroup.count > 0)
					{
						user.CurrentGroup.SaveToFile();
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		void AutoRegisterLocalPlayerCallback(GraphoStatusCode result, Player player, long oldID, long newPlayerID)
		{
			// A non-OK result leaves the player as it was, with nothing uploaded.
			if (result == GraphoStatusCode.OK)
			{
				player.LoadLocalData();
				//Upload the full player data so that overwritted the existing server profile
				PlayerHandler.SendPlayerData(player, false, null);
			}
		}
		#endregion

		private void Awake()
		{
			// Clears any current player before the screen builds. The avatar scaler effect stays
			// off until PlayerSelected or ConfirmTestPlayer turns it back on.
			PlayerHandler.ExitPlayer();
			PlayerAvatar.restoreScalerEffect = false;

			// Kill exit shake for now
			TimedAvatarScaler shaker = FindObjectOfType<TimedAvatarScaler>();
			if (shaker != null)
			{
				Destroy(shaker);
			}

			if (eulaScreen)
			{
				eulaScreen.SetActive(false);
			}
		}

		void OnDestroy()
		{
			// Event and resolution listeners are detached only while the game has not exited. The
			// menu listeners are always removed.
			if (!Game.Exited)
			{
				PlayerHandler.PlayerDeletedEvent -= DeletePlayer;
				ResolutionChange.DetachListener(ResolutionChanged);
			}
			
			// Restores the fixed step saved in Start, with the maximum delta set to 20 times that
			// step.
			Time.fixedDeltaTime = physicsDeltaTimeWas;
			Time.maximumDeltaTime = physicsDeltaTimeWas * 20f;

			MenuManager.Instance.OnEnteringMenusListener -= OnEnterOrLeaveMenus;
			MenuManager.Instance.OnLeavingMenusListener -= OnEnterOrLeaveMenus;
			MenuManager.Instance.OnTakeFeedbackScreenshot -= OnTakeFeedbackScreenshot;
		}

		/// <summary>
		/// Fixed physics step saved in Start and restored in OnDestroy.
		/// </summary>
		private float physicsDeltaTimeWas;

		/// <summary>
		/// Order matters. The local-mode and expiry checks can end Start before players load or
		/// listeners attach. The EULA screen hides the buttons canvas while it is shown.
		/// </summary>
		void Start()
		{
			physicsDeltaTimeWas = Time.fixedDeltaTime;
			if (!GameSettings.onlineSettings.AllowLocalMode && UserHandler.Instance.CurrentUser.isLocal)
			{
				// Something wrong with the application, local play is not allowed but we're anyway in the local user
				Debug.LogWarning("Local play is disabled, need to login..");
				Game.Instance.ActivateModule(SceneName.LoginScreen);
				return;
			}
			// A 10-second fixed step makes physics run almost never on this screen. OnDestroy puts
			// back the value saved above and sets maximumDeltaTime to 20 times it.
			Time.fixedDeltaTime = 10;
			// An expirationDays of 0 or less skips the check. When CheckExpiration returns true,
			// Start stops without loading players.
			int expirationDays = GameSettings.generalSettings.expirationDays;
			if (expirationDays > 0)
			{
				expirationInfo.SetActive(true);
				TimeSpan expirationLength = new TimeSpan(expirationDays, 0, 0, 0);
				if (Ekapeli.CheckExpiration(expirationLength))
				{
					return;
				}
			}
			
			if (eulaScreen != null)
			{
				// The EULA is shown only when servers are off, it has not been accepted and there
				// is text to show. Otherwise the screen is destroyed and the field set to null,
				// which StartTestPlayer checks.
				if (!GameSettings.onlineSettings.useServers && !EULAForm.IsEULAAccepted && EULAForm.HasEULAText)
				{
					eulaScreen.SetActive(true);
					buttonsCanvas.gameObject.SetActive(false);
				}
				else
				{
					Destroy(eulaScreen);
					eulaScreen = null;
				}
			}

			LoadPlayers();

			MenuManager.Instance.OnEnteringMenusListener += OnEnterOrLeaveMenus;
			MenuManager.Instance.OnLeavingMenusListener += OnEnterOrLeaveMenus;
			MenuManager.Instance.OnTakeFeedbackScreenshot += OnTakeFeedbackScreenshot;

			if (GameSettings.playerCreation.allowTestPlayer)
			{
				EnableTestPlayerButton();
			}
		}

		/// <summary>
		/// IDs to show, in order. Index 0 holds -1 for the new-player tile, then come recently
		/// chosen players and then the rest of the group, minus archived players.
		/// </summary>
		private List<long> playerIDs;

		enum PlayerShowingStatusType
		{
			none,
			loading,
			loaded,
		}

		PlayerShowingStatusType playerShowingStatus = PlayerShowingStatusType.none;

		/// <summary>
		/// Fill player selector UI components based on current player group
		/// </summary>
		/// <param name="forcePlayerPositionInList">If true, move existing players to be at the same relative positions as they are on the id list</param>
		void ShowCurrentPlayerGroupPlayers(bool forcePlayerPositionInList)
		{
			if(PlayerAlreadySelected())
			{
				return;
			}

			playerShowingStatus = PlayerShowingStatusType.loading;
			// A creation run still in progress is stopped, so two runs never add tiles at the same
			// time.
			if (playerCreationCoroutine != null)
			{
				StopCoroutine(playerCreationCoroutine);
			}

			List<Player> playerList = new List<Player>(UserHandler.Instance.CurrentUser.CurrentGroup.iterablePlayers);

			playerIDs = new List<long>(playerList.Count);
			// -1 matches the Player(-1) given to the new-player tile below, so the removal pass
			// keeps that tile.
			playerIDs.Add(-1);

			ShowPlayerManagerButton();
			PlayerManager.ResetArchivedList();

			for (int i = 0; i < playerList.Count; i++)
			{
				long ID = playerList[i].playerID;
				if (!PlayerManager.IsArchived(ID))
				{
					playerIDs.Add(ID);
				}
			}


			// Hide search if there are not many players
			searchField.SetActive(ShouldSearchFieldBeActive());

			if (allSelectablePlayers == null)
				allSelectablePlayers = new List<SelectablePlayer>();

			newPlayerButtonInScroll.PlayerData = new Player(-1);
			if (!allSelectablePlayers.Contains(newPlayerButtonInScroll))
				allSelectablePlayers.Add(newPlayerButtonInScroll);

			playersList = new List<Player>();
			searchedPlayers = new List<Player>();
			visibleSelectablePlayers = new List<SelectablePlayer>();

			playerAvatars = new List<PlayerAvatar>();

			storedLatestPlayers = LoadLatestPlayersFile();
			// The latest list is walked from oldest to newest, and each ID is inserted at index 1,
			// so the newest ends up at index 1. Example: latest [7, 3] and group [3, 5, 7] give
			// [-1, 7, 3, 5].
			for(int i = storedLatestPlayers.Count-1; i >= 0; i--)
			{
				long latest = storedLatestPlayers[i];
				if(playerIDs.Contains(latest))
				{
					playerIDs.Remove(latest);
					playerIDs.Insert(1, latest);
				}
			}

			// Remove all deleted players
			for (int i = 0; i < allSelectablePlayers.Count; i++)
			{
				bool containsPlayer = playerIDs.Contains(allSelectablePlayers[i].PlayerData.playerID);

				if (!containsPlayer)
				{
					Destroy(allSelectablePlayers[i].gameObject);
					// i is stepped back after RemoveAt, so the tile that slid into this slot is
					// still checked.
					allSelectablePlayers.RemoveAt(i);
					i--;
				}
			}

			autoScroll = playersScroll.GetComponent<ScrollRectAutoScroll>();

			// Unsubscribing first keeps DeletePlayer attached only once when this method runs many
			// times.
			PlayerHandler.PlayerDeletedEvent -= DeletePlayer;
			PlayerHandler.PlayerDeletedEvent += DeletePlayer;

			if(GameSettings.onlineSettings.RequireLicenseCode && LicenseScreen.LicenseCodeSet() == false)
			{
				GiveLicenseCodeButton.SetActive(true);
			}

			ResolutionChange.Instance.AttachListener(ResolutionChanged, true);
			// The handle is kept so a later rebuild or a selection can stop this run.
			playerCreationCoroutine = StartCoroutine(CreatePlayers(forcePlayerPositionInList));
		}

		private void ShowPlayerManagerButton()
		{
			if (UserHandler.Instance.CurrentUser.HasPlayer())
			{
				playerManagerButton.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Create the player prefabs dynamically. The first icons are created and then system waits for the UI
		/// to update e.g. for layout to make sense. This is needed to make the screen as lightweight to load as possible.
		/// </summary>
		private IEnumerator CreatePlayers(bool forcePlayerPositionInList)
		{
			yield return null;
			yield return null;

			// The holder stays hidden until the first PlayersAdded call activates it.
			playersHolder.gameObject.SetActive(false);

			int initialPlayers = 1;
			int visiblePlayers = 3;

			// With more than one ID, PlayersAdded runs after each added tile and one frame is
			// yielded each time, spreading creation over frames. Position updates are forced only
			// for the first two tiles. Example: four players give counts 1 to 4, forcing at 1 and
			// 2.
			bool wait = playerIDs.Count > initialPlayers;
			int playersCount = 0;
			for (int i = 0; i < playerIDs.Count; i++)
			{
				var playerID = playerIDs[i];

				Player playerData = UserHandler.Instance.CurrentUser.GetPlayer(playerID);
				if (playerData != null)
				{
					AddToPlayersPanel(playerData, forcePlayerPositionInList);
					playersCount++;

					if (wait && playersCount >= initialPlayers)
					{
						PlayersAdded(playersCount < visiblePlayers);
						yield return null;
					}
				}
			}

			// With one ID or none, PlayersAdded runs once here instead, forcing a position update
			// when fewer than three tiles were added.
			if(!wait)
			{
				PlayersAdded(playersCount < visiblePlayers);
			}


			playerShowingStatus = PlayerShowingStatusType.loaded;
		}

		private void PlayersAdded(bool forcePositionUpdate)
		{
			if (PlayerAlreadySelected())
			{
				return;
			}

			// Reapplies an empty search term, which makes every tile active and refills
			// visibleSelectablePlayers before the tiles below are indexed.
			UpdateSearchTerm(null, false);

			if (highlightNewPlayer)
			{
				Transform ins = visibleSelectablePlayers[1].avatarHolder;
				GoKitLite.instance.scaleFrom(ins, 0.2f, new Vector3(0.001f, 0.001f, 0.001f), false)
					.setDelay(0.2f)
					.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

				GameObject instance = Instantiate(newPlayerParticles);
				Destroy(instance, 5f);
				highlightNewPlayer = false;
				// Two or fewer IDs means at most one player besides the -1 entry, so a tutorial
				// hint is attached to the tile at visible index 1.
				if (playerIDs.Count <= 2)
				{
					firstPlayerHint = AddTutorialHint((RectTransform)visibleSelectablePlayers[1].transform);
				}
			}

			playersHolder.gameObject.SetActive(true);
			UpdateScrollBarElementWidth();
			LayoutRebuilder.ForceRebuildLayoutImmediate(playersHolder);

			if (forcePositionUpdate)
			{
				Canvas.ForceUpdateCanvases();
				UpdateAvatarGraphics();
			}

			// Skip animations at start
			if (playersList.Count < 2)
			{
				autoScroll.SkipToTarget(1);
			}
		}

		bool PlayerAlreadySelected()
		{
			return selectedPlayerDataLoaded == PlayerDataLoadedState.loading || selectedPlayerDataLoaded == PlayerDataLoadedState.loaded;
		}

		void AddToPlayersPanel(Player playerData, bool forcePlayerPositionInList)
		{
			// Exceptions are logged and not rethrown, so one faulty profile does not stop
			// CreatePlayers from adding the rest.
			if (playerData == null)
			{
				return;
			}

			try
			{
				playerData.LoadLocalAvatarSettings();
				playersList.Add(playerData);
				AddPlayer(playerData, playersHolder, forcePlayerPositionInList);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}

		/// <summary>
		/// Add player to panel with gameplay data
		/// </summary>
		void AddPlayer(Player playerData, RectTransform parent, bool forcePlayerPositionInList)
		{
			SelectablePlayer player = null;
			Animator animator = null;
			// New tiles start their idle animation at a random time. A reused tile keeps its
			// current normalized time instead.
			float oldAnimTime = UnityEngine.Random.Range(0, 5f);

			// The loop runs over a copy because a matching tile is taken out of
			// allSelectablePlayers and put back at a new position. It counts and relabels tiles
			// with the same name, and it reuses the tile with the same ID. allSelectablePlayers[i]
			// equals fakeList[i] there because nothing was moved before the break.
			var fakeList = new List<SelectablePlayer>(allSelectablePlayers);
			int duplicates = 0;
			for (int i = 0; i < fakeList.Count; i++)
			{
				if (fakeList[i].PlayerData.playerName == playerData.playerName)
				{
					duplicates++;
					UpdatePlayerName(fakeList[i], true);
				}

				if (fakeList[i].PlayerData.playerID == playerData.playerID)
				{
					player = allSelectablePlayers[i];
					int updatedIndex = playerIDs.IndexOf(player.PlayerData.playerID);
					animator = fakeList[i].gameObject.GetComponentInChildrenRecursive<Animator>();
					animator.logWarnings = false;
					oldAnimTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
					allSelectablePlayers.Remove(player);

					// If the ID's position in playerIDs is past the holder's current children, the
					// tile goes last instead.
					if (updatedIndex < parent.childCount)
					{
						player.transform.SetSiblingIndex(updatedIndex);
						allSelectablePlayers.Insert(updatedIndex, player);
					}
					else
					{
						player.transform.SetAsLastSibling();
						allSelectablePlayers.Add(player);
					}

					break;
				}
			}

			animator = null;

			if (player == null)
			{
				player = Instantiate(playerPrefab);

				var avatar = avatarPrefab.InstantiateCustom(instance =>
				{
					PlayerAvatar pa = instance.GetComponent<PlayerAvatar>();
					pa.playerAvatarSettings = playerData.avatarSettings;
					player.playerAvatar = pa;
				});

				// When avatars are hidden in the selector, the avatar is still created but
				// deactivated, and a replacement object sits in the same holder.
				if (!GameSettings.uiSettings.showAvatarInPlayerSelector)
				{
					avatar.SetActive(false);
					GameObject replacement = Instantiate(avatarReplacementPrefab);
					replacement.name = "AvatarReplacement";
					replacement.transform.SetParent(player.avatarHolder, false);
					replacement.transform.localPosition = Vector3.zero;
				}
				avatar.name = "Avatar";
				avatar.transform.SetParent(player.avatarHolder, false);
				avatar.transform.localPosition = Vector3.zero;

				player.transform.SetParent(parent, false);
				player.avatarExpressions = avatar.GetComponent<QuateVia.avatar.AvatarExpressions>();
				player.playerSelector = this;

				// Without forcing, new tiles go to the end of the list in creation order.
				if (forcePlayerPositionInList)
				{
					int updatedIndex = playerIDs.IndexOf(playerData.playerID);

					if (updatedIndex < parent.childCount)
					{
						player.transform.SetSiblingIndex(updatedIndex);
						allSelectablePlayers.Insert(updatedIndex, player);
					}
					else
					{
						player.transform.SetAsLastSibling();
						allSelectablePlayers.Add(player);
					}
				}
				else
				{
					allSelectablePlayers.Add(player);
				}
			}

			// Fill player selector with data
			GameObject instance1 = player.gameObject;
			playerAvatars.Add(player.playerAvatar);
			instance1.ChangeLayerRecursively(parent.gameObject.layer);

			string totalName = playerData.playerName;
			player.name = totalName;
			player.PlayerData = playerData;

			bool playerDuplicate = duplicates > 0;

			// Only one tile with the same name is needed for the ID suffix to be shown on this
			// one.
			UpdatePlayerName(player, playerDuplicate);

			animator = instance1.GetComponentInChildrenRecursive<Animator>();
			animator.logWarnings = false;
			animator.Play("Idle", 0, oldAnimTime);
			UpdateAvatarScale(player);
			
			player.EnableAnimation(true);

			if (playerData.progressOverview == null)
			{
				// The progress overview is loaded from local storage only when it is missing.
				playerData.LoadLocalProgressOverview(true);
			}
			// The thumbnail is rendered two frames later, and only if the player's thumbnail needs
			// updating.
			StartCoroutine(UpdateThumbnailRoutine(playerData, player.playerAvatar));
		}

		void UpdatePlayerName(SelectablePlayer player, bool duplicate)
		{
			Player playerData = player.PlayerData;
			
			// Uses the research code, or the player ID when the code is empty, as the suffix that
			// tells apart tiles with the same name.
			string researcherCode = !string.IsNullOrEmpty(player.PlayerData.ResearchCode) ? player.PlayerData.ResearchCode : player.PlayerData.playerID.ToString();

			string firstAndLast = duplicate && GameSettings.uiSettings.showIdInPlayerSelectorIfSameNames ? playerData.playerName + " (" + researcherCode + ")" : playerData.playerName;
			player.name = firstAndLast;

			// An empty name shows <UNKNOWN>. Labels longer than 20 characters go through
			// SplitName.
			if (string.IsNullOrEmpty(firstAndLast))
			{
				Debug.LogError("No player name for " + playerData.playerID + " - this is likely because player IDs have been fetched from the server but profiles haven't.");
				firstAndLast = "<UNKNOWN>";
			}
			else if (firstAndLast.Length > MAX_TEXTLINE_CHARS)
			{
				firstAndLast = SplitName(firstAndLast);
			}
			player.playerName.text = firstAndLast;
		}

		/// <summary>
		/// Moves the ID to the front and keeps at most the 100 newest before saving. Example: [5,
		/// 9, 2] with 9 chosen becomes [9, 5, 2]. PlayerSelected calls this from a thread-pool
		/// thread.
		/// </summary>
		public void SetLatestPlayer(long playerID)
		{
			if (storedLatestPlayers.Contains(playerID))
			{
				storedLatestPlayers.Remove(playerID);
			}
			storedLatestPlayers.Insert(0, playerID);

			const int storedCount = 100;
			if (storedLatestPlayers.Count > storedCount)
			{
				storedLatestPlayers.RemoveRange(storedCount, storedLatestPlayers.Count - storedCount);
			}

			SaveLatestPlayersFile(storedLatestPlayers);
		}


		internal static List<long> LoadLatestPlayersFile()
		{
			FileInfo fi = DataStorage.Instance.GetUserGameFile(UserHandler.Instance.CurrentUser.UserID, latestPlayersFileName);
			if (fi.Exists)
			{
				try
				{
					// A file that fails to load is deleted and an empty list returned, so a
					// damaged file only costs the recent ordering.
					return GraphoSerializer.DeserializeBinaryFileAuto<List<long>>(fi);
				}
				catch
				{
					fi.Delete();
					return new List<long>();
				}
			}
			else
			{
				return new List<long>();
			}
		}

		internal static void SaveLatestPlayersFile(List<long> latestPlayers)
		{
			FileInfo fi = DataStorage.Instance.GetUserGameFile(UserHandler.Instance.CurrentUser.UserID, latestPlayersFileName);
			// An empty list deletes the file instead of writing it.
			if (latestPlayers.Count > 0)
			{
				GraphoSerializer.SerializeToBinaryFileAuto(latestPlayers, fi, FileFlags.None);
			}
			else
			{
				fi.Delete();
			}
		}

		private bool ShouldSearchFieldBeActive()
		{
			// The count includes the -1 entry, so the field appears once there are five real
			// players or more.
			return playerIDs.Count > 5;
		}

		const int MAX_TEXTLINE_CHARS = 20;
		/// <summary>
		/// Shared static buffer for SplitName, emptied at the start and end of each call.
		/// </summary>
		private static readonly StringBuilder splitBuf = new StringBuilder();

		/// <summary>
		/// Split the string in a way that each display line is no longer than MAX_TEXTLINE_CHARS
		/// </summary>
		/// <param name="name">The full name</param>
		/// <returns>Character line break separated version of the name.</returns>
		private static string SplitName(string name)
		{
			StringBuilder sb = splitBuf;
			sb.Length = 0;
			sb.Append(name);
			// Counts characters since the last line break or inserted space. It decides where line
			// breaks are added at each newline or at the end of the text.
			int currentCount = 0;

			for (int i = 0; i < sb.Length; i++)
			{
				bool splitCompleted = i >= sb.Length - 1;
				currentCount++;
				char character = sb[i];

				if (character == '\n' || splitCompleted)
				{
					if (currentCount > MAX_TEXTLINE_CHARS)
					{						
						// Example: a 25-character line ending the text gives i 24 and count 25, so
						// one break is needed, the segment length is 12 and a newline is inserted
						// at index 12. That leaves 12 characters, then 13.
						int overShotAmount = ((currentCount - 1) / MAX_TEXTLINE_CHARS);
						int temp = i - currentCount;
						int skipChars = currentCount / (overShotAmount + 1);
						for (int j = 0; j < overShotAmount; j++)
						{
							sb.Insert(temp + ((j+1) * skipChars) + (j + 1), '\n');
						}
					}
					currentCount = 0;
				}					
				else if (currentCount >= (MAX_TEXTLINE_CHARS / 4) && character != ' ' && character != '\n')
				{
					// After at least five characters on the line, an underscore becomes a space
					// and starts a new count.
					if (character == '_')
					{
						sb[i] = ' ';
						currentCount = 0;
					}
					else if (!splitCompleted)
					{
						char nextCharacter = sb[i + 1];
						// No space is added when the next character already separates the text.
						if (nextCharacter == '\n' || nextCharacter == ' ' || nextCharacter == '_')
						{
							continue;
						}
						bool ourLetter = char.IsLetter(character);
						bool nextLetter = char.IsLetter(nextCharacter);
						//Code was being added to "xxx)" strings in a way that made the text
						//hard to read. This avoids the problem quite hackishly by checking
						//if we're breaking in the middle of a character type, and the second
						// character is not a whitespace. We also add break only at 4x constant
						if (ourLetter != nextLetter)
						{
							sb.Insert(i + 1, ' ');
							i+=2;
							currentCount = 0;
						}
					}
				}
			}

			string result = sb.ToString();
			sb.Length = 0;
			return result;
		}

		/// <summary>
		/// Tutorial hint attached to the first player's tile. PlayerSelected hides it.
		/// </summary>
		GameObject firstPlayerHint = null;

		public int UpdateSearchTerm(string searchTerm, bool resetView)
		{
			// A null or empty term shows every tile. The return value is the number of visible
			// tiles.
			searchUpdated = searchTerm != null && searchTerm.Length > 0;

			searchedPlayers.Clear();
			if (searchUpdated)
				SearchPlayers(playersList, searchTerm);

			return UpdateVisibility(resetView);
		}

		private void SearchPlayers(List<Player> list, string searchTerm)
		{
			for (int i = 0; i < list.Count; i++)
			{
				Player playerData = list[i];
				string playerFullName = playerData.playerName.ToUpperInvariant();
				// Matching is a case-blind substring test: both sides are upper-cased, so 'ann'
				// matches any name containing 'ANN'.
				string search = searchTerm.ToUpperInvariant();
				if (playerFullName.Contains(search))
				{
					searchedPlayers.Add(playerData);
				}
			}
		}

		int UpdateVisibility(bool resetView)
		{
			visibleSelectablePlayers.Clear();

			if (resetView)
			{
				// Resetting the view scrolls the row back to its start.
				playersScroll.horizontalNormalizedPosition = 0;
			}

			if (searchUpdated)
			{
				for (int i = 0; i < allSelectablePlayers.Count; i++)
				{
					SelectablePlayer SP = allSelectablePlayers[i];
					GameObject playerGO = SP.gameObject;
					Player playerData = SP.PlayerData;

					playerGO.SetActive(searchedPlayers.Contains(playerData));

					if (playerGO.activeSelf)
					{
						visibleSelectablePlayers.Add(allSelectablePlayers[i]);
					}
				}
			}
			else
			{
				for (int i = 0; i < allSelectablePlayers.Count; i++)
				{
					GameObject playerGO = allSelectablePlayers[i].gameObject;
					playerGO.SetActive(true);
					visibleSelectablePlayers.Add(allSelectablePlayers[i]);
				}

			}

			// With one tile or none, scrolling and auto scroll are turned off and the row is put
			// back at its start.
			playersScroll.enabled = visibleSelectablePlayers.Count > 1;
			autoScroll.enabled = visibleSelectablePlayers.Count > 1;
			if (!autoScroll.enabled)
			{
				playersScroll.horizontalNormalizedPosition = 0;
			}

			return visibleSelectablePlayers.Count;
		}

		internal void PlayerClicked(SelectablePlayer selectablePlayer)
		{
			// A click selects a tile only when the scroll has stopped and that tile is the centred
			// one. A click on any other tile scrolls it to the centre first, so an off-centre tile
			// takes two clicks.
			if (autoScroll.Stopped && visibleSelectablePlayers.IndexOf(selectablePlayer) == autoScroll.GetCenterIndex())
			{
				PlayerSelected(selectablePlayer, false);
			}
			else
			{
				autoScroll.ScrollToTarget(visibleSelectablePlayers.IndexOf(selectablePlayer));
			}
		}

		internal void PlayerSelected(SelectablePlayer selectedPlayer, bool codeOK)
		{
			// Tile creation is stopped so no tiles are added behind the selection.
			StopCoroutine(playerCreationCoroutine);

			// The new-player tile opens player creation and returns before any selection state
			// changes.
			if (selectedPlayer == newPlayerButtonInScroll)
			{
				SoundEngine.Instance.PlayClickEffect();
				NewPlayerButton.OpenNewPlayerCreation();
				return;
			}

			// A server data version above 3 is refused here. The same check runs again after the
			// server load.
			if (selectedPlayer.PlayerData.CurrentKnownServerDataVersion > 3)
			{
				MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerProfileIsTooNew", "GraphoUnity"), null);
				return;
			}

			// With a passcode and codeOK false, a PIN dialog opens and this method returns. A
			// matching code calls back in with codeOK true, which skips this branch. An empty
			// entry does nothing.
			if (codeOK == false && !string.IsNullOrEmpty(selectedPlayer.PlayerData.passCode))
			{
				string passCode = selectedPlayer.PlayerData.passCode;
				PINType pinType = PINBaseMenu.GetPINTypeForPassCode(passCode);
				string passCodeDialogPrefab = PINBaseMenu.GetMenuPrefabForPINType(pinType);
				MenuManager.Instance.SwitchMenu(passCodeDialogPrefab, (go) =>
				{
					PINBaseMenu pinMenu = go.GetComponent<PINBaseMenu>();
					pinMenu.Init(selectedPlayer.PlayerData.createdTimeStamp.Ticks, Language.Get("supplyPIN"));
					pinMenu.dialogPurpose = PINBaseMenu.DialogPurpose.VerifyPassCode;
					pinMenu.PassCodeToVerify = passCode;
					pinMenu.codeAppliedListener = (code) =>
					{
						if (!string.IsNullOrEmpty(code))
						{
							if (passCode.Equals(code))
							{
								PlayerSelected(selectedPlayer, true);
							}
							else
							{
								MenuManager.Instance.ShowErrorDialog(Language.Get("wrongPINTitle"), Language.Get("wrongPIN"), null);
							}
						}
					};
				});
				return;

			}

			// From here the selection is committed. The tile's button and this component are
			// disabled, so further clicks, Update and LateUpdate stop.
			selectedPlayer.enabled = false;
			selectedPlayer.GetComponent<Button>().enabled = false;
			//Hide search field, as that's not needed time moving to the active area.
			searchField.SetActive(false);
			if (playerGroupPanel != null)
			{
				playerGroupPanel.SetActive(false);
			}
			loggedUserPanel.SetActive(false);
			GameObject buttonSet = GameObject.Find("ButtonsPanel");
			// Child 0 of the buttons panel stays visible. All later children are hidden.
			for (int i = 1; i < buttonSet.transform.childCount; i++)
			{
				buttonSet.transform.GetChild(i).gameObject.SetActive(false);
			}

			enabled = false;
			PlayerAvatar.restoreScalerEffect = true;

			SoundEngine.Instance.PlayClickEffect();
			long selectedPlayerID = selectedPlayer.PlayerData.playerID;

			PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer(selectedPlayerID);
			HeadPhoneReminder.newPlayerSelected = true;

			// Setting loading makes PlayerAlreadySelected true, which blocks list rebuilds from
			// late server replies.
			selectedPlayerDataLoaded = PlayerDataLoadedState.loading;
			loadingIcon.SetActive(true);

			serverAnimation.Status = UserHandler.Instance.CurrentUser.isLocal ? ServerAnimation.AnimStatus.Local : ServerAnimation.AnimStatus.Downloading;

			//Load game state from server.
			System.Threading.ThreadPool.QueueUserWorkItem((a) =>
			{
				SetLatestPlayer(selectedPlayerID);
				if (UserHandler.Instance.CurrentUser.isLocal)
				{
					PlayerHandler.CurrentPlayer.LoadLocalData();
					selectedPlayerDataLoaded = PlayerDataLoadedState.loaded;
				}
				else
				{
					//We need to wait until the player has finished uploading any data it has. Or, until we fail
					//to send data because the server connection is having problems. Or, we timeout.
					//One case is if the local data gets overwritten with the server profile when the player is acquired
					//Another case is if the player switches the UI language before starting the game, causing English
					//to be uploaded first, and then followed up with Finnish.
					while (MustWaitForPlayerLoad())
					{
						// Polls every 100 ms until MustWaitForPlayerLoad turns false.
						Thread.Sleep(100);
					}

						
					//Reload local data incase it has been changed on the server end. Based on timestamps.
					PlayerHandler.CurrentPlayer = PlayerHandler.LoadPlayer(selectedPlayerID);

					PlayerHandler.LoadGameStateFromServer(PlayerHandler.CurrentPlayer, null, (succeeded) =>
					{
						Loom.QueueOnMainThread(() =>
						{
							if (loadingIcon != null)
							{
								loadingIcon.SetActive(false);
							}
						});

						// The version check runs before success is looked at, so a too-new profile
						// fails even when the load succeeded, and the dialog restarts the
						// selector.
						if (PlayerHandler.CurrentPlayer.CurrentKnownServerDataVersion > 3)
						{
							Debug.Log("Player data is newer than we can handle");
							selectedPlayerDataLoaded = PlayerDataLoadedState.failed;
							Loom.QueueOnMainThread(() =>
							{
								MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerProfileIsTooNew", "GraphoUnity"),
									() => StartPlayerSelector());
							});
							return;
						}
						if (succeeded)
						{
							// Make sure there's no funny business with timestamps, we really want to see we got the data that is promised
							if (!PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp.IsUnixZeroOrLess()
								&& PlayerHandler.CurrentPlayer.ServerGraphoPoints > PlayerHandler.CurrentPlayer.LocalGraphoPoints
								&& PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp > PlayerHandler.CurrentPlayer.LoadedServerDataTimeStamp)
							{
								// Latest timestamp is supposedly at ContextItem but we didn't get it, this shouldn't happen, because we're supposed to use the server version according to the load result
								Debug.LogWarning("Loaded timestamp is " + PlayerHandler.CurrentPlayer.LoadedServerDataTimeStamp + " but we know the server already has " + PlayerHandler.CurrentPlayer.CurrentKnownServerDataTimeStamp);
								// Reached only when the server timestamp is set, the server holds
								// more points than local data and the loaded timestamp is older
								// than the one known for the server.
								PlayerLoadFailed();
							}
							else
							{
								selectedPlayerDataLoaded = PlayerDataLoadedState.loaded;
							}
						}
						else
						{
							Debug.LogWarning("Player load failed from server");
							PlayerLoadFailed();
						}
					});

				}
			});

			// Runs on the main thread right away, with the player loaded above, while the worker
			// may still be loading.
			ErrorLog.LogWithoutConsole("Selected player " + PlayerHandler.CurrentPlayer.playerName + " " + PlayerHandler.CurrentPlayer.playerID);

			// The visual steps are wrapped so a missing component cannot stop ModuleEndRoutine
			// from starting below.
			try
			{
				PlayerAvatar avatar = selectedPlayer.GetComponentInChildren<PlayerAvatar>();
				GoKitLite.instance.scaleTo(selectedPlayer.transform, 0.5f, new Vector3(1.8f, 1.8f, 1.8f)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
				if(avatar != null)
				{
					QuateVia.avatar.AvatarExpressions expr = avatar.gameObject.AddOrGetComponent<QuateVia.avatar.AvatarExpressions>();
					expr.Happiness = 1f;
					expr.enabled = false;

					avatar.GetComponent<QuateVia.avatar.EyeFollower>().enabled = false;
					Animator anim = avatar.ModelInstance.GetComponent<Animator>();
					anim.ResetTrigger("Chosen");
					anim.SetTrigger("Chosen");
				}

				SoundEngine.Instance.Play(chosenSound, 1f, 1f);

				HideAllButSelectedPlayer(selectedPlayer);
				if (background != null)
				{
					// Darken background
					GoKitLite.instance.colorTo(background.transform, 0.4f, new Color(0.1f, 0.1f, 0.1f), "_Color")
						.setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
				}

				spotlightSprite.SetActive(false);
				RectTransform rt = selectedPlayer.playerName.rectTransform;
				// The name label moves to the players canvas, keeping its world position, and is
				// then pinned to the canvas's top centre, so it stays visible after the holder is
				// hidden.
				rt.SetParent(playersCanvas.transform, true);
				rt.pivot = new Vector2(0.5f, 1.0f);
				rt.anchorMin = new Vector2(0.5f, 1.0f);
				rt.anchorMax = new Vector2(0.5f, 1.0f);
				rt.anchoredPosition = new Vector2(0, 0);

				playerSelectedParticles.SetActive(true);
				if(firstPlayerHint != null)
				{
					firstPlayerHint.SetActive(false);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			//End module after animation has played
			StartCoroutine(ModuleEndRoutine());	
		}

		public bool MustWaitForPlayerLoad()
		{
			// The selection waits while the chosen player's data is being uploaded or the list is
			// still Loading. That wait holds only while the internet is reachable and profile
			// loading has not failed, so losing the connection ends it.
			bool mustWait =  ((PlayerHandler.CurrentPlayer != null && sendingPlayerDataNow && playersWithDataToSend.Contains(PlayerHandler.CurrentPlayer)) 
				|| loadingStatus == LoadingStatus.Loading) 
				&& CheckConnection.InternetReachable && UnableToLoadPlayerProfilesFromServer == false;
			
			return mustWait;
		}

		private void PlayerLoadFailed()
		{
			// Besides PlayerSelected, this is the only place that sets the failed state, which
			// makes ModuleEndRoutine stop without starting the level selector. The dialog's close
			// action restarts the selector.
			selectedPlayerDataLoaded = PlayerDataLoadedState.failed;
			Loom.QueueOnMainThread(() =>
			{
				MenuManager.Instance.ShowErrorDialog(null, Language.Get("playerLoadFailed", "Servers"), () => StartPlayerSelector());
			});
		}

		public void HideAllButSelectedPlayer(SelectablePlayer selectedPlayer)
		{
			// The chosen tile is moved to the canvas, keeping its world position, so hiding the
			// holder on the next line leaves it on screen.
			selectedPlayer.transform.SetParent(playersCanvas.transform, true);
			playersHolder.gameObject.SetActive(false);
		}
		
		private IEnumerator ModuleEndRoutine()
		{
			// Waits at least one second for the animation, then polls every 0.1 s while loading,
			// then every frame while the game is paused. A failed load ends the routine here and
			// leaves the error dialog to restart the selector.
			yield return new WaitForSeconds(1f);
			if (selectedPlayerDataLoaded == PlayerDataLoadedState.loading)
			{
				WaitForSeconds wait = new WaitForSeconds(0.1f);
				while (selectedPlayerDataLoaded == PlayerDataLoadedState.loading)
				{
					yield return wait;
				}
			}

			yield return null;

			while(Game.Paused)
			{
				yield return null;
			}

			if (selectedPlayerDataLoaded == PlayerDataLoadedState.loaded)
			{
				// The level selector starts only when PrepareImmigrantContent returns false.
				if (!BaseLevelSelector.PrepareImmigrantContent(PlayerHandler.CurrentPlayer))
				{
					BaseLevelSelector.StartLevelSelector();
				}
			}
		}

		#region Exit handling
		bool isExitingGame = false;

		/// <summary>
		/// Always reports the exit as handled. It exits at once, or runs DelayedExit when profiles
		/// must be exported or server work remains.
		/// </summary>
		public override bool ExitModule()
		{
			isExitingGame = true;

			if (GameSettings.researchSettings.automaticProfileExport || ServerProcessing())
			{
				Debug.Log("Delayed exit due to server still processing");
				StartCoroutine(DelayedExit());
			}
			else
			{
				GameModule.DisableGUIButtons();
				Ekapeli.ExitGame();
			}

			return true;
		}

		private bool ServerProcessing()
		{
			// True only for an online user with servers on, while any server instance is
			// processing or a queue still has players and its last send did not fail. Example: two
			// queued players with UnableToSendPlayerDataToServer true do not hold the exit.
			bool processing = (GameSettings.onlineSettings.useServers && UserHandler.Instance.CurrentUser.isLocal == false && (AuthServer.InstanceProcessing || GameServer.InstanceProcessing || LogServer.InstanceProcessing || playersWithDataToSend.Count > 0 && UnableToSendPlayerDataToServer == false || playersWithLogsToSend.Count > 0 && UnableToSendLogDataToServer == false));
			return processing;
		}

		private IEnumerator DelayedExit()
		{
			// This means we've come out of "other" module instance
			MenuManager.Instance.BackToPreviousMenu();

			// Input and this component's updates are turned off so nothing new can be selected
			// while waiting.
			GameModule.DisableGUIButtons();
			GInput.inputEnabled = false;
			enabled = false;

			Transform scrollPanel = playersCanvas.transform.Find("ScrollPanel");
			scrollPanel.gameObject.SetActive(false);
			if (spotlightSprite != null)
			{
				spotlightSprite.SetActive(false);
			}

			if (exitInfoText != null)
			{
				exitInfoText.SetActive(true);
			}

			if (GameSettings.researchSettings.automaticProfileExport)
			{
				ProgressDialogUI.ShowProgressDialog("Exporting profiles...", true, false);

				// Two frames are yielded so the progress dialog is drawn before the export runs.
				yield return null;
				yield return null;

				ProfileExporter.ExportProfiles(true);

				yield return null;

				ProgressDialogUI.CloseProgressDialog();
			}

			if (ServerProcessing())
			{
				ProgressDialogUI.ShowProgressDialog(Language.Get("synchronizing_data", "Servers"), true, false);

				yield return null;
				yield return null;
			}

			// Checks every frame until ServerProcessing is false, then closes the dialog and
			// exits.
			while (ServerProcessing())
			{
				yield return null;
			}

			ProgressDialogUI.CloseProgressDialog();

			Ekapeli.ExitGame();
		}
		#endregion

		#region Avatar

		// Loads player's unique avatar and creates thumbnail screenshot of it
		private IEnumerator UpdateThumbnailRoutine(Player playerData, PlayerAvatar playerAvatar)
		{
			// Two frames pass after the tile is built before the thumbnail is captured.
			yield return null;
			yield return null;
			UpdateThumbnail(playerData, playerAvatar);
		}

		/// <summary>
		/// Renders the avatar with the thumbnail camera into a 128×128 render texture, copies it
		/// into a Texture2D and saves it. Errors are logged and no thumbnail is saved.
		/// </summary>
		private void UpdateThumbnail(Player playerData, PlayerAvatar avatar)
		{
			try
			{
				if (playerData.ThumbnailNeedsUpdating && avatar != null)
				{
					thumbNailCamera.gameObject.SetActive(true);

					Transform p = avatar.transform.parent;
					// The avatar is unparented for the render and put back under its first parent
					// afterwards, keeping world positions both ways.
					avatar.transform.SetParent(null, true);
					if (GameSettings.uiSettings.showAvatarInPlayerSelector)
					{
						avatar.gameObject.SetActive(true);
					}

					RenderTextureFormat format = RenderTextureFormat.ARGB32;
					if (!SystemInfo.SupportsRenderTextureFormat(format))
					{
						Debug.LogError("Device does not support render texture format " + format + "!");
					}

					RenderTexture rt = new RenderTexture(128, 128, 32, format);
					RenderTexture.active = rt;

					thumbNailCamera.targetTexture = rt;
					Texture2D pic = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);

					Bounds bounds = avatar.GetBounds();

					// The camera sits 5 units in front of the centre of the avatar's bounds, along
					// -Z.
					thumbNailCamera.transform.position = bounds.center - Vector3.forward * 5;

					var extentsX = bounds.extents.x;
					var extentsY = bounds.extents.y;
					// Orthographic size is half the view height, so it fits the larger extent. A
					// tall avatar uses the Y extent, and a wide one divides the X extent by the
					// aspect. Example: extents 2 by 1 with aspect 1 give size 2.
					if (extentsY >= extentsX)
					{
						thumbNailCamera.orthographicSize = extentsY;
					}
					else
					{
						thumbNailCamera.orthographicSize = extentsX / thumbNailCamera.aspect;
					}

					thumbNailCamera.Render();

					RenderTexture.active = rt;
					// ReadPixels copies from the active render texture, so rt is made active again
					// right before it.
					pic.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);

					pic.Apply();

					// Target and active texture are cleared before rt is destroyed.
					thumbNailCamera.targetTexture = null;
					RenderTexture.active = null;

					Destroy(rt);

					avatar.transform.SetParent(p, true);

					thumbNailCamera.gameObject.SetActive(false);

					playerData.SaveThumbnail(pic);

				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		#endregion

		public void OpenMenu()
		{
			MenuManager.Instance.SwitchMenu("Exit Menu", null);
		}

		public void PlayerGroupChanged(long groupID)
		{
			ShowCurrentPlayerGroupPlayers(true);
		}


		private void Update()
		{
			// Every frame sets the server animation and loading icon and moves both upload queues
			// on. Uploading wins over Downloading while game data is queued.
			bool showLoadingIcon = playerShowingStatus == PlayerShowingStatusType.loading;

			ServerAnimation.AnimStatus status = ServerAnimation.AnimStatus.Local;
			if (GameSettings.onlineSettings.useServers && !UserHandler.Instance.CurrentUser.isLocal)
			{
				bool processingNow = ServerProcessing();

				showLoadingIcon |= processingNow;

				if (processingNow)
				{
					status = ServerAnimation.AnimStatus.Downloading;
				}
				if (playersWithDataToSend.Count > 0)
				{
					status = ServerAnimation.AnimStatus.Uploading;
				}
				
			}
			serverAnimation.Status = status;
			loadingIcon.SetActive(showLoadingIcon);
			SendPendingPlayerData();
		}

		private void LateUpdate()
		{
			// Runs after Update and the scroll movement, so spotlight and tile scales use this
			// frame's positions.
			UpdateSpotlight();
			UpdateAvatarGraphics();
		}


		void UpdateScrollBarElementWidth()
		{
			// Uses the first child's preferred width to set the layout group's automatic padding.
			if (playersHolder.childCount > 0)
			{
				HorizontalLayoutGroup hlg = playersHolder.GetComponent<HorizontalLayoutGroup>();
				playerElementWidth = playersHolder.GetChild(0).GetComponent<LayoutElement>().preferredWidth;
				hlg.SetAutoPadding(playerElementWidth);
			}
		}

		/// <summary>
		/// Preferred width of one tile, taken from the holder's first child.
		/// </summary>
		float playerElementWidth = 0;

		void UpdateSpotlight()
		{
			if (visibleSelectablePlayers != null && autoScroll != null)
			{
				// The spotlight shows only while the scroll has stopped and at least one tile is
				// visible.
				spotlightSprite.SetActive(visibleSelectablePlayers.Count > 0 && autoScroll.Stopped);
			}
		}

		void UpdateAvatarGraphics()
		{
			if (visibleSelectablePlayers != null)
			{
				if (visibleSelectablePlayers.Count > 5)
				{
				//If there are few profiles at all in the scroller, garbage collection is triggered too often if
				//these checks are not performed. Also does not update scales properly.

					float leftPlayerX = (visibleSelectablePlayers[0].rectTrans.position.x / (playersCamera.orthographicSize * playersCamera.aspect) + 1) * 0.5f;
					float rightPlayerX = (visibleSelectablePlayers[1].rectTrans.position.x / (playersCamera.orthographicSize * playersCamera.aspect) + 1) * 0.5f;

					float playerWidth = rightPlayerX - leftPlayerX;

					// Positions map world X across the players camera to 0 at the left edge and 1
					// at the right. Example: tiles 0 and 1 at 0.2 and 0.4 give width 0.2, so tiles
					// 0 to 4 stay shown. Scrolled so that tile 0 is at -0.6, tiles 3 to 8 are
					// shown. Tiles outside that range are hidden and stop animating.
					int visibleMin = Mathf.Max(0, Mathf.FloorToInt(-leftPlayerX / playerWidth));
					int visibleMax = Mathf.Min(visibleSelectablePlayers.Count, Mathf.CeilToInt((1f - leftPlayerX) / playerWidth));

					for (int i = 0; i < visibleSelectablePlayers.Count; i++)
					{
						var player = visibleSelectablePlayers[i];
						if (i >= visibleMin && i <= visibleMax)
						{
							player.setVisible(true);
							UpdateAvatarScale(player);
						}
						else
						{
							player.EnableAnimation(false);
							//Optimize the sub components away.
							player.setVisible(false);
						}
					}
				}
				else
				{
					// Five visible tiles or fewer are always shown and scaled.
					for (int i = 0; i < visibleSelectablePlayers.Count; i++)
					{
						var player = visibleSelectablePlayers[i];
						player.setVisible(true);
						UpdateAvatarScale(player);
					}
				}
			}
		}

		void UpdateAvatarScale(SelectablePlayer player)
		{
			//Actually this feels to be more X based. 
			float xOffset = 1f - Mathf.Abs(player.rectTrans.position.x) / (playersCamera.orthographicSize * playersCamera.aspect);
			if (xOffset > 0.9f)
			{
				player.EnableAnimation(true);
			}
			else
			{
				player.EnableAnimation(false);
			}

			// xOffset is 1 at the centre and 0 at either edge, and animation runs only above 0.9.
			// SmoothStep clamps the offset, so a tile halfway to the edge, with xOffset 0.5, gets
			// scale 0.9 with the default 0.7 to 1.1. Happiness follows xOffset.
			float normalizedSize = Mathf.SmoothStep(minMaxSize.x, minMaxSize.y, xOffset);

			Vector3 scale = new Vector3(normalizedSize, normalizedSize, normalizedSize);
			player.rectTrans.localScale = scale;

			if (player.avatarExpressions != null)
			{
				player.avatarExpressions.Happiness = xOffset;
			}
		}

		/// <summary>
		/// Returns the visible tile with the smallest absolute world X, or null with index -1 when
		/// no tile is visible.
		/// </summary>
		SelectablePlayer FindPlayerClosestToCenter(out int visibleIndex)
		{
			SelectablePlayer player = null;
			float cameraPos = float.MaxValue;
			visibleIndex = -1;

			for (int i = 0; i < visibleSelectablePlayers.Count; i++)
			{
				SelectablePlayer p = visibleSelectablePlayers[i];
				float dist = Mathf.Abs(p.transform.position.x);

				if (dist < cameraPos)
				{
					cameraPos = dist;
					player = p;
					visibleIndex = i;
				}
			}
			return player;
		}

		private void SendPendingPlayerData()
		{
			SendPendingGameData();
			SendPendingLogData();
		}


		private void SendPendingGameData()
		{
			// Sends one player at a time from the queue head, and the head stays queued until
			// PlayerDataSentCallback removes it. The shared failure count is compared with
			// MAX_TEXTLINE_CHARS, so sending pauses after 20 consecutive failures.
			if (playersWithDataToSend.Count > 0 && playerDataSendFailedCount < MAX_TEXTLINE_CHARS)
			{
				// Regained reachability clears the backoff, so sending resumes at once after
				// reconnecting.
				if (CheckConnection.InternetReachable && !internetReachableLastTime)
				{
					waitSecondsBeforeSendingMore = 0;
				}

				internetReachableLastTime = CheckConnection.InternetReachable;

				if (waitSecondsBeforeSendingMore <= 0)
				{
					if (!sendingPlayerDataNow)
					{
						if (AuthServer.ConnectionAvailable && GameServer.ConnectionAvailable)
						{
							try
							{
								Player nextPlayer = playersWithDataToSend[0];

								//Reload from local data to have the latest local storage version, in case the player has progressed since the
								//player was queued to the send
								nextPlayer.LoadLocalData();

								Debug.Log("Sending player data for " + nextPlayer.playerName);
								PlayerHandler.SendPlayerData(nextPlayer, false, PlayerDataSentCallback);
								sendingPlayerDataNow = true;
							}
							catch (Exception e)
							{
								Debug.LogError(e);
								// If starting the send throws, the player is dropped from the
								// queue so the rest can still be sent.
								playersWithDataToSend.RemoveAt(0);
								sendingPlayerDataNow = false;
							}
						}
						else
						{
							// While the servers are unavailable this flag is set, so
							// ServerProcessing stops counting this queue and the exit is not held.
							UnableToSendPlayerDataToServer = true;
						}
					}
				}
				else
				{
					// The backoff counts down in unscaled time, so a changed time scale does not
					// alter it.
					waitSecondsBeforeSendingMore -= Time.unscaledDeltaTime;
				}
			}
			else
			{
				UnableToSendPlayerDataToServer = false;
			}
		}

		private void SendPendingLogData()
		{
			// Same pattern as game data, but through the log server. It shares the backoff timer
			// and failure count with game data.
			if (playersWithLogsToSend.Count > 0 && playerDataSendFailedCount < MAX_TEXTLINE_CHARS)
			{
				if (CheckConnection.InternetReachable && !internetReachableLastTime)
				{
					waitSecondsBeforeSendingMore = 0;
				}

				internetReachableLastTime = CheckConnection.InternetReachable;

				if (waitSecondsBeforeSendingMore <= 0)
				{
					if (!sendingLogDataNow)
					{
						if (LogServer.ConnectionAvailable)
						{
							try
							{
								Player nextPlayer = playersWithLogsToSend[0];
								Debug.Log("Sending log data for " + nextPlayer.playerName);

								LogServer.Instance.QueueNetworkCall(() =>
								{
									try
									{
										LogServer.Instance.SendLogs(UserHandler.Instance.CurrentUser, nextPlayer, (result, user, player) =>
										{
											if(result != GraphoStatusCode.OK)
											{
												serverErrorText = result.ToString();
											}
										}, true);
										// LogDataSentCallback runs as soon as SendLogs returns,
										// inside the queued call, and again if it throws. It
										// judges success only by whether unsynched logs remain.
										LogDataSentCallback(nextPlayer);
									}
									catch(Exception e)
									{
										Debug.LogException(e);
										LogDataSentCallback(nextPlayer);
									}
								}, 10);
								sendingLogDataNow = true;
							}
							catch (Exception e)
							{
								Debug.LogError(e);
								playersWithLogsToSend.RemoveAt(0);
								sendingLogDataNow = false;
							}
						}
						else
						{
							UnableToSendLogDataToServer = true;
						}
					}
				}
				else
				{
					waitSecondsBeforeSendingMore -= Time.unscaledDeltaTime;
				}
			}
			else
			{
				UnableToSendLogDataToServer = false;
			}
		}

		/// <summary>
		/// Called when a player data send has finished.
		/// Removes the player from the pending upload queue
		/// once no unsynched data remains, otherwise delays
		/// the next attempt.
		/// </summary>
		public void PlayerDataSentCallback(Player player)
		{
			// Read-only players are removed as if sent.
			if(!player.HasUnsynchedGameData() || player.readOnly == true)
			{
				Debug.Log(player.playerName + " data successfully sent to server");
				playersWithDataToSend.Remove(player);
				UnableToSendPlayerDataToServer = false;
				playerDataSendFailedCount = 0;
			}
			else
			{
				UnableToSendPlayerDataToServer = true;
				// The backoff is 2 seconds plus the failure count squared: 2, 3, 6 and 11 seconds
				// for the first four failures.
				waitSecondsBeforeSendingMore = 2 + playerDataSendFailedCount * playerDataSendFailedCount;
				playerDataSendFailedCount++;

				// Only the first error text is kept. Later failures do not replace it.
				if(serverErrorText == null)
				{
					serverErrorText = Language.Get("notAllPlayerDataSent", "Servers");
				}
			}
			sendingPlayerDataNow = false;
		}

		/// <summary>
		/// Called when a log data send has finished.
		/// Removes the player from the pending log upload queue
		/// once no unsynched logs remain, otherwise delays
		/// the next attempt.
		/// </summary>
		public void LogDataSentCallback(Player player)
		{
			if(!player.HasUnSynchedLogs(true) || player.readOnly == true)
			{
				Debug.Log(player.playerName + " logs successfully sent to server");
				playersWithLogsToSend.Remove(player);
				UnableToSendLogDataToServer = false;
				playerDataSendFailedCount = 0;
			}
			else
			{
				UnableToSendLogDataToServer = true;
				// Log failures raise the same shared backoff and failure count as game data
				// failures.
				waitSecondsBeforeSendingMore = 2 + playerDataSendFailedCount * playerDataSendFailedCount;
				playerDataSendFailedCount++;

				if(serverErrorText == null)
				{
					serverErrorText = Language.Get("notAllLogDataSent", "Servers");
				}
			}
			sendingLogDataNow = false;

		}

		private void EnableTestPlayerButton()
		{
			// enable TestPlayerButton
			ToggleWithCheats toggle = buttonsCanvas.transform.Find("ButtonsPanel").GetComponent<ToggleWithCheats>();
			// The test button is taken out of the cheat toggle's list and its DebugOnly component
			// disabled, so it stays visible without cheats.
			var testPlayerButton = buttonsCanvas.transform.Find("ButtonsPanel/TestPlayerButton").gameObject;
			List<GameObject> toggleOnCheats = new List<GameObject>(toggle.toggleObjects);
			toggleOnCheats.Remove(testPlayerButton);
			testPlayerButton.GetComponent<DebugOnly>().enabled = false;
			toggle.toggleObjects = toggleOnCheats.ToArray();

			testPlayerButton.SetActive(true);
		}

		public override void ProcessModuleCheat()
		{
			StartTestPlayer();
		}

		public void StartTestPlayer()
		{
			// Blocked while the EULA screen is showing.
			if (eulaScreen == null || !eulaScreen.activeInHierarchy)
			{
				MenuManager.Instance.ShowConfirmDialog(Language.Get("game_testPlayerButton"), Language.Get("game_confirmTestPlayerUse"), ConfirmTestPlayer);
			}
		}

		private void ConfirmTestPlayer(bool result)
		{
			if (result)
			{
				PlayerAvatar.restoreScalerEffect = true;
				PlayerHandler.SetTestPlayer();
				BaseLevelSelector.StartLevelSelector();
			}
		}

		public void CreateCheatPlayer()
		{

			// Creates a player with a temporary ID, named 'N ' plus that ID and excluded from
			// analysis. Setup continues in RegisterCheatPlayerCallback.
			Player cheatPlayer = new Player(PlayerHandler.GetUniqueTempPlayerID());
			cheatPlayer.playerName = "N " + cheatPlayer.playerID;
			cheatPlayer.excludedFromAnalysis = true;

			PlayerHandler.RegisterNewPlayer(cheatPlayer, new List<long>(), RegisterCheatPlayerCallback);
		}

		public void RegisterCheatPlayerCallback(GraphoStatusCode result, Player player, long oldPlayerID, long newPlayerID)
		{
			// Runs whatever the result. Random.Range(0, 2) returns 0 or 1, so boy and girl are
			// equally likely.
			player.gender = Gender.boy;
			if (UnityEngine.Random.Range(0, 2) == 0)
			{
				player.gender = Gender.girl;
			}

			player.avatarSettings.Gender = player.gender;

			

			PlayerInventory inv = new PlayerInventory();
			List<CardInfo> cards = new List<CardInfo>();
			CardsMap.Instance.GetFilteredCardInfoList(ref cards);
			// The inventory receives every card from the filtered list.
			for (int i = 0; i < cards.Count; i++)
			{
				inv.AddCard(cards[i]);
			}

			player.progress.SetSetting(ProgressID.playerInventory, inv, DataChangeImportance.Normal);
			PlayerDataSaver.Instance.SaveToDisk();

			AddToPlayersPanel(player, false);
			PlayersAdded(false);

			// playersList and playerAvatars share indexes, so the new player's avatar is found by
			// its index in playersList.
			int playerIndex = playersList.IndexOf(player);
			if(playerIndex >= 0)
			{
				var pa = playerAvatars[playerIndex];
				// The shuffle sets the order in which wearable items are put on. Every wearable
				// card's items are worn.
				cards.Shuffle();
				for (int i = 0; i < cards.Count; i++)
				{
					if (cards[i].cardCategory == CardCategory.WEARABLE)
					{
						Card card = CardsMap.Instance.GetCard(cards[i]);
						QuateVia.avatar.items.WearableItemCard wic = card.GetComponent<QuateVia.avatar.items.WearableItemCard>();
						foreach (var item in wic.itemDefinitions)
						{
							pa.WearItem(item.gameObject, true, true);
						}
					}
				}
			}

			PlayerDataSaver.Instance.SaveToDisk();
		}

		private void OnEnterOrLeaveMenus(GameObject menu)
		{
			// The three canvases hide while any menu is open, and the background dims to 0.8 grey.
			// On return the layout is rebuilt through ResolutionChanged.
			bool inMenus = MenuManager.Instance.InMenus();
			playersCanvas.gameObject.SetActive(!inMenus);
			buttonsCanvas.gameObject.SetActive(!inMenus);
			searchFieldCanvas.gameObject.SetActive(!inMenus);
			if (!inMenus)
			{
				ResolutionChanged();
				background.material.color = new Color(1.0f, 1.0f, 1.0f);
			}
			else
			{
				background.material.color = new Color(0.8f, 0.8f, 0.8f);
			}
		}

		void OnTakeFeedbackScreenshot(bool takingShot)
		{
			// During a feedback screenshot the canvases are forced visible. Afterwards visibility
			// is set again from the menu state.
			if (takingShot)
			{
				playersCanvas.gameObject.SetActive(true);
				buttonsCanvas.gameObject.SetActive(true);
				searchFieldCanvas.gameObject.SetActive(true);
				ResolutionChanged();
			}
			else
			{
				OnEnterOrLeaveMenus(null);
			}
		}

		// This comes before the new player hints
		private void ShowNewPlayerHint()
		{
			ShowPlayerManagerButton();

			if (playerIDs.Count <= 0)
			{
				AddTutorialHint(newPlayerButton);
			}
		}

		private GameObject AddTutorialHint(RectTransform targetTrans)
		{
			// Returns null when no tooltip prefab is set. The hint is parented to the target
			// without keeping world position.
			if (newPlayerTooltipPrefab != null)
			{
				GameObject tutorial = Instantiate(newPlayerTooltipPrefab);
				RectTransform trans = (RectTransform)tutorial.transform;
				trans.SetParent(targetTrans, false);
				return tutorial;
			}
			return null;
		}

		private void DeletePlayer(Player player)
		{
			// Players without a tile are ignored. After removal an empty search refreshes the
			// visible list.
			int playerIndex = playersList.IndexOf(player);
			if(playerIndex >= 0)
			{
				// allSelectablePlayers starts with the new-player tile, so a player's tile is one further on.
				GameObject go = allSelectablePlayers[playerIndex + 1].gameObject;
				Destroy(go);
				allSelectablePlayers.RemoveAt(playerIndex + 1);
				playersList.RemoveAt(playerIndex);
				playerAvatars.RemoveAt(playerIndex);
				UpdateSearchTerm(null, false);
			}
		}
		
		public void ResolutionChanged()
		{
			// Recomputes tile padding and rebuilds the holder's layout immediately, so positions
			// are correct in the same frame.
			UpdateScrollBarElementWidth();
			LayoutRebuilder.ForceRebuildLayoutImmediate(playersHolder);
		}
	}
}
