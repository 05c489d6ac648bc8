/*
 * Builds the whole game's configuration from one GameID at startup. LoadSettings creates the
 * launch config, switches the language to its locale and sets up data storage. It then replaces
 * every static settings object with a fresh default instance, and a switch on the GameID adjusts
 * the fields for that product family. Several branches also create a player stats provider and
 * register it, along with alert and graph listeners, on the PlayerDataProcessor held by
 * GeneralSettings. GENERAL_DIMENSION_TEST additionally wires dimension triggers whose listeners
 * change the current player's progress when they fire. The static properties are meant to be read
 * only after LoadSettings has run.
 */
using UnityEngine;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.game.Reward;
using QuateVia.levelchooser;
using QuateVia.levels;
using Localization;

namespace QuateVia.game
{
	/// <summary>
	/// Static holder for all settings groups; its state exists only after LoadSettings has filled
	/// it, and a later call replaces everything.
	/// </summary>
	public class GameSettings
	{
		private static DefaultDelegate triggerTriggeredListener;
	    /// <summary>
	    /// These settings groups have private setters, so only LoadSettings assigns them. Each is
	    /// null until the first LoadSettings call, and a new instance replaces it on every call.
	    /// </summary>
	    public static LevelSelectionSettings levelSelection { get; private set; }
        public static DimensionSettings dimensionSettings { get; private set; }
        public static ResearchSettings researchSettings { get; private set; }
        public static NewPlayerReward newPlayerReward{ get; private set; }
        public static PlayerCreationSettings playerCreation { get; private set; }
	    public static CardSettings cardSettings { get; private set; }
	    public static ShopSettings shopSettings { get; private set; }
	    public static RewardSettings rewardSettings { get; private set; }
	    public static OnlineSettings onlineSettings { get; private set; }
        public static TextSettings textSettings { get; private set; }
        public static LoggingSettings logging { get; private set; }
	    public static UISettings uiSettings { get; private set; }
	    public static SoundSettings soundSettings { get; private set; }
	    public static AdventureMapSettings adventureMapSettings { get; private set; }
	    public static GeneralSettings generalSettings { get; private set; }

	    /// <summary>
	    /// These shortcuts read through generalSettings. Before LoadSettings has run,
	    /// generalSettings is null and reading any of them throws a NullReferenceException.
	    /// </summary>
	    public static bool isGame { get { return generalSettings.isGame; } }
	    public static bool isEkapeli { get { return generalSettings.isEkapeli; } }
	    public static bool isGraphoGame { get { return generalSettings.isGraphoGame; }  }
	    public static string defaultSoundFolder { get { return generalSettings.defaultSoundFolder; } }

	    /// <summary>
	    /// Stored on the current GeneralSettings rather than here. Because LoadSettings creates a
	    /// new GeneralSettings, a provider assigned in an earlier call is not kept. The setter is
	    /// internal, so only code in this assembly, such as LoadSettings, can replace it.
	    /// </summary>
	    public static player.stats.IPlayerStatsProvider PlayerStatsProvider
	    { get { return generalSettings.PlayerStatsProvider; }
	        internal set { generalSettings.PlayerStatsProvider = value; }
	    }
	    /// <summary>
	    /// Also lives on GeneralSettings. The switch below registers listeners on whatever
	    /// processor the freshly built GeneralSettings holds, so that object must exist before any
	    /// AddListener call.
	    /// </summary>
	    public static player.stats.PlayerDataProcessor PlayerDataProcessor
	    { get { return generalSettings.PlayerDataProcessor; }
	        internal set { generalSettings.PlayerDataProcessor = value; }
	    }

