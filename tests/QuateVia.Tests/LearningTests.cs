/*
 * Runs the learning logic through the game's own classes. Levels come from the levels file or from
 * text a test gives, and the adaptations pick each trial's items and change PlayerKnowledge.
 * Played levels decide which level comes next and which are passed, and minilogs and game logs are
 * saved per player and read back. The letter analysis orders items by confusion, and a classic
 * game level played from the level selector pays its reward. The constructor gives each test a
 * fresh engine, a temporary data and config folder, the settings, the resource index, the levels
 * and player 1001 as current player, and Dispose undoes these. Most tests call GetNextTrial and
 * then PlayerSelectedAnswer or TrialFinished on an adaptation, and read the result from
 * PlayerKnowledge or the saved files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.files;
using QuateVia.Analysis;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.Logging;
using QuateVia.sound;
using QuateVia.ValtaNix.serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using Touch = GraphoGame.input.Touch;

namespace QuateVia.Tests
{
    /// <summary>
    /// The learning engine through the game's own classes: levels read from
    /// QuateVia/Resources/levels/levels.txt (resources.txt is the resource index that ResourceList
    /// reads) or held by a test, the adaptations choosing the items of each trial from them and
    /// moving the player's knowledge, the player's progress through the levels, the game logs and
    /// minilogs and their analysis, and the rewards, also through a classic game level played to
    /// its end.
    /// </summary>
    public class LearningTests : IDisposable
    {
        /// <summary>
        /// The test's temporary folder, which holds the player data and the config folder; Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string dataRoot;
        /// <summary>
        /// Player 1001, made current in the constructor; the knowledge, played levels and logs of
        /// the tests are stored for it.
        /// </summary>
        private readonly Player player;

        /// <summary>
        /// The order matters: the folders and the environment variable must be set before
        /// GameSettings and DataStorage first use them. The resource index is read before the
        /// levels, whose item sounds are looked up through it.
        /// </summary>
        public LearningTests()
        {
            Engine.Reset();
            dataRoot = Path.Combine(Path.GetTempPath(), "quatevia-learning-" + Guid.NewGuid().ToString("N"));
            Engine.DataRoot = dataRoot;
            Engine.ResourcesRoot = FindResources();
            // DataStorage keeps the common folder under the user's application data on Linux.
            Directory.CreateDirectory(Path.Combine(dataRoot, "config"));
            // Pointing XDG_CONFIG_HOME into dataRoot keeps that common folder inside the test's
            // own folder, so it is removed with it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dataRoot, "config"));
            GameSettings.LoadSettings();
            ResourceList.ForceInit();
            // The path is set before CreateInstance, so the new GameLevels instance loads
            // levels.txt.
            GameLevels.LevelsResourcePath = "levels/levels.txt";
            GameLevels.CreateInstance();
            player = new Player(1001);
            PlayerHandler.CurrentPlayer = player;
        }

        public void Dispose()
        {
            Engine.Reset();
            // Some tests turn console logging off, so it is turned back on for the next test.
            Engine.LogToConsole = true;
            // The environment variable and the static LaunchConfig are process-wide, so they are
            // cleared here rather than left for other tests.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            LaunchConfig.Instance = null;
            if (Directory.Exists(dataRoot))
            {
                Directory.Delete(dataRoot, true);
            }
        }

        /// <summary>
        /// Walks up from the test output folder through its parents until one holds
        /// QuateVia/Resources.
        /// </summary>
        private static string FindResources()
        {
            string dir = AppContext.BaseDirectory;
            while (dir != null && !Directory.Exists(Path.Combine(dir, "QuateVia", "Resources")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return Path.Combine(dir, "QuateVia", "Resources");
        }

        /// <summary>
        /// levelName is the full "Stream:Level" name. The adaptation class is chosen from the
        /// level's settings.
        /// </summary>
        private static AdaptationBase StartLevel(string levelName)
        {
            return AdaptationBase.CreateAdaptationInstance(GameLevels.Instance.GetLevel(levelName));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheAdaptationChoosesTheTrialFromTheLevelAndTheAnswerMovesTheKnowledge(bool correct)
        {
            // Letters:1 in levels.txt uses PseudoRandomAdaptation.
            AdaptationBase adaptation = StartLevel("Letters:1");
            Assert.IsType<PseudoRandomAdaptation>(adaptation);

            // The first trial is asked for before any answer is given.
            Trial trial = adaptation.GetNextTrial();
            TrialItem target = trial.firstTarget;
            List<TrialItem> distractors = trial.GetDistractors();
            // The first trial shows minItems (2) items of the level's content: the target and one
            // distractor.
            Assert.Contains(target.name, new[] { "a", "e", "i", "o" });
            // The target's sound is found in the stream's sound folder through Resources/resources.
            Assert.True(target.HasItemSound);
            // Exactly one distractor, and it differs from the target.
            Assert.Single(distractors);
            Assert.NotEqual(target.name, distractors[0].name);

            // The target starts at 10 so that both a rise and a fall can be seen, since knowledge
            // never drops below zero.
            PlayerKnowledge.IncreaseItemKnowledge(target.name, 10f);
            string answer = correct ? target.name : distractors[0].name;
            // The chosen item is the target when correct and the distractor when not. The target
            // and distractor lists match the trial shown.
            adaptation.PlayerSelectedAnswer(answer, correct, 1f, new List<string> { target.name }, new List<string> { distractors[0].name }, 1f);

            float knowledge = PlayerKnowledge.GetItemKnowledge(target.name);
            if (correct)
            {
                Assert.True(knowledge > 10f);
            }
            else
            {
                Assert.True(knowledge < 10f);
            }
        }

        /// <summary>
        /// The values are compared to three decimals: 0.3 / 0.29 is 1.034482..., and -3 / 0.75 is
        /// -4.
        /// </summary>
        [Theory]
        // One target among four choices: a right answer earns 0.1 / 0.29 * 3, a wrong one costs
        // 3 / 0.75.
        [InlineData(true, 1, 3, 1.03448f)]
        [InlineData(false, 1, 3, -4f)]
        // No distractor or no target among the choices: no change.
        [InlineData(true, 1, 0, 0f)]
        [InlineData(false, 0, 2, 0f)]
        public void KnowledgeChangesByHowHardTheChoiceWas(bool correct, int targets, int distractors, float change)
        {
            // Only the result, the number of targets and the number of distractors change; the
            // second argument stays 1.
            Assert.Equal(change, AdaptationBase.CalculateKnowledgeChange(correct, 1f, targets, distractors), 3);
        }

        [Fact]
        public void KnowledgeNeverFallsBelowZero()
        {
            // 2 - 6 would be -4, but the result is held at zero.
            PlayerKnowledge.ChangeKnowledge("a", 2f);
            PlayerKnowledge.ChangeKnowledge("a", -6f);
            Assert.Equal(0f, PlayerKnowledge.GetItemKnowledge("a"));
        }

        [Fact]
        public void TwoFirstTryAnswersInARowAddAnItemAndAMissTakesOneAway()
        {
            // Letters:1 starts with two items per trial.
            AdaptationBase adaptation = StartLevel("Letters:1");
            Assert.Equal(2, adaptation.GetNextTrial().Items.Count);

            // The answer uses item names from outside the level; only the TrialFinished results
            // below change the item count.
            adaptation.PlayerSelectedAnswer("x", true, 1f, new List<string> { "x" }, new List<string> { "y" }, 1f);
            adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);
            // One first-try answer is not yet enough: still two items.
            Assert.Equal(2, adaptation.GetNextTrial().Items.Count);

            // The second first-try answer in a row raises the count to three.
            adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);
            Assert.Equal(3, adaptation.GetNextTrial().Items.Count);

            // A wrong answer brings the count back down to two.
            adaptation.TrialFinished(TrialResult.Wrong, 2);
            Assert.Equal(2, adaptation.GetNextTrial().Items.Count);
        }

        [Fact]
        public void LevelsLoadFromTheLevelsFileAndTheNextLevelIsTheFirstOneNotPassed()
        {
            // The Letters stream holds its levels in file order, and each level's short name is
            // its LevelName.
            GameLevelStream stream = GameLevels.Instance.GetStream("Letters");
            Assert.Equal(new[] { "1", "2", "Practice", "Assessment" }, stream.streamLevels.ConvertAll(l => l.LevelName));
            GameLevel practice = GameLevels.Instance.GetLevel("Letters:Practice");
            Assert.Equal(new[] { "a", "e", "i", "o" }, practice.contentRawData);
            // The practice level passes as soon as it is tried, and it uses the pseudo-random
            // adaptation.
            Assert.Equal(LevelPassType.Always, practice.settings.passSettings.levelPassType);
            Assert.Equal(AdaptationType.PseudoRandomAdaptation, practice.settings.adaptationSettings.adaptation);

            PlayedLevels played = player.playedLevels;
            // Index 0 while nothing is played; 1 after Letters:1 is tried once and passed once.
            // AddTimes takes the times tried and then the times passed.
            Assert.Equal(0, played.NextLevelIndex(stream));
            played.AddTimes("Letters:1", 1, 1);
            Assert.Equal(1, played.NextLevelIndex(stream));
            // Tried but not passed: the player stays on it.
            played.AddTimes("Letters:2", 1, 0);
            Assert.Equal(1, played.NextLevelIndex(stream));

            // A fresh PlayedLevels filled from the serialized data must give the same next level
            // and passed state.
            PlayedLevels reloaded = new PlayedLevels(player.playerID);
            reloaded.Deserialize(played.Serialize());
            Assert.Equal(1, reloaded.NextLevelIndex(stream));
            Assert.True(reloaded.IsPassed("Letters:1"));
        }

        /// <summary>
        /// The cases are a duplicate level name, an unknown template, a referenceLevel pointing to
        /// a missing level, a level without a template, and an unknown adaptation parameter.
        /// </summary>
        [Theory]
        [InlineData("#S:1\ntemplate: BubbleGame\n\n#S:1\ntemplate: BubbleGame\n", "not unique")]
        [InlineData("#S:1\ntemplate: NoSuchGame\n", "Template does not exist")]
        [InlineData("#S:1\nreferenceLevel: S:9\n", "referenceLevel not found")]
        [InlineData("#S:1\ndescription: no template\n", "template not set")]
        [InlineData("#S:1\ntemplate: BubbleGame\nadaptationSettings.adaptation: PseudoRandomAdaptation\nadaptationParams: noSuchParam=1\n", "Failed to verify adaptation params")]
        public void ALevelsFileWithAFaultIsRefusedWithTheFaultNamed(string levelsText, string fault)
        {
            // Record.Exception catches the exception instead of letting the test fail, so its
            // message can be checked.
            Exception e = Record.Exception(() => new GameLevels().Load(levelsText, "test"));
            Assert.NotNull(e);
            // Only part of the message is required, the part that names the fault.
            Assert.Contains(fault, e.Message);
        }

        [Theory]
        // Always: passed as soon as it is tried; NeverPass: never, however often it is passed.
        [InlineData("Letters:Practice", 1, 0, true)]
        [InlineData("Letters:Practice", 0, 0, false)]
        [InlineData("Letters:Assessment", 3, 3, false)]
        [InlineData("Letters:2", 2, 1, true)]
        [InlineData("Letters:2", 2, 0, false)]
        public void ALevelCountsAsPassedByItsPassType(string levelName, int tried, int passed, bool isPassed)
        {
            // When both counts are zero the level is left unrecorded, as one never played.
            if (tried > 0 || passed > 0)
            {
                player.playedLevels.AddTimes(levelName, tried, passed);
            }
            Assert.Equal(isPassed, player.playedLevels.IsPassed(GameLevels.Instance.GetLevel(levelName)));
        }

        [Fact]
        public void AMinilogKeepsEachTrialsTargetAndAnswerAndIsSavedForThePlayer()
        {
            // ModuleTime is created before the minilog and adaptation are used.
            ModuleTime.CreateInstance();
            GameLevel level = GameLevels.Instance.GetLevel("Letters:1");
            AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(level);
            Trial trial = adaptation.GetNextTrial();
            string target = trial.firstTarget.name;
            string other = trial.GetDistractors()[0].name;

            MiniLog log = new MiniLog();
            // The number given is the level's start date.
            log.StartLog(level, 1234567L);
            log.StartTrial(trial, trial.Items);
            // The first pick is a distractor with the overall result still Undetermined; the
            // second is the target, after the trial has gone wrong.
            log.PlayerSelectedAnswer(other, TrialResult.Wrong, TrialResult.Undetermined);
            log.PlayerSelectedAnswer(target, TrialResult.Wrong, TrialResult.Wrong);
            // The three times given are 3 s, 2 s and zero. The 2 s is the one expected back as the
            // trial's selectable time.
            log.TrialFinished(TrialResult.Wrong, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(2), TimeSpan.Zero);
            log.EndLevel();

            ProtoMiniLogTrial logged = log.GetMiniLog().trials[0];
            Assert.Equal(target, logged.target);
            // Once a trial went wrong, later answers in it are not recorded.
            Assert.Equal(other, logged.answer);
            Assert.False(logged.answerWasCorrect);
            // The trial's selectable time is stored in seconds: 2f.
            Assert.Equal(2f, logged.trialSelectableTime);

            // A new MiniLogs reads the player's saved files when its list is first asked for.
            List<ProtoMiniLog> logs = new MiniLogs(player.playerID).miniLogs;
            Assert.Single(logs);
            Assert.Equal("Letters:1", logs[0].levelName);
            Assert.Equal(target, logs[0].trials[0].target);
        }

        // A letter level as the letter-sound games set it: LetterAdaptation over four letters, by
        // default ones that the player already half knows, so each trial shows distractors.
        private static AdaptationBase StartLetterLevel(float knowledge = 2f)
        {
            // The text has a stream section naming the sound folder, and one level, Sounds:1,
            // using BubbleGame with LetterAdaptation and the four letters as content.
            GameLevels levels = new GameLevels();
            levels.Load("[StreamSettings:Sounds]\nsoundFolder: sound/letters\n\n#Sounds:1\ntemplate: BubbleGame\nadaptationSettings.adaptation: LetterAdaptation\ncontent:\na\ne\ni\no\n", "test");
            // Each letter gets the same knowledge before the adaptation is made: 2 by default, or
            // 0 for letters never seen.
            foreach (string letter in new[] { "a", "e", "i", "o" })
            {
                PlayerKnowledge.IncreaseItemKnowledge(letter, knowledge);
            }
            return AdaptationBase.CreateAdaptationInstance(levels.GetLevel("Sounds:1"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheLetterAdaptationCountsOnlyTheFirstAnswerOfATrial(bool correct)
        {
            AdaptationBase adaptation = StartLetterLevel();
            Assert.IsType<LetterAdaptation>(adaptation);
            Trial trial = adaptation.GetNextTrial();
            string target = trial.firstTarget.name;
            List<string> distractors = trial.GetDistractors().ConvertAll(d => d.name);
            // With knowledge at 2, the trial is expected to show distractors beside the target.
            Assert.NotEmpty(distractors);

            // Only this first answer should move the target's knowledge from its starting value of
            // 2.
            adaptation.PlayerSelectedAnswer(correct ? target : distractors[0], correct, 1f, new List<string> { target }, distractors, 1f);
            float afterFirst = PlayerKnowledge.GetItemKnowledge(target);
            // A correct answer raises the target above 2 and a wrong one lowers it below 2; it
            // never stays at 2.
            Assert.Equal(correct, afterFirst > 2f);
            Assert.Equal(!correct, afterFirst < 2f);

            // A second click in the same trial changes nothing.
            adaptation.PlayerSelectedAnswer(target, true, 1f, new List<string> { target }, distractors, 1f);
            Assert.Equal(afterFirst, PlayerKnowledge.GetItemKnowledge(target));
        }

        [Fact]
        public void ANewLetterIsShownAloneThenAgainstADistractorAndBothAnswersCount()
        {
            // At zero knowledge the first trial shows the target alone.
            AdaptationBase adaptation = StartLetterLevel(0f);
            Trial alone = adaptation.GetNextTrial();
            string target = alone.firstTarget.name;
            Assert.Single(alone.Items);
            // There are no distractors, so the distractor list is empty.
            adaptation.PlayerSelectedAnswer(target, true, 1f, new List<string> { target }, new List<string>(), 1f);
            adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);
            // Answering the lone letter right sets its knowledge to exactly 1.
            Assert.Equal(1f, PlayerKnowledge.GetItemKnowledge(target));

            // The next trial brings back the same letter, now with at least one distractor.
            Trial followUp = adaptation.GetNextTrial();
            Assert.Equal(target, followUp.firstTarget.name);
            List<string> distractors = followUp.GetDistractors().ConvertAll(d => d.name);
            Assert.NotEmpty(distractors);
            // This time the answer counts again and lifts knowledge above the 1 it had.
            adaptation.PlayerSelectedAnswer(target, true, 1f, new List<string> { target }, distractors, 1f);
            Assert.True(PlayerKnowledge.GetItemKnowledge(target) > 1f);
        }

        [Theory]
        // The dimension adaptations read their letters from Resources/levels/letters.txt
        // (DimensionAdaptation; SpelEttAdaptation through levels/dimensions.txt) or from the
        // level's "Letters" section (GeneralDimensionAdaptation), with no error logged.
        // A right answer raises the target; a wrong one lowers the target, except in
        // GeneralDimensionAdaptation, where the letter chosen falls.
        [InlineData("Classic-Dimension", "a", typeof(QuateVia.adaptation.dimension.DimensionAdaptation), true, "target")]
        [InlineData("Classic-Dimension", "a", typeof(QuateVia.adaptation.dimension.DimensionAdaptation), false, "target")]
        [InlineData("Generic-GeneralDimension", "Letters\na e i o", typeof(QuateVia.adaptation.generaldimension.GeneralDimensionAdaptation), true, "target")]
        [InlineData("Generic-GeneralDimension", "Letters\na e i o", typeof(QuateVia.adaptation.generaldimension.GeneralDimensionAdaptation), false, "chosen")]
        [InlineData("SpelEttDimension", "a", typeof(SpelEttAdaptation), true, "target")]
        [InlineData("SpelEttDimension", "a", typeof(SpelEttAdaptation), false, "target")]
        public void TheDimensionAdaptationsMoveKnowledgeByTheAnswer(string template, string content, Type adaptationType, bool correct, string moved)
        {
            // Errors logged while the level loads and plays are collected, and the test requires
            // none at its end.
            var errors = new List<string>();
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
            GameLevels levels = new GameLevels();
            // The template name and content are put into one level, Dims:1. For GeneralDimension
            // the content is a "Letters" line followed by the letters.
            levels.Load("[StreamSettings:Dims]\nsoundFolder: sound/letters\n\n#Dims:1\ntemplate: " + template + "\ncontent:\n" + content + "\n", "test");
            // Every letter the dimension adaptations may use starts at 2, so any target or
            // distractor can move either way.
            foreach (string letter in new[] { "a", "e", "i", "o", "u", "s", "l", "m", "n", "k" })
            {
                PlayerKnowledge.IncreaseItemKnowledge(letter, 2f);
            }
            AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(levels.GetLevel("Dims:1"));
            Assert.IsType(adaptationType, adaptation);

            Trial trial = adaptation.GetNextTrial();
            string target = trial.firstTarget.name;
            List<string> distractors = trial.GetDistractors().ConvertAll(d => d.name);
            Assert.NotEmpty(distractors);
            // A wrong answer picks the first distractor.
            string chosen = correct ? target : distractors[0];
            adaptation.PlayerSelectedAnswer(chosen, correct, 1f, new List<string> { target }, distractors, 1f);
            // moved names whose knowledge is read: the target's, or, for GeneralDimension's wrong
            // case, the chosen letter's.
            float knowledge = PlayerKnowledge.GetItemKnowledge(moved == "target" ? target : chosen);
            Assert.Equal(correct, knowledge > 2f);
            Assert.Equal(!correct, knowledge < 2f);
            // SpelEtt's irregular words load from levels/irregular1.txt and irregular2.txt.
            Assert.Empty(errors);
        }

        [Fact]
        public void ALetterWhoseDistractorCountOutgrowsItsDimensionGetsEveryOtherLetter()
        {
            // SpelEtt with up to four items (three distractors), a letter dimension of three
            // letters, and a player whose distractor count for "a" has grown to three.
            var generator = new SpelEttLetterDistractorGenerator(3, 3, 1, -1);
            // A distractor count of 3 for "a" asks for more distractors than the other letters in
            // its dimension.
            PlayerKnowledge.SetDistractorsCount("a", 3);
            var letters = new List<QuateVia.adaptation.dimension.ContentData>();
            foreach (string letter in new[] { "a", "e", "i" })
            {
                letters.Add(new QuateVia.adaptation.dimension.ContentData { content = letter });
            }

            // The target "a" is the first letter of the dimension, so only "e" and "i" are left as
            // candidates.
            List<TrialItem> distractors = generator.getDistractors(letters, new TrialItem("a", "a"), letters[0]);

            List<string> names = distractors.ConvertAll(d => d.name);
            // Sorted ordinally so the check does not depend on the order the generator returns.
            names.Sort(StringComparer.Ordinal);
            // Only two distractors come back, not three: every other letter, and none repeated.
            Assert.Equal(new List<string> { "e", "i" }, names);
        }

        [Fact]
        public void TheFlashingWordsAdaptationAsksForTheCategoryOfAWordFromItsContentFile()
        {
            // The words come from Resources/levels/FlashingWordsContent.txt.
            GameLevels levels = new GameLevels();
            // A stream with no sound folder and one FlashingWords level; the level's own content
            // is a single "-".
            levels.Load("[StreamSettings:Flash]\n\n#Flash:1\ntemplate: FlashingWords\ncontent:\n-\n", "test");
            AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(levels.GetLevel("Flash:1"));
            Assert.IsType<FlashingWordsAdaptation>(adaptation);

            // The trial is asked for as soon as the adaptation is made.
            Trial trial = adaptation.GetNextTrial();
            List<string> names = trial.Items.ConvertAll(i => i.name);
            // Three items: the two category names and one word.
            Assert.Equal(3, names.Count);
            Assert.Contains("animals", names);
            Assert.Contains("things", names);
            string word = names.Find(n => n != "animals" && n != "things");
            string[] animals = { "kala", "sika", "lehmä", "kissa" };
            // The target is the word's category: "animals" for one of the four animal words
            // listed, else "things".
            Assert.Equal(Array.IndexOf(animals, word) >= 0 ? "animals" : "things", trial.firstTarget.name);
        }

        [Fact]
        public void TheAnalysisPutsTheMostConfusedDistractorAndTheLeastKnownLetterFirst()
        {
            // "e" is taken for "a" once, then "a" is found among the same choices twice.
            foreach (string selected in new[] { "e", "a", "a" })
            {
                // Each call records target "a", the item picked, and the distractors "e" and "i"
                // shown with it.
                LetterKnowledge.addItemKnowledge("a", selected, new List<string> { "e", "i" });
            }

            ProtoItemDistractorKnowledge a = LetterKnowledge.GetItemKnowledge("a");
            // "a" was the target three times and picked right twice.
            Assert.Equal(3, a.timesAppearedAsTarget);
            Assert.Equal(2, a.timesCorrectAsTarget);
            // "e" is the only distractor ever picked for "a", so it is first.
            Assert.Equal("e", LetterKnowledge.getKnowledgeOrderedDistractors("a")[0].itemName);
            // Target accuracy weighs three times: "e" (wrongly picked 1 of 3) 1/6, "i" 1/4, "a"
            // (2 of 3 right) 1/2; "o" has no data.
            Assert.Equal(new[] { "e", "i", "a" }, LetterKnowledge.getKnowledgeOrderedItems(new[] { "i", "o", "a", "e" }).ConvertAll(k => k.itemName));
        }

        [Fact]
        public void TheLoggerWritesALevelLogWithItsTrialsOnlyWhileASessionIsOpen()
        {
            // Letters:1 comes from levels.txt, so its trial has real items to log.
            GameLevel level = GameLevels.Instance.GetLevel("Letters:1");
            Trial trial = AdaptationBase.CreateAdaptationInstance(level).GetNextTrial();
            string target = trial.firstTarget.name;
            GameLogger logger = new GameLogger();

            // A log started without a session from CreateSession: LevelStarted adds nothing to it.
            GameLog withoutSession = GameLog.StartLog(GameLogType.Session, GameID.None, 7, player.playerID, null);
            logger.LevelStarted(withoutSession, level, false);
            Assert.Empty(withoutSession.events);

            // CreateSession opens the session; from here on the level log is filled and linked to
            // the session.
            GameLog session = logger.CreateSession(7, player);
            GameLog levelLog = GameLog.StartLog(GameLogType.Session, GameID.None, 7, player.playerID, null);
            logger.LevelStarted(levelLog, level, false);
            // The calls alternate between the level log and the logger in the order a trial runs.
            // This gives the trial events TrialStart, TrialSelection, TrialEnd and TrialFinished.
            levelLog.StartTrial();
            logger.TrialActive(trial, trial.Items);
            levelLog.ItemSelected(target, true);
            logger.TrialEnding(TrialResult.CorrectOnFirst);
            levelLog.TrialFinished();
            // Ending the level closes the level log and saves it zipped in the player's unsynced
            // logs folder.
            logger.LevelEnded(LevelResult.Passed, new List<LogEventParameter>());
            // The level log is closed: later trial events go nowhere.
            logger.TrialTimeOut();

            // The session's first event carries the level log's file name as its first parameter.
            Assert.Equal(levelLog.GetLogFileName(), session.events[0].parameters[0].value);
            // The saved file is the level log's name plus ".zip".
            FileInfo file = new FileInfo(Path.Combine(DataStorage.Instance.GetUnsynchedLogsDir(player.playerID).FullName, levelLog.GetLogFileName() + ".zip"));
            JSONObject saved = GameLog.DeserializeToJSON(file, out _);
            List<JSONObject> events = saved.GetField(GameLog.EVENTS_STR).list;
            // The saved log holds three events: the level start, the one trial and the level end.
            Assert.Equal(new[] { "LevelStart", "Trial", "LevelEnd" }, events.ConvertAll(e => e.GetField(GameLog.EVENT_TYPE_STR).str));
            Assert.Equal("Letters:1", events[0].GetField("levelName").str);
            // The target is the trial item that has a "target" field.
            JSONObject loggedTarget = events[1].GetField("trialItems").list.Find(i => i.GetField("target") != null);
            Assert.Equal(target, loggedTarget.GetField("name").str);
            Assert.Equal(new[] { "TrialStart", "TrialSelection", "TrialEnd", "TrialFinished" }, events[1].GetField("trialEvents").list.ConvertAll(e => e.GetField(GameLog.EVENT_TYPE_STR).str));
            // The level result is saved as its enum name.
            Assert.Equal("Passed", events[2].GetField("LevelResult").str);
        }

        [Fact]
        public void APauseIsLoggedWithItsOwnCause()
        {
            // Only the game, the module timer and a session are needed; the logger is subscribed
            // by hand to the game's PauseEvent.
            Engine.LogToConsole = false;
            Ekapeli.CreateInstance();
            ModuleTime.CreateInstance();
            GameLogger logger = new GameLogger();
            GameLog session = logger.CreateSession(7, player);
            Game.Instance.PauseEvent += logger.PauseGame;

            // Pausing and resuming with the same cause; the pause start is expected in the session
            // with that cause.
            Game.SetPaused(true, PauseCause.INGAME_PAUSE);
            Game.SetPaused(false, PauseCause.INGAME_PAUSE);

            GameLogEvent pause = session.events.Find(e => e.eventType == GameLogEventType.PauseStart);
            // The cause is the first parameter, written as its enum name.
            Assert.Equal("INGAME_PAUSE", pause.parameters[0].value);
        }

        [Theory]
        // A failed set comes again; the level goes on through every set and is passed.
        [InlineData("repeatFailedTrials=true", "Wrong CorrectOnFirst CorrectOnFirst CorrectOnFirst", "a a o e", true)]
        // Two wrong answers in a row end the level, not passed.
        [InlineData("maxWrongAnswersInRow=2", "Wrong Wrong", "a o", false)]
        public void TheGroupedSetsAdaptationGivesTheSetsInOrderUntilItsRuleEndsTheLevel(string adaptationParams, string results, string targets, bool passed)
        {
            // The content lines read as "target | distractors", giving the sets a (e i), o (a) and
            // e (i o). fixedOrder keeps that order.
            GameLevels levels = new GameLevels();
            levels.Load("[StreamSettings:Sets]\nsoundFolder: sound/letters\n\n#Sets:1\ntemplate: BubbleGame-Grouped\nadaptationParams: fixedOrder=true|" + adaptationParams + "\ncontent:\na | e i\no | a\ne | i o\n", "test");
            AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(levels.GetLevel("Sets:1"));
            Assert.IsType<GroupedSetsAdaptation>(adaptation);

            List<string> shown = new List<string>();
            // In the first case the Wrong on set a brings a back, and the three first-try answers
            // then pass a, o and e, giving "a a o e". In the second case the wrong answers on a
            // and on o end the level after "a o".
            foreach (string result in results.Split(' '))
            {
                shown.Add(adaptation.GetNextTrial().firstTarget.name);
                // Each result is parsed from its enum name and ends the trial just shown.
                adaptation.TrialFinished(Enum.Parse<TrialResult>(result), 1);
            }
            Assert.Equal(targets, string.Join(" ", shown));
            // When the level is over, no trial is left and GetNextTrial returns null.
            Assert.Null(adaptation.GetNextTrial());
            Assert.Equal(passed, adaptation.IsLevelPassed());
        }

        [Fact]
        public void TheMinilogsGiveTheLastLevelsAverageCorrectAnswersAndTheMedianAnswerTime()
        {
            // ModuleTime must exist before the minilogs are written.
            ModuleTime.CreateInstance();
            GameLevel level = GameLevels.Instance.GetLevel("Letters:1");
            Trial trial = AdaptationBase.CreateAdaptationInstance(level).GetNextTrial();
            MiniLog log = null;
            // Saved out of date order: the level started at 3000 had 3 right answers of 4, the one
            // at 1000 had 1 and the one at 2000 had 2.
            foreach (int right in new[] { 3, 1, 2 })
            {
                log = new MiniLog();
                // Start dates of 3000, 1000 and 2000, saved in that order.
                log.StartLog(level, right * 1000L);
                for (int i = 0; i < 4; i++)
                {
                    // The first `right` trials of each level are right at the first try, and the
                    // rest are wrong.
                    TrialResult result = i < right ? TrialResult.CorrectOnFirst : TrialResult.Wrong;
                    log.StartTrial(trial, trial.Items);
                    log.PlayerSelectedAnswer(trial.firstTarget.name, result, TrialResult.Undetermined);
                    // The four trials take 4, 1, 3 and 2 s to answer, the same in every level.
                    log.TrialFinished(result, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(new[] { 4, 1, 3, 2 }[i]), TimeSpan.Zero);
                }
                log.EndLevel();
            }

            // The saved minilogs are read back fresh for the player.
            MiniLogs saved = new MiniLogs(player.playerID);
            // The two newest levels: 3 and 2 right answers.
            Assert.Equal(2.5f, saved.GetAverageCorrectAnswers(2));
            // Asking for more levels than were saved averages all three: (3 + 1 + 2) / 3 = 2.
            Assert.Equal(2f, saved.GetAverageCorrectAnswers(10));
            // Answer times 4, 1, 3 and 2 s: the upper median.
            Assert.Equal(3f, log.GetMedianAnswerTime());
        }

        [Fact]
        public void ThePlayersOverviewTakesItsLevelTimeAndLastPlayDateFromTheMinilogs()
        {
            // The last play time is kept in UTC and compared exactly.
            DateTime lastPlayed = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);
            // Two saved minilogs of 600 s and 900 s; the second starts later, at lastPlayed in
            // Unix milliseconds.
            player.MiniLogs.SaveMiniLog(new ProtoMiniLog { levelName = "Letters:1", startDate = 1000L, levelTime = 600f });
            player.MiniLogs.SaveMiniLog(new ProtoMiniLog { levelName = "Letters:2", startDate = DateTimeExtensions.UnixTimeStampMilliSeconds(lastPlayed), levelTime = 900f });

            Player reloaded = new Player(player.playerID);
            reloaded.UpdateProgressOverviewTimes();
            // 600 + 900 = 1500 s of level time, counted as 1500000 ms.
            Assert.Equal(1500000L, reloaded.progressOverview.totalLevelTime);
            Assert.Equal(lastPlayed, reloaded.progressOverview.lastPlayedTimeStamp);
        }

        [Theory]
        // Coins: a coin for each answer right at the first try, times the game's multiplier.
        [InlineData(RewardType.Coins, null, 1f, 3)]
        [InlineData(RewardType.Coins, null, 0.5f, 2)]
        // ConstantCoins: the level's parameter, else the game's constant amount (5).
        [InlineData(RewardType.ConstantCoins, "7", 1f, 7)]
        [InlineData(RewardType.ConstantCoins, null, 1f, 5)]
        [InlineData(RewardType.None, null, 1f, 0)]
        public void APlayedLevelPaysTheCoinsItsRewardSettingsSayAndLeavesItsLogs(RewardType reward, string parameter, float multiplier, int coins)
        {
            // The game's parts and the level selector come first, because the level is started
            // from the selector.
            StartHost();
            // Three first-try answers at a multiplier of 1 pay 3 coins; at 0.5 the expected pay is
            // 2 coins.
            GameSettings.rewardSettings.rewardCoinMultiplier = multiplier;
            GameLevel level = ClassicGameLevel();
            level.settings.rewardSettings.rewardType = reward;
            level.settings.rewardSettings.rewardParameter = parameter;
            // The level is played once, each trial answered right, and then the selector is back.
            PlayLevel(level);

            // The new player had no coins before the level.
            Assert.Equal(coins, player.progress.CoinCount);
            // The level's minilog (three trials, all right) and its level log are saved.
            ProtoMiniLog miniLog = Assert.Single(new MiniLogs(player.playerID).miniLogs);
            Assert.Equal("Test:Classic", miniLog.levelName);
            // Three trials, all counted right in the minilog.
            Assert.Equal(3, miniLog.GetCorrectTrialCount());
            // Exactly one zipped level log is found under Level_*.
            Assert.Single(DataStorage.Instance.GetUnsynchedLogsDir(player.playerID).GetFiles("Level_*.zip"));
        }

        [Fact]
        public void ALevelThatPassesAfterTriesIsPassedOnItsSecondTry()
        {
            StartHost();
            GameLevel level = ClassicGameLevel();
            // AfterTries with a parameter of 2: the level passes only from its second try on.
            level.settings.passSettings.levelPassType = LevelPassType.AfterTries;
            level.settings.passSettings.levelPassParameter = 2;

            // One try is not enough, even with every answer right.
            PlayLevel(level);
            Assert.Equal(1, player.playedLevels.GetTimesTried("Test:Classic"));
            Assert.False(player.playedLevels.IsPassed(level));
            // The second play passes the level.
            PlayLevel(level);
            Assert.True(player.playedLevels.IsPassed(level));
        }

        // The game's parts that a level needs, as the start makes them, and the level selector.
        private void StartHost()
        {
            // The game, module time, logger, sound engine and player data saver are created before
            // the selector; the logger subscribes to the game's events.
            Engine.LogToConsole = false;
            Ekapeli.CreateInstance();
            ModuleTime.CreateInstance();
            GameLogger.CreateInstance();
            GameLogger.instance.SubscribeEvents();
            SoundEngine.CreateInstance();
            PlayerDataSaver.CreateInstance();
            // The summary whose prefab Resources holds.
            GameSettings.rewardSettings.levelSummary = LevelSummaryType.Stars;
            // The default level selector is activated, and the frames run until its scene is
            // active, within a limit of 100.
            SceneName selector = BaseLevelSelector.DefaultLevelSelectorType;
            Game.Instance.ActivateModule(selector);
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == selector.ToString(), 100));
        }

        // A classic game level of three trials (a, o and i, each once the target).
        private static GameLevel ClassicGameLevel()
        {
            // The level is made in code and never loaded from a file; its full name is
            // Test:Classic.
            GameLevel level = new GameLevel("ClassicGame");
            level.FullName = "Test:Classic";
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            // a, o and i are the three items.
            level.contentRawData.AddRange(new[] { "a", "o", "i" });
            return level;
        }

        // Plays the level from the selector, each trial answered right, back to the selector.
        private static void PlayLevel(GameLevel level)
        {
            // StartLevel returns true when the level is started; the frames then run until the
            // ClassicGame module exists, within a limit of 600.
            Assert.True(GameHandler.Instance.StartLevel(level));
            Assert.True(Engine.RunUntil(() => GameModule.FindModule<ClassicGame>() != null, 600));
            ClassicGame game = GameModule.FindModule<ClassicGame>();
            for (int i = 0; i < 3; i++)
            {
                // Each trial waits until it is active and a target answer object exists.
                Assert.True(Engine.RunUntil(() => game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && game.trialBehaviour.GetTargetAnswerObject() != null, 1200));
                // Another 2.5 units of game time run before the target is clicked.
                Engine.RunFor(2.5f);
                // The click is sent straight to the target's EventDispatcher with a touch at (0,
                // 0) and the main camera, so no screen position is needed.
                game.trialBehaviour.GetTargetAnswerObject(true).GetComponent<EventDispatcher>().NotifyMouseClicked(new Touch(0, TouchPhase.Began, Vector2.zero, true), Camera.main);
                Engine.Step();
            }
            // After the third trial the game must get back to the default level selector, within a
            // limit of 3000.
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == BaseLevelSelector.DefaultLevelSelectorType.ToString(), 3000));
        }

        [Fact]
        public void AMinilogArchiveFoundWhileNoPlayerIsSelectedIsUnpackedOnceThePlayerIs()
        {
            // The minilog archive is written as "old.mla" in the player's unsynced minilogs
            // folder.
            DirectoryInfo dir = DataStorage.Instance.GetPlayerGameDir(player.playerID, MiniLogs.UNSYNCHED_MINILOGS_DIR);
            dir.Create();
            ProtoMiniLogArchive archive = new ProtoMiniLogArchive { playerID = player.playerID, miniLogs = new List<ProtoMiniLog> { new ProtoMiniLog { levelName = "Letters:1", startDate = 1000L } } };
            // The archive is serialized and written as one binary file.
            FileOperations.WriteBinaryFileAuto(ProtoSerializer.SerializeProtoObject(archive), new FileInfo(Path.Combine(dir.FullName, "old.mla")));

            // The player selector loads its players before any of them is chosen.
            PlayerHandler.SetTestPlayer();
            // This MiniLogs is made while the test player is current, before player 1001 is
            // selected.
            new MiniLogs(player.playerID);
            // Once player 1001 is current, the next MiniLogs must find its archive unpacked.
            PlayerHandler.CurrentPlayer = player;

            // Exactly one minilog, the one in the archive.
            Assert.Equal("Letters:1", Assert.Single(new MiniLogs(player.playerID).miniLogs).levelName);
        }

        [Fact]
        public void APlainTextLogStaysReadableWhenThePlayerGetsANewID()
        {
            DirectoryInfo dir = DataStorage.Instance.GetUnsynchedLogsDir(player.playerID);
            dir.Create();
            // A plain text .log file, not a zip, that still names player 1001.
            File.WriteAllText(Path.Combine(dir.FullName, "Level_1000.log"), "{\"logVersion\":14,\"player\":\"1001\",\"events\":[]}");

            // Changing the ID from 1001 to 2002 moves the player's logs.
            player.ChangePlayerID(player.playerID, 2002);

            FileInfo moved = new FileInfo(Path.Combine(DataStorage.Instance.GetUnsynchedLogsDir(2002).FullName, "Level_1000.log"));
            // The moved log now sits in player 2002's folder, and its player field reads "2002".
            Assert.Equal("2002", GameLog.DeserializeToJSON(moved, out _).GetField("player").str);
        }

        [Fact]
        public void TheMemoryGameGrowsItsRoundsOnlyAsFarAsItsWordsGo()
        {
            GameLevels levels = new GameLevels();
            // Three words as content, so the game can form at most three pairs.
            levels.Load("[StreamSettings:Memory]\nsoundFolder: sound/letters\n\n#Memory:1\ntemplate: MemoryGame\ncontent:\na\ne\ni\n", "test");
            AdaptationBase adaptation = AdaptationBase.CreateAdaptationInstance(levels.GetLevel("Memory:1"));
            Assert.IsType<MemoryGameAdaptation>(adaptation);

            // Rounds of 2, 3, 4 and 5 pairs; the last two have only the level's three words.
            List<int> cards = new List<int>();
            // Rounds are played until GetTrialsLeft reports none left, each answered right at the
            // first try.
            while (adaptation.GetTrialsLeft() > 0)
            {
                cards.Add(adaptation.GetNextTrial().Items.Count);
                adaptation.TrialFinished(TrialResult.CorrectOnFirst, 1);
            }
            // Each pair is two cards, and the pairs are capped at the three words: 2 × 2 = 4, then
            // 3 × 2 = 6 for the rounds of 3, 4 and 5 pairs.
            Assert.Equal(new[] { 4, 6, 6, 6 }, cards);
        }

        [Theory]
        // Letters:1 leaves the reward to the game (GameDefault); Letters:2 sets Coins.
        [InlineData("Letters:1", RewardType.StickerBook)]
        [InlineData("Letters:2", RewardType.Coins)]
        public void TheLevelsRewardWinsAndTheGameDefaultStandsIn(string levelName, RewardType reward)
        {
            // The game's default reward is set before the level's adaptation is made.
            GameSettings.rewardSettings.defaultReward = RewardType.StickerBook;
            // StartLevel builds the adaptation, and RewardType is read from it.
            Assert.Equal(reward, StartLevel(levelName).RewardType);
        }
    }
}
