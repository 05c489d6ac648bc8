/*
 * Runs the adventure map screen: Awake hooks up inventory, pause, escape and cheat listeners and
 * calls Load, which either reloads the remembered map scene or reads AdventureState, then
 * LoadMapScene adds the map scene, restores or initializes its content, pays out rewards for a
 * just-finished level and zooms out from the avatar. Travel requests (StartLevelNode, GotoNextMap,
 * GotoPreviousMap, GotoMap, SaveAndChangeScene) update state, then call ZoomAndInvoke, whose tween
 * completion runs a stored callback that saves and switches scene or module. A nonzero zoomTweenID
 * marks a running zoom and blocks further map travel, while zoomCallback and allowZoomCancel let
 * Escape abort a cancellable zoom before its callback fires. EnableInputs is switched off around
 * loading, card use and zooms, and back on when they finish. GameTimeSinceLastSave grows in
 * FixedUpdate, is reset by Save and Load, and is checked in OnDestroy to report unsaved exits.
 */
using QuateVia.adventuremap.serialization;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.levelselector.map;
using QuateVia.pets;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.ui.menus;
using QuateVia.debug;
using Prime31.GoKitLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


namespace QuateVia.adventuremap
{
	/// <summary>
	/// Acts as a per-scene singleton: Awake stores it in _instance and OnDestroy clears it, so
	/// Instance is null between map screens.
	/// </summary>
	public class AdventureMapLevelSelector : BaseLevelSelector, ILevelSelectorInput
	{
		#region Public inspector varaibles

		[Header ("Adventure Map Level Selector")]
		public MapScenes mapScenes;

		public QuestAssets questAssets;

		/// <summary>
		/// Set only after a map scene finishes loading; Load uses it to tell a return visit from a
		/// fresh start, and the scene-change, next-map and inventory code use it to find the scene
		/// that is loaded now.
		/// </summary>
		private string currentSceneName;
		/// <summary>
		/// Null until the first map scene loads, so Save and the EnableInputs setter skip the
		/// map-specific work before then.
		/// </summary>
		private AdventureMap currentMap;

		/// <summary>
		/// When true, LoadMapScene forces the map camera's orbit distance to 70 after each load.
		/// </summary>
		[SerializeField]
		private bool zoomCameraDistance;

		/// <summary>
		/// The three colors are chosen by NavMeshPathStatus in VisualizeClick.
		/// </summary>
		[Header ("Click effect")]
		[SerializeField]
		private Color walkableEffectColor = Color.green;

		[SerializeField]
		private Color partiallyWalkableEffectColor = Color.yellow;

		[SerializeField]
		private Color nonWalkableEffectColor = Color.red;

		[SerializeField]
		private ParticleSystem clickEffectEmitter;

		/// <summary>
		/// Used instead of clickEffectEmitter only for clicks whose path is invalid.
		/// </summary>
		[SerializeField]
		private ParticleSystem UnpassableClickEffectEmitter;

		[Header ("Radial level menu")]
		public RadialLevelMenu radialLevelMenu;

		[Header ("Inventory & Card Usage")]
		[SerializeField]
		private InventoryHandler inventory;

		public InventoryActivator inventoryActivator;

		/// <summary>
		/// UseCard shows a clone of the activated card on this object while its play animation
		/// runs.
		/// </summary>
		[SerializeField]
		private MapCard spinningMapCard;

		[SerializeField]
		private AudioClip cardUseAudio;

		/// <summary>
		/// Shown by UseShopCard when the shop system is not the appearing shopkeeper.
		/// </summary>
		public GameObject chooseShopDialog;
		public ShopInventory singleShopInventory;
		/// <summary>
		/// Spawned at the finished level's node on certain pass counts; see LoadMapScene.
		/// </summary>
		public GameObject shopkeeperCallerPrefab;

		[Header ("UI stuff")]
		[SerializeField]
		private Camera guiCamera;

		/// <summary>
		/// Kept active only while a map scene is loading, then switched off once the load succeeds.
		/// </summary>
		[SerializeField]
		private AudioListener audioListener;

		/// <summary>
		/// Covers the gap while Camera.main is disabled during scene loads; hidden again once a
		/// MainCamera-tagged map camera is found.
		/// </summary>
		[SerializeField]
		private GameObject loadingCamera;

		[SerializeField]
		private GameObject buttonsHolder;

		[SerializeField]
		private GameObject menuButton;

		[SerializeField]
		private GameObject revertAvatarScaleButton;

		/// <summary>
		/// Its Zoom value is tweened from 6 to 0 by ZoomAndInvoke and from 0 to 6 by ZoomOutFrom.
		/// </summary>
		[SerializeField]
		private ZoomFill zoomFill;
		/// <summary>
		/// Zero means no zoom tween is running; IsZoomInProgress and OnEscapePressed rely on this.
		/// </summary>
		private int zoomTweenID = 0;
		[SerializeField]
		private AudioClip zoomSound;
		private PlayingSound zoomPlayingSound = null;

		[SerializeField]
		private GameObject loadingIcon;

		[Header ("Coin counter")]
		[SerializeField]
		private CoinCounterNew coinCounter;
		public CollectibleRewards collectibleRewards;

		[Header ("Debugging stuff")]
		[SerializeField]
		private GameObject debugButtons;

		#endregion

		#region Private fields

		private static AdventureMapLevelSelector _instance;

		/// <summary>
		/// Written only through SetAvatarWarping and reset to false in Awake.
		/// </summary>
		public static bool AvatarWarping
		{ 
			get; 
			private set; 
		}

		/// <summary>
		/// True from a map travel request until the next map scene and its additional scenes have
		/// loaded.
		/// </summary>
		public static bool MapSceneIsChanging
		{ 
			get; 
			private set; 
		}

		private bool _enableInputs = true;

