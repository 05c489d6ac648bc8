/*
 * Fills a LevelSettings object with default values in two layers, using extension methods that
 * write straight into its adaptation, module, pass, reward, trial, item and analysis groups.
 * SetBaseSettings is keyed on an ingame module. It takes the level icon from GetOverrideLevelIcon,
 * picks the module that actually runs, sets the adaptation type and its parameters, feedback modes
 * and pass rules, and throws for modules it has no case for. SetGameSettings is keyed on a GameID
 * and layers game-wide defaults on top. Several of its branches choose an adaptation only when
 * none is set yet, so an adaptation already written by SetBaseSettings survives, while its
 * unconditional assignments replace values written earlier. Apart from reading global
 * configuration and logging a debug warning, the only state written is the settings object passed
 * in.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.ingame;
using QuateVia.ingame.balloongame;
using QuateVia.ingame.bubblegame;
using QuateVia.ingame.flashingwords;
using QuateVia.ingame.freestyleforming;
using QuateVia.ingame.laddergame;
using QuateVia.ingame.sentenceforming;
using Reward = QuateVia.game.Reward;

namespace QuateVia.levels
{
    /// <summary>
    /// LevelSettingsExtensions, contains default level settings for each module partly specialized for each minigame
    /// </summary>
    public static class LevelSettingsExtensions
    {
        /// <summary>
        /// Get the overidden level icon either for game modes
        /// </summary>
        static public string GetOverrideLevelIcon(this IngameModule gameModule)
        {
            // Several modules share one icon: both ladder variants map to the ladder icon, both
            // balloon variants map to the balloon icon, and FreestyleForming reuses the sentence
            // forming icon. The returned string is a relative resource path and is not checked
            // here.
            switch (gameModule)
            {
                case IngameModule.StoryDemo:
                    return "LevelIcons/StoryGame";
                case IngameModule.LadderGameModern:
                case IngameModule.LadderGameClassic:
                    return "LevelIcons/LadderGame.png";
                case IngameModule.BalloonGameClassic:
                case IngameModule.BalloonGameContinuous:
                    return "LevelIcons/BalloonGame.png";
                case IngameModule.LetterSoundTestGrouped:
                    return "LevelIcons/LetterSoundTest.png";
                case IngameModule.FreestyleForming:
                    return "LevelIcons/SentenceForming.png";
                default:
                    break;
            }

            // Every module without a case falls through to null, meaning no override.
            // SetBaseSettings still assigns that null, so callers must treat a null levelIcon as
            // "use whatever icon the level would otherwise get".
            return null;
        }

        /// <summary>
        /// Sets the mimicking game mode.
        /// </summary>
        /// <param name="settings">Settings.</param>
        static public void SetBaseSettings(this LevelSettings settings, IngameModule ingameModule)
        {
            // Assigned unconditionally, before the switch. For any module without an override
            // icon, this clears levelIcon to null and discards whatever icon the settings carried
            // before. LetterSoundTest ends up with null while LetterSoundTestGrouped gets the
            // letter sound test icon.
            settings.levelIcon = GetOverrideLevelIcon(ingameModule);

            // Each case writes only the fields it names, and untouched fields keep whatever the
            // settings object already held. All cases but four store the requested module in
            // moduleSettings.gameModule. StoryDemo, WordFormingGame, LadderGameModern and
            // BalloonGameContinuous store a different module and express the variant through the
            // adaptation or a module parameter instead.
            switch (ingameModule)
            {
                // FluencyTest is one of seven ASSESSMENT_LEVEL cases. It uses grouped sets with
                // three flags switched on, shows no score meter, always passes and gives no
                // reward.
                case IngameModule.FluencyTest:

                    settings.moduleSettings.gameModule = IngameModule.FluencyTest;

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;

                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    // These three GroupedSetsAdaptation flags are set together only here.
                    // MinimalPairDemo and MicrophoneRecorderGame set the first two but not
                    // repeatFailedPracticeTrials, and FlashlightGame, FlashingTextGame and Karaoke
                    // pair fixedOrder with repeatFailedPracticeTrials but not fixedOrderItems.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder
                        , true);

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems
                        , true);

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials
                        , true);

                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;

                    // The adaptation's maxItems and the module's maxItemsOnScreen get the same
                    // value, 2. AuditoryDetection keeps the same pairing at 2, and DialogueGame,
                    // FlashlightGame, FlashingTextGame, FlashingWordsGame and Karaoke keep it at
                    // 6. Changing one value without the other leaves them out of step.
                    settings.adaptationSettings.maxItems = 2;

                    settings.moduleSettings.maxItemsOnScreen = 2;
                    // EndShowCorrect for wrong answers and ShowCorrect for right ones is the
                    // feedback pair used by eight of the eleven cases that set feedback.
                    // DialogueGame and TempleGame use DisableAnswer instead, and MemoryTaskColours
                    // turns feedback off.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    // The pass type and reward are fixed here. SetGameSettings can still replace
                    // both, because it assigns levelPassType and rewardType for several game IDs
                    // without checking what was already there.
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;

                    // Every ASSESSMENT_LEVEL case in this switch sets levelPauseTimeout to 10 and
                    // trialPauseTimeout to 0: FluencyTest, LetterSoundTest,
                    // LetterSoundTestGrouped, AuditoryDetection, PhonologyTest, PhonologyTestLarge
                    // and MemoryTaskColours. A new assessment module should follow the same pair.
                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;

                // JoinDemo has its own adaptation type and, unlike the other demos, adds no
                // adaptation parameters.
                case IngameModule.JoinDemo:
                    settings.moduleSettings.gameModule = IngameModule.JoinDemo;
                    settings.adaptationSettings.adaptation = AdaptationType.JoinDemoAdaptation;

                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;

                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;

                    // The four demo cases set trialPauseTimeout to 0 but, unlike the assessment
                    // cases, leave levelPauseTimeout untouched.
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;

                // StoryDemo runs the StoryGame module. It differs from a StoryGame level only in
                // its adaptation, StoryDemoAdaptation instead of StoryAdaptation, and in giving no
                // reward instead of ConstantCoins. Both carry the DEMO intention, and only
                // StoryDemo gets an override icon.
                case IngameModule.StoryDemo:
                    settings.moduleSettings.gameModule = IngameModule.StoryGame;
                    settings.adaptationSettings.adaptation = AdaptationType.StoryDemoAdaptation;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;

                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;

                    settings.passSettings.trialPauseTimeout = 0.0f;

                    break;

                // SelectionDemo uses grouped sets with no extra parameters. MinimalPairDemo below
                // adds the two fixed-order flags but otherwise matches it field for field.
                case IngameModule.SelectionDemo:
                    settings.moduleSettings.gameModule = IngameModule.SelectionDemo;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;

                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;

                    settings.passSettings.trialPauseTimeout = 0.0f;

                    break;

                case IngameModule.MinimalPairDemo:
                    settings.moduleSettings.gameModule = IngameModule.MinimalPairDemo;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.None;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;

                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);

                    settings.passSettings.trialPauseTimeout = 0.0f;

                    break;


                // ClassicGame sets only the module and the intention, so adaptation, pass and
                // reward keep their earlier values. If the adaptation is still UNDEFINED,
                // SetGameSettings for GameID.ClassicGame then chooses PseudoRandomAdaptation.
                case IngameModule.ClassicGame:
                    settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;


                case IngameModule.PlainClassicGame:
                    settings.moduleSettings.gameModule = IngameModule.PlainClassicGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    // PlainClassicGame matches ClassicGame except for maxItemsOnScreen. It sets -1
                    // instead of a positive count, the same value both letter sound test cases
                    // use.
                    settings.moduleSettings.maxItemsOnScreen = -1;
                    break;
                // StoryGame levels always pass and give ConstantCoins even though their intention
                // is DEMO. rewardParameter is a string, so the coin amount is stored as "5" and
                // not as a number.
                case IngameModule.StoryGame:
                    settings.moduleSettings.gameModule = IngameModule.StoryGame;
                    settings.adaptationSettings.adaptation = AdaptationType.StoryAdaptation;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "5";

                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;

                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    settings.passSettings.trialPauseTimeout = 0.0f;

                    break;
                // LetterSoundTest shares every field with LetterSoundTestGrouped except the module
                // and the adaptation. This case uses LetterSoundTestAdaptation with storeKnowledge
                // and shuffle, while the grouped case uses GroupedSetsAdaptation with fixedOrder.
                case IngameModule.LetterSoundTest:
                    settings.moduleSettings.gameModule = IngameModule.LetterSoundTest;
                    settings.adaptationSettings.adaptation = AdaptationType.LetterSoundTestAdaptation;
                    // Only the two letter sound test cases set analysisMethod. Every other module
                    // leaves whatever value the settings already had.
                    settings.analysisSettings.analysisMethod = AnalysisMethod.LetterSoundTest;
                    // Assigned an int literal here, while PictureMatchingGame and SetGameSettings
                    // assign 10.0d. The field takes both because the int widens implicitly to the
                    // double type that 10.0d and 0.0d require.
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;

                    settings.adaptationSettings.AddAdaptationParam(LetterSoundTestAdaptation.AdaptationParams.storeKnowledge,
                        true);
                    settings.adaptationSettings.AddAdaptationParam(LetterSoundTestAdaptation.AdaptationParams.shuffle,
                        true);

                    // TrialSkipButtonTime is passed as a float, 20.0f, in both letter sound test
                    // cases.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialSkipButtonTime,
                        20.0f);

                    // The reward follows the global default reward type, not this level. Coins,
                    // CollectCoins and ConstantCoins all collapse to ConstantCoins with parameter
                    // "20", and any other default, StickerBook for example, gives no reward. This
                    // switch is duplicated verbatim in LetterSoundTestGrouped, so both copies must
                    // change together.
                    switch (GameSettings.rewardSettings.defaultReward)
                    {
                        case Reward.RewardType.Coins:
                        case Reward.RewardType.CollectCoins:
                        case Reward.RewardType.ConstantCoins:
                            settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                            settings.rewardSettings.rewardParameter = "20";
                            break;

                        default:
                            settings.rewardSettings.rewardType = Reward.RewardType.None;
                            break;
                    }

                    // Only the two letter sound test cases set a background, and they share the
                    // same assessment background path.
                    settings.background = "DefaultBackgrounds/AssessmentBG.jpg";

                    settings.moduleSettings.maxItemsOnScreen = -1;

                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;
                    
                // Uses grouped sets with only fixedOrder, so items inside a set are not fixed the
                // way FluencyTest fixes them with fixedOrderItems. Apart from that adaptation
                // setup and the module, every field matches LetterSoundTest above.
                case IngameModule.LetterSoundTestGrouped:
                    settings.moduleSettings.gameModule = IngameModule.LetterSoundTestGrouped;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.LetterSoundTest;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder,
                        true);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialSkipButtonTime,
                        20.0f);

                    switch (GameSettings.rewardSettings.defaultReward)
                    {
                        case Reward.RewardType.Coins:
                        case Reward.RewardType.CollectCoins:
                        case Reward.RewardType.ConstantCoins:
                            settings.rewardSettings.rewardType = Reward.RewardType.ConstantCoins;
                            settings.rewardSettings.rewardParameter = "20";
                            break;

                        default:
                            settings.rewardSettings.rewardType = Reward.RewardType.None;
                            break;
                    }

                    settings.background = "DefaultBackgrounds/AssessmentBG.jpg";

                    settings.moduleSettings.maxItemsOnScreen = -1;

                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;

                // WordFormingGame runs BaseWritingGame and writes exactly the same values as the
                // BaseWritingGame case below. Neither gets an override icon, so the two requests
                // produce identical settings.
                case IngameModule.WordFormingGame:
                    settings.moduleSettings.gameModule = IngameModule.BaseWritingGame;
                    settings.adaptationSettings.adaptation = AdaptationType.WordFormingAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.fixedOrder, true);
                    // tries is stored as the int 2. SentenceForming uses the same count under its
                    // own adaptation's parameter key.
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 2);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.playItemSounds, true);

                    // lockCorrectWordParts is a BaseWritingGame module parameter, set to true in
                    // both writing cases.
                    settings.moduleSettings.AddModuleParam(BaseWritingGame.ModuleParams.lockCorrectWordParts, true);

                    settings.itemSettings.allowChangeItemCase = true;

                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    break;

                case IngameModule.BaseWritingGame:
                    settings.moduleSettings.gameModule = IngameModule.BaseWritingGame;
                    settings.adaptationSettings.adaptation = AdaptationType.WordFormingAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 2);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.playItemSounds, true);

                    settings.moduleSettings.AddModuleParam(BaseWritingGame.ModuleParams.lockCorrectWordParts, true);

                    settings.itemSettings.allowChangeItemCase = true;

                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    break;
                // SentenceForming uses fixed order and two tries like the writing cases, but it
                // sets no playItemSounds parameter and leaves allowChangeItemCase untouched.
                case IngameModule.SentenceForming:
                    settings.moduleSettings.gameModule = IngameModule.SentenceForming;
                    settings.adaptationSettings.adaptation = AdaptationType.SentenceFormingAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(SentenceFormingAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(SentenceFormingAdaptation.AdaptationParams.tries, 2);

                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                // A new FreeStyleItemKnownChecker is created on every call, so each settings
                // object holds its own checker instance in its adaptation parameters.
                case IngameModule.FreestyleForming:
                    settings.moduleSettings.gameModule = IngameModule.FreestyleForming;
                    settings.adaptationSettings.adaptation = AdaptationType.FreestyleFormingAdaptation;

                    settings.adaptationSettings.AddAdaptationParam(FreestyleFormingAdaptation.AdaptationParams.itemKnownChecker, new FreeStyleItemKnownChecker());

                    // FreestyleForming is the only case in this switch that sets levelTimeOut or
                    // strictLevelTimeOut. The 60 is assigned as an int literal to the same field
                    // that SetGameSettings fills with 170.0f.
                    settings.passSettings.levelTimeOut = 60;
                    settings.passSettings.strictLevelTimeOut = true;
                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                // SegmentationTask and SectionPicking differ only in the module. Both use
                // SentenceAdaptation with fixed order, item sounds off, and MaxMistakes with
                // levelPassParameter 0.
                case IngameModule.SegmentationTask:
                    settings.moduleSettings.gameModule = IngameModule.SegmentationTask;
                    settings.adaptationSettings.adaptation = AdaptationType.SentenceAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.playItemSounds, false);
                    // The MaxMistakes type with a parameter of 0 also appears in DialogueGame,
                    // FlashlightGame, FlashingTextGame and Karaoke. Show5MaxMistakes in
                    // SetGameSettings uses the same type with 5.
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                case IngameModule.SectionPicking:
                    settings.moduleSettings.gameModule = IngameModule.SectionPicking;
                    settings.adaptationSettings.adaptation = AdaptationType.SentenceAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(SentenceAdaptation.AdaptationParams.playItemSounds, false);
                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;


                    

                // DialogueGame uses grouped sets with fixedOrder and noItemSounds but without
                // repeatFailedPracticeTrials. Its wrong-answer feedback is DisableAnswer, unlike
                // the EndShowCorrect used by the three similar cases that follow.
                case IngameModule.DialogueGame:

                    settings.moduleSettings.gameModule = IngameModule.DialogueGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder
                        , true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds
                        , true);

                    settings.adaptationSettings.maxItems = 6;

                    settings.moduleSettings.maxItemsOnScreen = 6;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;
                    break;

                // FlashlightGame, FlashingTextGame and Karaoke write identical values apart from
                // the module: grouped sets with three flags, 6 items in both counts, the
                // EndShowCorrect/ShowCorrect pair, and MaxMistakes 0.
                case IngameModule.FlashlightGame:
                    settings.moduleSettings.gameModule = IngameModule.FlashlightGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder
                        , true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials
                        , true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds
                        , true);

                    settings.adaptationSettings.maxItems = 6;

                    settings.moduleSettings.maxItemsOnScreen = 6;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;
                    break;

                case IngameModule.FlashingTextGame:

                    settings.moduleSettings.gameModule = IngameModule.FlashingTextGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder
                        , true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials
                        , true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds
                        , true);

                    settings.adaptationSettings.maxItems = 6;

                    settings.moduleSettings.maxItemsOnScreen = 6;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;
                    break;

                // FlashingWordsGame has its own adaptation and sets trialCount to 20. It is the
                // only case in this switch that passes on CorrectPercentage, with parameter 50.
                case IngameModule.FlashingWordsGame:
                    settings.moduleSettings.gameModule = IngameModule.FlashingWordsGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    settings.adaptationSettings.adaptation = AdaptationType.FlashingWordsAdaptation;

                    settings.adaptationSettings.maxItems = 6;
                    settings.adaptationSettings.trialCount = 20;

                    settings.moduleSettings.maxItemsOnScreen = 6;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    // RepeatSoundAfterWrong is false only here and in MemoryTaskColours.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong
                        , false);

                    settings.moduleSettings.AddModuleParam(FlashingWordsGame.ModuleParams.dynamicSpeedMeterRange
                        , false);

                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 50;
                    break;

                case IngameModule.Karaoke:
                    settings.moduleSettings.gameModule = IngameModule.Karaoke;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder
                        , true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedPracticeTrials
                        , true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds
                        , true);

                    settings.adaptationSettings.maxItems = 6;

                    settings.moduleSettings.maxItemsOnScreen = 6;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 0;

                    break;



                // The arcade-style cases set only the module, the LEVEL intention and an on-screen
                // item count: 9 here, 8 for PirateGame and FlowGame, 10 for FrogGame and StarGame,
                // and 12 for DiggingGame. FrogGame also sets automatedReplayStimuliTime.
                case IngameModule.ShootingRangeGame:
                    settings.moduleSettings.gameModule = IngameModule.ShootingRangeGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 9;
                    break;

                case IngameModule.PirateGame:
                    settings.moduleSettings.gameModule = IngameModule.PirateGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 8;
                    break;

                case IngameModule.FlowGame:
                    settings.moduleSettings.gameModule = IngameModule.FlowGame;
                    settings.moduleSettings.maxItemsOnScreen = 8;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                // Both ladder requests run the LadderGameClassic module and differ only in the
                // ClassicLadderGame flag and the on-screen count. Classic uses true with 5 items,
                // and Modern, below, uses false with 8.
                case IngameModule.LadderGameClassic:
                    settings.moduleSettings.gameModule = IngameModule.LadderGameClassic;
                    settings.moduleSettings.AddModuleParam(LadderGame.ModuleParams.ClassicLadderGame, true);
                    settings.moduleSettings.maxItemsOnScreen = 5;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                case IngameModule.LadderGameModern:
                    settings.moduleSettings.gameModule = IngameModule.LadderGameClassic;
                    settings.moduleSettings.AddModuleParam(LadderGame.ModuleParams.ClassicLadderGame, false);
                    settings.moduleSettings.maxItemsOnScreen = 8;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                case IngameModule.FrogGame:
                    settings.moduleSettings.gameModule = IngameModule.FrogGame;
                    // FrogGame is the only arcade case that touches automatedReplayStimuliTime; it
                    // sets the value to 0.0d.
                    settings.trialSettings.automatedReplayStimuliTime = 0.0d;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 10;
                    break;

                case IngameModule.DiggingGame:
                    settings.moduleSettings.gameModule = IngameModule.DiggingGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 12;
                    break;

                // The classic balloon game caps maximumTrialCount at 20 and shows 20 items. The
                // continuous variant uses the same module with RegenerateBalloons true and leaves
                // maximumTrialCount as it was.
                case IngameModule.BalloonGameClassic:
                    settings.moduleSettings.gameModule = IngameModule.BalloonGameClassic;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.adaptationSettings.maximumTrialCount = 20;
                    settings.moduleSettings.maxItemsOnScreen = 20;
                    break;

                case IngameModule.BalloonGameContinuous:
                    settings.moduleSettings.gameModule = IngameModule.BalloonGameClassic;
                    settings.moduleSettings.AddModuleParam(BalloonGame.ModuleParams.RegenerateBalloons, true);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 20;
                    break;

                case IngameModule.StarGame:
                    settings.moduleSettings.gameModule = IngameModule.StarGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.moduleSettings.maxItemsOnScreen = 10;
                    break;

                // AuditoryDetection pins minItems, maxItems and maxItemsOnScreen all to 2 and uses
                // the assessment feedback, pause and intention settings.
                case IngameModule.AuditoryDetection:
                    settings.moduleSettings.gameModule = IngameModule.AuditoryDetection;
                    settings.adaptationSettings.adaptation = AdaptationType.AuditoryDetection;

                    settings.adaptationSettings.minItems = 2;
                    settings.adaptationSettings.maxItems = 2;

                    settings.moduleSettings.maxItemsOnScreen = 2;

                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;

                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;

                // QuizGame sets only the module. Unlike the other playable modules it writes no
                // levelIntention, so the previous value stays.
                case IngameModule.QuizGame:
                    settings.moduleSettings.gameModule = IngameModule.QuizGame;
                    break;

                // PhonologyTest and PhonologyTestLarge are identical apart from the module. Both
                // use grouped sets with no flags and set no pass type, so levelPassType keeps its
                // earlier value.
                case IngameModule.PhonologyTest:
                    settings.moduleSettings.gameModule = IngameModule.PhonologyTest;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;

                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;

                case IngameModule.PhonologyTestLarge:
                    settings.moduleSettings.gameModule = IngameModule.PhonologyTestLarge;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndShowCorrect);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;

                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;

                // MemoryTaskColours turns off both kinds of trial feedback and the sound repeat
                // after a wrong answer. It is the only case that hands the pass decision to the
                // adaptation with AdaptationDetermines.
                case IngameModule.MemoryTaskColours:
                    settings.moduleSettings.gameModule = IngameModule.MemoryTaskColours;
                    settings.adaptationSettings.adaptation = AdaptationType.MemorySpanTaskAdaptation;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong,
                        false);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.EndNoFeedback);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.NoFeedback);

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;

                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;

                    settings.passSettings.levelPauseTimeout = 10.0f;
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    break;

                // PictureMatchingGame caps the adaptation at 4 items but allows 9 on screen, so it
                // does not keep the equal pairing used elsewhere. It needs 3 correct answers per
                // item and reads images and sounds from its own folders.
                case IngameModule.PictureMatchingGame:
                    settings.moduleSettings.gameModule = IngameModule.PictureMatchingGame;
                    settings.adaptationSettings.adaptation = AdaptationType.PictureMatchingAdaptation;

                    settings.itemSettings.allowChangeItemCase = true;

                    settings.adaptationSettings.maxItems = 4;

                    settings.adaptationSettings.AddAdaptationParam(PictureMatchingAdaptation.AdaptationParams.correctPerItemNeeded, 3);

                    settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL;

                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.trialSettings.automatedReplayStimuliTime = 10.0d;
                    settings.trialSettings.imageFolder = "graphics/picturematching";
                    settings.trialSettings.soundFolder = "sound/picturematching";

                    settings.moduleSettings.maxItemsOnScreen = 9;

                    break;
                // The adaptation enum value here is named PictureLocationGame, without an
                // Adaptation suffix. This case sets no intention and no pass type, only pause
                // time, desired content time and score meter progress.
                case IngameModule.PictureLocationGame:
                    settings.moduleSettings.gameModule = IngameModule.PictureLocationGame;
                    settings.adaptationSettings.adaptation = AdaptationType.PictureLocationGame;

                    settings.passSettings.trialPauseTimeout = 0.0f;
                    settings.passSettings.desiredContentTime = 60.0f;

                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.ALL;

                    break;

                // The pause timeout is set before the module, which changes nothing because each
                // line writes a distinct field. The grouped-sets flags match MinimalPairDemo.
                case IngameModule.MicrophoneRecorderGame:
                    settings.passSettings.trialPauseTimeout = 0.0f;
                    settings.moduleSettings.gameModule = IngameModule.MicrophoneRecorderGame;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder
                        , true);

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems
                        , true);
                    break;

                // TempleGame sets only minItems to 2 and leaves maxItems as it was. Wrong answers
                // use DisableAnswer, as in DialogueGame.
                case IngameModule.TempleGame:
                    settings.moduleSettings.gameModule = IngameModule.TempleGame;
                    settings.adaptationSettings.adaptation = AdaptationType.TempleGameAdaptation;

                    settings.adaptationSettings.minItems = 2;

                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback,
                        TrialWrongFeedback.DisableAnswer);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback,
                        TrialCorrectFeedback.ShowCorrect);

                    settings.trialSettings.imageFolder = "graphics/templegame";

                    break;

                // BubbleGame sets no adaptation type. It fixes bubblingDuration as a float, 15f,
                // and caps maximumTrialCount at 4.
                case IngameModule.BubbleGame:
                    settings.moduleSettings.gameModule = IngameModule.BubbleGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    settings.rewardSettings.scoreMeterType = ScoreMeterType.RADIAL;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                    settings.moduleSettings.AddModuleParam(BubbleGame.ModuleParams.bubblingDuration, 15f);

                    settings.adaptationSettings.maximumTrialCount = 4;

                    break;

                // SoundAssemblyGame sets its adaptation and minItems to 2 and leaves pass and
                // reward settings untouched.
                case IngameModule.SoundAssemblyGame:
                    settings.moduleSettings.gameModule = IngameModule.SoundAssemblyGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.adaptationSettings.adaptation = AdaptationType.SoundAssemblyAdaptation;
                    settings.adaptationSettings.minItems = 2;

                    break;

                // MemoryGame is the only case that sets logItems to false and turns off the level
                // summary. Its adaptation gets pair counts of 2 for the first trial and 5 for the
                // last, and maximumTrialCount is 4.
                case IngameModule.MemoryGame:
                    settings.moduleSettings.gameModule = IngameModule.MemoryGame;
                    settings.adaptationSettings.adaptation = AdaptationType.MemoryGameAdaptation;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.analysisSettings.logItems = false;
                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.adaptationSettings.AddAdaptationParam(MemoryGameAdaptation.AdaptationParams.firstTrialPairs, 2);
                    settings.adaptationSettings.AddAdaptationParam(MemoryGameAdaptation.AdaptationParams.lastTrialPairs, 5);
                    settings.adaptationSettings.maximumTrialCount = 4;

                    settings.trialSettings.imageFolder = "graphics/memorygame";
                    settings.trialSettings.soundFolder = "sound/memorygame";

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ShowLevelSummary, false);

                    break;

                case IngameModule.LetterTracingGame:
                    settings.moduleSettings.gameModule = IngameModule.LetterTracingGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    // The chained assignment runs right to left: maxItems becomes 2 first, and
                    // then minItems takes that same value.
                    settings.adaptationSettings.minItems = settings.adaptationSettings.maxItems = 2;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    // This flag is repeatFailedTrials, not the repeatFailedPracticeTrials used by
                    // the FluencyTest and Flashlight cases.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.repeatFailedTrials, true);

                    break;

                // HurdlingGame sets only the module and intention. SetGameSettings also appends it
                // to possibleGameModules for BalloonsCocktail and WordBuilder.
                case IngameModule.HurdlingGame:
                    settings.moduleSettings.gameModule = IngameModule.HurdlingGame;
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    break;

                default:
                    // Any module without a case throws, Default included, and the message names
                    // the module. The settings object may already have been changed at that point,
                    // because levelIcon is assigned before the switch.
                    throw new System.ArgumentException("Module " + ingameModule + " not supported");
            }
        }

        /// <summary>
        /// Sets the minigame game settings.
        /// </summary>
        /// <param name="settings">Settings.</param>
        /// <param name="gameID">Game ID.</param>
        static public void SetGameSettings(this LevelSettings settings, GameID gameID)
        {
            // Unlike SetBaseSettings, an unlisted GameID does not throw: the default branch at
            // most logs a warning. Within each branch, fields guarded by an UNDEFINED check
            // respect earlier choices, while the rest overwrite them.
            switch (gameID)
            {
                /// Letter Adaptation games
                case GameID.ABC123:
                case GameID.LetterSound:
                case GameID.LetterSoundLight:
                case GameID.MysteryPhonology:
                case GameID.TheCove:
                    // The LetterAdaptation choice and its two companions are applied only when no
                    // adaptation is set. If SetBaseSettings already chose one, for example
                    // GroupedSetsAdaptation, CountOnlyCorrectTrialsForLevelEnding and the
                    // distractor letters are not added.
                    if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.LetterAdaptation;

                        settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = true;

						// The extra distractor letters are passed as a single comma-separated
						// string and not as an array.
						settings.adaptationSettings.AddAdaptationParam(LetterAdaptation.AdaptationParams.additionalDistractorLetters, "q,w,c,z,x");
                    }

                    // These timing and pass values are assigned unconditionally. They replace
                    // anything SetBaseSettings wrote, such as FreestyleForming's levelTimeOut of
                    // 60 or the trialPauseTimeout of the assessment cases.
                    settings.passSettings.levelTimeOut = 170.0f;
                    settings.passSettings.desiredContentTime = 60.0f;

                    settings.trialSettings.automatedReplayStimuliTime = 10.0d;

                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.passSettings.trialPauseTimeout = 0.0f;            

                    break;

                /// Pseudo Random Adaptation games
                case GameID.ClassicGame:
                case GameID.MissingSound:
                        
                    // If no adaptation is set, PseudoRandomAdaptation is chosen first, so the next
                    // check sees it and adds itemOccurs on the same call.
                    if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }

                    // GetAdaptationParam is given 0 as the fallback, so an itemOccurs of 0 is
                    // replaced by 3. Any other value already present is kept: an existing 4 stays
                    // 4.
                    if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation
                        && settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, default(int)) == 0)
                    {
                        settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                    }

                    // This handles a GroupedSetsAdaptation chosen earlier, for example by the
                    // DialogueGame base case, using that adaptation's own itemOccurs key with the
                    // same default of 3.
                    if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation
                        && settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, default(int)) == 0)
                    {
                        settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
                    }

                    settings.trialSettings.automatedReplayStimuliTime = 10.0d;
                            
                    // Coins is assigned regardless of the reward that SetBaseSettings chose, so a
                    // module set to no reward ends up rewarding coins under these game IDs.
                    settings.rewardSettings.rewardType = Reward.RewardType.Coins;

                    // A level passes on CorrectPercentage with parameter 75. maxMistakesPerItem is
                    // 2, and skipLevelAfterTries and unplayableAfterMaxStars are also set; the
                    // Show5MaxMistakes branch sets the last two the same way.
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 75;
                    settings.passSettings.maxMistakesPerItem = 2;
                    settings.passSettings.skipLevelAfterTries = 5;
                    settings.passSettings.unplayableAfterMaxStars = true;

                    // Only adaptationSettings.maxItems is overwritten, not
                    // moduleSettings.maxItemsOnScreen. A FluencyTest base with this game ID ends
                    // with maxItems 6 but maxItemsOnScreen 2.
                    settings.adaptationSettings.maxItems = 6;

                    break;
                /// Pseudo Random Adaptation games
                case GameID.Show5MaxMistakes:
                case GameID.ShowThemeText:
                case GameID.MysteryWords:
                    // The adaptation defaulting and itemOccurs handling repeat the ClassicGame
                    // branch exactly. The pass rule differs (MaxMistakes with parameter 5 and one
                    // mistake per item), and maxItems is not set here.
                    if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }

                    if (settings.adaptationSettings.adaptation == AdaptationType.PseudoRandomAdaptation
                        && settings.adaptationSettings.GetAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, default(int)) == 0)
                    {
                        settings.adaptationSettings.AddAdaptationParam(PseudoRandomAdaptation.AdaptationParams.itemOccurs, 3);
                    }

                    if (settings.adaptationSettings.adaptation == AdaptationType.GroupedSetsAdaptation
                        && settings.adaptationSettings.GetAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, default(int)) == 0)
                    {
                        settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.itemOccurs, 3);
                    }

                    settings.trialSettings.automatedReplayStimuliTime = 10.0d;

                    settings.rewardSettings.rewardType = Reward.RewardType.Coins;

                    settings.passSettings.levelPassType = LevelPassType.MaxMistakes;
                    settings.passSettings.levelPassParameter = 5;
                    settings.passSettings.maxMistakesPerItem = 1;
                    settings.passSettings.skipLevelAfterTries = 5;
                    settings.passSettings.unplayableAfterMaxStars = true;
                    break;



                // StoryGame sets sound effect paths as module parameters, turns off audio
                // indicator interaction, ignores practice trials on the score bar, and rewards
                // through StickerBook. Both sound replay counts are 0.
                case GameID.StoryGame:
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.EnableAudioIndicatorInteraction, false);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);

                    settings.rewardSettings.rewardType = Reward.RewardType.StickerBook;

                    settings.trialSettings.allowedSoundReplays = 0;
                    settings.trialSettings.automatedReplayStimuliTime = 0;

                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;


                    break;
                case GameID.BalloonsCocktail:
                case GameID.WordBuilder:
                    // The correct-item and first-correct sounds use the same effect file, and the
                    // wrong sound uses another. These paths also appear in the StoryGame and
                    // MatchToModel branches, so a changed path has to be edited in all three.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");

                    // The adaptation falls back to PseudoRandomAdaptation only when unset, but
                    // unlike the ClassicGame branch this branch adds no itemOccurs default.
                    if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    }

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);

                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                    if (gameID == GameID.ShootingFreeze)
                    {
                        settings.itemSettings.allowChangeItemCase = false;
                    }

                    // CorrectPercentage 80 replaces any pass rule from SetBaseSettings.
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 80;

                    // Both list edits below run only while gameModule is still Default. A settings
                    // object with a concrete module keeps its possibleGameModules unchanged.
                    if (settings.moduleSettings.gameModule == IngameModule.Default)
                    {
                        // Example: {ClassicGame, QuizGame, StarGame} has one match, so newGames
                        // gets length 2. The loop copies ClassicGame to slot 0, skips QuizGame and
                        // copies StarGame to slot 1, giving {ClassicGame, StarGame}.
                        if (settings.moduleSettings.possibleGameModules.CountHowMany(m => m == IngameModule.QuizGame) > 0)
                        {
                            IngameModule[] previousGames = settings.moduleSettings.possibleGameModules;

                            IngameModule[] newGames = new IngameModule[previousGames.Length - 1];

                            // i walks the old array and index counts the slots filled in the new
                            // one, so skipped entries leave no gaps in the copied part.
                            for (int i = 0, index = 0; i < previousGames.Length; i++)
                            {
                                if (previousGames[i] == IngameModule.QuizGame)
                                {
                                    continue;
                                }
                                else
                                {
                                    newGames[index++] = previousGames[i];
                                }
                            }

                            settings.moduleSettings.possibleGameModules = newGames;


                        }
                    }

                    // The list is grown by one and HurdlingGame goes in the last slot after the
                    // copy. Continuing the example, {ClassicGame, StarGame} becomes {ClassicGame,
                    // StarGame, HurdlingGame}. A second call on the same settings appends another
                    // HurdlingGame entry.
                    if (settings.moduleSettings.gameModule == IngameModule.Default)
                    {
                        IngameModule[] previousGames = settings.moduleSettings.possibleGameModules;

                        IngameModule[] newGames = new IngameModule[previousGames.Length + 1];
                        System.Array.Copy(previousGames, newGames, previousGames.Length);
                        newGames[newGames.Length - 1] = IngameModule.HurdlingGame;

                        settings.moduleSettings.possibleGameModules = newGames;
                    }



                    break;

                /// Story level games
                case GameID.StoryLevel:

                    // The adaptation, trial count and pass rule are all set only when no
                    // adaptation exists yet. If one was already chosen, StoryLevel leaves the pass
                    // rule as it was.
                    if (settings.adaptationSettings.adaptation == AdaptationType.UNDEFINED)
                    {
                        settings.adaptationSettings.adaptation = AdaptationType.GeneralDimensionAdaptation;
                        settings.adaptationSettings.trialCount = 10;

                        settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                        settings.passSettings.levelPassParameter = 50;
                    }

                    settings.trialSettings.automatedReplayStimuliTime = 10.0d;

                    // Item case changes are turned off unconditionally, replacing the true that
                    // the writing and picture matching base cases set.
                    settings.itemSettings.allowChangeItemCase = false;

                    break;


                // MatchToModel and ColorMemory write the same module parameters, replay counts and
                // progress type as the StoryGame branch. The only difference is that they give no
                // reward instead of StickerBook.
                case GameID.MatchToModel:
                case GameID.ColorMemory:
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.CorrectOnFirstItemSound, "sound/effects/pop0.wav");
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongItemSound, "sound/effects/wrong.wav");

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.EnableAudioIndicatorInteraction, false);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.ScoreBarIgnoresPracticeTrials, true);

                    settings.rewardSettings.rewardType = Reward.RewardType.None;

                    settings.trialSettings.allowedSoundReplays = 0;
                    settings.trialSettings.automatedReplayStimuliTime = 0;

                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;


                    break;
                default:
                    // In non-debug builds an unknown game ID is silently ignored and the settings
                    // stay as they were.
                    if (Game.IsDebugBuild)
                    {
                        UnityEngine.Debug.LogWarning("No default level settings for game ID " + LaunchConfig.Instance.gameID);
                    }
                    break;

            }




        }

    }
}
