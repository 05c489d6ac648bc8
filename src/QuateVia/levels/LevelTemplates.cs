/*
 * Builds named level configurations. AddTemplate creates a LevelSettings for a template name, has
 * ApplyTemplateSettings fill it, registers it through LevelSettings.AddTemplate and returns it.
 * ApplyTemplateSettings is one string switch. Most cases pick a base module with SetBaseSettings,
 * pass the gameID held by LaunchConfig.Instance to SetGameSettings, and then write module
 * parameters, adaptation parameters and plain fields that refine that base. The generic cases skip
 * SetBaseSettings: they set gameModule to Generic and list candidate modules instead. An unknown
 * name throws before registration, so no partly built template is registered.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation.generaldimension;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.ingame.flashingwords;
using QuateVia.ingame.flashlight;
using QuateVia.ingame.karaoke;
using System;

namespace QuateVia.levels
{
    /// <summary>
    /// Both methods are static and keep no instance state. What they touch is the LevelSettings
    /// passed in, the static LevelSettings.AddTemplate registry and LaunchConfig.Instance, whose
    /// gameID is read each time a case calls SetGameSettings.
    /// </summary>
    public class LevelTemplates
    {
        private static Dictionary<string, int> ani;

        /// <summary>
        /// The steps run in a fixed order: construct with the name, apply the matching case,
        /// register, return. Registration comes last, so the registry only receives an object whose
        /// case finished without throwing. For example, AddTemplate("QuizGame") constructs settings
        /// for that name, runs the QuizGame-Regular body through the goto jump, registers the
        /// result and returns that same object. AddTemplate("Unknown") throws ArgumentException out
        /// of ApplyTemplateSettings, and the object built on the first line is dropped
        /// unregistered.
        /// </summary>
        public static LevelSettings AddTemplate(string templateName)
        {
            LevelSettings settings = new LevelSettings(templateName);
            ApplyTemplateSettings(settings, templateName);
            // This line is reached only when ApplyTemplateSettings returns normally, because its
            // single non-returning path is the throw in the default branch.
            LevelSettings.AddTemplate(settings);
            return settings;
        }

        /// <summary>
        /// Being internal, this method lets code in the same assembly apply a template's values to
        /// a LevelSettings it already holds, without registering it. Labels are matched by exact,
        /// case-sensitive string equality, so "quizgame" falls to default. A null name matches no
        /// label and also reaches default. In cases that call SetBaseSettings, every assignment
        /// that follows is written after it. For any field both touch, the value left behind is the
        /// one written in the case.
        /// </summary>
        internal static void ApplyTemplateSettings(LevelSettings settings, string templateName)
        {
            // Related templates share a base module and differ in a few settings, so the fastest
            // way to see what a variant changes is to compare it with its neighbour. Two labels
            // jump to other cases with goto, and WordForming_MissingLetter and
            // WordForming_MissingSyllable share one body. Every other label owns its own
            // statements and ends in break.
            switch (templateName)
            {
                // FluencyTest
                case "FluencyTest":
                    // This case sets only the base module. The QuestionnaireGame label jumps here
                    // with goto case, so anything added below also applies to templates named
                    // QuestionnaireGame.
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    break;
                    
                case "StoryGame": 
                    // Like FluencyTest, this case sets only the base module and never calls
                    // SetGameSettings, so LaunchConfig.Instance is not read for this template.
                    settings.SetBaseSettings(IngameModule.StoryGame);
                    break;

                // LetterSoundTest

                //no feedback to wrong or correct
                case "LetterSoundTest-NoFeedback":
                    // The -NoFeedback and -Feedback variants share the LetterSoundTest base. They
                    // differ only in the two feedback values: EndNoFeedback with NoFeedback here,
                    // and EndShowCorrect with ShowCorrect below.
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    break;

                //show correct
                case "LetterSoundTest-Feedback":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    break;

				//LSTest with Grouped adaptation
                case "LetterSoundTest-Grouped":
                    // This case uses LetterSoundTestGrouped rather than LetterSoundTest as its
                    // base. To the show-correct feedback pair it adds RepeatSoundAfterWrong and
                    // the LetterSoundTest analysis method. It assigns no adaptation type, so the
                    // adaptation is whatever SetBaseSettings chose for this module.
                    settings.SetBaseSettings(IngameModule.LetterSoundTestGrouped);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
					settings.analysisSettings.analysisMethod = AnalysisMethod.LetterSoundTest;
                    break;
	
                // WordRecognitionTest; changes default LS Test adaptation to GroupedSets with requireCorrectAnswer=3/6
                
                case "WordRecognitionTest":
                    // This case has the same base module, feedback pair and repeat-sound flag as
                    // LetterSoundTest-Grouped. It differs in three ways: an explicit
                    // GroupedSetsAdaptation, its two adaptation parameters, and WordRecognition
                    // analysis in place of LetterSoundTest analysis.
                    settings.SetBaseSettings(IngameModule.LetterSoundTestGrouped);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    // The group requirement is passed as a string, not a number. The same string
                    // is used by PhonologyMemoryTask_ReadAll, RecognitionTest_ReadAll and
                    // WordFormingTest_ReadAll, and Luksu_ILS passes a different value in the same
                    // form.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
					settings.analysisSettings.analysisMethod = AnalysisMethod.WordRecognition;
                    break;

                // WordForming

                case "WordForming":
                    // The plain word-forming template sets only the base module. WordForming-Game
                    // below adds the SetGameSettings call and nothing else.
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    break;

                //this allows launching WF in grapho game:
                case "WordForming-Game":
                    // SetGameSettings receives LaunchConfig.Instance.gameID as it stands at the
                    // moment this case runs. That makes the result of applying the template depend
                    // on LaunchConfig having been given its gameID beforehand.
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // AuditoryDurationWritingEkapeliAlku
                case "AuditoryDurationWritingEkapeliAlku":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    // The icon path is written after SetBaseSettings, so for this template it
                    // replaces any icon the base settings assigned. WordForming_Syllable and the
                    // missing-part templates override the icon the same way.
                    settings.levelIcon = "LevelIcons/DurationWriting.png";

                    // This case keeps the writing module but replaces the adaptation chosen by the
                    // base settings. The sound flag below is keyed by
                    // BaseWritingGame.ModuleParams, not by the shared BaseTrialGame parameters.
                    settings.adaptationSettings.adaptation = AdaptationType.AuditoryDurationWritingAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseWritingGame.ModuleParams.playWrongWordSound, true);
                    break;

                case "WordForming_MaMu":
                    // This is the only word-forming template here built on WordFormingGame instead
                    // of BaseWritingGame, and it does not call SetGameSettings.
                    settings.SetBaseSettings(IngameModule.WordFormingGame);

                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    settings.rewardSettings.scoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    // These five parameter keys belong to DimensionAdaptation, the type selected
                    // two lines up. If the adaptation type in this case changes, the keys need to
                    // change with it.
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.onlyDimension, 2);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.onlyHard, true);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.forceRepeatsAfterFailure, 2);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.highlightOnLastTry, true);
                    settings.adaptationSettings.AddAdaptationParam(DimensionAdaptation.AdaptationParams.forceDistractors, 0);

                    // The fixed trial count of 6, the Always pass type and RewardType.None are
                    // written after SetBaseSettings and so replace its values for those fields.
                    // This template enables allowChangeItemCase, while LetterSoundTest1_ReadAll
                    // explicitly disables it.
                    settings.adaptationSettings.trialCount = 6;
                    settings.itemSettings.allowChangeItemCase = true;

                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.rewardSettings.rewardType = RewardType.None;
                    break;

                // PictureMatchingGame
                case "PictureMatchingGame":
                    // This is the two-call shape shared by most single-module game templates in
                    // this switch: a base module, then game settings for the launch gameID, with
                    // no further refinement.
                    settings.SetBaseSettings(IngameModule.PictureMatchingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // PictureLocationGame
                case "PictureLocationGame":
                    settings.SetBaseSettings(IngameModule.PictureLocationGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // MicrophoneRecorderGame
                case "MicrophoneRecorderGame":
                    settings.SetBaseSettings(IngameModule.MicrophoneRecorderGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                // SentenceForming
                case "SentenceForming":
                    // SentenceForming and SentenceForming-Game differ only by the SetGameSettings
                    // call, the same relation as between WordForming and WordForming-Game.
                    settings.SetBaseSettings(IngameModule.SentenceForming);
                    break;

                case "SentenceForming-Game":
                    settings.SetBaseSettings(IngameModule.SentenceForming);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "FreestyleForming":
                    settings.SetBaseSettings(IngameModule.FreestyleForming);
                    break;

                // SegmentationTask
                case "SegmentationTask":
                    settings.SetBaseSettings(IngameModule.SegmentationTask);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "SectionPicking":
                    settings.SetBaseSettings(IngameModule.SectionPicking);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "MemoryTaskColours":
                    // The backwards key is added without naming an adaptation type, so the
                    // adaptation is the one SetBaseSettings picks for MemoryTaskColours.
                    // MemorySpanTestForward_ReadAll writes the same key with the same false value.
                    settings.SetBaseSettings(IngameModule.MemoryTaskColours);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.backwards, false);
                    break;

                // PhonologyTest , short item list version
                case "PhonologyTest":
                    // The two phonology templates differ only in base module. PhonologyTestLarge
                    // is also the base of ReceptiveVocabulary_ReadAll, and the other phonology
                    // assessment templates build on PhonologyTest.
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    break;
                case "PhonologyTestLarge":
                    settings.SetBaseSettings(IngameModule.PhonologyTestLarge);
                    break;
                // BubbleGame

                case "BubbleGame":
                    // hourglassVisible is written after both Set calls, so within this case it
                    // ends up true whatever those calls wrote. BubbleGame-Grouped repeats this and
                    // adds only GroupedSetsAdaptation.
                    settings.SetBaseSettings(IngameModule.BubbleGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.trialSettings.hourglassVisible = true;
                    break;

                case "BubbleGame-Grouped":
                    settings.SetBaseSettings(IngameModule.BubbleGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.trialSettings.hourglassVisible = true;
                    break;

                case "HurdlingGame":
                    // The four Hurdling templates form a two-by-two set. The -Timed suffix adds a
                    // visible hourglass, trialTimeout 5 and trialTimeoutDelay 2. The -Grouped
                    // suffix adds GroupedSetsAdaptation. The plain variant has neither.
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "HurdlingGame-Timed":
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.trialTimeout = 5;
                    settings.trialSettings.trialTimeoutDelay = 2;
                    break;

                case "HurdlingGame-Grouped":
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;

                case "HurdlingGame-Grouped-Timed":
                    // This variant combines both Hurdling additions. It carries the grouped
                    // adaptation together with the same three timing settings and values as
                    // HurdlingGame-Timed.
                    settings.SetBaseSettings(IngameModule.HurdlingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.trialTimeout = 5;
                    settings.trialSettings.trialTimeoutDelay = 2;
                    break;

                // DialogueGame

                case "DialogueGame":
                    settings.SetBaseSettings(IngameModule.DialogueGame);
                    break;

                case "FlashlightGameDialog":
                    // FlashlightGameDialog, FlashlightGameImages, FlashingTextGameDialog,
                    // FlashingTextGameImages and KaraokeDialog share one shape: a base module, a
                    // TrialType module parameter and fixedOrderItems true. None of them assigns an
                    // adaptation type, so the GroupedSetsAdaptation key goes to whatever
                    // adaptation the base settings selected. The unqualified TrialType here is one
                    // shared enum across these cases.
                    settings.SetBaseSettings(IngameModule.FlashlightGame);
                    settings.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.TrialType, TrialType.Dialog);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);

                    break;
           
                case "FlashlightGameImages":
                    settings.SetBaseSettings(IngameModule.FlashlightGame);
                    settings.moduleSettings.AddModuleParam(FlashlightGame.ModuleParams.TrialType, TrialType.ImageSelection);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;

                case "FlashingTextGameDialog":
                    settings.SetBaseSettings(IngameModule.FlashingTextGame);
                    // FlashingTextGame is reached through the partial ingame.flashingtext path
                    // because that namespace is not among this file's using directives. The
                    // TrialType value passed is the same shared enum used by the Flashlight cases.
                    settings.moduleSettings.AddModuleParam(ingame.flashingtext.FlashingTextGame.ModuleParams.TrialType, TrialType.Dialog);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;

                case "FlashingTextGameImages":
                    settings.SetBaseSettings(IngameModule.FlashingTextGame);
                    settings.moduleSettings.AddModuleParam(ingame.flashingtext.FlashingTextGame.ModuleParams.TrialType, TrialType.ImageSelection);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;

                case "FlashingWords":
                    // FlashingWords and FlashingLetters share FlashingWordsGame. Their trial type
                    // comes from the nested FlashingWordsGame.TrialType enum, not the shared
                    // TrialType, and its parameter key is spelled trialType in lower camel case.
                    settings.SetBaseSettings(IngameModule.FlashingWordsGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(FlashingWordsGame.ModuleParams.trialType, FlashingWordsGame.TrialType.FlashWords);
                    break;

                case "FlashingLetters":
                    settings.SetBaseSettings(IngameModule.FlashingWordsGame);
                    // In this case the icon is written before SetGameSettings runs, so if that
                    // call writes levelIcon, its value replaces this path.
                    settings.levelIcon = "LevelIcons/FlashingLettersGame.png";
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(FlashingWordsGame.ModuleParams.trialType, FlashingWordsGame.TrialType.FlashLetters);
                    break;

                // Karaoke
                case "KaraokeDialog":
                    settings.SetBaseSettings(IngameModule.Karaoke);
                    settings.moduleSettings.AddModuleParam(Karaoke.ModuleParams.TrialType, TrialType.Dialog);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    break;

                case "TempleGame":
                    settings.SetBaseSettings(IngameModule.TempleGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "SoundAssembly":
                    settings.SetBaseSettings(IngameModule.SoundAssemblyGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "MemoryGame":
                    settings.SetBaseSettings(IngameModule.MemoryGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "LetterTracing":
                    settings.SetBaseSettings(IngameModule.LetterTracingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                //assessment templates

                case "WordFormingTest_ReadAll":
                    // The _ReadAll, _ILS and _Monilukutaito groups below are assessment variants
                    // of a few tasks. For word forming, all three use BaseWritingGame, tries 1,
                    // dontReplayWrongTrials, one sound replay and pauses of 10 and 0. This ReadAll
                    // version alone adds ForceCorrect feedback, the 3/6 group requirement,
                    // continuous group checking and an adaptation-determined pass.
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    // These keys come from WordFormingAdaptation, but no adaptation type is
                    // assigned in this case, so they go to the adaptation SetBaseSettings picks
                    // for BaseWritingGame.
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);

                    // Of the three WordFormingTest variants, only this one sets levelPassType. The
                    // ILS and Monilukutaito versions leave it at whatever the Set calls produced.
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;

                    settings.trialSettings.allowedSoundReplays = 1;
                    // The pair of pause values, 10 for the level and 0 for a trial, is shared by
                    // all three WordFormingTest variants and by AssociationSymbolsTest_ReadAll.
                    settings.passSettings.levelPauseTimeout = 10;
                    settings.passSettings.trialPauseTimeout = 0;
                    break;

                case "AuditoryDetectionTask_ReadAll":
                    // This case has the same module and trialCount of 33 as AuditoryDetectionTest
                    // near the end of the switch. It adds game settings, an Always pass type and
                    // one sound replay, and leaves out the useTestSounds adaptation parameter.
                    settings.SetBaseSettings(IngameModule.AuditoryDetection);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.passSettings.levelPassType = LevelPassType.Always;
                    settings.adaptationSettings.trialCount = 33;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                case "PhonologyMemoryTask_ReadAll":
                    // Only wrong-answer feedback is set here, so correct-answer feedback is not
                    // touched by this case. The analysis method is LetterSoundTest even though the
                    // module is PhonologyTest. highlighItemDuringInstruction is the key name
                    // exactly as the module defines it.
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlighItemDuringInstruction, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    // All phonology assessment templates in this file set both fixedOrderItems and
                    // fixedOrder, as these two lines do.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.LetterSoundTest;
                    break;

                case "PhonologyTask_ReadAll":
                    // This is the only phonology template that sets
                    // stopHourglassDuringInstructions to false. The ILS and Monilukutaito versions
                    // set it to true and also add playModelSoundFirst.
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, false);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.PhonologyTest;

                    settings.trialSettings.hourglassVisible = true;
                    settings.trialSettings.allowedSoundReplays = 1;

                    // The reward parameter is a string. Luksu_ReadAll pairs the same ConstantCoins
                    // type with the same "20".
                    settings.rewardSettings.rewardType = RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";


                    settings.passSettings.levelPassType = LevelPassType.Always;

                    break;

                case "ReceptiveVocabulary_ReadAll":
                    // This is the only ReadAll template on PhonologyTestLarge. It sets no feedback
                    // pair and no levelPassType. Its automatedReplayStimuliTime of 20 is twice the
                    // 10 that AssociationSymbolsTest_ReadAll uses.
                    settings.SetBaseSettings(IngameModule.PhonologyTestLarge);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);

                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlighItemDuringInstruction, false);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.PhonologyTest;


                    settings.trialSettings.automatedReplayStimuliTime = 20;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                case "AssociationSymbolsTest_ReadAll":
                    // This case uses PlainClassicGame with GroupedSetsAdaptation, ForceCorrect
                    // feedback and fixed ordering. It turns the score meter off, as
                    // MemorySpanTestForward_ReadAll and the ILS and Monilukutaito word-forming
                    // tests also do.
                    settings.SetBaseSettings(IngameModule.PlainClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.analysisSettings.analysisMethod = AnalysisMethod.LetterSoundTest;

                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.trialSettings.automatedReplayStimuliTime = 10;
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.passSettings.levelPauseTimeout = 10;
                    settings.passSettings.trialPauseTimeout = 0;
                    break;

                case "LetterSoundTest1_ReadAll":
                    // Version 1 keeps the base adaptation and pass type, marks the level as LEVEL
                    // and locks item case. Version 2 below selects GroupedSetsAdaptation with
                    // fixedOrder and lets the adaptation determine the pass. Both share the
                    // ForceCorrect feedback pair, the repeat flag, the wrong-answer limit of 1 and
                    // one sound replay.
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    //override defaults: feedback for all trials
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);    //2) ForceCorrect feedback + whatever feedback is from defaults
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1); //1) forcecorrect only for the first time

                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;

                    settings.trialSettings.allowedSoundReplays = 1; //press once pass
                    settings.itemSettings.allowChangeItemCase = false;
                    // Item case is locked to upper case, and allowChangeItemCase is disabled so it
                    // cannot be switched.
                    settings.itemSettings.overrideItemCase = ItemCase.UpperCase;
                    break;

                case "LetterSoundTest2_ReadAll":
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    // Here the adaptation is named explicitly, so the fixedOrder key is read by
                    // GroupedSetsAdaptation rather than by whatever LetterSoundTest would use by
                    // default.
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);

                    //override defaults: feedback for all trials
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);    //2) ForceCorrect feedback + whatever feedback is from defaults
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1); //1) forcecorrect only for the first time


                    settings.trialSettings.allowedSoundReplays = 1; //press once pass
                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    break;

                case "RecognitionTest_ReadAll":
                    // This case runs word recognition on the LetterSoundTest module with a layout
                    // of 2 columns by 2 rows. The ILS and Monilukutaito versions use 4 columns by
                    // 1 row with ItemSize 0.5f. In both layouts ColumnCount times RowCount is 4,
                    // so the number of cells stays the same.
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);


                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "3/6");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    // The same seed literal is used by all three RecognitionTest variants.
                    // Changing it in one case makes that variant's seed differ from the others.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 1234);
                    // Continuous group checking is on only in this ReadAll version, together with
                    // the 3/6 requirement. The ILS and Monilukutaito versions set the check to
                    // false and give no group requirement.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);

                    //override defaults: feedback for all trials
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);    //2) ForceCorrect feedback + whatever feedback is from defaults
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1); //1) forcecorrect only for the first time

                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ColumnCount, 2);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.RowCount, 2);


                    settings.passSettings.levelPassType = LevelPassType.AdaptationDetermines;
                    settings.trialSettings.allowedSoundReplays = 1; //press once pass
                    settings.analysisSettings.analysisMethod = AnalysisMethod.WordRecognition;
                    break;

                case "Luksu_ReadAll":
                    // Luksu_ReadAll and Luksu_Monilukutaito are identical except that this case
                    // also sets levelPassType Always and a ConstantCoins reward of "20".
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    //feedback for all trials with continueing
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    // The pause key comes from QuestionnaireGame.ModuleParams although the base
                    // module is FluencyTest. The QuestionnaireGame template itself jumps to the
                    // FluencyTest case.
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, true);
                    settings.passSettings.levelTimeOut = 120;

                    settings.passSettings.levelPassType = LevelPassType.Always;

                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 7;
                    settings.trialSettings.allowedSoundReplays = 1;

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    settings.rewardSettings.rewardType = RewardType.ConstantCoins;
                    settings.rewardSettings.rewardParameter = "20";
                    break;

                case "MemorySpanTestForward_ReadAll":
                    settings.SetBaseSettings(IngameModule.MemoryTaskColours);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.maxWrongAnswers, 0);
                    settings.adaptationSettings.AddAdaptationParam(MemorySpanTaskAdaptation.AdaptationParams.backwards, false);
                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.trialSettings.allowedSoundReplays = 0;
                    break;

                case "FlareFirst":
                    // FlareFirst and Flare differ only in practice trials, 6 here and 4 there.
                    // Both set levelTimeOut 120, a visible hourglass, the pause flag false and
                    // ASSESSMENT_LEVEL. FlareInstructions keeps 4 practice trials, drops the
                    // timeout, hourglass and pause flag, and is marked DEMO.
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    //feedback for all trials with continueing
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    // This false value contrasts with the Luksu templates, which pass true for the
                    // same key.
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, false);
                    settings.passSettings.levelTimeOut = 120;

                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 6;
                    settings.trialSettings.allowedSoundReplays = 1;

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;

                case "Flare":
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    //feedback for all trials with continueing
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, false);
                    settings.passSettings.levelTimeOut = 120;

                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 4;
                    settings.trialSettings.allowedSoundReplays = 1;

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;

                case "FlareInstructions":
                    // This is the only Flare template without levelTimeOut or a visible hourglass.
                    // It shares the feedback pair and replay count with the other two.
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    //feedback for all trials with continueing
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.adaptationSettings.practiceTrialsInBeginning = 4;
                    settings.trialSettings.allowedSoundReplays = 1;

                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    break;


                case "Luksu_ILS":
                    // This differs from Luksu_ReadAll in four ways. It gives no feedback. It adds
                    // fixedOrder with a 1/5 group requirement and continuous checking. It uses 4
                    // practice trials instead of 7. It leaves pass type and reward unset.
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, true);

                    // The group requirement uses the same string form as the 3/6 templates, with a
                    // different value. The adaptation type itself is left as SetBaseSettings chose
                    // it for FluencyTest.
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.requireCorrectAnswerGroupSize, "1/5");
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, true);

                    settings.passSettings.levelTimeOut = 120;

                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 4;
                    settings.trialSettings.allowedSoundReplays = 1;

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;

                case "PhonologyTask_ILS":
                    // PhonologyTask_ILS and PhonologyTask_Monilukutaito match except that this
                    // case adds the no-feedback pair. Both stop the hourglass during instructions,
                    // play the model sound first, use one practice trial and show the hourglass.
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);

                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.playModelSoundFirst, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.PhonologyTest;

                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 1;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                case "LetterSoundTest2_ILS":
                    // The three LetterSoundTest2 variants share GroupedSetsAdaptation with
                    // fixedOrder, the wrong-answer limit of 1 and one replay. This ILS version
                    // differs in using the no-feedback pair and RepeatSoundAfterWrong false, and,
                    // like Monilukutaito, marks the level as LEVEL instead of setting a pass type.
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);


                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);


                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1); //1) forcecorrect only for the first time

                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.allowedSoundReplays = 1; //press once pass
                    break;

                case "WordFormingTest_ILS":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    // In the ILS word-forming test the adaptation parameters match the
                    // Monilukutaito version exactly. Only the feedback pair and
                    // RepeatSoundAfterWrong differ: no feedback and false here, show-correct and
                    // true there.
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);

                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);

                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPauseTimeout = 10;
                    settings.passSettings.trialPauseTimeout = 0;
                    break;

                case "RecognitionTest_ILS":
                    // RecognitionTest_ILS and RecognitionTest_Monilukutaito differ only in the
                    // feedback pair: EndNoFeedback with NoFeedback here, ForceCorrect with
                    // ShowCorrect there. Neither sets levelPassType, while RecognitionTest_ReadAll
                    // sets AdaptationDetermines.
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 1234);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);


                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndNoFeedback);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.NoFeedback);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1); //1) forcecorrect only for the first time

                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ColumnCount, 4);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.RowCount, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ItemSize, 0.5f);
                    settings.trialSettings.allowedSoundReplays = 1; //press once pass
                    settings.analysisSettings.analysisMethod = AnalysisMethod.WordRecognition;

                    break;



                case "Luksu_Monilukutaito":
                    // This case carries the same settings as Luksu_ReadAll without the Always pass
                    // type and the coin reward, so those two fields are not touched.
                    settings.SetBaseSettings(IngameModule.FluencyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    //feedback for all trials with continueing
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(QuestionnaireGame.ModuleParams.pauseTimeOutTimerWhenTrialIsNotActive, true);
                    settings.passSettings.levelTimeOut = 120;

                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 7;
                    settings.trialSettings.allowedSoundReplays = 1;

                    settings.analysisSettings.levelIntention = LevelIntention.ASSESSMENT_LEVEL;
                    break;

                case "PhonologyTask_Monilukutaito":
                    // These are the same steps as PhonologyTask_ILS minus its no-feedback pair, so
                    // feedback is not set by this case.
                    settings.SetBaseSettings(IngameModule.PhonologyTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.stopHourglassDuringInstructions, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.highlightReplayedStimuli, true);
                    settings.moduleSettings.AddModuleParam(PhonologyTest.ModuleParams.playModelSoundFirst, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);

                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrderItems, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.analysisSettings.analysisMethod = AnalysisMethod.PhonologyTest;

                    settings.trialSettings.hourglassVisible = true;
                    settings.adaptationSettings.practiceTrialsInBeginning = 1;
                    settings.trialSettings.allowedSoundReplays = 1;
                    break;

                case "LetterSoundTest2_Monilukutaito":
                    // This matches LetterSoundTest2_ReadAll except that levelIntention LEVEL
                    // replaces the AdaptationDetermines pass type.
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);

                    //override defaults: feedback for all trials
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);    //2) ForceCorrect feedback + whatever feedback is from defaults
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1); //1) forcecorrect only for the first time

                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.allowedSoundReplays = 1; //press once pass
                    break;

                case "WordFormingTest_Monilukutaito":
                    // This uses the show-correct feedback pair with RepeatSoundAfterWrong true,
                    // and otherwise the same adaptation, score meter, replay and pause settings as
                    // WordFormingTest_ILS.
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.EndShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);

                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.tries, 1);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.dontReplayWrongTrials, true);
                    settings.adaptationSettings.AddAdaptationParam(WordFormingAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);

                    settings.rewardSettings.scoreMeterType = ScoreMeterType.NONE;
                    settings.trialSettings.allowedSoundReplays = 1;
                    settings.passSettings.levelPauseTimeout = 10;
                    settings.passSettings.trialPauseTimeout = 0;
                    break;

                case "RecognitionTest_Monilukutaito":
                    // This uses ForceCorrect with ShowCorrect, and otherwise the same grid, seed,
                    // repeat flag and analysis method as RecognitionTest_ILS.
                    settings.SetBaseSettings(IngameModule.LetterSoundTest);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);

                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.fixedOrder, true);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.randomSeed, 1234);
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);


                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);   
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);


                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 1); //1) forcecorrect only for the first time

                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ColumnCount, 4);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.RowCount, 1);
                    settings.moduleSettings.AddModuleParam(LetterSoundTest.ModuleParams.ItemSize, 0.5f);
                    settings.trialSettings.allowedSoundReplays = 1; //press once pass
                    settings.analysisSettings.analysisMethod = AnalysisMethod.WordRecognition;

                    break;

                case "QuestionnaireGame":
                    // goto case runs the FluencyTest body, so both names yield identical settings
                    // and any change there changes this template too.
                    goto case "FluencyTest";
                
                case "ClassicGame":
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "ClassicGame-Grouped":
                    // The -Grouped suffix on ClassicGame, BubbleGame, HurdlingGame and QuizGame
                    // adds GroupedSetsAdaptation to the plain variant. QuizGame-Grouped also
                    // changes its feedback values and adds noItemSounds.
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;

                case "PlainClassicGame":
                    settings.SetBaseSettings(IngameModule.PlainClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "ShootingRangeGame":
                    settings.SetBaseSettings(IngameModule.ShootingRangeGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "PirateGame":
                    settings.SetBaseSettings(IngameModule.PirateGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "LadderGame":
                    // The template named LadderGame maps to the LadderGameClassic module, while
                    // LadderGameModern has its own module. BalloonGame likewise maps to
                    // BalloonGameClassic.
                    settings.SetBaseSettings(IngameModule.LadderGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "LadderGameModern":
                    settings.SetBaseSettings(IngameModule.LadderGameModern);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "FlowGame":
                    settings.SetBaseSettings(IngameModule.FlowGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "StarGame":
                    settings.SetBaseSettings(IngameModule.StarGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "FrogGame":
                    settings.SetBaseSettings(IngameModule.FrogGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "DiggingGame":
                    // Unlike every other field write in this switch, this one comes before
                    // SetBaseSettings and SetGameSettings. Its final value therefore depends on
                    // whether either of those calls writes maxItems, and moving the line changes
                    // which value wins.
                    settings.adaptationSettings.maxItems = 12;
                    settings.SetBaseSettings(IngameModule.DiggingGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "BalloonGame":
                    settings.SetBaseSettings(IngameModule.BalloonGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "BalloonGameWithoutTimeout":
                    settings.SetBaseSettings(IngameModule.BalloonGameClassic);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    // This is the only difference from BalloonGame. Because it is written after
                    // SetGameSettings, 0 replaces whatever levelTimeOut the two Set calls left.
                    settings.passSettings.levelTimeOut = 0;
                    break;

                case "BalloonGameContinuous":
                    settings.SetBaseSettings(IngameModule.BalloonGameContinuous);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                //generic templates - have minigame selection

                case "Generic-PseudoRandom":
                    // There is no SetBaseSettings call here. The module is set directly to
                    // Generic, and the array lists the candidates: ten modules including QuizGame.
                    // A new array is allocated each time this case runs, so settings built from
                    // this template do not share one list instance.
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame, IngameModule.FlowGame, IngameModule.StarGame, IngameModule.FrogGame, IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame, IngameModule.LadderGameModern, IngameModule.BalloonGameContinuous, IngameModule.QuizGame, IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                case "Generic-Grouped":
                    // This is the PseudoRandom list without QuizGame, nine modules, with grouped
                    // adaptation. Fluent-Generic-Grouped uses the identical nine.
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame, IngameModule.FlowGame, IngameModule.StarGame, IngameModule.FrogGame, IngameModule.PirateGame, 
                        IngameModule.ShootingRangeGame, IngameModule.LadderGameModern, IngameModule.BalloonGameContinuous, IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                case "Generic-MultiChoice":
                    // The seven candidates drop FlowGame, PirateGame and LadderGameModern from the
                    // PseudoRandom list. No adaptation type is assigned, so it stays as the
                    // constructor or SetGameSettings left it. maxItems and itemCountMultiplier are
                    // both 3.
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                        {
                            IngameModule.ClassicGame, IngameModule.StarGame, IngameModule.FrogGame,
                            IngameModule.ShootingRangeGame, IngameModule.BalloonGameContinuous, IngameModule.QuizGame, IngameModule.DiggingGame
                        };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.maxItems = 3;
                    settings.adaptationSettings.itemCountMultiplier = 3;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    break;

                case "Fluent-Generic-Grouped":
                    // This differs from Generic-Grouped only by the three trial settings at the
                    // end: trialTimeout 3, fadeTexts and adaptiveTimeout.
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame, IngameModule.FlowGame, IngameModule.StarGame, IngameModule.FrogGame, IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame, IngameModule.LadderGameModern, IngameModule.BalloonGameContinuous, IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.analysisSettings.levelIntention = LevelIntention.LEVEL;
                    settings.trialSettings.trialTimeout = 3;
                    settings.trialSettings.fadeTexts = true;
                    settings.trialSettings.adaptiveTimeout = true;
                    break;

                //quizgame templates
                case "QuizGame":
                    goto case "QuizGame-Regular";
                
                case "QuizGame-Regular":
                    // Here SetGameSettings runs after the three module parameters, whereas most
                    // cases call it directly after SetBaseSettings. Reordering could matter if
                    // that call writes the same parameters.
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    break;

                case "QuizGame-Grouped":
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GroupedSetsAdaptation.AdaptationParams.noItemSounds, true);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    break;

                case "QuizGame-Categories":
                    settings.SetBaseSettings(IngameModule.QuizGame);
                    // CategoryAdaptation is used only by this template. It does not call
                    // SetGameSettings, and it is the only case setting a CorrectPercentage pass
                    // with parameter 50 and maxMistakesPerItem 0.
                    settings.adaptationSettings.adaptation = AdaptationType.CategoryAdaptation;
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.DisableAnswer);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
                    settings.moduleSettings.AddModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, false);
                    settings.passSettings.levelPassType = LevelPassType.CorrectPercentage;
                    settings.passSettings.levelPassParameter = 50;
                    settings.passSettings.maxMistakesPerItem = 0;
                    break;

                case "Generic-GeneralDimension":
                    // This nine-module list uses the Classic ladder and balloon modules. The same
                    // list appears in five templates: Generic-GeneralDimension, Generic-Dimension,
                    // SpelEttLetters, SpelEttDimension and AuditoryDuration. Changing one copy
                    // leaves the others unchanged.
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame, IngameModule.FlowGame, IngameModule.StarGame, IngameModule.FrogGame, IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame, IngameModule.LadderGameClassic, IngameModule.BalloonGameClassic, IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.GeneralDimensionAdaptation;
                    settings.adaptationSettings.AddAdaptationParam(GeneralDimensionAdaptation.AdaptationParams.exactTrialCount, true);
                    break;

                case "Generic-Dimension":
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame, IngameModule.FlowGame, IngameModule.StarGame, IngameModule.FrogGame, IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame, IngameModule.LadderGameClassic, IngameModule.BalloonGameClassic, IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    break;

                case "SpelEttLetters":
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame, IngameModule.FlowGame, IngameModule.StarGame, IngameModule.FrogGame, IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame, IngameModule.LadderGameClassic, IngameModule.BalloonGameClassic, IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    // This is the only generic template that never calls SetGameSettings. It sets
                    // CountOnlyCorrectTrialsForLevelEnding to true, whereas AuditoryDuration sets
                    // it false. The extra distractor letters go in as one comma-separated string.
                    settings.adaptationSettings.adaptation = AdaptationType.LetterAdaptation;
                    settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = true;
                    settings.adaptationSettings.AddAdaptationParam(LetterAdaptation.AdaptationParams.additionalDistractorLetters, "q,w,c,z");
                    settings.passSettings.levelPassType = LevelPassType.NeverPass;
                    break;
                
                case "SpelEttDimension":
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame, IngameModule.FlowGame, IngameModule.StarGame, IngameModule.FrogGame, IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame, IngameModule.LadderGameClassic, IngameModule.BalloonGameClassic, IngameModule.DiggingGame
                    };
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    // This is the only negative trialCount in the switch. It shares NeverPass with
                    // SpelEttLetters.
                    settings.adaptationSettings.adaptation = AdaptationType.SpelEttDimensionAdaptation;
                    settings.adaptationSettings.trialCount = -1;
                    settings.passSettings.levelPassType = LevelPassType.NeverPass;
                    break;

                case "Classic-Dimension":
                    // Classic-Dimension uses the same DimensionAdaptation as Generic-Dimension but
                    // fixes one base module instead of listing candidates.
                    settings.SetBaseSettings(IngameModule.ClassicGame);
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.adaptation = AdaptationType.DimensionAdaptation;
                    break;

                // Duration tests
                
                case "AuditoryDuration":
                    settings.moduleSettings.possibleGameModules = new IngameModule[]
                    {
                        IngameModule.ClassicGame, IngameModule.FlowGame, IngameModule.StarGame, IngameModule.FrogGame, IngameModule.PirateGame,
                        IngameModule.ShootingRangeGame, IngameModule.LadderGameClassic, IngameModule.BalloonGameClassic, IngameModule.DiggingGame
                    };
                    // This is the only generic template that explicitly sets
                    // CountOnlyCorrectTrialsForLevelEnding to false.
                    settings.moduleSettings.gameModule = IngameModule.Generic;
                    settings.SetGameSettings(LaunchConfig.Instance.gameID);
                    settings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding = false;
                    settings.adaptationSettings.adaptation = AdaptationType.AuditoryDurationAdaptation;
                    break;

                // Syllable demos
                case "SyllableDemo-Norwegian":
                    // Like ItemSizeTest, this case sets gameModule directly without
                    // SetBaseSettings or SetGameSettings, so everything else keeps the values the
                    // LevelSettings constructor gave it.
                    settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                    settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
                    settings.analysisSettings.levelIntention = LevelIntention.DEMO;
                    break;

                case "WordForming_Syllable":
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.levelIcon = "LevelIcons/SyllableWriting.png";
                    break;

                case "WordForming_MissingLetter":
                case "WordForming_MissingSyllable":
                    // The two stacked labels share this body, so both templates get identical
                    // settings, including the same icon.
                    settings.SetBaseSettings(IngameModule.BaseWritingGame);
                    settings.levelIcon = "LevelIcons/MissingPartWriting.png";
                    break;

                // Join demos
                case "JoinDemo":
                    // The four demo templates each set only their own base module.
                    settings.SetBaseSettings(IngameModule.JoinDemo);
                    break;

                case "StoryDemo":
                    settings.SetBaseSettings(IngameModule.StoryDemo);
                    break;

                case "SelectionDemo":
                    settings.SetBaseSettings(IngameModule.SelectionDemo);
                    break;

                case "MinimalPairDemo":
                    settings.SetBaseSettings(IngameModule.MinimalPairDemo);
                    break;

                // TTM

                case "ItemSizeTest":
                    // The module and adaptation are assigned directly, with no SetBaseSettings
                    // call, as in SyllableDemo-Norwegian.
                    settings.moduleSettings.gameModule = IngameModule.ClassicGame;
                    settings.adaptationSettings.adaptation = AdaptationType.GroupedSetsAdaptation;
                    break;

                case "AuditoryDetectionTest":
                    settings.SetBaseSettings(IngameModule.AuditoryDetection);
                    settings.adaptationSettings.trialCount = 33;
                    // This case has the same trial count of 33 as AuditoryDetectionTask_ReadAll
                    // and adds useTestSounds, which that template lacks.
                    settings.adaptationSettings.AddAdaptationParam(AuditoryDetectionAdaptation.AdaptationParams.useTestSounds, true);
                    break;  

                default:
                    // Any name without a label lands here, including null and names differing only
                    // in letter case. The exception leaves AddTemplate before
                    // LevelSettings.AddTemplate runs.
                    throw new ArgumentException("Template " + templateName + " not defined");
            }
        }
    }
}