		/// <summary>
		/// Read at tween completion rather than captured, so CancelZoom clearing it stops a pending
		/// scene change.
		/// </summary>
		private DefaultDelegate zoomCallback = null;
		/// <summary>
		/// Escape may abort the running zoom only when this is true; ZoomOutFrom always clears it.
		/// </summary>
		private bool allowZoomCancel = false;

		private int terrainLayer;

		/// <summary>
		/// Time amount the state hasn't been saved, in seconds
		/// </summary>
		private float GameTimeSinceLastSave;

		/// <summary>
		/// IsCardBlacklisted compares card IDs against these entries.
		/// </summary>
		public static readonly int[] BLACKLISTED_CARD_IDS = new int[]
		{
			1993067076,  
			-1482748469,
			-818617209,
			-448323733,
			963091700,
			900802926,
		};

		#endregion

		#region Basic getters

		public static AdventureMapLevelSelector Instance
		{
			get { return _instance; }
		}

		public static bool HasInstance
		{
			get { return _instance != null; }
		}

		public bool EnableInputs
		{
			get { return _enableInputs; }
			// Besides the flag, disables the menu button's OpenMenu and ClickOnEsc components and
			// the buttons CanvasGroup, so menuButton and buttonsHolder must carry those
			// components.
			set
			{
				_enableInputs = value;

				menuButton.GetComponent<OpenMenu>().enabled = value;
				menuButton.GetComponent<ClickOnEsc>().enabled = value;

				// Turning off the map camera's PhysicsRaycaster stops clicks reaching the map
				// world; it is skipped until a map with a camera is loaded.
				if (currentMap != null && currentMap.MapCamera != null)
				{
					PhysicsRaycaster mapMoveRay = currentMap.MapCamera.GetComponent<PhysicsRaycaster>();
					if (mapMoveRay != null)
					{
						mapMoveRay.enabled = value;
					}
				}

				CanvasGroup buttonsGroup = buttonsHolder.GetComponent<CanvasGroup>();
				buttonsGroup.interactable = value;
			}
		}

		#endregion

		#region Loading scenes