	    /// <summary>
	    /// Callers that pass no argument get SPELLO_EKAPELI. The steps run in a fixed order: launch
	    /// config, language, storage, default settings objects, then per-game overrides. The final
	    /// spawn check after the switch sees whatever shop system the chosen case left.
	    /// </summary>
	    public static void LoadSettings(GameID gameID = GameID.SPELLO_EKAPELI)
		{
            // The new LaunchConfig must exist first, because the next two lines read
            // LaunchConfig.Instance for the locale and for the storage setup.
            LaunchConfig.Instance = new LaunchConfig( gameID );

			// Language follows the locale of the config just built for this gameID. A second call
			// with a different ID switches the language again.
			Language.SwitchLanguage(LaunchConfig.Instance.Locale);

		    // Storage is created from the same config instance, so it matches the chosen game.
		    files.DataStorage.CreateInstance(LaunchConfig.Instance);

            // Every group is rebuilt from its default constructor here. Any field a case below
            // does not touch keeps that default, and no value survives from an earlier
            // LoadSettings call. generalSettings is created last, but no property that reads
            // through it is used before the switch, so the order within this block does not matter
            // for it.
            levelSelection = new LevelSelectionSettings();
            dimensionSettings = new DimensionSettings();
            researchSettings = new ResearchSettings();
            newPlayerReward = new NewPlayerReward();
            playerCreation = new PlayerCreationSettings();
		    cardSettings = new CardSettings();
            shopSettings = new ShopSettings();
            rewardSettings = new RewardSettings();
		    onlineSettings = new OnlineSettings();
            textSettings = new TextSettings();
            logging = new LoggingSettings();
		    uiSettings = new UISettings();
		    soundSettings = new SoundSettings();
		    adventureMapSettings = new AdventureMapSettings();
		    generalSettings = new GeneralSettings();

            // Each case overrides only the fields it cares about. Later assignments inside a case
            // win over earlier ones, which the Ekapeli group relies on heavily.
            switch( gameID )
            {
                case GameID.SPELLO_EKAPELI:
                case GameID.EkapeliMaahanmuuttaja:
                case GameID.SpelEtt:
                case GameID.EKAPELI_ADVENTURE_COINS:
                case GameID.EKAPELI_ADVENTURE:
                case GameID.EKAPELI_ADVENTURE_QUESTS:
                    // Six IDs share this block. First come settings common to all of them, then a
                    // three-way branch on EkapeliMaahanmuuttaja, SpelEtt or the rest, and finally
                    // further ifs that override values for the three adventure IDs.
                    generalSettings.isEkapeli = true;
                    uiSettings.ShowFeedbackScreen = true;
                    textSettings.showPlayerLetterCaseSetting = true;
                    textSettings.showSyllableSetting = true;

                    // Only this group sets an update info location. The other cases keep the
                    // OnlineSettings default.
                    onlineSettings.updateInfoURL = "http://updates.example/updateInfoEkapeli.xml";
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.allowIngameRegistration = true;
                    onlineSettings.forceLocalModeOnly = false;

                    // The Ekapeli group uses an adaptive shop price system with random-and-full
                    // progress and the appearing shopkeeper. Because of that, the MultipleShops
                    // check after the switch never adds its spawn for these IDs.
                    shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;

                    adventureMapSettings.CollectibleGemsMultiplier = 1;
                    adventureMapSettings.collectPoints = true;

                    shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;
                    shopSettings.shopSystem = ShopSettings.ShopSystemType.AppearingShopkeeper;
                    shopSettings.showLockedItems = false;

                    // Two spawn kinds are appended to the freshly built map settings. ReadAll
                    // appends "pets" in the same way.
                    adventureMapSettings.allowedRandomSpawns.Add( "goldbonus" );
                    adventureMapSettings.allowedRandomSpawns.Add( "hideandseek" );

                    // With zero required levels and an interval of 1, quests are not held back by
                    // a level count here. Whether quests appear at all is decided later by
                    // EnableQuests.
                    adventureMapSettings.RequireLevelsPlayedBeforeQuests = 0;
                    adventureMapSettings.QuestSpawnInterval = 1;

                    adventureMapSettings.questChooser = new EkapeliQuestChooser();

                    // This 23-letter list is what the stats provider and the letter listeners
                    // below receive, unless the SpelEtt branch replaces it with its own 25-letter
                    // list first.
                    generalSettings.letterScreenLetters = new string[] { "A", "B", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "R", "S", "T", "U", "V", "Y", "Ä", "Ö" };

                    // The three-way branch sets the letter case, the level selector and the sound
                    // folder. Because it runs before the adventure overrides further down, the
                    // adventure IDs first get the else branch here and then have their
                    // levelSelection replaced.
                    if (gameID == GameID.EkapeliMaahanmuuttaja)
                    {
                        textSettings.letterCase = ItemCase.UpperCase;
                        // Upper case and a MAP selector with a custom chooser. Quests and progress
                        // collection are turned off, overriding the Ekapeli defaults.
                        levelSelection = new LevelSelectionSettings( LevelSelectorType.MAP, levelChooser: new EkapeliMaahanmuuttajaLevelChooser("Practice", "StoryRewards"));
                        levelSelection.showAdventureMapAd = true;
                        generalSettings.defaultSoundFolder = "sound";
                        adventureMapSettings.EnableQuests = false;
                        adventureMapSettings.collectProgress = false;
                    }
                    else if (gameID == GameID.SpelEtt)
                    {
                        textSettings.letterCase = ItemCase.LowerCase;
                        // SpelEtt uses an ADVENTURE_MAP selector with quests off. It also replaces
                        // the letter list, so the listeners registered below are built from the
                        // 25-letter array, and it hides the syllable setting and the credits
                        // button.
                        levelSelection = new LevelSelectionSettings( LevelSelectorType.ADVENTURE_MAP, levelChooser: new SpelEttLevelChooser("letters", "words"));
                        adventureMapSettings.EnableQuests = false;
                        generalSettings.defaultSoundFolder = "sound";
                        generalSettings.letterScreenLetters = new string[] { "A", "B", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "R", "S", "T", "U", "V", "X", "Y", "Å", "Ä", "Ö" };
                        textSettings.showSyllableSetting = false;
                        uiSettings.creditsButtonEnabled = false;
                    }
                    else
                    {
                        // Reached by SPELLO_EKAPELI and the three EKAPELI_ADVENTURE IDs. Progress
                        // collection is switched on here, and the two adventure cases without
                        // quests switch it off again below.
                        textSettings.letterCase = ItemCase.LowerCase;
                        adventureMapSettings.collectProgress = true;
                        // MAP selector with Practice and Assessment streams and a chooser over
                        // four stream names. The three adventure IDs replace this object at the
                        // later override.
                        levelSelection = new LevelSelectionSettings( LevelSelectorType.MAP, "Practice", "Assessment", levelChooser: new EkapeliAlkuLevelChooser("Practice", "Words", "Fluency", "DurationPractice"));
                        levelSelection.showAdventureMapAd = true;
                        generalSettings.defaultSoundFolder = "sound/kirjainaanet";

                        // Only this branch limits the reading level options, to these five. The
                        // other branches keep the GeneralSettings default.
                        generalSettings.ReadingLevelSettingsAvailable = new[] {
                            ReadingLevelSetting.Automatic,
                            ReadingLevelSetting.Letters,
                            ReadingLevelSetting.Words,
                            ReadingLevelSetting.AuditoryDuration,
                            ReadingLevelSetting.Fluency,
                        };
                    }

                    // From here on, the settings apply to every ID in the Ekapeli group again,
                    // whichever branch ran above.
                    uiSettings.ScoreMeterType = ScoreMeterType.RADIAL;
                    uiSettings.showHeadPhoneReminder = true;
                    // CollectCoins is the group default. EKAPELI_ADVENTURE_COINS overwrites it
                    // with ConstantCoins below.
                    rewardSettings.defaultReward = RewardType.CollectCoins;
                    logging.sendLogs = true;
                    logging.miniLogs = true;
                    logging.fullLogs = true;

                    generalSettings.defaultWaitAfterWrong = 2;

                    // The group default is a correct-and-wrong summary with details hidden.
                    // EKAPELI_ADVENTURE_COINS switches to a star summary and also hides the
                    // percentage.
                    rewardSettings.levelSummary = LevelSummaryType.CorrectAndWrong;
                    rewardSettings.hideLevelSummaryDetails = true;

                    playerCreation.PinSettingType = player.PINType.HousePassCode;
                    uiSettings.showPlayerInfoMenu = true;

                    // The provider has to be assigned before the next line, which registers that
                    // same provider as a listener. Every listener built from letterScreenLetters
                    // receives the same array reference, taken after any SpelEtt replacement.
                    PlayerStatsProvider = new player.stats.EkapeliAlkuPlayerStatsProvider(generalSettings.letterScreenLetters);
                    PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    PlayerDataProcessor.AddListener(new player.stats.CurrentPlayerKnowledge(generalSettings.letterScreenLetters), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LetterMistakeAlertProcessor(generalSettings.letterScreenLetters), true);
                    PlayerDataProcessor.AddListener(new player.alerts.ReverseReadingAlertProcessor(), true);
                    // The two graph listeners are the only ones in this group registered with
                    // false as the second argument. All other listeners here pass true.
                    PlayerDataProcessor.AddListener(new player.stats.LetterLearnedGraph(generalSettings.letterScreenLetters), false);
                    PlayerDataProcessor.AddListener(new player.stats.ReadingLevelGraph(), false);
                    // The auditory duration alert is added only for these two IDs. SpelEtt and the
                    // three adventure IDs do not get it.
                    if (gameID == GameID.EkapeliMaahanmuuttaja || gameID == GameID.SPELLO_EKAPELI)
                    {
                        PlayerDataProcessor.AddListener( new player.alerts.AuditoryDurationAlertProcessor(), true);
                    }

                    generalSettings.limitExtraActivitySecondsPerLevel = 120;

                    // Adventure override, shared by all three adventure IDs. It replaces the MAP
                    // selector from the else branch with ADVENTURE_MAP while keeping the same
                    // streams and chooser, and it turns on the player code prompt without
                    // validation.
                    if (gameID == GameID.EKAPELI_ADVENTURE_COINS || gameID == GameID.EKAPELI_ADVENTURE || gameID == GameID.EKAPELI_ADVENTURE_QUESTS)
                    {
                        levelSelection = new LevelSelectionSettings( LevelSelectorType.ADVENTURE_MAP, "Practice", "Assessment", levelChooser: new EkapeliAlkuLevelChooser("Practice", "Words", "Fluency", "DurationPractice"));
                        playerCreation.playerCreationScene = SceneName.NewPlayerSettings;
                        playerCreation.askPlayerCode = true;
                        playerCreation.validatePlayerCode = false;
                    }
                    // Example for EKAPELI_ADVENTURE_COINS. The reward goes from CollectCoins to
                    // ConstantCoins worth 5, the summary becomes Stars with its details and
                    // percentage hidden, and quests and progress collection both end up false.
                    if (gameID == GameID.EKAPELI_ADVENTURE_COINS)
                    {
                        rewardSettings.defaultReward = RewardType.ConstantCoins;
                        rewardSettings.constantCoinsRewardAmount = 5;
                        rewardSettings.levelSummary = LevelSummaryType.Stars;
                        rewardSettings.hideLevelSummaryDetails = true;
                        rewardSettings.hideLevelSummaryPercent = true;
                        adventureMapSettings.EnableQuests = false;
                        adventureMapSettings.collectProgress = false;
                    }
                    // Both of these IDs first get quests and progress collection turned off. The
                    // reward and summary are set back to the same values the group default already
                    // gave.
                    if (gameID == GameID.EKAPELI_ADVENTURE || gameID == GameID.EKAPELI_ADVENTURE_QUESTS)
                    {
                        rewardSettings.defaultReward = RewardType.CollectCoins;
                        rewardSettings.levelSummary = LevelSummaryType.CorrectAndWrong;
                        adventureMapSettings.EnableQuests = false;
                        adventureMapSettings.collectProgress = false;
                    }
                    // Because this runs after the block above, EKAPELI_ADVENTURE_QUESTS ends with
                    // quests and progress collection both true, while EKAPELI_ADVENTURE keeps them
                    // false.
                    if (gameID == GameID.EKAPELI_ADVENTURE_QUESTS)
                    {
                        adventureMapSettings.EnableQuests = true;
                        adventureMapSettings.collectProgress = true;
                    }
				    break;
                case GameID.SPELLO_PELI:
                case GameID.SPELLO_EKAPELI_SPINNER:
                    // Two IDs share a fully local setup. Local mode is forced, registration is
                    // disabled and log sending is off, although mini and full logs are still kept.
                    textSettings.letterCase = ItemCase.Automatic;
                    uiSettings.ShowFeedbackScreen = false;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = true;

                    logging.sendLogs = false;
                    logging.miniLogs = true;
                    logging.fullLogs = true;

                    // Replaces the default selector with a STARS selector that has no streams or
                    // chooser given.
                    levelSelection = new LevelSelectionSettings( LevelSelectorType.STARS );

                    // Clearing two bits leaves every other category the default allowed. For
                    // example, a default with FACES, OUTFITS and PETS set keeps only PETS.
                    cardSettings.availableCardCategories &= ~CardCategory.FACES;
                    cardSettings.availableCardCategories &= ~CardCategory.OUTFITS;

                    shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
                    shopSettings.showLockedItems = true;
                    // Shop prices get a 1.5 multiplier. The Spello child and dimension cases use
                    // 1.
                    shopSettings.shopPriceMultiplier = 1.5f;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;
                    rewardSettings.rewardCoinMultiplier = 1;
                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;

                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = player.PINType.None;

                    uiSettings.itemTextBraceReplacement1 = "<alpha=#88>";

                    //Session length
                    generalSettings.SessionLevelTimeSeconds = 600;

                    uiSettings.instructorType = InstructorType.Starling;

                    uiSettings.minButtonSizeCM = 0.9f;

                    // A separate ResearchSettings object is built and adjusted, with profile
                    // export turned on, before it replaces the default at the assignment further
                    // down. Until then, researchSettings still holds the instance created at the
                    // top of the method.
                    var spelloResearch = new ResearchSettings{limitExtraActivitySeconds = 180};

                    uiSettings.allowCreditsWithoutPlayer = false;

                    spelloResearch.automaticProfileExport = true;

                    rewardSettings.showFireworksReward = true;
                    rewardSettings.levelSummary = LevelSummaryType.Stars;

                    // The expiration value is set to -1. LIST_EXPIRING is the only case that sets
                    // a positive number.
                    generalSettings.expirationDays = -1;
                    researchSettings = spelloResearch;

                    soundSettings.DefaultMusicVolume = 0.1f;
                    soundSettings.DefaultEffectsVolume = 0.2f;
                    // The second constructor flag is true only for this case. The child,
                    // dimension-test and ReadAll cases pass true and false, or false and false.
                    PlayerStatsProvider = new player.stats.RenviLorPlayerStatsProvider(true, true);
                    PlayerStatsProvider.showCorrectPercentageSorting = true;
                    // Unlike the Ekapeli group, no letter list is involved. Every Spello case
                    // registers the provider and the same three alert processors, all with true.
                    PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    PlayerDataProcessor.AddListener(new player.alerts.OverallPercentageAlertProcessor(), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LastPlayedAlertProcessor(), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LevelTimeAlertProcessor(), true);
				    break;
                // This block, SPELLO_LAPSET_TEST and SPELLO_LAPSET_LOCAL are near copies, so a
                // change meant for all of them has to be made in each. TEST differs only in using
                // the "sound" folder. LOCAL turns the feedback screen and registration off, forces
                // local mode and sets expirationDays to -1.
                case GameID.SPELLO_LAPSET:
                case GameID.SPELLO_LAPSET_ONLINE:
                    textSettings.letterCase = ItemCase.LowerCase;
                    uiSettings.ShowFeedbackScreen = true;

                    // These IDs disallow local mode and allow registration in the game. Logs are
                    // sent after each level.
                    onlineSettings.AllowLocalMode = false;
                    onlineSettings.allowIngameRegistration = true;
                    onlineSettings.forceLocalModeOnly = false;

                    logging.miniLogs = true;
                    logging.fullLogs = true;
                    logging.sendLogsAfterEachLevel = true;
                    logging.sendLogs = true;

                    uiSettings.showPlayerInfoMenu = true;

                    levelSelection = new LevelSelectionSettings(LevelSelectorType.STARS);
                    // The STARS selector is given a stream advance requirement of 2. The Spello
                    // game case leaves the default in place.
                    levelSelection.streamAdvanceRequirement = 2;

                    cardSettings.availableCardCategories &= ~CardCategory.FACES;
                    cardSettings.availableCardCategories &= ~CardCategory.OUTFITS;

                    shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
                    shopSettings.showLockedItems = true;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;
                    // Coins use a 2 multiplier and shop prices a 1 multiplier, compared with 1 and
                    // 1.5 in the Spello game case.
                    rewardSettings.rewardCoinMultiplier = 2;
                    shopSettings.shopPriceMultiplier = 1;

                    //Session length
                    generalSettings.SessionLevelTimeSeconds = 600;
                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;

                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = player.PINType.Default;

                    uiSettings.minButtonSizeCM = 0.9f;

                    generalSettings.defaultSoundFolder = "sound/ItemSounds";

                    uiSettings.instructorType = InstructorType.Starling;

                    rewardSettings.showFireworksReward = true;
                    rewardSettings.levelSummary = LevelSummaryType.Stars;

                    // Replaces the default research settings with a 180-second extra activity
                    // limit, as the Spello game case does, but without automatic profile export.
                    researchSettings = new ResearchSettings { limitExtraActivitySeconds = 180 };

                    PlayerStatsProvider = new player.stats.RenviLorPlayerStatsProvider(true, false);
                    PlayerStatsProvider.showCorrectPercentageSorting = true;
                    PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    PlayerDataProcessor.AddListener(new player.alerts.OverallPercentageAlertProcessor(), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LastPlayedAlertProcessor(), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LevelTimeAlertProcessor(), true);
                    break;
                // The same settings as the SPELLO_LAPSET block, except that the sound folder is
                // "sound" instead of "sound/ItemSounds".
                case GameID.SPELLO_LAPSET_TEST:
                    textSettings.letterCase = ItemCase.LowerCase;
                    uiSettings.ShowFeedbackScreen = true;

                    onlineSettings.AllowLocalMode = false;
                    onlineSettings.allowIngameRegistration = true;
                    onlineSettings.forceLocalModeOnly = false;

                    logging.miniLogs = true;
                    logging.fullLogs = true;
                    logging.sendLogsAfterEachLevel = true;
                    logging.sendLogs = true;

                    uiSettings.showPlayerInfoMenu = true;

                    levelSelection = new LevelSelectionSettings(LevelSelectorType.STARS);
                    levelSelection.streamAdvanceRequirement = 2;

                    cardSettings.availableCardCategories &= ~CardCategory.FACES;
                    cardSettings.availableCardCategories &= ~CardCategory.OUTFITS;

                    shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
                    shopSettings.showLockedItems = true;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;
                    rewardSettings.rewardCoinMultiplier = 2;
                    shopSettings.shopPriceMultiplier = 1;

                    //Session length
                    generalSettings.SessionLevelTimeSeconds = 600;
                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;

                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = player.PINType.Default;

                    uiSettings.minButtonSizeCM = 0.9f;

                    generalSettings.defaultSoundFolder = "sound";

                    uiSettings.instructorType = InstructorType.Starling;

                    rewardSettings.showFireworksReward = true;
                    rewardSettings.levelSummary = LevelSummaryType.Stars;

                    researchSettings = new ResearchSettings { limitExtraActivitySeconds = 180 };

                    PlayerStatsProvider = new player.stats.RenviLorPlayerStatsProvider(true, false);
                    PlayerStatsProvider.showCorrectPercentageSorting = true;
                    PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    PlayerDataProcessor.AddListener(new player.alerts.OverallPercentageAlertProcessor(), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LastPlayedAlertProcessor(), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LevelTimeAlertProcessor(), true);
                    break;
                // The local variant of the child block. Local mode is forced, registration and the
                // feedback screen are off and expirationDays is -1, yet the logging flags still
                // include sending logs after each level.
                case GameID.SPELLO_LAPSET_LOCAL:
                    textSettings.letterCase = ItemCase.LowerCase;
                    uiSettings.ShowFeedbackScreen = false;

                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.forceLocalModeOnly = true;

                    logging.miniLogs = true;
                    logging.fullLogs = true;
                    logging.sendLogsAfterEachLevel = true;
                    logging.sendLogs = true;

                    generalSettings.expirationDays = -1;

                    levelSelection = new LevelSelectionSettings(LevelSelectorType.STARS);
                    levelSelection.streamAdvanceRequirement = 2;

                    cardSettings.availableCardCategories &= ~CardCategory.FACES;
                    cardSettings.availableCardCategories &= ~CardCategory.OUTFITS;

                    shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
                    shopSettings.showLockedItems = true;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;
                    rewardSettings.rewardCoinMultiplier = 2;
                    shopSettings.shopPriceMultiplier = 1;

                    //Session length
                    generalSettings.SessionLevelTimeSeconds = 600;
                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;

                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = player.PINType.Default;

                    uiSettings.minButtonSizeCM = 0.9f;

                    generalSettings.defaultSoundFolder = "sound/ItemSounds";

                    uiSettings.instructorType = InstructorType.Starling;

                    rewardSettings.showFireworksReward = true;
                    rewardSettings.levelSummary = LevelSummaryType.Stars;

                    researchSettings = new ResearchSettings { limitExtraActivitySeconds = 180 };

                    PlayerStatsProvider = new player.stats.RenviLorPlayerStatsProvider(true, false);
                    PlayerStatsProvider.showCorrectPercentageSorting = true;
                    PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    PlayerDataProcessor.AddListener(new player.alerts.OverallPercentageAlertProcessor(), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LastPlayedAlertProcessor(), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LevelTimeAlertProcessor(), true);
                    break;
                // The only case that configures adaptation dimensions. It sets content
                // requirements, adds triggers and limits, attaches listeners that change the
                // current player's progress, and calls Activate last.
                case GameID.GENERAL_DIMENSION_TEST:
                    // The card ID listed here is excluded from the card pool, and outfits are
                    // cleared from the categories.
                    cardSettings.BlacklistCardIDs(new[] { 371354957 });
                    cardSettings.availableCardCategories &= ~CardCategory.OUTFITS;

                    shopSettings.shopPriceMultiplier = 1;
                    // Shop progress here is based on the passed level count percentage, with a
                    // dynamic limit of 1 and a target of 100 passed levels.
                    shopSettings.progressType = ShopSettings.ProgressType.PassedLevelCountPercentage;
                    shopSettings.dynamicLimit = 1;
                    shopSettings.passedLevelsTarget = 100;
                    shopSettings.showLockedItems = false;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = true;

                    // Replaces the default new-player reward with one built from 50 and the named
                    // prefab.
                    newPlayerReward = new NewPlayerReward(50, "GoldTreasurePrefab");
                    uiSettings.showPlayerInfoMenu = true;

                    uiSettings.itemTextBraceReplacement1 = "<color=#850000>";
                    textSettings.letterCase = ItemCase.LowerCase;

                    // MAP selector with a single Practice stream and a chooser whose
                    // pre-assessment stream is named "Pre-Assessment".
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, "Practice", levelChooser: new levelchooser.GeneralDimensionLevelChooser {preAssessmentStreamName = "Pre-Assessment"});
                    generalSettings.defaultSoundFolder = "sound";
                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;
                    rewardSettings.rewardCoinMultiplier = 2;

                    logging.miniLogs = true;
                    logging.fullLogs = true;
                    logging.sendLogsAfterEachLevel = true;
                    logging.sendLogs = true;

                    generalSettings.defaultWaitAfterWrong = 2;

                    generalSettings.SessionLevelTimeSeconds = 600;
                    researchSettings = new ResearchSettings { limitExtraActivitySeconds = 180 };

                    uiSettings.instructorType = InstructorType.Starling;
                    uiSettings.minButtonSizeCM = 0.9f;

                    rewardSettings.levelSummary = LevelSummaryType.Stars;
                    rewardSettings.hideLevelSummaryDetails = true;

                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;
                    playerCreation.askPlayerCode = false;
                    playerCreation.PinSettingType = player.PINType.Default;

                    PlayerStatsProvider = new player.stats.RenviLorPlayerStatsProvider(false, false);
                    PlayerStatsProvider.showCorrectPercentageSorting = true;
                    PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    PlayerDataProcessor.AddListener(new player.alerts.OverallPercentageAlertProcessor(), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LastPlayedAlertProcessor(), true);
                    PlayerDataProcessor.AddListener(new player.alerts.LevelTimeAlertProcessor(), true);
                    // Content requirement, learned-letter display and the letters-only limit for
                    // the general dimension are set before any trigger is added.
                    dimensionSettings.generalDimensionContentRequirement = RequirementType.knowsCharacters;
                    dimensionSettings.generalDimensionShowLearnedLetters = true;
                    dimensionSettings.generalDimensionLettersOnlyLimit = 0.6f;

                    string[] syllableTrainingLevels = {"SyllableTraining:Syllable training 1"};
                    // Syllables get a minimum content chance of 0.85. A trigger on Letters at 0.6
                    // enables "syllable_training", and a Syllables limit of 0 is tied to that
                    // trigger name.
                    dimensionSettings.SetMinContentChance(ContentType.Syllables, 0.85f);
                    string syllableTrainingDimensionTrainingName = "syllable_training";
                    dimensionSettings.AddDimensionTrigger(new DimensionTrigger(syllableTrainingDimensionTrainingName, ContentType.Letters, 0.6f, -1, syllableTrainingLevels));
                    dimensionSettings.AddDimensionLimit(new DimensionLimit(ContentType.Syllables, 0, syllableTrainingDimensionTrainingName));

                    // The same pattern one level up. A Syllables trigger at 0.6 enables "words",
                    // and a Words limit of 0 is tied to that name.
                    string wordTrainingDimensionName = "words";
                    dimensionSettings.AddDimensionTrigger(new DimensionTrigger(wordTrainingDimensionName, ContentType.Syllables, 0.6f));
                    dimensionSettings.AddDimensionLimit(new DimensionLimit(ContentType.Words, 0, wordTrainingDimensionName));

                    //Demo
                    string[] minimalPairTriggerNames = { 	"diphtongs",
                                                            "minimalPairs"
                    };
                    // This level is the only one appended to the player's level queue when the
                    // minimal pair check below passes.
                    string[] minimalPairDemoLevels = {
                        "Demo:Minimal pair demo 1"
                    };
                    // Threshold -1f with 21 here. The word trigger uses -1f with 18. What these
                    // arguments mean is decided inside DimensionTrigger.
                    var diphtongsMinimalPairTrigger = new DimensionTrigger(minimalPairTriggerNames[0], ContentType.Syllables, -1f, 21);
                    // One delegate is shared by both triggers. It reads
                    // PlayerHandler.CurrentPlayer when a trigger enables, not when LoadSettings
                    // runs, so a current player must exist at that time. It appends the demo
                    // levels only when CheckAdaptationTriggers accepts both trigger names.
                    DefaultDelegate addDemoToQueue = ()=>{
                        if (player.PlayerHandler.CurrentPlayer.progress.CheckAdaptationTriggers(minimalPairTriggerNames))
                        {
                            player.PlayerHandler.CurrentPlayer.progress.AddRangeToList(player.ProgressID.levelQueue, minimalPairDemoLevels);
                        }
                    };
                    // The listener is attached before the trigger is added to the dimension
                    // settings. The same order is used for the second trigger.
                    diphtongsMinimalPairTrigger.AddTriggerEnabledListener(addDemoToQueue);
                    dimensionSettings.AddDimensionTrigger(diphtongsMinimalPairTrigger);
                    var minimalPairTrigger = new DimensionTrigger(minimalPairTriggerNames[1], ContentType.Words, -1f, 18);
                    minimalPairTrigger.AddTriggerEnabledListener(addDemoToQueue);
                    dimensionSettings.AddDimensionTrigger(minimalPairTrigger);
                    // A single Words limit of 19 is tied to both trigger names through the
                    // captured array.
                    dimensionSettings.AddDimensionLimit(new DimensionLimit(ContentType.Words, 19, minimalPairTriggerNames));
                    //Demo

                    DimensionTrigger fluencyContents = new DimensionTrigger("FluencyContents", ContentType.Words, 1);
                    // The fluency trigger is added before its listener is attached. Activate is
                    // called only after that, so the listener is in place before activation.
                    dimensionSettings.AddDimensionTrigger(fluencyContents);
                    // When the trigger enables, the current player is switched to a new levels
                    // file and the level data is rebuilt. The player's knowledge limit becomes 6,
                    // and only the Syllables and Words dimensions stay on.
                    fluencyContents.AddTriggerEnabledListener(() =>
                    {
                        Debug.LogWarning("Fluency trigger reached - contents should be changed");
                        //change content of word training to fluency
                        string levelsFileLocation = "levels/fluency_levels.txt";
                        // The path is stored in the player's progress as a literal, while
                        // GameLevels gets the local variable. The two hold the same string and
                        // must stay equal.
                        player.PlayerHandler.CurrentPlayer.progress.SetSetting(player.ProgressID.LevelsFile, "levels/fluency_levels.txt", player.DataChangeImportance.Normal);
                        levels.GameLevels.LevelsResourcePath = levelsFileLocation;
                        // CreateInstance runs after the resource path is set, so the rebuilt
                        // levels come from the fluency file.
                        levels.GameLevels.CreateInstance();
                        player.PlayerHandler.CurrentPlayer.progress.SetSetting(player.ProgressID.adaptationItemKnowledgeLimit, 6f, player.DataChangeImportance.Normal);
                        player.PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Letters, false);
                        player.PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Syllables, true);
                        player.PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Words, true);
                    });
                    // Activate runs once every trigger and limit in this case has been added.
                    dimensionSettings.Activate();
                    break;
				// GRAPHOGAME_DEMO_LOCAL further down repeats this case except that it does not
				// remove the FACES card category.
				case GameID.GRAPHOGAME_DEMO:
                    textSettings.letterCase = ItemCase.LowerCase;
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Pelican;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = false;

                    levelSelection = new LevelSelectionSettings( LevelSelectorType.DESK );
                    cardSettings.availableCardCategories &= ~CardCategory.FACES;

                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;

                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = player.PINType.Default;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;

                    logging.fullLogs = true;

                    generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
					break;
                // Two IDs share this case, and the chooser, quests and story stream are set by ID.
                // This case registers only the stats provider as a listener, with no alert
                // processors.
                case GameID.ReadAll:
                case GameID.READ_ALL_NO_QUESTS:
                    textSettings.letterCase = ItemCase.LowerCase;
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Starling;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = false;

                    logging.miniLogs = true;
                    logging.fullLogs = true;
                    logging.sendLogsAfterEachLevel = true;
                    logging.sendLogs = true;

                    generalSettings.expirationDays = -1;

                    // The chooser is configured before it goes into the selector. ReadAll uses
                    // custom pretests and a "StoryRewards" story stream. READ_ALL_NO_QUESTS turns
                    // pretests off and keeps the chooser's default story stream.
                    var readAllChooser = new ReadAllLevelChooser();
                    if (gameID == GameID.ReadAll)
                    {
                        readAllChooser.UseCustomPretests = true;
                        readAllChooser.StoryStreamName = "StoryRewards";
                    }
                    else if (gameID == GameID.READ_ALL_NO_QUESTS)
                    {
                        readAllChooser.UseCustomPretests = false;
                    }
                    levelSelection = new LevelSelectionSettings( LevelSelectorType.ADVENTURE_MAP, levelChooser: readAllChooser );

                    cardSettings.availableCardCategories &= ~CardCategory.OUTFITS;
                    // Outfits are cleared and pets are added with a bitwise OR, so pets are
                    // available whatever the default categories held.
                    cardSettings.availableCardCategories |= CardCategory.PETS;

                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;
                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = player.PINType.HousePassCode;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;
                    uiSettings.itemTextBraceReplacement1 = "<color=#5AD6FFFF>";
                    rewardSettings.levelSummary = LevelSummaryType.Stars;
                    rewardSettings.hideLevelSummaryDetails = true;

                    generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
                    soundSettings.DefaultMusicVolume = 0.5f;
                    soundSettings.DefaultEffectsVolume = 0.5f;

                    // The extra activity limit is 120 in both the research settings and
                    // GeneralSettings, matching the per-level value used by the Ekapeli group.
                    researchSettings = new ResearchSettings { limitExtraActivitySeconds = 120 };
                    generalSettings.limitExtraActivitySecondsPerLevel = 120;

                    // Quests are enabled only for ReadAll. Both IDs require 5 levels played before
                    // quests, keep the player from roaming freely, and add "pets" to the random
                    // spawns.
                    if (gameID == GameID.READ_ALL_NO_QUESTS)
                    {
                        adventureMapSettings.EnableQuests = false;
                    }
                    else
                    {
                        adventureMapSettings.EnableQuests = true;
                    }
                    adventureMapSettings.RequireLevelsPlayedBeforeQuests = 5;
                    adventureMapSettings.HyphenateConversationTexts = false;
                    adventureMapSettings.RestrictPlayerFreeRoaming = true;
                    adventureMapSettings.allowedRandomSpawns.Add("pets");

                    PlayerStatsProvider = new player.stats.RenviLorPlayerStatsProvider(true, false);
                    PlayerStatsProvider.showCorrectPercentageSorting = true;
                    PlayerDataProcessor.AddListener(PlayerStatsProvider, true);
                    break;
                // Not treated as a game: isGame becomes false. It uses a LIST selector, no score
                // meter, no mini or full logs, and every card category and feature.
                case GameID.GRAPHOGAME:
                    textSettings.letterCase = ItemCase.Automatic;
                    uiSettings.ShowFeedbackScreen = false;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = false;

                    levelSelection = new LevelSelectionSettings(LevelSelectorType.LIST);

                    uiSettings.ScoreMeterType = ScoreMeterType.NONE;
                    rewardSettings.defaultReward = RewardType.Coins;

                    logging.miniLogs = false;
                    logging.fullLogs = false;

                    generalSettings.isGame = false;

                    cardSettings.availableCardCategories = CardCategory.ALL;
                    cardSettings.availableCardFeatures = CardFeature.ALL;
                    break;
                // TESTDEMO1 sets no letter case or level selection, so both keep the defaults
                // built at the top. It shares the non-game, all-cards setup with GRAPHOGAME.
                case GameID.TESTDEMO1:
                    uiSettings.ShowFeedbackScreen = false;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = false;

                    logging.miniLogs = false;
                    logging.fullLogs = false;

                    generalSettings.isGame = false;

                    cardSettings.availableCardCategories = CardCategory.ALL;
                    cardSettings.availableCardFeatures = CardFeature.ALL;
                    break;
                // Neither local mode nor registration in the game is allowed, so play here depends
                // on existing online accounts. It uses a LIST selector with player IDs shown when
                // names repeat.
                case GameID.ASSESSMENT_LIST:
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Starling;
                    uiSettings.showIdInPlayerSelectorIfSameNames = true;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = false;
                    onlineSettings.forceLocalModeOnly = false;

                    logging.miniLogs = true;
                    logging.fullLogs = true;
                    logging.sendLogsAfterEachLevel = true;
                    logging.sendLogs = true;

                    levelSelection = new LevelSelectionSettings(LevelSelectorType.LIST);

                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;
                    playerCreation.askPlayerCode = true;
                    playerCreation.validatePlayerCode = false;

                    uiSettings.ScoreMeterType = ScoreMeterType.NONE;
                    break;
                // TESTDEMO2 and Monilukutaito differ only in the instructor, the chooser, the
                // hidden avatar and the test player option. Both use rewards of None, no sticker
                // book and player codes without validation.
                case GameID.TESTDEMO2:
                    textSettings.letterCase = ItemCase.LowerCase;
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Starling;
                    uiSettings.showAvatarInPlayerSelector = false;

                    onlineSettings.allowIngameRegistration = true;
                    onlineSettings.AllowLocalMode = false;
                    onlineSettings.forceLocalModeOnly = false;

                    levelSelection = new LevelSelectionSettings( LevelSelectorType.DESK );

                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;
                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = player.PINType.Default;
                    playerCreation.allowTestPlayer = true;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    uiSettings.showStickerBook = false;
                    uiSettings.showIdInPlayerSelectorIfSameNames = true;
                    rewardSettings.defaultReward = RewardType.None;

                    logging.fullLogs = true;
                    logging.sendLogs = true;

                    playerCreation.validatePlayerCode = false;

                    generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
                    break;
                case GameID.Monilukutaito:
                    textSettings.letterCase = ItemCase.LowerCase;
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Pelican;

                    onlineSettings.allowIngameRegistration = true;
                    onlineSettings.AllowLocalMode = false;
                    onlineSettings.forceLocalModeOnly = false;

                    levelSelection = new LevelSelectionSettings( LevelSelectorType.DESK, levelChooser: new MonilukutaitoLevelChooser() );

                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;
                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = player.PINType.Default;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    uiSettings.showStickerBook = false;
                    uiSettings.showIdInPlayerSelectorIfSameNames = true;
                    rewardSettings.defaultReward = RewardType.None;

                    logging.fullLogs = true;
                    logging.sendLogs = true;

                    playerCreation.validatePlayerCode = false;

                    generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
                    break;
                // The same as GRAPHOGAME_DEMO except that the FACES card category is left in
                // place.
                case GameID.GRAPHOGAME_DEMO_LOCAL:
                    textSettings.letterCase = ItemCase.LowerCase;
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Pelican;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = false;

                    levelSelection = new LevelSelectionSettings( LevelSelectorType.DESK );

                    playerCreation.playerCreationScene = SceneName.NewPlayerSettings;
                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = player.PINType.Default;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;

                    logging.fullLogs = true;

                    generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
                    break;
                // LIST_EXPIRING keeps a LIST selector and an expiration of 360. STARS_SESSION
                // starts from the same values, then switches to a STARS selector, sets the
                // expiration to -1 and the max session time to 1200, and turns on the player code
                // prompt.
                case GameID.LIST_EXPIRING:
                case GameID.STARS_SESSION:
                    textSettings.letterCase = ItemCase.LowerCase;
                    uiSettings.ShowFeedbackScreen = false;

                    levelSelection = new LevelSelectionSettings(LevelSelectorType.LIST);
                    rewardSettings.defaultReward = RewardType.CollectCoins;
                    generalSettings.expirationDays = 360;

                    logging.fullLogs = true;
                    logging.sendLogs = true;

                    shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
                    adventureMapSettings.CollectibleGemsMultiplier = 1;
                    shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;

                    if (gameID == GameID.STARS_SESSION)
                    {
                        levelSelection = new LevelSelectionSettings(LevelSelectorType.STARS);
                        generalSettings.expirationDays = -1;
                        generalSettings.maxSessionTime = 1200;
                        playerCreation.playerCreationScene = SceneName.NewPlayerSettings;
                        playerCreation.askPlayerCode = true;
                        playerCreation.validatePlayerCode = false;
                        shopSettings.priceSystem = ShopSettings.ShopPriceType.Adaptive;
                        shopSettings.progressType = ShopSettings.ProgressType.RandomAndFull;
                    }
                    break;
                // An unknown ID only logs an error. Every settings group keeps its default
                // instance, and no stats provider or listeners are registered.
                default:
                    Debug.LogError("No settings for GameID " + gameID);
                    break;
            }
            // Runs after the switch, so it sees the final shop system, whether left at its default
            // or set by a case. Only MultipleShops adds this spawn kind.
            if (shopSettings.shopSystem == ShopSettings.ShopSystemType.MultipleShops)
            {
                adventureMapSettings.allowedRandomSpawns.Add("multiple shops");
            }
		}
    }
}
