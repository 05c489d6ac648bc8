/*
 * Runs the map screen of the level selector. It loads the saved map progress and avatar position,
 * adds new level batches as levels are finished, walks the avatar along footstep paths when the
 * map is clicked, and zooms into a chosen level pawn before activating it. It also plays inventory
 * card animations and treasure chest reveals, and keeps map progress saved. Awake finds the
 * buttons and sets the static Instance, Start hands out any new-player reward and registers
 * listeners, then the InitializeGame coroutine builds the scene. State shared across scenes lives
 * in the statics Instance, lastCoinCount and UseCardQueue. Animations turn EnableInputs off and
 * later restore it.
 */
using QuateVia;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector.map;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.treasure;
using QuateVia.ui.menus;
using Pathfinding;
using Prime31.GoKitLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// As the grid's IObserver it gets Notify calls after registering in Start, and Notify reacts
    /// only when the sender is that grid.
    /// </summary>
    public class MapScreen : BaseLevelSelector, IObserver, ILevelSelectorInput
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy. If a second instance wakes while one is still
        /// set, Awake logs a warning and the newer one replaces it.
        /// </summary>
        public static MapScreen Instance { get; private set; }
        /// <summary>
        /// The coin balance seen when the marker was last updated. UpdateReceivedCoinCount shows
        /// the current balance minus this value, so a stored 100 and a balance of 130 show 30. It
        /// is static, so it keeps its value when the scene is left for a level and loaded again.
        /// </summary>
        protected static int lastCoinCount;

        /// <summary>
        /// Zeroing the stored count makes the next marker show the new player's whole balance, if
        /// the marker is shown at all.
        /// </summary>
        internal static void PlayerChanged()
        {
            lastCoinCount = 0;
        }

        /// <summary>
        /// Seconds that DelayedSaveLevels waits by default before saving.
        /// </summary>
        private const float DEFAULT_SAVE_LEVEL_DELAY = 3.0f;
        /// <summary>
        /// First column that InitializeGame scrolls to before any saved batch is known. ScrollTo
        /// also writes this value into grid.columns.
        /// </summary>
        private const int SCROLL_EXTRA_COLUMNS = 10;
        /// <summary>
        /// World-space width over which a decorator pawn fades from alpha 0 to 1 in ScrollTo.
        /// </summary>
        private const float SCROLL_FADE_OUT_DISTANCE_FOR_PAWNS = 1.0f;
        /// <summary>
        /// Decorator rigidbodies heavier than this are made kinematic outside giant mode. A mass of
        /// exactly 1.0 is left alone.
        /// </summary>
        private const float MASS_LIMIT_OF_HEAVY_DECORATOR = 1.0f;

        public static bool LinePathsToLevels = false;

        public InventoryHandler inventory;
        public Transform playerPawn;
        public Camera scrollCamera;
        public ZoomFill zoom;
        public Scroll scroll;

        public Grid grid;

        public AudioClip levelShowAudioClip;
        public MapCard spinningMapCard;
        public MapLevelCreator levelCreator;

        public CoinCounterNew coinCounter;
        public GameObject coinCountChangeIndicator;
        public Transform coinCounterPosition;

        public AudioClip cardUseAudio;

        public GameObject footstepParticlePrefab;

        public ParticleSystem clickEffectEmitter;
        public ParticleSystem appearEffect;

        /// <summary>
        /// Start colour of the click particle when the click gives a walkable path.
        /// nonWalkableEffectColor is used when no path is found.
        /// </summary>
        [SerializeField]
        private Color walkableEffectColor = Color.green;
        [SerializeField]
        private Color nonWalkableEffectColor = Color.red;

        public GameObject mapAdButton;

        public GameObject revertAvatarScaleButton;

        /// <summary>
        /// These three are looked up by name in Awake through FindButton, which returns null when a
        /// button is missing. EnableInputs then reads components from them.
        /// </summary>
        private GameObject menuButton;
        internal GameObject inventoryButton;
        internal GameObject avatarButton;
        [Header("MapLevelSelector")]
        [SerializeField]
        internal InventoryActivator inventoryActivator;
        /// <summary>
        /// Handle of the pending delayed-save coroutine, or null when none is pending. Storing it
        /// lets a newer request, a card use or a walk cancel the save.
        /// </summary>
        private IEnumerator delayedSaveLevelRoutine;
        private bool _giantMode;
        /// <summary>
        /// The foot transforms and their particle instances are created in
        /// InitializeFootstepEffects. MovePlayerAlong copies the foot positions onto the particles
        /// on every fixed step.
        /// </summary>
        private Transform leftFoot;
        private Transform rightFoot;
        private GameObject leftFootParticles;
        private GameObject rightFootParticles;

        /// <summary>
        /// True while MovePlayerAlong runs. While set, clicks do not start a new walk and
        /// OnEscPressed records an escape press.
        /// </summary>
        private bool avatarIsMoving;
        private bool enableInputs = true;
        /// <summary>
        /// Cleared at the start of SelectLevelPawn and set by OnEscPressed only while the avatar
        /// walks. SelectLevelPawn reads it after the walk to cancel the zoom.
        /// </summary>
        private bool isEscapePressed;
        /// <summary>
        /// Set only in Start for a player who has not played yet. A non-empty name makes
        /// InitializeGame add an empty batch and place this chest instead of the next levels.
        /// </summary>
        private string treasureChestName;


        /// <summary>
        /// A card waiting to be played once the map has initialized. InitializeGame clears it
        /// before running UseCard, so the card is played once.
        /// </summary>
        public static Card UseCardQueue { get; set; }

        /// <summary>
        /// The setter acts only when the value changes. It then passes the value to avatar audio
        /// and switches the heavy decorator rigidbodies between kinematic and dynamic.
        /// </summary>
        public bool GiantMode
        {
            get { return _giantMode; }

            private set
            {
                if (_giantMode != value)
                {
                    _giantMode = value;
                    AvatarAnimationAudio.GiantMode = value;
                    UpdateDecoratorColliders();
                }
            }
        }
        /// <summary>
        /// True from the start of UseCard until its animation and save scheduling are done.
        /// </summary>
        public bool AnimatingCard { get; private set; }

        /// <summary>
        /// Turns the scroll surface, menu, inventory, avatar and revert-scale buttons, and the
        /// pawns of the last batch on or off together. Pawns in earlier batches are not touched.
        /// ScrollTo and MovePlayerAlong save the previous value and restore it afterwards.
        /// </summary>
        public bool EnableInputs
        {
            get { return enableInputs; }

            set
            {
                scroll.gameObject.SetClickable(value);
                enableInputs = value;
                menuButton.GetComponent<UnityEngine.UI.Button>().interactable = value;
                menuButton.GetComponent<QuateVia.ui.menus.OpenMenu>().enabled = value;
                menuButton.GetComponent<ClickOnEsc>().enabled = value;
                inventoryButton.GetComponent<CanvasGroup>().interactable = value;
                avatarButton.GetComponent<CanvasGroup>().interactable = value;
                revertAvatarScaleButton.GetComponent<UnityEngine.UI.Button>().interactable = value;
                if (levelCreator.LastLevel != null)
                {
                    foreach (MapPawn pawn in levelCreator.LastLevel.levels.Pawns)
                    {
                        pawn.gameObject.SetClickable(value);
                    }
                    foreach (MapPawn pawn in levelCreator.LastLevel.misc.Pawns)
                    {
                        pawn.gameObject.SetClickable(value);
                    }
                }
            }
        }

        /// <summary>
        /// Only decorators that are saved with progress and have a rigidbody heavier than
        /// MASS_LIMIT_OF_HEAVY_DECORATOR are affected. For example, a mass of 2 becomes
        /// non-kinematic in giant mode, so the giant avatar can push it, and kinematic again when
        /// giant mode ends.
        /// </summary>
        private void UpdateDecoratorColliders()
        {
            IList<MapPawn> pawns = levelCreator.AllDecoratorPawns;
            foreach (var pawn in pawns)
            {
                if (pawn.ShouldSave)
                {
                    // All decorator pawns have a layer which uses rigidbody and they shouldn't be moved otherwise,
                    // therefore we hack with static rigidbodies on decorator pawns which are "tall enough" based on mass.
                    Rigidbody rb = pawn.GetComponentInChildren<Rigidbody>();
                    if (rb != null && rb.mass > MASS_LIMIT_OF_HEAVY_DECORATOR)
                        rb.isKinematic = !GiantMode;
                }
            }
        }

        /// <summary>
        /// Unregisters from the grid and stops every GoKitLite tween, including the coin marker
        /// tweens. It then clears the game pause cause, releases Instance and unsubscribes from the
        /// escape event that Awake added.
        /// </summary>
        private void OnDestroy()
        {
            if (grid != null)
            {
                grid.Unregister(this);
            }

            if (GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopAllTweens();
            }
            // Unpauses on destroy so the game pause cause is not left set after leaving the
            // map.
            Game.SetPaused(false, PauseCause.game);
            Instance = null;

            GInput.OnEscapePressedEvent -= OnEscPressed;
        }

        void Awake()
        {
            AnimatingCard = false;
            AvatarAnimationAudio.GiantMode = false;
            menuButton = FindButton("MenuButton");
            inventoryButton = FindButton("InventoryButton");
            avatarButton = FindButton("AvatarButton");
            // The coin counter is kept from animating until the move tween of the coin marker in
            // UpdateReceivedCoinCount completes and sets this back to true.
            coinCounter.CanAnimate = false;
            if (Instance != null)
            {
                Debug.LogWarning("Two MapScreen instances alive!");
            }

            Instance = this;
            GInput.OnEscapePressedEvent += OnEscPressed;

            // Whether the adventure map ad button shows comes from the level selection settings.
            if (mapAdButton != null)
                mapAdButton.SetActive(QuateVia.game.GameSettings.levelSelection.showAdventureMapAd);
        }

        /// <summary>
        /// Coins and the treasure chest name are given only when the hasPlayed setting is still
        /// false. The chest name is only stored here, and InitializeGame places the chest later.
        /// All listeners are subscribed before the InitializeGame coroutine starts, so pawn
        /// selections and card events during setup are handled.
        /// </summary>
        protected override void Start()
        {
            Player playerProgress = PlayerHandler.CurrentPlayer;
            if (!playerProgress.progress.GetSetting(ProgressID.hasPlayed, false))
            {
                // give "new player" reward only if not skipping
                if (game.GameSettings.newPlayerReward.initialCoins > 0)
                {
                    playerProgress.progress.ChangeCoinCount(game.GameSettings.newPlayerReward.initialCoins);
                }
                treasureChestName = game.GameSettings.newPlayerReward.initialTreasureChestPrefab;
            }
            Game.SetPaused(false, PauseCause.game);
            base.Start();

            // Registering makes the grid report changes to Notify. The cell size is then fitted to
            // the scroll bar height before anything is placed.
            grid.Register(this);
            grid.anchorOffset += new Vector3(0f, 0f, 0f);
            UpdateGridCellSize();

            levelCreator.LevelSelectedListeners += HandlePawnSelected;
            inventory.CardChangedListeners += HandleCardChanged;
            inventory.CardActivatedListeners += HandleCardActivated;

            if (inventoryActivator == null)
            {
                // fall back to the activator on the inventory button when the reference is not set
                inventoryActivator = inventoryButton.GetComponent<InventoryActivator>();
            }

            // Clicks on the scroll surface are turned into grid coordinates and walks in
            // HandleScrollClicked.
            scroll.gameObject.AddEventListener<MouseClickedEvent>(HandleScrollClicked);

            StartCoroutine(InitializeGame());
        }

        /// <summary>
        /// Looks only for a direct child of the object named "Buttons". If that group is missing it
        /// logs an error and returns null. If only the child is missing it returns null silently.
        /// </summary>
        private GameObject FindButton(string name)
        {
            GameObject buttonGroup = GameObject.Find("Buttons");
            if (!buttonGroup)
            {
                Debug.LogError("Expecting to find Buttons-game object containing the Exit etc. buttons!");
                return null;
            }

            Transform buttonParent = buttonGroup.transform.Find(name);
            if (buttonParent)
            {
                return buttonParent.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Saves map progress and resets the shop queue before the base class leaves the module.
        /// </summary>
        public override bool ExitModule()
        {
            SaveLevels();
            MapLevelCreator.ResetShopQueue();
            return base.ExitModule();
        }

        public void OpenMenu()
        {
            // The handler removes itself when menus close, so each OpenMenu pauses and unpauses
            // once under the manual cause.
            MenuManager.Instance.OnLeavingMenusListener += MenusClosed;
            EnableInputs = false;
            Game.SetPaused(true, PauseCause.manual);
        }

        /// <summary>
        /// Unsubscribes itself first, so each OpenMenu call matches exactly one unpause.
        /// </summary>
        private void MenusClosed(GameObject lastMenu)
        {
            MenuManager.Instance.OnLeavingMenusListener -= MenusClosed;
            EnableInputs = true;
            Game.SetPaused(false, PauseCause.manual);
        }

        /// <summary>
        /// Cancels any pending save so progress is not written in the middle of the card animation.
        /// It replaces any card already shown on the spinning card with a fresh clone of the given
        /// card. Inputs stay disabled while PlayCard runs. A save is then scheduled
        /// DEFAULT_SAVE_LEVEL_DELAY seconds later.
        /// </summary>
        IEnumerator UseCard(Card card)
        {
            AnimatingCard = true;

            StopDelayedSaveLevels();

            if (Game.IsDebugBuild)
                Debug.Log("Card \"" + card.name + "\" is selected");


            // Destroying the previous clone keeps only one card on the spinner at a time.
            if (spinningMapCard.Card != null)
            {
                Destroy(spinningMapCard.Card.gameObject);
                spinningMapCard.Card = null;
            }

            spinningMapCard.gameObject.SetActive(true);
            // Instantiate makes a copy, so the card object passed in, such as the inventory's
            // card, is not reparented or destroyed here.
            spinningMapCard.Card = Instantiate(card);
            spinningMapCard.Card.transform.SetParent(spinningMapCard.transform, false);

            if (cardUseAudio != null)
            {
                SoundEngine.Instance.Play(cardUseAudio, 1.0f, 1.0f);
            }

            EnableInputs = false;
            yield return StartCoroutine(spinningMapCard.PlayCard());
            EnableInputs = true;
            // The card's effect may change which avatar buttons can be used, so their availability
            // is refreshed after the animation.
            AvatarButtonManager.UpdateButtonsAvailability();

            DelayedSaveLevels();

            AnimatingCard = false;
        }

        /// <summary>
        /// Only MAP cards are played on the map. The inventory is closed first, so its UI does not
        /// overlap the spinning card animation.
        /// </summary>
        private void HandleCardActivated(Card card)
        {
            if (card.Category == CardCategory.MAP)
            {
                // make sure inventory is closed if the MapScreen animations are played!
                inventoryActivator.CloseInventory();
                StartCoroutine(UseCard(card));
            }
        }

        /// <summary>
        /// Selecting is enabled only for a non-null card that CanUse accepts and whose category is
        /// MAP or INVENTORY. A null card therefore disables selecting.
        /// </summary>
        private void HandleCardChanged(Card card)
        {
            bool enableSelectedCard = false;
            if (card != null && card.CanUse())
            {
                enableSelectedCard = card.Category == CardCategory.MAP || card.Category == CardCategory.INVENTORY;
            }
            inventory.selectedCard.EnableSelecting = enableSelectedCard;
        }

        /// <summary>
        /// The default avatar position is built from floor(rows / 2) and 0, so with 5 rows it uses
        /// 2 and 0. This default is used only when no position was saved.
        /// </summary>
        private void LoadLevels()
        {
            Grid.Coordinate startPosition = new Grid.Coordinate(Mathf.FloorToInt(grid.rows / 2.0f), 0);

            CoordinateReader.SetCoordinates(playerPawn, PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.mapScreenPlayerPosition, startPosition));
            // The movement monitor is reset after the avatar is placed directly on its saved
            // coordinates.
            playerPawn.GetComponentInChildren<AvatarMovementMonitor>().ResetMonitor();

            List<MapLevelProgress> progresses = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.mapScreenProgress, new List<MapLevelProgress>());
            // Only the newest batch can be marked finished here. Its selected pawn id must equal
            // the level name in the last-finished-level info from GameHandler.
            if (progresses.Count > 0)
            {
                MapLevelProgress lastLevelProgress = progresses.Last();
                // if the level was complete when the player exited the level, consider it finished
                if (lastLevelProgress.SelectedLevelPawn.HasValue)
                {
                    LastFinishedLevelInfo levelInfo = GameHandler.Instance.UseLastFinishedLevelInfo();
                    if (levelInfo != null)
                    {
                        string selectedLevel = lastLevelProgress.SelectedLevelPawn.Value.id;
                        if (selectedLevel == levelInfo.levelName)
                        {
                            // flag the level as IsFinished to show the results etc.
                            lastLevelProgress.IsFinished = true;
                        }
                    }
                }
            }
            levelCreator.LoadLevels(progresses);
        }

        /// <summary>
        /// Keeps only the last two batches, as in Skip(max(0, count - 2)).Take(2): 5 batches skip 3
        /// and keep 2. When the first kept batch starts at column 1000 or later, every kept column
        /// and the player column are shifted by that start. For example, a start of 1040, a pawn at
        /// 1045 and the player at 1050 become 0, 5 and 10. Both settings are stored with
        /// DoesNotTriggerSaveToServer.
        /// </summary>
        public void SaveLevels()
        {
            Grid.Coordinate playerPosition = CoordinateReader.GetCoordinates(playerPawn);

            // Level pawn columns can grow very large, which would eventually break the game.
            // Rebase the saved level pawn coordinates so that they start from zero.
            var processedProgress = levelCreator.GetProgress().Skip(Math.Max(0, levelCreator.levelBatches.Count - 2)).Take(2).ToList();
            if (processedProgress.Count > 0 && processedProgress[0].areaFirstColumn >= 1000)
            {
                var offset = processedProgress[0].areaFirstColumn;
                foreach (var p in processedProgress)
                {
                    p.areaFirstColumn -= offset;
                    p.areaLastColumn -= offset;

#pragma warning disable 618
                    foreach (var a in new[] { p.levelPawns, p.decoratorPawns })
                    {
                        for (var i = 0; i < a.Length; ++i)
                            a[i] = new MapLevelProgress.Pawn { id = a[i].id, row = a[i].row, column = a[i].column - offset, module = a[i].module };
                    }
#pragma warning restore 618
                }
                playerPosition.Column -= offset;
            }

            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.mapScreenProgress, processedProgress, DataChangeImportance.DoesNotTriggerSaveToServer);
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.mapScreenPlayerPosition, playerPosition, DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        private void UpdateGridCellSize()
        {
            // Cells are sized to fit the scroll bar's height, so the map rows fill the visible
            // strip.
            grid.cellSize = grid.CellSizeForHeight(scroll.BarBounds.size.y);
        }

        /// <summary>
        /// The A* grid graph covers at most the 50 rightmost map columns. Its depth is the number
        /// of rows and its node size is the cell width. The center is placed so the graph's right
        /// edge meets the right edge of the grid bounds: with 80 columns the width is 50 and the
        /// center is 25 nodes left of that edge. The graph is rescanned after every resize.
        /// </summary>
        private void UpdatePathFinder()
        {
            Bounds bounds = grid.GetBoundsWithoutMargins();

            GridGraph gridGraph = AstarPath.active.astarData.gridGraph;
            gridGraph.width = Mathf.Min(grid.columns, 50);
            gridGraph.depth = grid.rows;
            gridGraph.nodeSize = grid.cellSize.x;
            gridGraph.center = new Vector3(bounds.center.x + bounds.extents.x - gridGraph.width * gridGraph.nodeSize * 0.5f, bounds.center.y, bounds.center.z);

            gridGraph.UpdateSizeFromWidthDepth();
            gridGraph.active.Scan();
        }

        public void Notify(UnityEngine.Object sender)
        {
            if (sender == grid)
            {
                UpdateGridCellSize();
                UpdatePathFinder();
            }
        }

        /// <summary>
        /// Giant mode is on only when the whole avatar is scaled up on all three axes. (1.5, 1.5,
        /// 1.5) on the Avatar part turns it on, while (1.5, 1.5, 1) or any scale on a single body
        /// part turns it off. Returning true tells the caller that the map intercepts the scaling.
        /// </summary>
        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
        {
            if (Game.IsDebugBuild) ErrorLog.LogInfo($"OnAvatarScale: {scaleMul}, body part: {bodyPart}");
            GiantMode = bodyPart == AvatarBodyPart.Avatar && scaleMul.x > 1 && scaleMul.y > 1 && scaleMul.z > 1;

            if (revertAvatarScaleButton != null)
            {
                revertAvatarScaleButton.GetComponent<RevertAvatarScale>().SelectScalerSprite(bodyPart, scaleMul);
                revertAvatarScaleButton.SetActive(true);
            }

            return true; // intercept avatar scaling
        }

        /// <summary>
        /// Ends giant mode and hides the revert button when the scaling effect is over.
        /// </summary>
        public override void OnAvatarScaleFinished()
        {
            if (Game.IsDebugBuild) ErrorLog.LogInfo("OnAvatarScaleFinished");


            GiantMode = false;
            if (revertAvatarScaleButton != null) revertAvatarScaleButton.SetActive(false);
        }

        /// <summary>
        /// Does nothing for a null batch. Otherwise it scrolls to the batch's last column.
        /// </summary>
        private IEnumerator ScrollTo(MapLevelBatch level, bool animate = false)
        {
            if (level == null)
            {
                yield break;
            }

            yield return StartCoroutine(ScrollTo(level.lastColumn, animate));
        }

        /// <summary>
        /// Targets the center of the column: column 10 with 2-unit cells gives a distance of 21.
        /// Each frame a decorator pawn gets alpha 0 when it is at or right of the bar's left edge,
        /// and alpha 1 once it is a full fade distance to the left. The loop ends when the current
        /// distance is within 0.0001 of the target or after 10 seconds with an error. Inputs are
        /// then restored to their earlier state.
        /// </summary>
        private IEnumerator ScrollTo(int column, bool animate = false)
        {
            bool previousEnableInputs = EnableInputs;
            EnableInputs = false;
            float distance = (column + 0.5f) * grid.cellSize.x;
            scroll.animateRolling = animate;
            scroll.TargetDistance = distance;

            IList<MapPawn> decoratorPawns = levelCreator.AllDecoratorPawns;

            float loopTimeout = Time.time + 10.0f;
            bool scrollingActive = true;
            do
            {
                Bounds scrollBarBounds = scroll.BarBounds;
                float barXPos = scrollBarBounds.center.x - scrollBarBounds.extents.x;
                for (int i = 0; i < decoratorPawns.Count(); ++i)
                {
                    MapPawn pawn = decoratorPawns[i];
                    float margin = barXPos - pawn.transform.position.x;
                    float alpha = Mathf.Min(1.0f, Mathf.Max(0, margin) / SCROLL_FADE_OUT_DISTANCE_FOR_PAWNS);
                    pawn.Alpha = alpha;
                }

                scrollingActive = Math.Abs(scroll.CurrentDistance - scroll.TargetDistance) > 0.0001f;
                // When scrolling has already finished the loop does not yield, so pawn alphas are
                // still set once in the same frame.
                if (scrollingActive) yield return null;

                if (Time.time > loopTimeout)
                {
                    Debug.LogError("MapScreen.ScrollTo timed out!");
                    break;
                }
            } while (scrollingActive);

            grid.columns = column;

            EnableInputs = previousEnableInputs;
        }
        /// <summary>
        /// Finds the object tagged "Player" and creates an inactive particle instance for each foot
        /// it finds. The two instances are grouped under one parent only when both feet exist.
        /// MovePlayerAlong expects both particle objects to be set.
        /// </summary>
        private void InitializeFootstepEffects()
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            Transform lFoot = player.transform.FindTransformInChildren("LeftFoot");
            if (lFoot)
            {
                leftFootParticles = Instantiate(footstepParticlePrefab, lFoot.position, Quaternion.identity);
                leftFootParticles.SetActive(false);
                leftFootParticles.name = "Left Foot Particles";
                leftFoot = lFoot;
            }
            Transform rFoot = player.transform.FindTransformInChildren("RightFoot");
            if (rFoot)
            {
                rightFootParticles = Instantiate(footstepParticlePrefab, rFoot.position, Quaternion.identity);
                rightFootParticles.SetActive(false);
                rightFootParticles.name = "Right Foot Particles";
                rightFoot = rFoot;
            }
            if (leftFootParticles && rightFootParticles)
            {
                GameObject footstepEffectCollection = new GameObject("Footstep Particles");
                leftFootParticles.transform.parent = footstepEffectCollection.transform;
                rightFootParticles.transform.parent = footstepEffectCollection.transform;
            }
        }

        /// <summary>
        /// Runs once from Start. It loads progress, repairs or recreates the last batch when
        /// needed, and adds a new batch on the first visit or after a finished level. It then plays
        /// the creation, places a chest for new players, shows the coin change, saves, plays any
        /// queued card, and moves the avatar onto the screen if it is out of view. Inputs are off
        /// for most of the run.
        /// </summary>
        private IEnumerator InitializeGame()
        {
            // While idle, decorators do not collide with each other. MovePlayerAlong turns these
            // collisions on only during walks.
            IgnoreDecoratorCollisions(true);
            // Not awaited: this scroll runs alongside the loading steps below.
            StartCoroutine(ScrollTo(SCROLL_EXTRA_COLUMNS));
            LoadLevels();
            InitializeFootstepEffects();

            MapLevelBatch lastLevel = levelCreator.LastLevel;
            bool isSaveLevelsRequired = false;
            // A card already on the spinner turns off the appear animations.
            bool isInventoryCardSelected = spinningMapCard.Card != null;
            bool noPreviousLevels = levelCreator.levelBatches.Count == 0;
            bool isLastLevelFinished = noPreviousLevels ? false : lastLevel.isFinished;
            bool useAnimations = (noPreviousLevels || isLastLevelFinished) && !isInventoryCardSelected;
            bool showTreasureChest = !string.IsNullOrEmpty(treasureChestName);
            // A batch is treated as broken when its level group is empty or holds only non-level
            // pawns. For example, 3 pawns with 1 shop leave 2 level pawns and pass, while a single
            // shop pawn leaves 0 and fails.
            int nonLevelPawns = (lastLevel != null)
                ? lastLevel.levels.Pawns.Count(pawn => !(pawn is MapLevelPawn)) : 0;

            if (lastLevel != null)
            {
                if (lastLevel.levels.Count == 0 || lastLevel.levels.Count - nonLevelPawns <= 0)
                {
                    // When there are no level pawns, something is broken - recreate the level pawns.
                    // If the level batch contains a treasure chest, the level pawns are created when the chest is handled in
                    // "HandleTreasureChestClosing" so no need to recreate them here (and doing so would create second set
                    // of level pawns).
                    if (!lastLevel.ContainsTreasure())
                    {
                        Debug.LogWarning("Broken level batch without level pawns! (non-level pawns: " + nonLevelPawns + ")");
                        RecreateNextPlayLevels(true);
                        isSaveLevelsRequired = true;
                    }
                }
            }

            // recreate the levels when requested, unless they were just recreated above
            if (!isSaveLevelsRequired && lastLevel != null && PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.LevelSelectorShouldResetLevels, false))
            {
                Debug.Log("<color=orange> Recreating levels as requested.. </color>");
                RecreateNextPlayLevels(true);
                isSaveLevelsRequired = true;
                // unset reset flag
                PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.LevelSelectorShouldResetLevels);
            }

            // Stays off until the final step, or until the no-more-levels branch turns it back on.
            EnableInputs = false;

            if (!noPreviousLevels)
            {
                // Started without waiting. PlayLevelCreation below scrolls again to the batch it
                // gets.
                StartCoroutine(ScrollTo(lastLevel));
            }

            if (noPreviousLevels || isLastLevelFinished) // FIRST time OR when now the LAST level got finished
            {
                //When player just got the treasure chest -> treasure chest replaces the normal "next level" which would be created after the "isLastLevelFinished"
                //Otherwise they continue to the "next level" after the level is finished
                if (showTreasureChest)
                {
                    // Create an empty level batch; the level pawns are created after the chest is handled in "HandleTreasureChestClosing"
                    lastLevel = levelCreator.AddNewLevel(new List<GameLevel>());
                }
                else
                {
                    lastLevel = CreateNextLevel(); // returns null if no new levels were created
                    // When no further levels exist, the path finder, coin marker and saved
                    // progress are still updated before the game end is handled and the coroutine
                    // stops.
                    if (lastLevel == null)
                    {
                        UpdatePathFinder();
                        UpdateReceivedCoinCount(isLastLevelFinished);
                        SaveLevels();
                        HandleNoMoreLevels();
                        EnableInputs = true;
                        yield break;
                    }
                }
                isSaveLevelsRequired = true;
            }

            yield return StartCoroutine(PlayLevelCreation(lastLevel, useAnimations));

            //Reveal chest and pawns -> is played only once when chest is received when reaching the main level.
            if (showTreasureChest)
            {
                CreateTreasureChest(treasureChestName);
            }
            // The coin difference is shown only when the last level has just been finished. The
            // stored count is updated either way.
            UpdateReceivedCoinCount(isLastLevelFinished);

            if (isSaveLevelsRequired)
            {
                SaveLevels();
            }

            if (UseCardQueue != null)
            {
                Card card = UseCardQueue;
                UseCardQueue = null;
                yield return StartCoroutine(UseCard(card));
            }

            // If the avatar ends up off screen, it is moved to the player position of the first
            // visible map pawn that is found. If no pawn is visible it stays where it is.
            if (!playerPawn.GetComponentInChildren<Renderer>().isVisible)
            {
                Grid.Coordinate visiblePawnCoordinates = Grid.Coordinate.Invalid;

                MapPawn[] pawnsInScene = FindObjectsOfType<MapPawn>();
                foreach (var pawn in pawnsInScene)
                {
                    if (pawn.GetComponentInChildren<Renderer>().isVisible)
                    {
                        visiblePawnCoordinates = pawn.PlayersPosition; // the first visible pawn we find
                        break;
                    }
                }
                if (visiblePawnCoordinates.IsValid()) // move the player only if some pawn was visible
                {
                    playerPawn.GetComponent<GridPositioner>().SetPosition(visiblePawnCoordinates);
                }
            }
            EnableInputs = true;

            UpdateDecoratorColliders();
        }

        /// <summary>
        /// Unless forced, nothing happens while a queued level is flagged, so a queued level is not
        /// replaced. Otherwise the last batch's level pawns are cleared and refilled from
        /// FindNextPlayLevels(3).
        /// </summary>
        internal override void RecreateNextPlayLevels(bool forceRecreate = false)
        {
            if (!forceRecreate && PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.MapHasQueuedLevel, false))
                return;
            if (forceRecreate) {
                // remove stickyflag to make sure we can create new queued levels!
                PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.MapHasQueuedLevel);
            }
            levelCreator.LastLevel.levels.Clear();
            List<GameLevel> levels = FindNextPlayLevels(3);
            levelCreator.LastLevel.AddLevels(levels);
        }

        /// <summary>
        /// Returns null when FindNextPlayLevels returns null. A new batch starts with its level
        /// pawns fully transparent, for PlayLevelAppearCinematics to fade in, and its pawns'
        /// clickability matches EnableInputs. A batch holding exactly one level from the level
        /// queue sets the MapHasQueuedLevel flag and runs HandleLevelQueue. Any other batch clears
        /// the flag.
        /// </summary>
        private MapLevelBatch CreateNextLevel()
        {
            List<GameLevel> nextLevels = FindNextPlayLevels(3); // null if new levels are not allowed anymore

            MapLevelBatch newLevelBatch = null;
            if (nextLevels != null)
            {
                newLevelBatch = levelCreator.AddNewLevel(nextLevels);
                newLevelBatch.levels.Alpha = 0f;
                // set clickable objects
                foreach (MapPawn pawn in newLevelBatch.levels.Pawns)
                {
                    pawn.gameObject.SetClickable(EnableInputs);
                }
                foreach (MapPawn pawn in newLevelBatch.misc.Pawns)
                {
                    pawn.gameObject.SetClickable(EnableInputs);
                }
                if (nextLevels.Count == 1 && nextLevels[0].IsFromLevelQueue)
                {
                    //queued levels require special handling
                    PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.MapHasQueuedLevel, true, DataChangeImportance.Normal);
                    HandleLevelQueue();
                }
                else
                    PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.MapHasQueuedLevel, DataChangeImportance.Normal);
            }

            return newLevelBatch; //NOTE: returned newLevelBatch can be null if no new levels were found
        }

        /// <summary>
        /// Scrolls to the batch, waits one frame and rescans the path finder. It then either fades
        /// the pawns in or shows the paths fully at once.
        /// </summary>
        private IEnumerator PlayLevelCreation(MapLevelBatch level, bool useAnimations = true)
        {
            yield return StartCoroutine(ScrollTo(level, useAnimations));
            yield return null; // NOTE: pawns are destroyed after one frame, so they should be counted this yield!
            UpdatePathFinder();

            if (useAnimations)
            {
                yield return StartCoroutine(PlayLevelAppearCinematics(level));
            }
            else
            {
                // show the paths fully without animating them
                StartCoroutine(level.pathCreator.ProgressTo(1.0f, level.pathCreator.Paths, 0f));
            }
        }

        /// <summary>
        /// With no pawns it ends at once. Otherwise it plays the reveal sound, starts the fade-in
        /// without waiting and waits Mathf.Max(0.75, 1.0), which is 1 second.
        /// </summary>
        public IEnumerator PlayLevelAppearCinematics(MapLevelBatch level)
        {
            if (level.levels.Pawns.Count > 0)
            {
                SoundEngine.Instance.Play(levelShowAudioClip);

                StartCoroutine(level.levels.FadeInAll());
                yield return new WaitForSeconds(Mathf.Max(0.75f, 1.0f));
            }
            else
            {
                yield break;
            }
        }

        /// <summary>
        /// The chest is added as a misc pawn of the last batch. Clicking it later goes to the
        /// treasure chest branch of HandlePawnSelected.
        /// </summary>
        private void CreateTreasureChest(string prefabName)
        {
            MapLevelBatch batch = levelCreator.LastLevel;
            List<string> treasureChests = new List<string>() { prefabName };
            // animate appearance of a treasure chest at last level batch location
            batch.AddMiscPawns(treasureChests);
        }

        /// <summary>
        /// Creates a new instance of the appear effect at the pawn, plays it and destroys it once
        /// the particle system stops playing.
        /// </summary>
        private IEnumerator PlaySmokeEffect(MapPawn targetPawn)
        {
            ParticleSystem effect = Instantiate(appearEffect);
            effect.gameObject.SetActive(false);
            effect.transform.position = targetPawn.transform.position;
            effect.gameObject.SetActive(true);
            effect.Play();
            effect.gameObject.SetClickable(EnableInputs);
            while (effect.isPlaying)
            {
                yield return null;
            }
            Destroy(effect.gameObject);
        }

        /// <summary>
        /// For example, a stored count of 100 and a balance of 130 pop a "30" marker above and
        /// right of the avatar. The screen point is divided by the canvas scale factor to get
        /// canvas units. The marker scales in over 1 s, moves to the coin counter from 0.9 s to 1.9
        /// s and fades from 1.4 s to 1.9 s. When the move ends, the counter may animate and the
        /// marker is hidden. A difference of 0 shows nothing.
        /// </summary>
        private void UpdateReceivedCoinCount(bool showCoinMarker)
        {
            if (showCoinMarker)
            {
                // update coin marker text and launch the "rolling text + fade out" animation
                int difference = PlayerHandler.CurrentPlayer.progress.CoinCount - lastCoinCount;
                if (difference != 0)
                {
                    Canvas canvas = coinCountChangeIndicator.GetComponentInParent<Canvas>();
                    Vector2 coinMarkerScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, playerPawn.position + new Vector3(1.25f, 2.0f, 0f));
                    coinMarkerScreenPos.x /= canvas.scaleFactor;
                    coinMarkerScreenPos.y /= canvas.scaleFactor;
                    coinCountChangeIndicator.SetActive(true);

                    (coinCountChangeIndicator.transform as RectTransform).anchoredPosition = coinMarkerScreenPos;

                    coinCountChangeIndicator.GetComponentInChildren<TextMeshProUGUI>().SetText("{0}", difference);

                    CanvasGroup canvasGroup = coinCountChangeIndicator.GetComponent<CanvasGroup>();
                    GoKitLite.instance.scaleFrom(coinCountChangeIndicator.transform, 1.0f, new Vector3(0.01f, 0.01f, 0.01f))
                        .setEaseFunction(GoKitLiteEasing.Elastic.EaseOut);

                    GoKitLite.Tween moveTween = GoKitLite.instance.positionTo(coinCountChangeIndicator.transform, 1.0f, coinCounterPosition.position)
                        .setDelay(0.9f)
                        .setEaseFunction(GoKitLiteEasing.Quintic.EaseInOut);
                    GoKitLite.instance.propertyTween(new FloatTweenProperty(canvasGroup, "alpha", 0.0f), 0.5f)
                        .setDelay(1.4f)
                        .setEaseFunction(GoKitLiteEasing.Cubic.EaseIn);
                    moveTween.setCompletionHandler((tr) => {
                        coinCounter.CanAnimate = true;
                        coinCountChangeIndicator.SetActive(false);
                    });
                }
            }
            // Recorded even when no marker is shown, so the next difference counts only later
            // changes.
            lastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
        }

        /// <summary>
        /// Speed is 10 units per second, or 7.5 in giant mode: a 30-unit curve takes 3 s, or 4 s
        /// when giant. The GridPositioner is disabled, so it does not override the positions
        /// written on each fixed step. At the end the avatar snaps to the last path coordinate,
        /// progress is saved, inputs are re-enabled only if they were on before, and the path
        /// object is destroyed.
        /// </summary>
        private IEnumerator MovePlayerAlong(MapPath path)
        {
            bool wereInputsEnabled = EnableInputs;
            EnableInputs = false;
            avatarIsMoving = true;
            float duration = path.Curve.Length / (GiantMode ? 7.5f : 10.0f);

            float endTime = Time.fixedTime + duration;

            GridPositioner playerPositioner = playerPawn.GetComponent<GridPositioner>();
            playerPositioner.enabled = false;

            CameraShake camShake = null;

            IList<MapPawn> decoratorPawns = null;

            // A pending save is cancelled, because the walk saves at its end anyway.
            StopDelayedSaveLevels();

            if (GiantMode)
            {
                leftFootParticles.SetActive(true);
                leftFootParticles.GetComponent<ParticleSystem>().Play();
                rightFootParticles.SetActive(true);
                rightFootParticles.GetComponent<ParticleSystem>().Play();
                camShake = Camera.main.GetComponent<CameraShake>();
                // Camera shake is optional. Without a CameraShake component on the main camera the
                // walk only plays the foot particles.
                if (camShake)
                {
                    camShake.Shake(0f, true);
                }
                decoratorPawns = levelCreator.AllDecoratorPawns;
            }
            else
            {
                leftFootParticles.SetActive(false);
                rightFootParticles.SetActive(false);
            }

            // Decorators collide with each other while the avatar walks.
            IgnoreDecoratorCollisions(false);

            WaitForFixedUpdate delay = new WaitForFixedUpdate();
            while (Time.fixedTime <= endTime)
            {
                float timeLeft = endTime - Time.fixedTime;
                // t runs from 0 toward 1 as fixed time passes. The last step may stop short of 1,
                // which the SetPosition after the loop makes up for.
                float t = 1.0f - timeLeft / duration;

                playerPawn.position = path.Curve.PointAt(t);
                leftFootParticles.transform.position = leftFoot.position;
                rightFootParticles.transform.position = rightFoot.position;

                // The shake builds up by 0.05 per step over the first 20% of the walk and is held
                // at 1 until 70%. After that it is no longer renewed.
                if (t < 0.2f && camShake)
                {
                    camShake.ShakeTimer += 0.05f;
                }
                else if (t < 0.7f && camShake)
                {
                    camShake.ShakeTimer = 1.0f; // sustain shaking
                }

                if (decoratorPawns != null)
                {
                    for (int i = 0; i < decoratorPawns.Count; ++i)
                    {
                        MapPawn pawn = decoratorPawns[i];
                        // Each decorator is weakened at most once per walk. Its joint, if any,
                        // gets a break force of 2.5 when the horizontal squared distance to the
                        // avatar falls below 8.31875.
                        if (!pawn.Weakened && pawn.gameObject.activeSelf)
                        {
                            MeshRenderer meshRenderer = pawn.GetComponentInChildren<MeshRenderer>();
                            if (meshRenderer && meshRenderer.enabled && pawn.transform.position - playerPawn.transform.position is Vector3 delta)
                            {
                                // The height difference is dropped, so only the distance on the
                                // ground plane counts.
                                delta.y = 0;
                                float sqrDistance = delta.sqrMagnitude;
                                if (sqrDistance < 8.31875f)
                                {
                                    Rigidbody rb = pawn.GetComponentInChildren<Rigidbody>();
                                    if (rb)
                                    {
                                        Joint joint = rb.GetComponent<Joint>();
                                        if (joint)
                                        {
                                            joint.breakForce = 2.5f;
                                        }
                                    }
                                    pawn.Weakened = true;
                                }
                            }
                        }
                    }
                }

                yield return delay;
            }

            IgnoreDecoratorCollisions(true);
            leftFootParticles.GetComponent<ParticleSystem>().Stop();
            rightFootParticles.GetComponent<ParticleSystem>().Stop();
            playerPositioner.SetPosition(path.PathCoordinates[path.PathCoordinates.Count - 1]);
            playerPositioner.enabled = true;
            SaveLevels();
            if (wereInputsEnabled) EnableInputs = true;
            avatarIsMoving = false;
            Destroy(path.gameObject);
        }

        /// <summary>
        /// Cancels the pending save, if any, and clears the handle so a later call does nothing.
        /// </summary>
        public void StopDelayedSaveLevels()
        {
            if (delayedSaveLevelRoutine != null)
            {
                StopCoroutine(delayedSaveLevelRoutine);
                delayedSaveLevelRoutine = null;
            }
        }

        /// <summary>
        /// Restarts the timer on every call, so calls at 0 s and 2 s lead to a single save at 5 s
        /// with the default delay.
        /// </summary>
        public void DelayedSaveLevels(float delay = DEFAULT_SAVE_LEVEL_DELAY)
        {
            StopDelayedSaveLevels();
            delayedSaveLevelRoutine = DelayedSaveLevelsRoutine(delay);
            StartCoroutine(delayedSaveLevelRoutine);
        }

        private IEnumerator DelayedSaveLevelsRoutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            SaveLevels();
            // Clearing the handle marks that no save is pending any more.
            delayedSaveLevelRoutine = null;
        }

        /// <summary>
        /// Collisions between the Player and Map Decorators layers are always turned on. Only
        /// collisions of decorators with each other follow the argument. Both are global physics
        /// settings, so the method is static.
        /// </summary>
        private static void IgnoreDecoratorCollisions(bool ignore)
        {
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("Map Decorators"), false);
            Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Map Decorators"), LayerMask.NameToLayer("Map Decorators"), ignore);
        }

        /// <summary>
        /// The local variable named grid here is the avatar's GridPositioner, not the map Grid
        /// field. Progress is saved with the avatar already at the target, then the old position is
        /// restored and the avatar walks. Giant mode walks in a straight line and normal mode uses
        /// pathfinding. After arriving, the avatar faces the pawn and the handler is called.
        /// </summary>
        private IEnumerator SelectPawn(MapPawn pawn, Action<MapPawn> targetReachedHandler)
        {
            playerPawn.GetComponentInChildren<EyeFollower>().lookAt = pawn.transform;

            GridPositioner grid = playerPawn.GetComponent<GridPositioner>();
            Grid.Coordinate oldPlayerCoordinates = grid.GetPosition();
            Grid.Coordinate playerTargetCoordinates = pawn.PlayersPosition;

            // save the target position as the player's position before moving there
            grid.enabled = false;
            grid.SetPosition(playerTargetCoordinates);

            SaveLevels();

            grid.SetPosition(oldPlayerCoordinates);
            yield return StartCoroutine(MovePlayerTo(playerTargetCoordinates, GiantMode));
            playerPawn.GetComponentInChildren<EyeFollower>().lookAt = pawn.transform;
            playerPawn.GetComponentInChildren<AvatarMovementMonitor>().faceTargetWhenIdling = true;

            if (targetReachedHandler != null)
            {
                targetReachedHandler(pawn);
            }
        }

        /// <summary>
        /// Fades out the other level pawns and the line paths, then walks to the pawn. If escape
        /// was pressed during the walk, the zoom is skipped and reset, all pawns fade back in at
        /// once and become clickable, and inputs return. Otherwise the handler is called, which is
        /// ActivateLevelPawn when called from HandlePawnSelected.
        /// </summary>
        private IEnumerator SelectLevelPawn(MapPawn pawn, MapLevelBatch levelBatch, Action<MapPawn> targetReachedHandler)
        {
            EnableInputs = false;

            StartCoroutine(levelCreator.LastLevel.levels.FadeOutExcept(new List<MapPawn>() { pawn }));

            StartCoroutine(FadeOutNonFootstepPaths(levelCreator.LastLevel, 1.0f, true));
            isEscapePressed = false; // set when escape is pressed while the avatar is moving
            yield return StartCoroutine(SelectPawn(pawn, null));

            if (!isEscapePressed)
            {
                yield return StartCoroutine(ZoomToTarget(pawn));
            }
            if (isEscapePressed)
            {
                zoom.zoom = 1.0f;
                zoom.gameObject.SetActive(false);
                StartCoroutine(levelCreator.LastLevel.levels.FadeInAll(0f));
                SetLevelPawnsActive(levelBatch, true);
                EnableInputs = true;
            }
            else if (targetReachedHandler != null)
            {
                targetReachedHandler(pawn);
            }
        }

        /// <summary>
        /// Returns true, which consumes the press, only while the avatar walks. The walk itself
        /// continues, and only SelectLevelPawn reacts to the flag afterwards.
        /// </summary>
        private bool OnEscPressed()
        {
            if (avatarIsMoving)
            {
                isEscapePressed = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Footstep paths, the avatar's own walk trails, are left alone. Only the other path lines
        /// fade out.
        /// </summary>
        private IEnumerator FadeOutNonFootstepPaths(MapLevelBatch levelBatch, float duration, bool destroyAfter)
        {
            List<StepPath> linePaths = levelBatch.pathCreator.Paths.Where(x => !(x is FootstepPath)).ToList();
            yield return StartCoroutine(levelBatch.pathCreator.FadeOutOnly(linePaths, duration, destroyAfter));
        }

        /// <summary>
        /// A ray from the scroll camera to the center of the pawn's bounds is intersected with the
        /// wrapper's plane, and the wrapper is moved to that point. The Zoom property then tweens
        /// to 0 over 0.75 s, linearly. The coroutine waits until the tween is no longer active.
        /// </summary>
        private IEnumerator ZoomToTarget(MapPawn targetPawn)
        {
            zoom.gameObject.SetActive(true);
            zoom.Wrapper.gameObject.SetActive(true);
            Vector3 zoomTargetPosition = targetPawn.PawnBounds.WorldBounds.center;

            Ray ray = new Ray(scrollCamera.transform.position, (zoomTargetPosition - scrollCamera.transform.position));
            Plane plane = new Plane(zoom.Wrapper.forward, zoom.Wrapper.position); // plane defined as normal + point
            plane.Raycast(ray, out float distance);
            zoom.Wrapper.position = ray.origin + ray.direction.normalized * distance; // move wrapper object to a suitable place for scaling - stays the same during the actual zoom

            GoKitLite.Tween zoomTween = GoKitLite.instance.propertyTween(new FloatTweenProperty(zoom, "Zoom", 0.0f), 0.75f)
                                                          .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);

            while (GoKitLite.instance.isTweenActive(zoomTween.getId()))
            {
                yield return null;
            }
        }

        /// <summary>
        /// StopAllCoroutines stops every coroutine on this component, including a pending delayed
        /// save. The coin count is recorded before leaving, so on return the marker shows only
        /// coins gained meanwhile.
        /// </summary>
        private void ActivateLevelPawn(MapPawn selectedPawn)
        {
            StopAllCoroutines();
            lastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
            SaveLevels();
            if (selectedPawn != null)
            {
                selectedPawn.Activate();
            }
        }

        private void HandleTreasureChestClosing(TreasureChest chest)
        {
            StartCoroutine(CreateLevelAfterTreasureChest(chest));
        }

        /// <summary>
        /// Finds the misc pawn holding the closed chest, plays smoke at it, and removes it from the
        /// list before destroying it. The path finder is then rescanned without that pawn. The next
        /// level batch is then created, saved and revealed with animations.
        /// </summary>
        private IEnumerator CreateLevelAfterTreasureChest(TreasureChest chest)
        {
            for (int i = 0; i < levelCreator.LastLevel.misc.Pawns.Count; ++i)
            {
                MapPawn pawn = levelCreator.LastLevel.misc.Pawns[i];
                if (pawn.GetComponentInChildren<TreasureChest>() == chest)
                {
                    StartCoroutine(PlaySmokeEffect(pawn));
                    levelCreator.LastLevel.misc.Pawns.RemoveAt(i);
                    Destroy(pawn.gameObject);
                    UpdatePathFinder();
                    break;
                }
            }

            MapLevelBatch levelBatch = CreateNextLevel();
            SaveLevels();
            yield return StartCoroutine(PlayLevelCreation(levelBatch));
        }

        private void ActivateTreasureChest(MapPawn treasureChestPawn)
        {
            TreasureChest chest = treasureChestPawn.GetComponentInChildren<TreasureChest>();
            // Opening the chest hands out its cards. Its closing later fires
            // HandleTreasureChestClosing, which HandlePawnSelected subscribed.
            chest.GiveCards();
        }

        /// <summary>
        /// Level, shop and sticker book pawns react only when they belong to the last batch.
        /// Non-level pawns are first checked with RestrictedModule2.HandleRestriction, which can
        /// stop the selection. Any other pawn is handled only if it holds a TreasureChest: it is
        /// made unclickable so it opens once, and the avatar walks to it before it opens.
        /// </summary>
        private void HandlePawnSelected(MapPawn pawn, MapLevelBatch levelBatch)
        {
            ErrorLog.LogInfo(pawn.name + " clicked");
            if (pawn is MapLevelPawn || pawn is MapShopPawn || pawn is StickerBookPawn)
            {
                MapLevelBatch lastBatch = levelCreator.LastLevel;
                if (pawn != null && levelBatch == lastBatch)
                {
                    if (!(pawn is MapLevelPawn) && RestrictedModule2.HandleRestriction())
                    {
                        return;
                    }

                    lastBatch.selectedLevel = pawn;
                    SetLevelPawnsActive(lastBatch, false);
                    StartCoroutine(SelectLevelPawn(pawn, levelBatch, ActivateLevelPawn));
                }
            }
            else
            {
                TreasureChest chest = pawn.GetComponentInChildren<TreasureChest>();
                if (chest != null)
                {
                    pawn.gameObject.SetClickable(false);
                    chest.ClosedListeners += HandleTreasureChestClosing;
                    StartCoroutine(SelectPawn(pawn, ActivateTreasureChest));
                }
            }
        }

        /// <summary>
        /// Clickability follows the argument both ways. The hover and pulse animations are only
        /// turned off here and are not turned back on by this method.
        /// </summary>
        private static void SetLevelPawnsActive(MapLevelBatch lastLevelBatch, bool active)
        {
            List<MapPawn> pawns = lastLevelBatch.levels.Pawns;
            foreach (var pawn in pawns)
            {
                pawn.gameObject.SetClickable(active);
                if (!active)
                {
                    pawn.GetComponent<HoverPulse>().enabled = active;
                    pawn.GetComponent<PulseAnimation>().enabled = active;
                }
            }
        }

        /// <summary>
        /// The click ray must hit the clicked object's collider within 100 units and land on a
        /// valid grid cell, otherwise the click is ignored. A missed raycast is also logged. Every
        /// valid click tells the avatar it moved. A walk starts only when the avatar is idle and a
        /// path with length above 0 exists. One particle is emitted at the clicked cell, coloured
        /// by whether a walk started.
        /// </summary>
        private void HandleScrollClicked(MouseClickedEvent e)
        {
            Grid.Coordinate gridCoordinate = Grid.Coordinate.Invalid;
            if (e.sender.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(e.position), out RaycastHit hitInfo, 100.0f))
            {
                gridCoordinate = grid.GetCoordinatesOnWorldPosition(hitInfo.point);
                if (!gridCoordinate.IsValid()) {
                    return; // Not a proper position on the grid
                }
            }
            else
            {
                Debug.LogError("Unable to determine click point (" + e.position + ") on a grid plane.");
                return;
            }

            MapAvatar mapAvatar = playerPawn.GetComponentInChildren<MapAvatar>();
            if (mapAvatar != null)
            {
                mapAvatar.PlayerMoved();
            }

            playerPawn.GetComponentInChildren<AvatarMovementMonitor>().faceTargetWhenIdling = false;

            if (!avatarIsMoving)
            {
                // Fade out the path lines
                StartCoroutine(FadeOutNonFootstepPaths(levelCreator.LastLevel, 1.0f, true));

                bool walkableSpot = false;

                MapPath path = GetPathBetween(CoordinateReader.GetCoordinates(playerPawn), gridCoordinate, GiantMode);
                if (path != null && path.Curve.Length > 0f)
                {
                    walkableSpot = true;
                    StartCoroutine(MovePlayerAlong(path));
                }
                if (clickEffectEmitter != null)
                {
                    Color color = walkableSpot ? walkableEffectColor : nonWalkableEffectColor;
                    Vector3 position = grid.GetWorldPositionOnCoordinates(gridCoordinate);
                    ParticleSystem.EmitParams emitParams;
                    emitParams = new ParticleSystem.EmitParams()
                    {
                        position = position,
                        velocity = Vector3.zero,
                        startSize = clickEffectEmitter.main.startSize.constant,
                        startLifetime = clickEffectEmitter.main.startLifetime.constant,
                        startColor = color,
                    };
                    clickEffectEmitter.Emit(emitParams, 1);
                }
            }
        }

        /// <summary>
        /// With a straight line, a footstep path goes directly between the two coordinates.
        /// Otherwise the last batch's pathfinding gives the waypoints, and null is returned when it
        /// finds none.
        /// </summary>
        private MapPath GetPathBetween(Grid.Coordinate a, Grid.Coordinate b, bool useStraightLine = true)
        {
            if (useStraightLine)
            {
                return levelCreator.LastLevel.AddFootstepPath(a, b);
            }
            else
            {
                IList<Grid.Coordinate> points = levelCreator.LastLevel.FindPathPoints(a, b);
                if (points == null || points.Count == 0)
                {
                    return null;
                }

                return levelCreator.LastLevel.AddFootstepPath(points);
            }
        }

        /// <summary>
        /// Walks from the avatar's current coordinates. It finishes at once when no path can be
        /// made.
        /// </summary>
        private IEnumerator MovePlayerTo(Grid.Coordinate targetCoordinate, bool useStraightLine = true)
        {
            Grid.Coordinate from = CoordinateReader.GetCoordinates(playerPawn);
            Grid.Coordinate to = targetCoordinate;
            MapPath path = GetPathBetween(from, to, useStraightLine);
            if (path != null)
            {
                yield return StartCoroutine(MovePlayerAlong(path));
            }
        }

        /// <summary>
        /// Acts only while the gameFinished setting is 0 or less. It sets the setting to 1 and
        /// spawns the "GameEnd" resource when that resource exists, so the end sequence appears
        /// once.
        /// </summary>
        private void HandleNoMoreLevels()
        {
            if (PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.gameFinished, 0) <= 0)
            {
                Debug.Log("Game finished for the first time!");
                PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.gameFinished, 1, DataChangeImportance.Normal);
                UnityEngine.Object gameEndPrefab = Resources.Load("GameEnd");
                if (gameEndPrefab != null)
                {
                    Instantiate(gameEndPrefab);
                }
            }
        }

        /// <summary>
        /// Enables the adventure map setting before the base class starts the level selector.
        /// </summary>
        public void PlayOnNewMapClicked()
        {
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.adventureMapEnabledSetting, true, DataChangeImportance.Normal);
            StartLevelSelector();
        }
    }
}