		/// <summary>
		/// True when the global selector is the adventure map, or when a current player has the
		/// adventure-map setting on; with no player, or the setting absent, it falls back to false.
		/// </summary>
		public static bool IsPlayingAdventureMap()
		{
			if (GameSettings.levelSelection.levelSelector == LevelSelectorType.ADVENTURE_MAP)
			{
				return true;
			}

			if (PlayerHandler.CurrentPlayer != null)
			{
				bool useAdventureMap = PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(ProgressID.adventureMapEnabledSetting, false);
				if (useAdventureMap)
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region MonoBehaviour-stuff

		/// <summary>
		/// Level cheats are refused while the conversation system exists and is enabled.
		/// </summary>
		protected internal override bool AllowLevelsCheat()
		{
			if (ConversationSystem.HasInstance && ConversationSystem.Instance.enabled)
			{
				return false;
			}

			return true;
		}

		public void ToggleFPS()
		{
			DebugCommands debugCommands = Game.PersistentObject.GetComponentInChildrenRecursive<DebugCommands>();
			if (debugCommands != null)
			{
				debugCommands.ToggleFPSMeter();
			}
		}

		private void Awake()
		{
			// The singleton and static flags are set before Load, because loading code reached
			// from here reads them.
			_instance = this;

			AvatarWarping = false;
			AvatarAnimationAudio.GiantMode = false;
			MapSceneIsChanging = false;

			Game.Instance.PauseEvent += OnPause;

			// Bit mask holding only the Terrain layer bit; for example, layer 8 gives 256.
			this.terrainLayer = 1 << LayerMask.NameToLayer("Terrain");

			// Logs the configured scene list only when at least one scene is set.
			if (mapScenes != null && mapScenes.sceneAssets != null && mapScenes.sceneAssets.Length > 0)
			{
				StringBuilder sbScenes = new StringBuilder();
				sbScenes.Append("<color=cyan>Available map scenes:</color> ");
				foreach (SceneField sceneName in mapScenes.sceneAssets)
				{
					sbScenes.Append((string)sceneName);
					sbScenes.Append(", ");
				}

				ErrorLog.LogWithoutConsole(sbScenes.ToString());
			}

			inventory.CardChangedListeners += HandleCardChanged;
			inventory.CardActivatedListeners += HandleCardActivated;

			inventoryActivator.InventoryOpenedListeners += () =>
			{
				InventoryOpenedOrClosed(true);
			};
			inventoryActivator.InventoryClosedListeners += () =>
			{
				InventoryOpenedOrClosed(false);
			};

			// Zoom 0 is where a zoom-in ends and a zoom-out starts, so the first map appears with
			// the same ZoomOutFrom that follows every scene change.
			zoomFill.Zoom = 0f;
			zoomFill.gameObject.SetActive (true);
			zoomFill.Wrapper.gameObject.SetActive(true);

			coinCounter.CanAnimate = false;

			loadingIcon.SetActive (true);

			Load ();

			// The cheat listener is added only when debug buttons exist.
			if (debugButtons != null)
			{
				debugButtons.SetActive (Ekapeli.CheatsEnabled);
				Ekapeli.cheatsToggledListener += OnCheatsToggled;
			}

			GInput.OnEscapePressedEvent += OnEscapePressed;
		}

		/// <summary>
		/// Conversation callbacks are registered only if the conversation system already exists
		/// when Start runs.
		/// </summary>
		protected override void Start ()
		{
			base.Start ();

			MenuManager.Instance.OnEnteringMenusListener += OnEnterMenus;

			if (ConversationSystem.HasInstance)
			{
				ConversationSystem.Instance.conversationStartCallback += OnConversationStarted;
				ConversationSystem.Instance.conversationEndCallback += OnConversationEnded;
			}
		}

		private void HandleCardActivated (Card card)
		{
			// Only MAP cards are played here; the inventory is closed first so the card animation
			// plays over the map.
			if (card.Category == CardCategory.MAP)
			{
				
				inventoryActivator.CloseInventory ();
				StartCoroutine (UseCard (card));
			}
		}

		private void HandleCardChanged(Card card)
		{
			// Selecting is enabled only for a non-null, usable MAP or INVENTORY card; null gives
			// false.
			bool isValidCard = false;
			if (card != null && card.CanUse())
			{
				isValidCard = card.Category == CardCategory.MAP || card.Category == CardCategory.INVENTORY;
			}

			inventory.selectedCard.EnableSelecting = isValidCard;
		}

		/// <summary>
		/// Coroutine that plays a card: an optional delay (1 second for a card queued through a
		/// scene change), then a cloned card spins while inputs are off, and the clone is destroyed
		/// afterwards.
		/// </summary>
		private IEnumerator UseCard(Card card, float delay = 0f)
		{
			if (Game.IsDebugBuild)
			{
				Debug.Log ("Card \"" + card.name + "\" is to be used");
			}

			if (delay > 0f)
			{
				yield return new WaitForSeconds(delay);
			}

			spinningMapCard.gameObject.SetActive (true);
			// A clone is shown so the inventory's own card object is not reparented or destroyed.
			spinningMapCard.Card = Instantiate(card);
			spinningMapCard.Card.transform.SetParent (spinningMapCard.transform, false);

			if (cardUseAudio != null)
			{
				SoundEngine.Instance.Play (
					cardUseAudio, //sound effect
					1f, //strength
					1f  //pitch
				);
			}

			EnableInputs = false;
			yield return StartCoroutine (spinningMapCard.PlayCard());

			if (spinningMapCard.Card != null)
			{
				Destroy(spinningMapCard.Card.gameObject);
				spinningMapCard.Card = null;
			}

			// Inputs stay off after the card only when its behaviour is a BaseMapCardBehaviour
			// with keepInputsDisabled set.
			BaseMapCardBehaviour mapCard = card.CardBehaviour as BaseMapCardBehaviour;
			if (mapCard != null)
			{
				if (!mapCard.keepInputsDisabled)
				{
					EnableInputs = true;
				}
			}
			else
			{
				EnableInputs = true;
			}

			AvatarButtonManager.UpdateButtonsAvailability();
		}

		public void UseShopCard(Card shopCard)
		{
			Debug.Log("Using shop card " + shopCard);
			if (GameSettings.shopSettings.shopSystem == ShopSettings.ShopSystemType.AppearingShopkeeper)
			{
				ShopScreen.shopInventory = singleShopInventory;
				// With the appearing shopkeeper, the shop opens through a non-cancellable zoom
				// toward the avatar.
				SaveAndChangeScene(SceneName.ShopScreen, allowCancel: false, zoomTransition: true, zoomTarget : AvatarNavigator.Instance.transform.position);
			}
			else
			{
				chooseShopDialog.SetActive(true);
			}
		}

		/// <summary>
		/// Giant mode needs the whole avatar scaled up on all three axes: (2,2,2) on Avatar turns
		/// it on, while (2,1,2) or any single body part turns it off. Returns true for every
		/// request.
		/// </summary>
		public override bool OnAvatarScale (ref Vector3 scaleMul, AvatarBodyPart bodyPart)
		{
			if (Game.IsDebugBuild)
			{
				ErrorLog.LogInfo ("OnAvatarScale: " + scaleMul + ", body part: " + bodyPart);
			}

			//only whole avatar scaling is allowed in map, not per body part
			AvatarAnimationAudio.GiantMode = bodyPart == AvatarBodyPart.Avatar 
				&& scaleMul.x > 1f && scaleMul.y > 1f && scaleMul.z > 1f;

			if (this.revertAvatarScaleButton != null)
			{
				this.revertAvatarScaleButton.GetComponent<RevertAvatarScale>().SelectScalerSprite(bodyPart, scaleMul);
				this.revertAvatarScaleButton.SetActive (true);
			}

			return true;
		}

		public override void OnAvatarScaleFinished()
		{
			if (Game.IsDebugBuild)
			{
				ErrorLog.LogInfo ("OnAvatarScaleFinished");
			}

			AvatarAnimationAudio.GiantMode = false;

			if (this.revertAvatarScaleButton != null)
			{
				this.revertAvatarScaleButton.SetActive (false);
			}
		}

		/// <summary>
		/// Linear search over the fixed list; true on the first match.
		/// </summary>
		public static bool IsCardBlacklisted(int cardID)
		{
			for (int i = 0; i < AdventureMapLevelSelector.BLACKLISTED_CARD_IDS.Length; i++)
			{
				if (cardID == AdventureMapLevelSelector.BLACKLISTED_CARD_IDS[i])
				{
					return true;
				}
			}
			return false;
		}

		private void OnCheatsToggled(bool cheatsOn)
		{
			if (debugButtons != null)
			{
				debugButtons.SetActive(cheatsOn);
			}
		}

		private void OnConversationStarted(GameObject participant)
		{
			if (this.buttonsHolder != null) {
				this.buttonsHolder.SetActive (false);
			}
		}

		private void OnConversationEnded()
		{
			if (this.buttonsHolder != null)
			{
				this.buttonsHolder.SetActive (true);
			}
		}

		/// <summary>
		/// Consumes Escape only while a cancellable zoom runs, which in this class is only the
		/// level-start zoom; it then drops the pending callback, restores inputs and returns true.
		/// Otherwise it returns false and leaves the key alone.
		/// </summary>
		private bool OnEscapePressed()
		{
			if(this.zoomTweenID != 0 && this.allowZoomCancel)
			{
				if(Game.IsDebugBuild)
					print ("<color=orange>CANCEL MAP ZOOM</color>");

				CancelZoom ();
				EnableInputs = true;
				return true;
			}
			return false;
		}

		private void OnEnterMenus(GameObject lastMenu)
		{

		}

		private void OnDestroy()
		{
			// Warns when more than 2 seconds of fixed time passed since the last Save, unless the
			// whole game is exiting.
			if (!Game.Exited && GameTimeSinceLastSave > 2f)
			{
				Debug.LogError("Adventure state not saved when leaving level selector! Consider using Save() or SaveAndChangeScene()");
			}

			// Cancelling here drops any pending zoom callback, so no scene change fires after this
			// object is gone.
			CancelZoom ();

			if (GoKitLite.HasInstance)
			{
				GoKitLite.instance.stopAllTweens (false);
			}

			Game.SetPaused (false, PauseCause.game);

			if (ConversationSystem.HasInstance)
			{
				ConversationSystem.Instance.conversationStartCallback -= OnConversationStarted;
				ConversationSystem.Instance.conversationEndCallback -= OnConversationEnded;
			}

			_instance = null;
			if (Game.Instance != null)
			{
				Game.Instance.PauseEvent -= OnPause;
			}

			GInput.OnEscapePressedEvent -= OnEscapePressed;

			MenuManager.Instance.OnEnteringMenusListener -= OnEnterMenus;
			Ekapeli.cheatsToggledListener -= OnCheatsToggled;
		}

		private void OnPause (bool pauseValue, PauseCause cause)
		{
			// Saves only on pausing, not on resuming.
			if (pauseValue)
			{
				Save();
			}
		}

		#endregion

		#region MapScreen-stuff

		public override bool ExitModule()
		{
			// State is written before the base class leaves the module.
			Save();
			return base.ExitModule();
		}

		/// <summary>
		/// With zoomTransition, saving and module activation wait for the zoom to finish; if
		/// allowCancel is true and Escape cancels the zoom, neither happens.
		/// </summary>
		public void SaveAndChangeScene(SceneName scene, bool allowCancel, bool zoomTransition = false, Vector3 zoomTarget = default (Vector3))
		{
			if(zoomTransition)
			{
				ZoomAndInvoke ( 
					zoomTarget: zoomTarget,
					callback: delegate
					{
						Save ();
						Game.Instance.ActivateModule(scene);
					},
					allowCancel: allowCancel
				);
			}
			else
			{
				Save ();
				Game.Instance.ActivateModule(scene);
			}
		}

		public void StartLevelNode(GameLevel level, MapLevelNode levelNode)
		{
			// A null level throws before any zoom starts; levelNode is used without a check.
			if (level == null)
			{
				throw new ArgumentNullException("level");
			}

			ZoomAndInvoke(
				zoomTarget: levelNode.transform.position,
				callback: delegate {
					
					// The level start is recorded before Save, so the saved state already includes
					// it if the level then fails to start; on failure an error dialog returns to
					// the level selector.
					AdventureState.Instance.WillStartLevel(level, levelNode);
					Save();

					ErrorLog.LogWithoutConsole("Starting level " + level.FullName);
					if (!GameHandler.Instance.StartLevel(level))
					{
						MenuManager.Instance.ShowErrorDialog("Error", "Failed to start level " + level.FullName, StartLevelSelector);
					}
				},
				allowCancel: true
			);
		}

		internal override void RecreateNextPlayLevels(bool forceRecreate = false)
		{
			// Unless forced, nothing is rebuilt while the player's progress marks a queued level;
			// forcing clears that mark first.
			if (!forceRecreate && PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(ProgressID.MapHasQueuedLevel, false))
			{
				return;
			}

			if (forceRecreate)
			{
				PlayerHandler.CurrentPlayer.progress.RemoveSetting (ProgressID.MapHasQueuedLevel);
			}

			AdventureState.Instance.RecreateNextPlayLevels();
		}

		public void GotoNextMap(Vector3 zoomTarget)
		{
			// Ignored while any zoom runs, so a second click cannot queue a second travel.
			if(IsZoomInProgress())
				return;

			// Tries to step forward in the map history first; only when there is no later entry is
			// a new map chosen and appended. History changes at once, before the zoom, and this
			// zoom can't be cancelled.
			bool success = AdventureState.Instance.TravelMapHistory(1);
			string newMap = null;
			if (success)
			{
				newMap = AdventureState.Instance.CurrentMap;
			}
			else
			{
				newMap = ChooseNextMap();
				AdventureState.Instance.AddMapToHistory(newMap);
			}

			MapSceneIsChanging = true;
			ZoomAndInvoke ( 
				zoomTarget: zoomTarget, 
				callback: delegate 
				{
					Save();
					ChangeMapScene(newMap);
				},
				allowCancel: false
			);
		}

		public void GotoPreviousMap(Vector3 zoomTarget, AudioClip sound = null)
		{
			if (IsZoomInProgress()) {
				return;
			}

			// If there is no earlier history entry, nothing happens at all, not even the sound.
			bool success = AdventureState.Instance.TravelMapHistory(-1);
			if (success)
			{
				if (sound != null)
				{
					SoundEngine.Instance.Play(sound);
				}

				MapSceneIsChanging = true;
				ZoomAndInvoke ( 
					zoomTarget: zoomTarget, 
					callback: delegate 
					{
						Save();
						ChangeMapScene(AdventureState.Instance.CurrentMap);
					},
					allowCancel: false
				);
			}
		}

		/// <summary>
		/// Travels to the given map scene as a new entry in the map history, like GotoNextMap does
		/// with the next scene in the list.
		/// </summary>
		public void GotoMap(string mapName, Vector3 zoomTarget, AudioClip sound)
		{
			if(IsZoomInProgress())
				return;

			// The map is appended to the history without checking what is already there.
			AdventureState.Instance.AddMapToHistory(mapName);

			if (sound != null)
			{
				SoundEngine.Instance.Play(sound);
			}

			MapSceneIsChanging = true;
			ZoomAndInvoke ( 
				zoomTarget: zoomTarget, 
				callback: delegate 
				{
					Save();
					ChangeMapScene(mapName);
				},
				allowCancel: false
			);
		}

		/// <summary>
		/// Saves the adventure state, then the current map's content. An exception is logged and
		/// swallowed; since the timer resets only on success, OnDestroy will still warn after a
		/// failed save.
		/// </summary>
		public void Save()
		{
			try
			{
				AdventureState.Instance.SaveState();

				if (currentMap != null)
				{
					currentMap.SaveContent();
					ErrorLog.LogWithoutConsole("Map state saved");
				}

				GameTimeSinceLastSave = 0f;
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to save state: " + e);
			}
		}

		public void Load()
		{
			this.GameTimeSinceLastSave = 0f;

			// A set scene name means this object already showed a map, so the scene is unloaded
			// and reloaded without reading from disk.
			if (!String.IsNullOrEmpty(currentSceneName))
			{
				//doesn't load from disk. Intended for coming back to the scene after visiting level.
				//this was done so that clicked destination node stays red and current map node is in right role.
				StartCoroutine(MapSceneChangeRoutine(currentSceneName));
				return;
			}

			AdventureState.LoadState();

			String initialMapName = AdventureState.Instance.CurrentMap;
			// A missing or unknown saved map resets the state and starts on the first configured
			// scene, so sceneAssets needs at least one entry.
			if (String.IsNullOrEmpty(initialMapName) || !mapScenes.HasScene(initialMapName))
			{
				AdventureState.Instance.Init();

				initialMapName = mapScenes.sceneAssets[0];
				AdventureState.Instance.AddMapToHistory(initialMapName);
			}

			StartCoroutine(LoadMapScene(initialMapName));
		}

		/// <summary>
		/// Deletes the saved state and reactivates this module, so the new instance's Load takes
		/// the fresh-start path.
		/// </summary>
		public void ResetMap()
		{
			AdventureState.Instance.DeleteState();

			Game.Instance.ActivateModule(SceneName.AdventureMapLevelSelector);
		}

		/// <summary>
		/// Returns the scene after the current one, wrapping around. With scenes A, B, C and
		/// current C: index 2, (2+1)%3=0, giving A. If the current name isn't found
		/// (case-insensitive), index -1 gives 0, also A.
		/// </summary>
		private string ChooseNextMap()
		{
			List<string> scenes = new List<string>();
			int currentSceneIndex = -1;
			for (int i = 0; i < mapScenes.sceneAssets.Length; ++i)
			{
				string sceneName = mapScenes.sceneAssets[i];
				scenes.Add(sceneName);
				if (currentSceneIndex < 0 && sceneName.EqualsIgnoreCase(currentSceneName))
				{
					currentSceneIndex = i;
				}
			}

			string newSceneName = scenes[(currentSceneIndex + 1) % scenes.Count];
			return newSceneName;
		}

		private IEnumerator LoadMapScene(String mapSceneName)
		{
			// Loading a scene that is already present is refused.
			if (SceneManager.GetSceneByName(mapSceneName).IsValidAndLoaded())
			{
				Debug.LogError("Map scene " + mapSceneName + " is already loaded!");
				yield break;
			}

			this.audioListener.gameObject.SetActive(true);

			EnableInputs = false;
			yield return SceneManager.LoadSceneAsync (mapSceneName, LoadSceneMode.Additive);
			this.currentSceneName = mapSceneName;

			Scene mapScene = SceneManager.GetSceneByName(mapSceneName);
			// On a failed load a random other map is appended to the history and loaded by a new
			// coroutine, while this one stops.
			if (!mapScene.IsValidAndLoaded())
			{
				Debug.LogError("Map scene " + mapSceneName + " couldn't be loaded!");

				string newMap = GetRandomMapName();
				AdventureState.Instance.AddMapToHistory(newMap);

				StartCoroutine(LoadMapScene(newMap));
				yield break;
			}

			this.audioListener.gameObject.SetActive(false);

			Camera.main.enabled = false;
			this.loadingCamera.SetActive(true);

			// Making the map scene active means objects instantiated afterwards, such as the pet
			// or shopkeeper, are created in it.
			SceneManager.SetActiveScene(mapScene);
			EnableInputs = false;

			if (!inventoryActivator.FindModuleAvatar())
			{
				Debug.LogError("Didn't find avatar from the AdventureMap " + mapSceneName);
			}

			AdventureMap map = AdventureMap.Instance;
			this.currentMap = map;
			// The save name is set before LoadContent so the content for the current history entry
			// is read.
			this.currentMap.SaveName = AdventureState.Instance.CurrentMapInstance;

			bool mapWasLoaded = false;
			try
			{
				// Assignment inside the condition; if LoadContent throws, mapWasLoaded stays false
				// and the map is initialized fresh below.
				if (mapWasLoaded = map.LoadContent())
				{
					ErrorLog.LogWithoutConsole("Map state loaded");
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Failed to load map state: " + e);
			}

			AvatarNavigator.Instance.gameObject.SetActive (true);

			if(!mapWasLoaded)
			{
				map.InitializeMap();
			}

			yield return StartCoroutine(map.LoadAdditionalScenes());

			MapSceneIsChanging = false;

			//spawn pets if player has one and none exist
			HandlePlayerPet ();

			LastFinishedLevelInfo lastFinishedLevel = GameHandler.Instance.UseLastFinishedLevelInfo ();
			// True when a finished level was applied to this map; its node transform, which may be
			// null, positions the shopkeeper and the coins.
			if (AdventureState.Instance.HandleLevelPlayed(lastFinishedLevel, map, out Transform levelNodeTransform))
			{
				PointsCounter.Increase (1000);

				if (GameSettings.shopSettings.shopSystem == ShopSettings.ShopSystemType.AppearingShopkeeper && levelNodeTransform != null)
				{
					// The modulus is 6 under 50 passes, 7 under 100, else 8, and a shopkeeper
					// appears when the remainder is 3 after more than 5 passes. For example 9
					// (9%6=3), 52 (52%7=3) and 107 (107%8=3) spawn one, while 10 does not.
					int playCount = PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed();
					int minPlayCount = 8;
					if (playCount < 100)
					{
						minPlayCount = 7;
					}
					if (playCount < 50)
					{
						minPlayCount = 6;
					}
					if (playCount > 5 && playCount % minPlayCount == 3)
					{            
						GameObject shopkeeper = Instantiate(shopkeeperCallerPrefab);
						shopkeeper.transform.position = levelNodeTransform.position;
					}
				}

				UpdateCoinCounter(levelNodeTransform);

				Save();
			}

			var avatarScaler = FindObjectOfType<TimedAvatarScaler>();
			if (avatarScaler != null)
			{
				avatarScaler.SetAvatar(AvatarNavigator.Instance.gameObject);
			}

			AdventureState.Instance.QuestState.CheckForBrokenQuests();

			// The map scene must provide a camera tagged MainCamera; the loading camera stays up
			// if none is found.
			GameObject mapCamera = GameObject.FindGameObjectWithTag("MainCamera");
			if (mapCamera != null)
			{
				mapCamera.GetComponent<Camera>().enabled = true;
				this.loadingCamera.SetActive(false);
			}
			else
			{
				Debug.LogError("Map scene should include camera tagged with MainCamera! (Use the 'Map Camera' prefab.)");
			}

			FollowTransform cameraFollow = mapCamera.GetComponent<FollowTransform>();
			if(cameraFollow != null)
			{
				cameraFollow.UpdatePosition();
			}

			this.loadingIcon.SetActive(false);
			EnableInputs = true;

			// Inputs come back before the zoom-out, so the player can act while the fill is still
			// opening.
			ZoomOutFrom(AvatarNavigator.Instance.transform.position);

			if (zoomCameraDistance)
			{
				MapCamera mapCameraComp = mapCamera.GetComponent<MapCamera>();
				if (mapCameraComp != null)
				{
					mapCameraComp.OverrideOrbitDistance(70f);
				}
			}

			// A card queued on MapScreen is taken once and cleared before use, so it plays only
			// one time.
			if (MapScreen.UseCardQueue != null)
			{
				var card = MapScreen.UseCardQueue;
				MapScreen.UseCardQueue = null;

				yield return StartCoroutine(UseCard(card, 1f));
			}
		}

		/// <summary>
		/// Spawns the coins earned since the last stored count. For example, 120 coins now and 100
		/// stored gives 20 collectibles flying from the level node, or from the avatar when there
		/// is no node, to the avatar.
		/// </summary>
		private void UpdateCoinCounter(Transform levelTransform)
		{
			int diff = PlayerHandler.CurrentPlayer.progress.CoinCount - AdventureState.Instance.LastCoinCount;
			if(diff != 0)
			{
				Vector3 avatarPos = AvatarNavigator.Instance.transform.position;
				Vector3 coinPos = (levelTransform != null) ? levelTransform.position : avatarPos;

				collectibleRewards.SpawnCollectibles(
					previousPlayerMoney: AdventureState.Instance.LastCoinCount,
					count: diff,
					levelPos: coinPos,
					avatarPos: avatarPos);
			}

			//save again so that player gets the coins if gets disconnected while walking to collectible
			AdventureState.Instance.LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
		}

		/// <summary>
		/// Saves, then switches to the game level selector module.
		/// </summary>
		protected internal override void ProcessLevelCheat()
		{
			Save();

			Game.Instance.ActivateModule(SceneName.SCENE_GAME_LEVEL_SELECTOR);
		}
	
		public string GetRandomMapName()
		{
			// Copies every configured scene and drops the current one, then picks one uniformly.
			// At least one scene other than the current one must exist.
			List<string> mapNames = new List<string>();

			foreach(SceneField scene in this.mapScenes.sceneAssets)
			{
				mapNames.Add(scene);
			}
			if (!string.IsNullOrEmpty (this.currentSceneName)) {
				mapNames.Remove (this.currentSceneName);
			}

			string newScene = mapNames[UnityEngine.Random.Range(0, mapNames.Count)];
			return newScene;
		}

		public void ChangeMapScene(string sceneName)
		{
			Debug.Log("<color=orange>Loading map scene</color> " + sceneName);

			StartCoroutine(MapSceneChangeRoutine(sceneName));
		}

		/// <summary>
		/// Order matters: queued level creation is cancelled and collectibles reset before
		/// unloading; the old scene handle is taken before LoadMapScene overwrites
		/// currentSceneName. Additional scenes go first, then the map scene itself, and the new map
		/// loads last.
		/// </summary>
		private IEnumerator MapSceneChangeRoutine(string mapName)
		{
			Camera.main.enabled = false;
			this.loadingCamera.SetActive(true);

			AdventureState.Instance.CancelQueuedLevelCreation();
			MapSceneIsChanging = true;

			Scene mapScene = SceneManager.GetSceneByName(this.currentSceneName);

			loadingIcon.SetActive(true);

			if (collectibleRewards != null)
			{
				collectibleRewards.ResetCollectibles();
			}

			yield return StartCoroutine(currentMap.UnloadAdditionalScenes());
			yield return SceneManager.UnloadSceneAsync (mapScene);
			yield return LoadMapScene(mapName);

			MapSceneIsChanging = false;
		}

		/// <summary>
		/// Starts a zoom-in toward zoomTarget with Zoom going from 6 to 0 at linear speed over
		/// duration (0.75 s by default), replacing any running zoom and restarting the zoom sound.
		/// Inputs stay off after the callback, because every callback here leaves the screen.
		/// </summary>
		private void ZoomAndInvoke(Vector3 zoomTarget, DefaultDelegate callback, bool allowCancel, float duration = 0.75f)
		{
			this.allowZoomCancel = allowCancel;
			this.zoomCallback = callback;

			if(this.zoomTweenID != 0)
			{
				GoKitLite.instance.stopTween(this.zoomTweenID);
			}

			if (zoomSound != null)
			{
				if (zoomPlayingSound != null && zoomPlayingSound.isPlaying)
				{
					zoomPlayingSound.Stop();
				}

				zoomPlayingSound = SoundEngine.Instance.Play(zoomSound, 0.75f, 1f);
			}

			EnableInputs = false;

			this.zoomFill.Zoom = 6f;
			this.zoomFill.gameObject.SetActive (true);
			this.zoomFill.Wrapper.gameObject.SetActive(true);

			// Projects the world target into the map camera's viewport (0 to 1), then into
			// GUI-camera world space; a target at the screen center lands at (0.5, 0.5) and so at
			// the GUI view's center, keeping the fill's own z.
			Vector3 zoomCamPos = currentMap.MapCamera.WorldToViewportPoint (zoomTarget);
			Vector3 worldPos = guiCamera.ViewportToWorldPoint (zoomCamPos);

			this.zoomFill.Wrapper.position = new Vector3 (worldPos.x, worldPos.y, zoomFill.Wrapper.position.z);

			GoKitLite.Tween zoomTween = GoKitLite.instance.propertyTween (new FloatTweenProperty (this.zoomFill, "Zoom", 0f, false), duration);
			Func<float, float, float> linearEase = GoKitLiteEasing.Linear.EaseNone;
			zoomTween.setEaseFunction(linearEase);

			this.zoomTweenID = zoomTween.getId ();
			zoomTween.setCompletionHandler(tr => 
				{
					if(this.zoomCallback != null)
					{
						this.zoomCallback();
					}

					// The ID and callback are cleared after the callback runs, so a callback that
					// calls IsZoomInProgress still sees the zoom as running.
					this.zoomTweenID = 0;
					this.zoomCallback = null;
				}
			);
		}

		/// <summary>
		/// The reverse of ZoomAndInvoke: Zoom goes from 0 to 6, it can't be cancelled and plays no
		/// sound, and the fill is hidden when it finishes.
		/// </summary>
		private void ZoomOutFrom(Vector3 zoomTarget, float duration = 0.75f)
		{
			this.allowZoomCancel = false;
			this.zoomCallback = null;

			if(this.zoomTweenID != 0)
			{
				GoKitLite.instance.stopTween(this.zoomTweenID);
			}

			this.zoomFill.Zoom = 0f;
			this.zoomFill.gameObject.SetActive (true);
			this.zoomFill.Wrapper.gameObject.SetActive(true);

			Vector3 zoomCamPos = currentMap.MapCamera.WorldToViewportPoint (zoomTarget);
			Vector3 worldPos = guiCamera.ViewportToWorldPoint (zoomCamPos);

			this.zoomFill.Wrapper.position = new Vector3 (worldPos.x, worldPos.y, zoomFill.Wrapper.position.z);


			GoKitLite.Tween zoomTween = GoKitLite.instance.propertyTween ( new FloatTweenProperty(this.zoomFill, "Zoom", 6f, false), duration );
			Func<float, float, float> linearEase = GoKitLiteEasing.Linear.EaseNone;
			zoomTween.setEaseFunction(linearEase);

			this.zoomTweenID = zoomTween.getId ();
			zoomTween.setCompletionHandler(tr => 
				{
					this.zoomTweenID = 0;
					this.zoomFill.gameObject.SetActive(false);
					this.zoomFill.Wrapper.gameObject.SetActive(false);
				}
			);

		}

		public bool IsZoomInProgress()
		{
			return zoomTweenID != 0;
		}

		/// <summary>
		/// Any tween state is cleared only when a zoom runs; GoKitLite and zoomFill are checked
		/// because this also runs from OnDestroy. The zoom sound is stopped in either case.
		/// </summary>
		private void CancelZoom()
		{
			if(this.zoomTweenID != 0)
			{
				if (GoKitLite.HasInstance)
				{
					GoKitLite.instance.stopTween(this.zoomTweenID);
				}
				this.zoomTweenID = 0;

				this.zoomCallback = null;
				if (zoomFill != null)
				{
					if (zoomFill.HasWrapper)
					{
						this.zoomFill.Wrapper.gameObject.SetActive(false);
					}
					this.zoomFill.gameObject.SetActive(false);
				}
			}

			if (zoomPlayingSound != null)
			{
				if (zoomPlayingSound.isPlaying)
				{
					zoomPlayingSound.Stop();
				}
			}
		}

		public void VisualizeClick(Vector3 worldPos, NavMeshPathStatus pathStatus)
		{
			ParticleSystem particles = clickEffectEmitter;

			Color color;
			// PathComplete and any unlisted status use the walkable color; PathPartial uses
			// yellow; PathInvalid uses red and swaps to the unpassable emitter.
			switch (pathStatus)
			{
				case (NavMeshPathStatus.PathComplete):
				default:
				{
					color = walkableEffectColor;
				}
				break;

				case (NavMeshPathStatus.PathPartial):
				{
					color = partiallyWalkableEffectColor;
				}
				break;

				case (NavMeshPathStatus.PathInvalid):
				{
					color = nonWalkableEffectColor;
					particles = UnpassableClickEffectEmitter;
				}
				break;
			}

			if (particles != null)
			{
				Vector3 normal = Vector3.up;
				// Probes terrain from 1 unit above the click; on a hit, worldPos and normal are
				// replaced with the surface point and its normal. The debug line is green on a hit
				// and red on a miss.
				if (PlaceOnTerrain.GetTerrainPlacement (worldPos + new Vector3 (0, 1f, 0), out worldPos, out normal, out int hitLayer, terrainLayer, 0.05f))
				{
					Debug.DrawLine (worldPos, worldPos + normal * 3f, Color.green, 1f);
				}
				else
				{
					Debug.DrawLine (worldPos, worldPos + normal * 3f, Color.red, 1f);
				}

				ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
				// One particle is emitted 0.5 units along the normal, using the emitter's constant
				// start size and lifetime.
				emitParams.position = worldPos + normal * 0.5f;
				emitParams.velocity = Vector3.zero;
				emitParams.startSize = particles.main.startSize.constant;
				emitParams.startLifetime = particles.main.startLifetime.constant;
				emitParams.startColor = color;
				particles.Emit(emitParams, 1);
			}
		}

		public void SetAvatarWarping(bool enabled)
		{
			AdventureMapLevelSelector.AvatarWarping = enabled;
		}

		#endregion

		#region Level queries

		internal void ConsumeLevelQueue()
		{
			HandleLevelQueue();
		}

		private void HandlePlayerPet()
		{
			// Pet card ID 0 means no pet: an existing map pet is destroyed. A nonzero ID replaces
			// a missing or different pet; a matching pet is kept.
			int petCardID = PlayerPets.CurrentPlayerPetID;
			if (petCardID == 0 && PlayerPet.HasInstance)
			{
				//player doesn't want any pets, kill this map pet if exists
				DynamicMapObject.DestroyDynamic (PlayerPet.Instance.gameObject);
			}
			else if(petCardID != 0 && (!PlayerPet.HasInstance || PlayerPet.Instance.PetCardID != petCardID))
			{
				//player wants a pet, kill the existing map pet if exists
				if(PlayerPet.HasInstance)
				{
					DynamicMapObject.DestroyDynamic (PlayerPet.Instance.gameObject);
				}

				//create new map pet
				PetAsset asset = PlayerPets.Instance.GetPetAsset (PlayerPets.CurrentPlayerPetAssetID);
				if (asset != null && asset.mapPetPrefab != null)
				{
					GameObject newPet = GameObject.Instantiate(asset.mapPetPrefab);
					newPet.GetComponent<PlayerPet>().PetCardID = petCardID;

					DynamicMapObject dynMapObj = newPet.GetComponent<DynamicMapObject>();
					if (dynMapObj != null)
					{
						dynMapObj.prefabPath = "PetAssets/Prefabs/" + asset.mapPetPrefab.name;
					}
					else
					{
						Debug.LogError ("Map pet needs to have DynamicMapObject-component!");
					}

					Vector3 avatarPos = AvatarNavigator.Instance.transform.position;
					// A random offset within 6 units, flattened to the avatar's height.
					Vector3 newPos = avatarPos + UnityEngine.Random.insideUnitSphere * 6f;
					newPos.y = avatarPos.y;

					// The mask combines the named "Walkable" area bit with the bit of
					// area 4. The pet is placed up to 6 units from the avatar at the avatar's height,
					// then snapped to the nearest navmesh point within 7 units. If no point is
					// found, the unsnapped position is kept.
					int mask = 1 << NavMesh.GetAreaFromName("Walkable") | 1 << MapPath.PATH_AREA_WALKABLE;
					NavMeshHit hit;
					if (NavMesh.SamplePosition(newPos, out hit, 7f, mask))
					{
						newPos = hit.position;
					}

					newPet.transform.position = newPos;
				}
			}
		}

		/// <summary>
		/// Opening the inventory hides the map camera, avatar, sun light and every enabled renderer
		/// under unflagged roots of the map scene, recording them. Closing re-enables only those
		/// recorded, then rechecks the pet. Nothing happens before a map is loaded.
		/// </summary>
		private void InventoryOpenedOrClosed(bool open)
		{
			if (currentMap != null)
			{
				currentMap.MapCamera.gameObject.SetActive (!open);
				AvatarNavigator.Instance.gameObject.SetActive (!open);
				if(currentMap.sunLight != null)
				{
					currentMap.sunLight.enabled = !open;
				}

				if (open)
				{
					if (mapRendererList == null)
					{
						mapRendererList = new List<Renderer>(256);
					}

					if (rendererTempList == null)
					{
						rendererTempList = new List<Renderer>(128);
					}

					//hiding the whole scene won't do as it includes the persistent Game object
					var roots = SceneManager.GetSceneByName(currentSceneName).GetRootGameObjects();
					foreach (var rootObj in roots)
					{
						// Roots with any hide flags are skipped.
						if (rootObj.hideFlags != 0)
						{
							//there's more than just "DontSave" but don't hide anything else than DontSave at least...
							continue;
						}

						rendererTempList.Clear();
						rootObj.GetComponentsInChildren<Renderer>(includeInactive: false, results: rendererTempList);

						// Walks backwards so RemoveAt doesn't shift entries still to be checked;
						// renderers that were already off are dropped so closing won't turn them
						// on.
						for (int i = rendererTempList.Count - 1; i >= 0; i--)
						{
							if(!rendererTempList[i].enabled)
							{
								rendererTempList.RemoveAt(i);
							}
						}

						mapRendererList.AddRange(rendererTempList);
					}

					foreach (var renderer in mapRendererList)
					{
						renderer.enabled = false;
					}

					if (Game.IsDebugBuild)
					{
						print(" --- FOUND " + mapRendererList.Count + " map renderers!");
					}
				}
				else
				{
					foreach (var renderer in mapRendererList)
					{
						if (renderer != null && renderer.gameObject != null) //map may have been destroyed since opening inventory - weird things happen!
						{
							renderer.enabled = true;
						}
					}

					mapRendererList.Clear();
					rendererTempList.Clear();

					HandlePlayerPet();
				}
			}
		}

		void FixedUpdate()
		{
			// Counts fixed steps only, so time with Time.timeScale at 0 is not counted.
			GameTimeSinceLastSave += Time.fixedDeltaTime;
		}

		/// <summary>
		/// Created on the first inventory opening and reused after that; mapRendererList holds what
		/// to re-enable, and rendererTempList is per-root scratch.
		/// </summary>
		private List<Renderer> mapRendererList;
		private List<Renderer> rendererTempList;

		#endregion
	}
}
