/*
 * Drives a level selection screen with two views: a row of stream buttons, and a grid of level
 * buttons for one chosen stream with star totals, treasure chests and previous/next stream
 * controls. Start picks the view from the static currentStreamName, so a stream that was open
 * stays open when the screen is shown again. InitStreamView and InitLevelView each tear down the
 * other view through ClearLevelsView and reuse existing child buttons before instantiating new
 * ones. AddLevelButtons must run before LoadTreasureChests and the next-stream checks, because it
 * computes currentStreamPassed and the star totals they read. Opened chests are stored in the
 * player's progress as string identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.encryption;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.pets;
using QuateVia.player;
using QuateVia.statistics;
using QuateVia.treasure;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace QuateVia.levelselector.stars
{
    public class StarsLevelSelector : BaseLevelSelector
    {
        [Header("StarsLevelSelector")]
        [SerializeField] private GameObject backButton = default;

        [SerializeField] private StreamStats streamStats = default;

        [SerializeField] private StreamMembersHolder streamMembers = default;

        [SerializeField] private LevelMembersHolder levelMembers = default;

        [SerializeField] private Material greyOutMaterial = default;
        [SerializeField] private Material fullyPassedLevelMaterial = default;

        [SerializeField] private TMPro.TextMeshProUGUI playerNameText = default;
        [SerializeField] private GameObject onlinePlayerIndicator = default;

        [SerializeField] private PetSpawner petHolder;

        [SerializeField] private avatar.InventoryActivator inventoryActivator = default;

        /// <summary>
        /// Tells whether the stream row or one stream's level grid is showing; only InitStreamView
        /// and InitLevelView change it.
        /// </summary>
        public StarsLevelSelectorState State => _state;

        /// <summary>
        /// Static, so it outlives this component and tells Start which stream to reopen; null means
        /// the stream view.
        /// </summary>
        public static string currentStreamName { get; private set; }
        /// <summary>
        /// Button for the stream or level the player should look at next, chosen while the views
        /// are built; each Init method resets both to null first.
        /// </summary>
        public Button latestStreamButton { get; private set; }
        public Button latestLevelButton { get; private set; }
        /// <summary>
        /// Set by AddLevelButtons: true only when no shown level is still unpassed.
        /// </summary>
        public bool currentStreamPassed { get; private set; }

        /// <summary>
        /// Created lazily on first read, so one chooser instance is kept for the component's
        /// lifetime.
        /// </summary>
        internal override IGenericModuleChooser genericModuleChooser
        {
            get
            {
                if (_genericModuleChooser == null)
                {
                    _genericModuleChooser = new StarsGenericModuleChooser();
                }

                return _genericModuleChooser;
            }
        }

        /// <summary>
        /// Reseeded from the stream name for each level view, then handed to the generic module
        /// chooser.
        /// </summary>
        System.Random random;
        GameLevels levels;
        StarsLevelSelectorState _state = StarsLevelSelectorState.StreamView;

        /// <summary>
        /// Stream list read once in Start and reused for every rebuild of the stream view.
        /// </summary>
        List<GameLevelStream> streamsCopy;

        /// <summary>
        /// Buttons for the active levels of the current stream, in display order; rebuilt by
        /// AddLevelButtons.
        /// </summary>
        List<StarsLevelButton> levelButtons;

        /// <summary>
        /// When true, no level is locked, and the stream view never picks a first unlocked stream,
        /// so a random stream button is used as latestStreamButton.
        /// </summary>
        public bool showAllLevels;

        /// <summary>
        /// Inspector group for the stream row; the gradient colors the buttons from first to last.
        /// </summary>
        [Serializable]
        class StreamMembersHolder
        {
            public GameObject streamViewObject;

            public Transform streamsPanel;

            public StarsStreamButton streamButtonPrefab;

            public ScrollRect streamsScroll;

            public Gradient streamsColor;

            public PulseAnimationSynched pulse = new PulseAnimationSynched();
        }

        /// <summary>
        /// Inspector group for the level grid; the chests are reparented between levelsCanvas and
        /// levelButtonsPanel as the view opens and closes.
        /// </summary>
        [Serializable]
        class LevelMembersHolder
        {
            public GameObject levelViewObject;

            public TMPro.TextMeshProUGUI streamNameText;
            public TMPro.TextMeshProUGUI streamDescriptionText;

            public StarsLevelButton levelButtonPrefab;

            public RectTransform levelButtonsPanel;

            public TMPro.TextMeshProUGUI starsText;
            public ShopButton shopButtonPrefab;

            public LevelStarsAnimation starsAnimationPrefab;

            public GameObject starGlow;

            public PulseAnimationSynched pulse = new PulseAnimationSynched();

            /// <summary>
            /// Running totals over the current stream, rebuilt from zero by AddLevelButtons;
            /// maxStars also counts locked levels, starsCount only passed ones.
            /// </summary>
            [HideInInspector] public int starsCount;
            [HideInInspector] public int maxStars;

            public TreasureChest bronzeChest;
            public TreasureChest silverChest;
            public TreasureChest goldChest;

            public Transform levelsCanvas;
            public Transform cardsParent;

            public GameObject statsButton;
            public GameObject prevStreamButton;
            public GameObject nextStreamButton;

            public GameLevelStream currentStream;
        }

        /// <summary>
        /// The byte value of each member is part of the saved chest identifier (bronze 1, silver 2,
        /// gold 3), so the order must not change.
        /// </summary>
        enum ChestLevel : byte
        {
            none, bronze, silver, gold
        }

        protected override void Start()
        {
            base.Start();

            // Underscores in the stored player name are shown as spaces.
            playerNameText.text = player.PlayerHandler.CurrentPlayer.playerName.Replace('_', ' ');
            // The indicator appears only when the current user is not a local one.
            onlinePlayerIndicator.SetActive(!user.UserHandler.Instance.CurrentUser.isLocal);

            levels = GameLevels.Instance;
            streamsCopy = levels.GetStreamsCopy(false);

            // A stream name still set from an earlier visit opens that stream's level grid
            // directly.
            if (currentStreamName == null)
            {
                InitStreamView();
            }
            else
            {
                InitLevelView(levels.GetStream(currentStreamName));
            }

            // Each time the inventory closes, the pet is activated again.
            inventoryActivator.InventoryClosedListeners += OnInventoryClosed;
        }

        private void OnInventoryClosed() => petHolder.ActivatePet();

        public enum StarsLevelSelectorState : int { StreamView, LevelView }

        void InitStreamView()
        {
            _state = StarsLevelSelectorState.StreamView;
            // Clearing the static name makes the next Start open the stream view.
            currentStreamName = null;
            backButton.SetActive(false);
            exitButton.SetActive(true);

            ClearLevelsView();

            // The view is hidden while its buttons are rebuilt and shown again at the end.
            streamMembers.streamViewObject.SetActive(false);

            streamMembers.pulse.Clear();
            bool foundCurrentStream = false;

            int streamCount = streamsCopy.Count;
            int streamChildCount = streamMembers.streamsPanel.childCount;

            float firstAvailableStreamPos = 0;
            float streamWidth = 0;

            latestStreamButton = null;
            latestLevelButton = null;

            // Existing children of the panel are reused by index and extra buttons are
            // instantiated, so repeated visits don't pile up buttons.
            for (int i = 0; i < streamCount; i++)
            {
                var stream = streamsCopy[i];
                
                StarsStreamButton streamButton;

                if (i < streamChildCount)
                {
                    streamButton = streamMembers.streamsPanel.GetChild(i).GetComponent<StarsStreamButton>();
                }
                else
                {
                    streamButton = Instantiate(streamMembers.streamButtonPrefab);
                    streamButton.transform.SetParent(streamMembers.streamsPanel, false);
                }
                // The width is read from the first button only and later drives the layout
                // padding.
                if (streamWidth <= 0)
                {
                    streamWidth = streamButton.GetComponent<LayoutElement>().preferredWidth;
                }

                // Spreads the gradient over the streams: with 5 streams, index 2 samples at 2 / 4
                // = 0.5.
                streamButton.image.color = streamMembers.streamsColor.Evaluate((float)i / (streamCount - 1));

                // foundCurrentStream tells the button whether an earlier stream has already been
                // chosen as current.
                streamButton.SetStream(stream, foundCurrentStream, streamMembers.pulse, out bool streamLocked);
                // The first stream reported as unlocked becomes current; its index is kept for the
                // scroll position.
                if (!foundCurrentStream && !streamLocked && !showAllLevels)
                {
                    foundCurrentStream = true;
                    firstAvailableStreamPos = i;
                    latestStreamButton = streamButton.button;
                }
            }

            // Panel children beyond the stream count are left over from earlier builds and are
            // hidden, not destroyed.
            for (int i = streamCount; i < streamChildCount; i++)
            {
                streamMembers.streamsPanel.GetChild(i).gameObject.SetActive(false);
            }

            // With no current stream found, including whenever showAllLevels is set, a random
            // stream button is used.
            if (latestStreamButton == null)
            {
                latestStreamButton = streamMembers.streamsPanel.GetChild(UnityEngine.Random.Range(0, streamCount)).GetComponent<StarsStreamButton>().button;
            }

            streamMembers.streamViewObject.SetActive(true);

            var horizontalLayout = streamMembers.streamsPanel.GetComponent<HorizontalLayoutGroup>();
            HorizontalLayoutGroupExtensions.SetAutoPadding(horizontalLayout, streamWidth);

            // Scrolls to the current stream: with 5 streams and the current one at index 3, the
            // position is 3 / 4 = 0.75.
            streamMembers.streamsScroll.horizontalNormalizedPosition = firstAvailableStreamPos / (streamCount - 1);
        }

        void InitLevelView(GameLevelStream stream)
        {
            ClearLevelsView();
            latestStreamButton = null;
            latestLevelButton = null;

            backButton.SetActive(true);
            exitButton.SetActive(false);
            
            levelMembers.currentStream = stream;
            currentStreamName = stream.streamName;

            _state = StarsLevelSelectorState.LevelView;
            streamMembers.streamViewObject.SetActive(false);
            levelMembers.levelViewObject.SetActive(true);
            levelMembers.statsButton.SetActive(true);

            levelMembers.streamNameText.text = stream.streamName;

            // Must come before LoadTreasureChests and the checks below, since it sets
            // currentStreamPassed, starsCount and maxStars.
            AddLevelButtons(stream);

            LoadTreasureChests();

            levelMembers.prevStreamButton.SetActive(true);

            // If the stream is not passed, the next button stays hidden from ClearLevelsView.
            if (currentStreamPassed)
            {
                // With a requirement of 1 or less, passing every level is enough to advance.
                if (game.GameSettings.levelSelection.streamAdvanceRequirement <= 1)
                {
                    levelMembers.nextStreamButton.GetComponent<Button>().interactable = true;
                    levelMembers.nextStreamButton.GetComponent<PulseAnimation>().enabled = true;
                    levelMembers.nextStreamButton.SetActive(true);
                }
                else // The tutorial arrow guides the player to the first level with under required stars
                {
                    bool streamStarsAdvanceRequirementComplete = true;
                    StarsLevelButton firstWithUnderRequiredStars = null;
                    // Finds the first level that awards more than one star and has fewer stars
                    // than the requirement; with a requirement of 2, a level at 1 of 3 stars
                    // blocks advancing and gets the arrow.
                    foreach (var levelButton in levelButtons)
                    {
                        var lvlStars = levelButton.levelStars;

                        if (lvlStars.maxStars > 1 && lvlStars.stars < game.GameSettings.levelSelection.streamAdvanceRequirement)
                        {
                            firstWithUnderRequiredStars = levelButton;
                            streamStarsAdvanceRequirementComplete = false;
                            break;
                        }
                    }
                    levelMembers.nextStreamButton.GetComponent<Button>().interactable = streamStarsAdvanceRequirementComplete;
                    levelMembers.nextStreamButton.GetComponent<PulseAnimation>().enabled = streamStarsAdvanceRequirementComplete;
                    levelMembers.nextStreamButton.SetActive(true);
                    if (firstWithUnderRequiredStars != null && firstWithUnderRequiredStars.tutorialArrow != null)
                    {
                        firstWithUnderRequiredStars.tutorialArrow.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the level grid and its controls, puts the chests back and destroys every child of
        /// cardsParent.
        /// </summary>
        void ClearLevelsView()
        {
            levelMembers.statsButton.SetActive(false);
            levelMembers.levelViewObject.SetActive(false);
            levelMembers.pulse.Clear();

            levelMembers.prevStreamButton.SetActive(false);
            levelMembers.nextStreamButton.SetActive(false);

            ResetChest(levelMembers.bronzeChest);
            ResetChest(levelMembers.silverChest);
            ResetChest(levelMembers.goldChest);

            // Destroys from the last child down, so the indexes still to be visited are unaffected
            // by removals.
            for (int i = levelMembers.cardsParent.childCount - 1; i >= 0; i--)
            {
                Destroy(levelMembers.cardsParent.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Only a chest that is active is touched; inactive chests are already reset.
        /// </summary>
        void ResetChest(TreasureChest treasureChest)
        {
            if (treasureChest != null && treasureChest.gameObject.activeSelf)
            {
                // Drops listeners added by LoadChest, so opening the chest later can't record a
                // chest for a previously shown stream.
                treasureChest.ClearOpenListeners();
                treasureChest.gameObject.SetActive(false);
                // true keeps the chest's world position while it moves off the level panel.
                treasureChest.transform.SetParent(levelMembers.levelsCanvas, true);
            }
        }

        /// <summary>
        /// Only bronze and gold are loaded; the silver chest stays hidden after ResetChest.
        /// </summary>
        void LoadTreasureChests()
        {
            LoadChest(levelMembers.bronzeChest, ChestLevel.bronze);
            LoadChest(levelMembers.goldChest, ChestLevel.gold);
        }

        void LoadChest(TreasureChest treasureChest, ChestLevel chestLevel)
        {
            bool chestOpened = IsChestOpened(chestLevel);

            // The chest is placed on the level panel so it shows in the grid.
            treasureChest.transform.SetParent(levelMembers.levelButtonsPanel, true);
            treasureChest.gameObject.SetActive(true);

            if (!chestOpened)
            {
                bool canOpen = CanOpenChest(chestLevel);
                // Unopened: the second argument says whether the chest may be opened now.
                treasureChest.SetAlreadyOpened(false, canOpen);

                if (canOpen)
                {
                    // The identifier is built when the chest is opened, from currentStreamName at
                    // that time plus the chest's byte value, e.g. a gold chest gives
                    // "<streamName>_3".
                    treasureChest.openListener += () => {
                        string chestIdentifier = currentStreamName + "_" + ((byte)chestLevel);
                        ChestOpened(chestIdentifier);
                    };
                }
            }
            else
            {
                treasureChest.SetAlreadyOpened(true, false);
            }
        }

        /// <summary>
        /// Every chest needs the stream passed; silver and gold also need star totals from
        /// AddLevelButtons.
        /// </summary>
        bool CanOpenChest(ChestLevel chestLevel)
        {
            switch (chestLevel)
            {
                case ChestLevel.bronze:
                    return currentStreamPassed;
                case ChestLevel.silver:
                    var baseStars = levelMembers.currentStream.streamLevels.Count;
                    // Halfway between one star per level and the maximum, with integer division:
                    // 10 levels and 30 max stars need 10 + 20 / 2 = 20 stars. The level count here
                    // includes inactive levels.
                    var requiredStars = baseStars + (levelMembers.maxStars - baseStars) / 2;
                    return currentStreamPassed && levelMembers.starsCount >= requiredStars;
                case ChestLevel.gold:
                    return currentStreamPassed && levelMembers.starsCount >= levelMembers.maxStars;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks the same two chests that LoadTreasureChests shows.
        /// </summary>
        public bool HasOpenableChests()
        {
            if (CanOpenChest(ChestLevel.bronze) && !IsChestOpened(ChestLevel.bronze)) { return true; }
            if (CanOpenChest(ChestLevel.gold) && !IsChestOpened(ChestLevel.gold)) { return true; }
            return false;
        }

        bool IsChestOpened(ChestLevel chestLevel)
        {
            // The empty list is the default, so a player with no saved chests reads as none
            // opened.
            List<string> openedChests = new List<string>();
            openedChests = player.PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.treasureChest, openedChests);

            // Same identifier format as the one recorded by the open listener in LoadChest.
            string chestIdentifier = currentStreamName + "_" + ((byte)chestLevel);

            return openedChests.Contains(chestIdentifier);
        }

        /// <summary>
        /// Appends to the saved list without checking for an existing entry and writes the whole
        /// list back to progress.
        /// </summary>
        void ChestOpened(string chestIdentifier)
        {
            List<string> openedChests = player.PlayerHandler.CurrentPlayer.progress.GetSetting<List<string>>(ProgressID.treasureChest, null);
            // A missing setting starts a new list.
            if (openedChests == null) { openedChests = new List<string>(); }
            openedChests.Add(chestIdentifier);
            player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.treasureChest, openedChests, DataChangeImportance.Normal);
        }

        void ShowStarsAnim(StarsLevelButton levelButton, Analysis.LevelStars levelStars)
        {
            // Each call creates a new animation object; the prefab itself is never used directly.
            LevelStarsAnimation starsAnimation = Instantiate(levelMembers.starsAnimationPrefab);
            starsAnimation.ShowStarsAnimation(levelButton, levelStars);
        }

        void AddLevelButtons(GameLevelStream stream)
        {
            // Levels marked inactive are skipped, and the rest are deep copies, so the module
            // choice below does not change the stream's own level objects.
            List<GameLevel> levelsForView = new List<GameLevel>(stream.streamLevels.Count);

            for (int i = 0; i < stream.streamLevels.Count; i++)
            {
                if (!stream.streamLevels[i].settings.inactive)
                {
                    levelsForView.Add(stream.streamLevels[i].DeepCopy());
                }
            }

            int levelCount = levelsForView.Count;

            currentStreamPassed = false;

            // The seed comes from the stream name, so module choice depends on which stream is
            // shown.
            random = new System.Random(EncryptionTool.GetRandomSeed(stream.streamName));
            genericModuleChooser.ChooseGenericModules(levelsForView, random);

            levelMembers.maxStars = 0;
            levelMembers.starsCount = 0;

            // Fetched once per build and passed to every button to decide which one animates new
            // stars.
            var lastLevelInfo = ingame.GameHandler.Instance.UseLastFinishedLevelInfo();

            levelButtons = new List<StarsLevelButton>();
            // Passed by reference: the first level never passed sets it, and every later level is
            // drawn locked.
            bool locked = false;
            for (int i = 0; i < levelCount; i++)
            {
                var level = levelsForView[i];

                levelButtons.Add(CreateLevelButton(level, i, ref locked, levelMembers.levelButtonPrefab, lastLevelInfo));
            }

            // Hides panel children left from a longer stream.
            for (int i = levelCount; i < levelMembers.levelButtonsPanel.childCount; i++)
            {
                levelMembers.levelButtonsPanel.GetChild(i).gameObject.SetActive(false);
            }

            // CreateLevelButton sets latestLevelButton only for an unpassed level, so a null here
            // means every shown level is passed.
            if (latestLevelButton == null)
            {
                currentStreamPassed = true;

                // Points the player at the first level still missing stars.
                for (int i = 0; i < levelButtons.Count; i++)
                {
                    var levelButton = levelButtons[i];
                    if (levelButton.levelStars.stars < levelButton.levelStars.maxStars)
                    {
                        latestLevelButton = levelButton.button;
                        break;
                    }
                }

                // All stars collected: a random level button is used.
                if (latestLevelButton == null)
                {
                    latestLevelButton = levelButtons[UnityEngine.Random.Range(0, levelButtons.Count)].button;
                }
            }

            levelMembers.starsText.text = string.Format("{0} / {1}", levelMembers.starsCount, levelMembers.maxStars);
            // Every star collected, which also holds at 0 / 0 when no level awards stars, turns on
            // the pulsing glow.
            if (levelMembers.starsCount >= levelMembers.maxStars)
            {
                levelMembers.starGlow.SetActive(true);
                levelMembers.pulse.AddTarget(levelMembers.starGlow.transform);
            }
        }

        StarsLevelButton CreateLevelButton(GameLevel level, int levelIndex, ref bool locked, StarsLevelButton levelButtonPrefab, LastFinishedLevelInfo lastLevelInfo)
        {
            StarsLevelButton levelButton;

            // Reuses the panel child at the same index and reactivates it, since a shorter stream
            // may have hidden it.
            if (levelIndex < levelMembers.levelButtonsPanel.childCount)
            {
                levelButton = levelMembers.levelButtonsPanel.GetChild(levelIndex).GetComponent<StarsLevelButton>();
                levelButton.gameObject.SetActive(true);
            }
            else
            {
                levelButton = Instantiate(levelButtonPrefab);
                levelButton.transform.SetParent(levelMembers.levelButtonsPanel, false);
            }

            levelButton.name = "LevelButton " + level.LevelName;
            levelButton.level = level;

            // Arrows stay off by default; InitLevelView turns one on when needed.
            if (levelButton.tutorialArrow != null)
            {
                levelButton.tutorialArrow.SetActive(false);
            }

            levelButton.levelNumber.text = (levelIndex + 1).ToString();

            // Uses the first picture the level returns.
            Sprite levelImage = level.GetLevelPicture(null)[0];
            levelButton.levelIcon.sprite = levelImage;

            var colors = levelButton.button.colors;

            var playerResult = player.PlayerHandler.CurrentPlayer.playedLevels.GetBestResult(level.FullName, false);

            var starsForLevel = player.PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(level, playerResult);

            // Added before the lock check, so locked levels still count toward the maximum.
            levelMembers.maxStars += starsForLevel.maxStars;

            // Locked levels are greyed out and return early, with their stars panel hidden and
            // levelStars not set.
            if (locked && !showAllLevels)
            {
                levelButton.button.interactable = false;
                levelButton.levelIcon.material = greyOutMaterial;
                colors.disabledColor = new Color(0.6f, 0.6f, 0.6f);
                levelButton.button.colors = colors;
                levelButton.lockIcon.SetActive(true);
                levelButton.starsPanel.SetActive(false);
                levelButton.levelNumber.color = Color.gray;
                return levelButton;
            }

            levelButton.button.interactable = true;
            levelButton.levelIcon.material = null;
            levelButton.lockIcon.SetActive(false);
            levelButton.levelNumber.color = Color.white;
            colors.disabledColor = new Color(1f, 1f, 1f, 1f);
            levelButton.button.colors = colors;

            // Pass count for the level; zero means it has never been passed.
            var timesPassed = player.PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed(level.FullName);
            if (timesPassed > 0)
            {
                // Only levels that can award stars show a panel and add to starsCount.
                if (starsForLevel.maxStars > 0)
                {
                    levelButton.starsPanel.SetActive(true);

                    // A missing last-finished info or earlier best counts as 0 percent.
                    float previousPercentage = lastLevelInfo != null && lastLevelInfo.previousBestResult != null ? lastLevelInfo.previousBestResult.Percentage : 0;
                    float newPercentage = playerResult != null ? playerResult.Percentage : 0;

                    // Stars are animated only on the level just finished and only when its best
                    // percentage went up; other levels show their stars right away.
                    if (lastLevelInfo != null && level.FullName == lastLevelInfo.levelName && newPercentage > previousPercentage)
                    {
                        levelButton.levelStars = starsForLevel;
                        ShowStarsAnim(levelButton, starsForLevel);
                    }
                    else
                    {
                        levelButton.levelStars = starsForLevel;
                        levelButton.ShowStars(starsForLevel);
                    }

                    levelMembers.starsCount += starsForLevel.stars;
                }
                else
                {
                    levelButton.levelStars = starsForLevel;
                    levelButton.starsPanel.SetActive(false);
                }

                // A passed level can be made unplayable after any pass, or only once it has all
                // stars, and is then shown with the fully-passed material.
                if (level.settings.passSettings.unplayableAfterPassed || (starsForLevel.HasAllStars && level.settings.passSettings.unplayableAfterMaxStars))
                {
                    levelButton.button.interactable = false;
                    levelButton.levelIcon.material = fullyPassedLevelMaterial;
                }
            }
            else
            {
                // The first never-passed level becomes the target and locks every level after it.
                latestLevelButton = levelButton.button;
                levelButton.ShowStars(starsForLevel);
                locked = true;
            }

            levelButton.timesPlayedText.text = string.Format("x{0}", timesPassed);
            return levelButton;
        }

        protected internal override void ProcessLevelCheat()
        {
            Game.Instance.ActivateModule(SceneName.LevelColorTap);
        }

        /// <summary>
        /// Replaying a level that already has all its stars gives no reward; the change is made on
        /// the level object passed in, before the base class starts it.
        /// </summary>
        public override void StartLevel(GameLevel level)
        {
            // No result is passed to GetLevelStars here, unlike in CreateLevelButton.
            var levelStars = player.PlayerHandler.CurrentPlayer.playedLevels.GetLevelStars(level, null);
            if (levelStars.stars >= levelStars.maxStars)
            {
                level.settings.rewardSettings.rewardType = game.Reward.RewardType.None;
            }
            base.StartLevel(level);
        }

        /// <summary>
        /// Closes one layer per call: the open stream stats first, returning false, then the level
        /// grid back to the stream view, returning true; only from the stream view does the base
        /// class handle it.
        /// </summary>
        public override bool ExitModule()
        {
            if (streamStats.gameObject.activeInHierarchy)
            {
                streamStats.gameObject.SetActive(false);
                return false;
            }
            else if (_state == StarsLevelSelectorState.LevelView)
            {
                InitStreamView();
                return true;
            }
            else
            {
                return base.ExitModule();
            }
        }

        /// <summary>
        /// Entry point for a stream button, which passes its stream copy.
        /// </summary>
        public void ShowStreamLevels(GameLevelStream streamCopy)
        {
            InitLevelView(streamCopy);
        }

        public void ShowCurrentStreamStats()
        {
            // Looks up the stream by the current name; ShowStreamStats ignores a null stream.
            ShowStreamStats(levels.GetStream(currentStreamName));
        }

        public void ShowStreamStats(GameLevelStream stream)
        {
            if (stream != null)
            {
                streamStats.gameObject.SetActive(true);
                streamStats.SetStream(stream);
            }
        }

        /// <summary>
        /// Cheat that works only in the level view, on a stream not yet passed, with cheats
        /// enabled.
        /// </summary>
        internal void SkipStream()
        {
            if (State == StarsLevelSelectorState.LevelView && !currentStreamPassed && Ekapeli.CheatsEnabled)
            {
                var listStream = levels.GetStream(currentStreamName);
                var playedLevels = player.PlayerHandler.CurrentPlayer.playedLevels;
                // Walks every level of the stream, inactive ones included, and records one pass
                // for each level not yet passed.
                foreach (var sl in listStream.streamLevels)
                {
                    if(playedLevels.GetTimesPassed(sl.FullName) <= 0) // Mark the level as passed
                    {
                        playedLevels.AddTimes(sl.FullName, 1, 1);
                    }
                }

                // Rebuilding the view recomputes currentStreamPassed, so chests and the next
                // button update at once.
                InitLevelView(listStream);
            }
        }
    }
}
