using QuateVia.game;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using QuateVia.Protobuf.Logging;
using QuateVia.Analysis;
using QuateVia.Protobuf.Analysis;
using UnityEngine;
using QuateVia.Protobuf;
using Random = UnityEngine.Random;
#pragma warning disable CS0618 // type or member is obsolete

using System.Linq;



namespace QuateVia.adaptation
{

    /// <summary>
    /// Base class for all game adaptations. Usually adaptations select next target item and distractors
    /// based on what user has learned.
    /// </summary>
    public abstract class AdaptationBase
    {
        /// <summary>
        /// Level settings.
        /// </summary>
        protected internal GameLevel level;
        /// <summary>
        /// When non-null, even if empty, this replaces the level's instruction sounds in
        /// GetInstructionSound.
        /// </summary>
        protected internal string overrideInstructionSound;

        /// <summary>
        /// Initializes the adaptation based on the level
        /// </summary>
        /// <returns>AdaptationBase instance</returns>
        /// <param name="level">Target game level</param>
        public static AdaptationBase CreateAdaptationInstance(GameLevel level)
        {
            // Returns null for a null level, or when the mapped type is not an AdaptationBase.
            // GetAdaptationClass throws for UNDEFINED and unmapped types. Activator needs a public
            // parameterless constructor on every mapped class.
            if (level == null)
            {
                return null;
            }

            AdaptationBase adaptation = Activator.CreateInstance(level.settings.adaptationSettings.adaptation.GetAdaptationClass()) as AdaptationBase;



            if (adaptation != null)
            {
                // SetLevel runs setup and content parsing, so the returned instance is ready for
                // GetNextTrial.
                adaptation.SetLevel(level);
            }

            if (adaptation == null)
            {
                Debug.LogWarning("Adaptation not found.");
                return null;
            }

            return adaptation;
        }

        /// <summary>
        /// Gets the level settings.
        /// </summary>
        /// <value>The level settings.</value>
        public LevelSettings levelSettings
        {
            get
            {
                // This throws rather than returning null, so every member that reads levelSettings
                // requires SetLevel to have run first.
                if (level == null)
                {
                    throw new Exception("No level!");
                }

                return level.settings;
            }
        }

        internal BaseTrialGame baseTrialGame;
        //预期培训数量
        public int predictedTrialCount { get; set; }
        /// <summary>
        /// Sets the level.
        /// </summary>
        /// <param name="level">Level.</param>
        public virtual void SetLevel(GameLevel level)
        {
            // Resetting the counter restarts the practice-trial window in GetNextTrial each time a
            // level is set on this instance.
            this.level = level;
            this.trialsShown = 0;
            // Setup runs before SetContent, so subclasses can parse content using what setup
            // prepared.
            SetupAdaptation();

            SetContent(level.contentRawData);
        }

        /// <summary>
        /// Counts calls to GetNextTrial, including any call that returns null.
        /// </summary>
        protected internal int trialsShown;

        protected internal Trial activeTrial;
        public int MaxDistractors
        {
            get
            {
                return maxDistractors;
            }

            set
            {
                maxDistractors = value;
            }
        }

        /// <summary>
        /// Initializes adaptation from game settings in preparation for later call to <see cref="GetNextTrialInternal"/>
        /// </summary>
        public abstract void SetupAdaptation();

        /// <summary>
        /// Sets the content used in determining available target words and letters.
        /// The content does not necessarily match all target letters or words.
        /// </summary>
        /// <param name="content">Content.</param>
        public abstract void SetContent(IList<string> content);

        /// <summary>
        /// Retrieves trials left from the adaptation
        /// </summary>
        /// <returns>The trial left.</returns>
        /// <param name="includePracticeTrials">If set to <c>false</c> the possible extra practice trials don't count towards the total number.</param>
        public abstract int GetTrialsLeft(bool includePracticeTrials = true);

        /// <summary>
        /// The returns the trial that will be shown next, or null if adaptation is done.
        /// This is preferentially used to match trial count expectation in analysis.
        /// </summary>
        /// <returns>The next trial.</returns>
        public Trial GetNextTrial()
        {
            // The first practiceTrialsInBeginning trials are flagged as practice. With a value of
            // 2, the trials returned while trialsShown is 0 and 1 are practice and the third is
            // not. The counter advances even when no trial is returned.
            activeTrial = GetNextTrialInternal();

            if (activeTrial != null)
            {
                if (levelSettings != null)
                {
                    if (levelSettings.adaptationSettings.practiceTrialsInBeginning > trialsShown)
                    {
                        activeTrial.practiceTrial = true;
                    }
                }
            }

            trialsShown++;

            return activeTrial;
        }

        /// <summary>
        /// The returns the trial that will be shown next, or null if adaptation is done.
        /// </summary> 
        /// <returns>The next trial.</returns>		
        public abstract Trial GetNextTrialInternal();

        /// <summary>
        /// This method is called once full trial (correct answer or multiple clicked answers until correct) is shown
        /// When correct answer is just clicked the trial is assumed complete, so PlayerSelectedAnswer is probably called immediately after
        /// </summary>
        /// <param name="result">The result of this trial. Often information from trialResult not available in this method</param>
        /// <param name="answerClickedTimes">How many times an answer was clicked.</param>
        public abstract void TrialFinished(TrialResult trialResult, int answerClickedTimes);

        /// <summary>
        /// This method is called immediately when player selects correct or wrong answer
        /// </summary>
        /// <param name="selectedItem">The item selected by player.</param>
        /// <param name="correct">Whether selected item was correct or not.</param>
        /// <param name="reliabilityMultiplier">Some value indicating how reliable the answer is, between 0-1.
        /// For example multiple clicks reduce the reliability.</param>
        /// <param name="correctAnswersVisible">The correct answers visible during trial.</param>
        /// <param name="wrongAnswersVisible">The wrong answers visible during trial.</param>
        /// <param name="reactionTime">Reaction time from target letter's display to selecting the letter.</param>
        public virtual void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier,
                                                 List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            // Empty
        }
		
        /// <summary>
        /// 根据用户是否超过了预期时间，调整正确率的加权权重；通过这样来标定用户对文字的“流畅度”（这是一个通俗的说法）
        /// </summary>
        /// <param name="reliabilityMultiplier">Reliability multiplier.</param>
        /// <param name="reactionTime">Reaction time.</param>
        protected void AdjustReliability(ref float reliabilityMultiplier, float reactionTime)
        {
            // The speed statistics are gathered once, on first use, and then reused for the life
            // of this instance. Answers given later in the session do not change them.
            if (guessedAnswerSpeedLimits == null)
            {
                guessedAnswerSpeedLimits = GuessAnswerSpeed();
            }

            // Speed only counts once at least 50 earlier correct answers exist for this game
            // module. With fewer, the multiplier passes through unchanged.
            if (guessedAnswerSpeedLimits.resultCount >= trialsNeededForSpeedDeviationCalculation)
            {
                // Adjust reliability based on how fast the answer is
                float deviationMultiplies = Mathf.Abs(reactionTime - guessedAnswerSpeedLimits.mean) / guessedAnswerSpeedLimits.deviation;
                // Answers within one deviation of the mean, fast or slow, keep their reliability.
                // Beyond that, the multiplier is divided by the distance in deviations. Example:
                // mean 2, deviation 1 and reaction time 4.5 give 2.5 deviations, so reliability is
                // multiplied by 0.4.
                if (deviationMultiplies > 1)
                {
                    float newReliabilityMultiplier = 1 / (deviationMultiplies * 1f);
                    reliabilityMultiplier = reliabilityMultiplier * newReliabilityMultiplier;
                }
            }

            // Applied after the speed adjustment, this caps the result at 0.05 whenever a Wisp
            // object exists in the scene, whatever the speed gave.
            if (UnityEngine.Object.FindObjectOfType<Wisp>() != null)
            {
                // wisp requires less reliability
                reliabilityMultiplier = Mathf.Min(0.05f, reliabilityMultiplier);
            }
        }

        /// <summary>
        /// 修正正确率的加权权重
        /// </summary>
        /// <returns>The letter knowledge. new reliabilityMultiplier after adjustments</returns>
        /// <param name="selectedItem">Selected letter.</param>
        /// <param name="correct">If set to <c>true</c> correct.</param>
        /// <param name="reliabilityMultiplier">Reliability multiplier.</param>
        /// <param name="correctAnswersVisible">Correct letters visible.</param>
        /// <param name="wrongAnswersVisible">Wrong letters visible.</param>
        /// <param name="reactionTime">Reaction time.</param>
        public float RecordLetterKnowledge(string selectedItem, bool correct, float reliabilityMultiplier,
                                           List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            // Reliability is adjusted first because it scales the knowledge change computed below.
            // The adjusted value is also what this method returns.
            AdjustReliability(ref reliabilityMultiplier, reactionTime);

            float knowledgeChange;

            // With no distractors the item gains a full point whether or not the answer was
            // correct, but only while its knowledge is below 1. At 1 or above, the else branch
            // gives 0, because CalculateKnowledgeChange returns 0 when no wrong answers were
            // visible.
            if (wrongAnswersVisible.Count == 0 && PlayerKnowledge.GetItemKnowledge(selectedItem) < 1)
            {
                // When there were no distractors always increment knowledge
                knowledgeChange = 1;
            }
            else
            {
                knowledgeChange =
                    CalculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count);
            }

            // Check for mastery
            if (correct)
            {
                // Mastery is read from LetterKnowledge, not PlayerKnowledge. A correct answer gets
                // one extra point only if the item has been a target at least once and was
                // answered correctly every time.
                ProtoItemDistractorKnowledge distractors = LetterKnowledge.GetItemKnowledge(selectedItem);
                if (distractors.timesAppearedAsTarget == distractors.timesCorrectAsTarget && distractors.timesAppearedAsTarget >= 1)
                {
                    knowledgeChange += 1; // full mastery need to get correct every time item was shown.
                }
            }


            // Every visible correct answer gets the same change, not only the selected one. When
            // the change comes from CalculateKnowledgeChange after a wrong answer, it is zero or
            // negative for all of them.
            for (int i = 0; i < correctAnswersVisible.Count; i++)
            {
                ChangeKnowledge(correctAnswersVisible[i], knowledgeChange);
            }

            // This is an error correction rule. 
            if (!correct)
            {
                // The wrongly chosen item gets half the same change. For example, a change of -4
                // lowers each visible correct answer by 4 and the chosen item by 2.
                ChangeKnowledge(selectedItem, knowledgeChange * 0.5f);
            }

            return reliabilityMultiplier;
        }

        /// <summary>
        /// Changes the knowledge of the letter.
        /// </summary>
        /// <param name="letter">Letter.</param>
        /// <param name="knowledgeChange">Knowledge change.</param>
        private void ChangeKnowledge(string letter, float knowledgeChange)
        {
            // Only decreases are clipped. A drop that would take knowledge from above 1 to below 1
            // stops exactly at 1, so from 1.8 a change of -4 becomes -0.8. Knowledge at or below 1
            // falls by the full amount.
            if (knowledgeChange < 0)
            {
                float knowledgeBefore = PlayerKnowledge.GetItemKnowledge(letter);
                // If passing the boundary of one set knowledge to one
                if (knowledgeBefore > 1 && knowledgeBefore + knowledgeChange < 1)
                {
                    knowledgeChange = -(knowledgeBefore - 1);
                }
            }

            PlayerKnowledge.ChangeKnowledge(letter, knowledgeChange);
        }

        /// <summary>
        /// Reaction-time statistics of earlier correct answers. A resultCount of 0 means no history
        /// was found, and mean and deviation then stay 0.
        /// </summary>
        public class GuessedAnswerSpeed
        {
            internal float mean;
            internal float deviation;
            internal int resultCount;
        }

        private GuessedAnswerSpeed guessedAnswerSpeedLimits;

        /// <summary>
        /// Collects reaction times of correct answers from mini logs of levels that share this
        /// level's game module. It reads each log from its last trial backwards and stops after 51
        /// times, one more than the threshold. Logs whose level cannot be found are skipped.
        /// </summary>
        private GuessedAnswerSpeed GuessAnswerSpeed()
        {
            // one second seems too low so it's higher speed limits.
            float minimumDeviation = 1f;

            GuessedAnswerSpeed result = new GuessedAnswerSpeed();

            List<ProtoMiniLog> miniLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            List<float> times = new List<float>();

            GameLevels gameLevels = GameLevels.Instance;

            foreach (ProtoMiniLog log in miniLogs)
            {
                GameLevel currentLevel = gameLevels.GetLevel(log.levelName, false);
                if (currentLevel == null)
                {
                    continue;
                }

                if (currentLevel.settings.moduleSettings.gameModule == levelSettings.moduleSettings.gameModule)
                {
                    for (int i = log.trials.Count - 1; i >= 0; i--)
                    {
                        ProtoMiniLogTrial trial = log.trials[i];
                        if (trial.answerWasCorrect)
                        {
                            times.Add(trial.trialSelectableTime);
                            if (times.Count > trialsNeededForSpeedDeviationCalculation)
                            {
                                break;
                            }
                        }
                    }

                    if (times.Count > trialsNeededForSpeedDeviationCalculation)
                    {
                        break;
                    }
                }
            }

            // With no matching history resultCount stays 0, so AdjustReliability applies no speed
            // adjustment.
            if (times.Count == 0)
            {
                return result;
            }

            result.resultCount = times.Count;

            // Calculate average
            float mean = 0f;
            for (int i = 0; i < times.Count; i++)
            {
                mean += times[i];
            }

            result.mean = mean / times.Count;

            // Calculate average deviation of squares
            mean = 0f;
            // This is the population standard deviation, dividing by n. It is then floored at 1 so
            // the division in AdjustReliability never divides by zero; times 2, 2, 2 would give 0
            // and become 1.
            for (int i = 0; i < times.Count; i++)
            {
                mean += (result.mean - times[i]) * (result.mean - times[i]);
            }

            // Calculate average 
            result.deviation = Mathf.Sqrt(mean / times.Count);

            // Can't know better speed
            result.deviation = Mathf.Max(minimumDeviation, result.deviation);

            return result;
        }

        protected int itemMultiplier = 1;

        protected int maxDistractors;

        /// <summary>
        /// Gets the type of the score meter.
        /// </summary>
        /// <value>Score meter.</value>
        public ScoreMeterType ScoreMeterType
        {
            get
            {
                // The level's value wins; GAME_DEFAULT falls back to the game-wide UI setting.
                ScoreMeterType scoreMeterType = levelSettings.rewardSettings.scoreMeterType;
                if (scoreMeterType == ScoreMeterType.GAME_DEFAULT)
                {
                    return QuateVia.game.GameSettings.uiSettings.ScoreMeterType;
                }

                return scoreMeterType;
            }
        }

        /// <summary>
        /// Gets the type of the score meter progress.
        /// </summary>
        /// <value>The type of the score meter progress.</value>
        public ScoreMeterProgressType ScoreMeterProgressType
        {
            get
            {
                // The level's value wins; GAME_DEFAULT falls back to the game-wide UI setting.
                ScoreMeterProgressType type = levelSettings.rewardSettings.scoreMeterProgressType;
                if (type == ScoreMeterProgressType.GAME_DEFAULT)
                {
                    return QuateVia.game.GameSettings.uiSettings.ScoreMeterProgressType;
                }

                return type;
            }
        }

        /// <summary>
        /// Gets the type of the reward.
        /// </summary>
        /// <value>The type of the reward.</value>
        public virtual RewardType RewardType
        {
            get
            {
                // The level's value wins; GameDefault falls back to the game-wide default reward.
                RewardType type = levelSettings.rewardSettings.rewardType;
                if (type == RewardType.GameDefault)
                {
                    return QuateVia.game.GameSettings.rewardSettings.defaultReward;
                }

                return type;
            }
        }

        /// <summary>
        /// Gets the level module.
        /// </summary>
        /// <returns>The <see cref="GraphoGame.ingame.IngameModule"/>.</returns>
        public virtual IngameModule GetLevelModule()
        {
            return levelSettings.moduleSettings.gameModule;
        }

        /// <summary>
        /// Returns true if level state is so high that the whole level can be passed with one gold star
        /// </summary>
        /// <returns>True if passed</returns>
        public virtual bool IsLevelPassed()
        {
            return false;
        }

        /// <summary>
        /// Gets the optional trainining level when the player does not pass the current game
        /// </summary>
        /// <returns>The form level.</returns>
        public virtual string GetScheduleTrainingLevel()
        {
            // Null means no training level is scheduled.
            return null;
        }

        /// <summary>
        /// Prints the state of adaptation in key, value format
        /// </summary>
        /// <returns>State parameters</returns>
        public virtual Dictionary<string, string> PrintState()
        {
            return null;
        }

        /// <summary>
        /// Called when trialPresenter is destroyed. Adaptation may log something here
        /// </summary>
        /// <param name="log"></param>
        public virtual void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
        }

        internal virtual string GetInstructionSound()
        {
            // A non-null override wins, including an empty string.
            if (overrideInstructionSound != null)
            {
                return overrideInstructionSound;
            }

            return levelSettings.instructionSettings.instructionSounds;
        }

        [NonSerialized]
        protected internal bool selectionLogicIsWorking = false;
        /// <summary>
        /// Serves both as the minimum history size for speed-based reliability and as the
        /// collection cap in GuessAnswerSpeed.
        /// </summary>
        private int trialsNeededForSpeedDeviationCalculation = 50;

        /// <summary>
        /// Gets the instructions text.
        /// </summary>
        /// <returns>The instructions text.</returns>
        public virtual string GetInstructionsText()
        {
            // Returns null when no text is set. A name ending in .txt is refused in any letter
            // case. Otherwise the text is split on '|' and one variant is picked at random on each
            // call, so "Hello|Hi there" yields either part. The int overload of Random.Range
            // excludes its upper bound, so the index stays in range.
            string instructionsText = levelSettings.instructionSettings.instructionsText;
            if (String.IsNullOrEmpty(instructionsText))
            {
                return null;
            }

            if (instructionsText.EndsWith(".txt", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new NotSupportedException("Instruction text files are not supported.");
            }
            else
            {
                string[] split = instructionsText.Split('|');
                return split[UnityEngine.Random.Range(0, split.Length)];
            }
        }

        /// <summary>
        /// Attribute names recognised in item definitions, written as name="value".
        /// </summary>
        protected static class ItemTags
        {
            public const string image = "image";
            public const string text = "text";
            public const string itemType = "itemType";
            public const string sound = "sound";
            public const string hideItemBackground = "hideItemBackground";
            public const string target = "target";
        }

        protected internal virtual ItemCase GetItemCase()
        {
            // Precedence from lowest to highest: the Automatic default, the level's
            // override, then the player's saved setting when the level allows changing case. The
            // player setting itself defaults to Automatic, so when changes are allowed it
            // replaces the level override even if the player never chose a case.
            bool allowChangeItemCase = levelSettings.itemSettings.allowChangeItemCase;

            ItemCase itemCase = ItemCase.Automatic;
            if (levelSettings.itemSettings.overrideItemCase != ItemCase.Undefined)
            {
                itemCase = levelSettings.itemSettings.overrideItemCase;
            }

            if (allowChangeItemCase && PlayerHandler.CurrentPlayer != null)
            {
                itemCase = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.letterCase, ItemCase.Automatic);
            }

            return itemCase;
        }

        /// <summary>
        /// Parses the item list.
        /// </summary>
        /// <returns>The item list.</returns>
        /// <param name="content">Content.</param>
        protected internal virtual IList<TrialItem> ParseItemList(IList<string> content)
        {
            // Null content gives null, not an empty list. Entries that ParseItem rejects, such as
            // blank lines and ';' or '//' comments, are dropped.
            if (content is null)
                return null;
            List<TrialItem> itemList = new List<TrialItem>(content.Count);
            ItemCase itemCase = GetItemCase();

            foreach (string itemText in content)
            {
                TrialItem item = ParseItem(itemText, itemCase, levelSettings.trialSettings.soundFolder);

                if (item != null)
                {
                    itemList.Add(item);
                }
            }

            return itemList;
        }

        /// <summary>
        /// Parses the grouped sets.
        /// </summary>
        /// <returns>The grouped sets.</returns>
        /// <param name="content">Content.</param>
        protected internal virtual List<List<TrialItem>> ParseGroupedSets(IList<string> content)
        {
            return ParseGroupedSets(content, GetItemCase(), levelSettings);
        }

        /// <summary>
        /// Parses the grouped sets.
        /// </summary>
        /// <returns>The grouped sets.</returns>
        /// <param name="content">Content.</param>
        public static List<List<TrialItem>> ParseGroupedSets(IList<string> content, ItemCase itemCase, LevelSettings levelSettings)
        {
            // There are two formats. If the first entry names a .txt resource, only that file is
            // read and the other entries are ignored. Otherwise the entries themselves are the
            // definitions.
            if (content is null)
                return null;
            List<List<TrialItem>> result = new List<List<TrialItem>>();
            List<TrialItem> group = null;

            if (content.Count > 0 && content[0].EndsWith(".txt"))
            {
                string text = ResourceList.Instance.GetText(content[0]);
                using (TextReader rdr = new StringReader(text))
                {
                    string line;
                    while ((line = rdr.ReadLine()) != null)
                    {
                        // Every whitespace run, tabs included, becomes one space. Lines starting
                        // with '#' are comments.
                        line = Regex.Replace(line, @"\s+", " ").Trim();
                        if (line.Length == 0 || line.StartsWith("#"))
                            continue;
                        group = ParseSimpleGroupedSet(line, itemCase, levelSettings);
                        if (group != null)
                        {
                            result.Add(group);
                            group = null;
                        }
                    }
                }
            }
            else
            {
                // Entries before the first "group:" line are simple lines, one group each. From
                // the first "group:" on, each entry is a single item added to the current group,
                // and each further "group:" closes the previous one. The rest of a "group:" line
                // is ignored, and a header with no items still yields an empty group.
                bool complexDefinition = false;
                foreach (string itemDefinition in content)
                {
                    // Spaces and tabs collapse but line breaks are kept. The two-character escape
                    // \n then becomes a real line break, so multi-line text fits in one entry.
                    string item = Regex.Replace(itemDefinition, @"[^\S\r\n]+", " ");
                    item = item.Replace("\\n", "\n");

                    if (item.StartsWith("group:"))
                    {
                        complexDefinition = true;
                        if (group != null)
                        {
                            result.Add(group);
                        }

                        group = new List<TrialItem>();
                        continue;
                    }

                    if (complexDefinition)
                    {
                        TrialItem parsedItem = ParseItem(item, itemCase, levelSettings.trialSettings.soundFolder);
                        if (parsedItem != null)
                        {
                            if (group == null)
                            {
                                group = new List<TrialItem>();
                            }

                            group.Add(parsedItem);
                        }
                    }
                    else
                    {
                        group = ParseSimpleGroupedSet(item, itemCase, levelSettings);
                        if (group != null)
                        {
                            result.Add(group);
                            group = null;
                        }
                    }
                }

                // The last group has no closing header, so it is added here.
                if (group != null)
                {
                    result.Add(group);
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the def simple.
        /// </summary>
        /// <returns>The def simple.</returns>
        /// <param name="line">Line.</param>
        /// <param name="itemCase">Item case.</param>
        /// <param name="levelSettings">Level Level settings.</param>
        private static List<TrialItem> ParseSimpleGroupedSet(string line, ItemCase itemCase, LevelSettings levelSettings)
        {
            // Line format: optional text="…" and sound="…" instruction tags, then the targets,
            // then '|' and the distractors. Anything after a second '|' is ignored. Example: "cat,
            // dog | cow" gives targets cat and dog and distractor cow.
            List<TrialItem> results = new List<TrialItem>();

            // Get full text line (includes all attributes)
            string instructionLine = GetTag("text", ref line);
            if (instructionLine != null)
            {
                TrialItem trialItem = new TrialItem("text", instructionLine, null);
                trialItem.itemType = ItemType.INSTRUCTION;
                results.Add(trialItem);
            }

            // The first sound="…" anywhere in the line is taken here as the instruction sound and
            // removed. Per-item sound= parsing below therefore only sees later occurrences.
            string instructionSoundLine = GetTag("sound", ref line);
            if (instructionSoundLine != null)
            {
                TrialItem trialItem = new TrialItem("sound", instructionSoundLine, null);
                trialItem.itemType = ItemType.INSTRUCTION;
                results.Add(trialItem);
            }

            string[] groupAndDistractors = line.Split(new char[] { '|' });

            string[] itemArray;
            string itemsString = groupAndDistractors[0].Trim();
            // An escaped comma \, is hidden behind a placeholder so it survives the split and is
            // restored per item. Items split on commas if any comma remains, otherwise on spaces,
            // so a comma-separated line can hold multi-word items.
            const string commaWildCard = "%COMMA%";
            itemsString = itemsString.Replace("\\,", commaWildCard);
            if (itemsString.Contains(","))
            {
                itemArray = itemsString.Split(new char[] { ',' });
            }
            else
            {
                itemArray = itemsString.Split(new char[] { ' ' });
            }

            // If trial uses sentence writing game then we mark last sentence as instructions.
            // If trial uses texts from multiple sources (for example category levels) 
            // we can't know which sentence comes from reader library.
            Boolean lastSentenceAsInstruction = levelSettings.moduleSettings.gameModule == IngameModule.BaseWritingGame;

            bool wordFormingMode = levelSettings.moduleSettings.gameModule == IngameModule.SentenceForming;

            int originalIndex = 0;

            // targetItemSound lives outside the loop. Once an item sets a sound, every later item
            // without its own sound reuses it, and the model item below gets the last one.
            String targetItemSound = null;
            foreach (string item in itemArray)
            {
                string itemString = item.Replace(commaWildCard, ",").Trim();

                string highlightGroup = null;
                // An item's own sound is the text between the first and last double quote after
                // sound=.
                if (itemString.Contains("sound="))
                {
                    string[] itemStringArray = itemString.Split(new string[] { "sound=" }, StringSplitOptions.RemoveEmptyEntries);
                    itemString = itemStringArray[0].Trim();
                    targetItemSound = itemStringArray[1];
                    int firstCharacter = targetItemSound.IndexOf('"') + 1;
                    int lastCharacter = targetItemSound.LastIndexOf('"');
                    targetItemSound = targetItemSound.Substring(firstCharacter, lastCharacter - firstCharacter).Trim();
                }

                // Markup only counts when it follows some text, at an index above 0. Brackets are
                // cut first and drop everything from '[' on, so a highlight group in parentheses
                // must come before them. Example: cat(c)[kat] gives text cat, highlight group c
                // and sound kat.
                int highlightGroupStart = itemString.IndexOf('[');
                int highlightGroupEnd = itemString.IndexOf(']');
                if (highlightGroupStart > 0 && highlightGroupEnd > 0)
                {
                    targetItemSound = itemString.Substring(highlightGroupStart + 1, highlightGroupEnd - highlightGroupStart - 1);
                    itemString = itemString.Substring(0, highlightGroupStart);
                }

                int categoryStart = itemString.IndexOf('(');
                int categoryEnd = itemString.IndexOf(')');

                if (categoryStart > 0 && categoryEnd > categoryStart)
                {
                    highlightGroup = itemString.Substring(categoryStart + 1, categoryEnd - categoryStart - 1);
                    itemString = itemString.Substring(0, categoryStart);
                }

                bool preview = false;

                // A trailing '*' marks a non-clickable preview item only in the writing and
                // sentence-forming modules. Elsewhere it stays part of the text.
                if (lastSentenceAsInstruction || wordFormingMode)
                {
                    if (itemString.EndsWith("*"))
                    {
                        itemString = itemString.Substring(0, itemString.Length - 1);
                        preview = true;
                    }
                }

                TrialItem trialItem = new TrialItem(itemString, itemString, highlightGroup);
                trialItem.ItemCase = itemCase;

                if (preview)
                {
                    trialItem.itemType = ItemType.PREVIEW;
                    trialItem.canClick = false;
                }

                if (targetItemSound != null)
                {
                    trialItem.presetSoundName = targetItemSound;
                }

                trialItem.ParseHighlight();

                trialItem.SoundFolder = levelSettings.trialSettings.soundFolder;
                trialItem.FindImage(levelSettings.trialSettings.imageFolder);
                trialItem.isTarget = true;
                // originalIndex numbers targets from 0 in written order. Instruction and
                // distractor items never get one.
                trialItem.originalIndex = originalIndex++;

                results.Add(trialItem);
            }

            // In the writing game, every item so far, instruction items included, stops being a
            // target. Their plain texts are joined with no separator into one MODEL item, which
            // becomes the target. Distractors are added afterwards, so they are not part of that
            // sentence.
            if (lastSentenceAsInstruction)
            {
                StringBuilder fullSentence = new StringBuilder();

                for (int i = 0; i < results.Count; i++)
                {
                    TrialItem item = results[i];
                    item.isTarget = false; // preview items
                    fullSentence.Append(item.PlainText);
                }


                String fullSentenceText = fullSentence.ToString();
                TrialItem opener = new TrialItem(fullSentenceText, fullSentenceText, null);
                opener.itemType = ItemType.MODEL;
                opener.SoundFolder = levelSettings.trialSettings.soundFolder;
                opener.isTarget = true;
                // Fix the sound
                opener.presetSoundName = targetItemSound;

                results.Add(opener);
            }

            // Distractors use the same comma-or-space split but get no escaped-comma, sound,
            // highlight, preview or image handling.
            if (groupAndDistractors.Length >= 2)
            {
                string distractorsString = groupAndDistractors[1];
                distractorsString = distractorsString.Trim();

                if (distractorsString.Length > 0)
                {
                    if (distractorsString.Contains(","))
                    {
                        itemArray = distractorsString.Split(new char[] { ',' });
                    }
                    else
                    {
                        itemArray = distractorsString.Split(new char[] { ' ' });
                    }

                    foreach (string item in itemArray)
                    {
                        string itemString = item.Trim();
                        TrialItem trialItem = new TrialItem(itemString, itemString, null);
                        trialItem.ItemCase = itemCase;
                        trialItem.SoundFolder = levelSettings.trialSettings.soundFolder;
                        trialItem.itemType = ItemType.DISTRACTOR;
                        results.Add(trialItem);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <returns>The tag and values.</returns>
        /// <param name="tag">Tag.</param>
        /// <param name="text">Text.</param>
        /// <param name="startIndex">Start index.</param>
        private static string GetTag(string tagName, ref string text, int startIndex = 0)
        {
            // Finds tagName="…", returns its value and removes the whole tag from text. An
            // occurrence not directly followed by '=' is skipped and the search continues after
            // it, so textbook does not match text. Returns null when the tag is absent or its name
            // ends the string, and throws when the quotes are missing. Example: cat text="Say cat"
            // returns Say cat and leaves cat.
            int tagStart = text.IndexOf(tagName, startIndex);
            if (tagStart < 0)
            {
                return null;
            }
            int tagLength = tagName.Length;
            if (tagStart + tagLength >= text.Length)
            {
                return null;
            }
            if (text[tagStart + tagName.Length] != '=')
            {
                return GetTag(tagName, ref text, tagStart + tagLength + 1);
            }

            int valueStart = text.IndexOf('"', tagStart + tagLength);
            int valueEnd = text.IndexOf('"', valueStart + 1);

            if (valueStart < 0 || valueEnd < 0)
            {
                throw new ArgumentException($"Error on line {text}, looking for \"{tagName}\"");
            }
            string tagValue = text.Substring(valueStart + 1, valueEnd - valueStart - 1);
            text = (text.Remove(tagStart, valueEnd - tagStart + 1)).Trim();
            return tagValue;
        }

        /// <summary>
        /// Parses the item.
        /// </summary>
        /// <returns>The definition.</returns>
        /// <param name="itemDefinition">Item definition.</param>
        /// <param name="itemCase">Item case.</param>
        public static TrialItem ParseItem(string itemDefinition, ItemCase itemCase, string soundFolder)
        {
            // Returns null for blank entries and for ';' or '//' comment lines, which callers
            // drop.
            itemDefinition = itemDefinition.Trim();
            if (itemDefinition.StartsWith(";") || itemDefinition.StartsWith("//") || itemDefinition.Length == 0)
            {
                return null;
            }

            Dictionary<string, string> itemTags = new Dictionary<string, string>();

            // Parse tags
            string plainTextAfterTagParse = ParseItemTags(itemTags, itemDefinition,
                                                          ItemTags.image,
                                                          ItemTags.text,
                                                          ItemTags.hideItemBackground,
                                                          ItemTags.itemType,
                                                          ItemTags.target,
                                                          ItemTags.sound);

            // A text tag overrides whatever plain text remains after tag removal. Without one,
            // surrounding quotes are stripped.
            string text = GetItemField(itemTags, ItemTags.text);
            if (text == null)
            {
                text = plainTextAfterTagParse.Trim('"');
            }

            // Case is applied with the current culture, unlike HandleCase. Automatic and
            // other values leave the text as written.
            switch (itemCase)
            {
                case ItemCase.LowerCase:
                    text = text.ToLower();
                    break;
                case ItemCase.UpperCase:
                    text = text.ToUpper();
                    break;
                case ItemCase.Automatic:
                    break;
            }


            string image = GetItemField(itemTags, ItemTags.image);
            string itemType = GetItemField(itemTags, ItemTags.itemType);
            string sound = GetItemField(itemTags, ItemTags.sound);
            string hideItemBackground = GetItemField(itemTags, ItemTags.hideItemBackground);
            string target = GetItemField(itemTags, ItemTags.target);
            // Braces mark text that is also the sound name, unless a sound tag was given. Example:
            // {cat} image="c1" gives text cat, sound cat and image c1. Case is applied first, so
            // the sound name carries it too.
            string itemText = string.IsNullOrEmpty(text) ? plainTextAfterTagParse : text;
            // If item text is inside { } , discard braces and set itemText as a sound.
            if (itemText.Contains("{") && itemText.Contains("}"))
            {
                itemText = text.Replace("{", string.Empty).Replace("}", string.Empty);
                if (sound == null)
                    sound = itemText;
            }
            TrialItem item = new TrialItem(itemText, text, image);
            item.SoundFolder = soundFolder;

            if (itemType != null)
            {
                // Enum.Parse is case-sensitive here and throws on an unknown type name.
                // Boolean.Parse below throws on anything but true or false, and target="false"
                // leaves isTarget as it was.
                item.itemType = (ItemType)Enum.Parse(typeof(ItemType), itemType);
            }
            if (sound != null)
            {
                item.presetSoundName = sound;
            }

            if (hideItemBackground != null)
            {
                item.SetShowItemBackground(Boolean.Parse(hideItemBackground));
            }

            if (target != null && Boolean.Parse(target))
            {
                item.isTarget = true;
            }

            return item;
        }

        private static string ParseItemTags(Dictionary<string, string> itemTags, string itemDefinition, params string[] tags)
        {
            // Only the first name="…" of each tag is read, trimmed and cut out of the definition,
            // in the order given. An unterminated quote throws inside the loop; the error is
            // logged, later tags are skipped, and the partly stripped definition is returned.
            try
            {
                for (int i = 0; i < tags.Length; i++)
                {
                    string tag = tags[i] + "=\"";

                    int startIndex = itemDefinition.IndexOf(tag);

                    // Tag is not used
                    if (startIndex < 0)
                    {
                        continue;
                    }

                    int valueIndex = startIndex + tag.Length;

                    // Next " will end the tag
                    int tagTermination = itemDefinition.IndexOf("\"", valueIndex);


                    string value = itemDefinition.Substring(valueIndex, tagTermination - valueIndex).Trim();
                    itemTags[tags[i]] = value;

                    // Remove tag
                    itemDefinition = itemDefinition.Remove(startIndex, tagTermination - startIndex + 1);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error while parsing items tags for '" + itemDefinition + "'!");
                Debug.LogException(e);
            }

            return itemDefinition.Trim();
        }

        protected internal static string GetItemField(Dictionary<string, string> itemTags, string fieldName)
        {
            // Null when the tag was not present.
            string value = null;
            itemTags.TryGetValue(fieldName, out value);
            return value;
        }

        /// <summary>
        /// Calculates the knowledge change based on response correctness and target / distractor letters.
        /// </summary>
        /// <returns>The knowledge change.</returns>
        /// <param name="correct">If set to <c>true</c> correct.</param>
        /// <param name="reliabilityMultiplier">Reliability multiplier.</param>
        /// <param name="correctAnswersVisible">Correct answers visible.</param>
        /// <param name="wrongAnswersVisible">Wrong answers visible.</param>
        public static float CalculateKnowledgeChange(bool correct, float reliabilityMultiplier, int correctAnswersVisible, int wrongAnswersVisible)
        {
            // No change when either side of the choice was empty, which includes the no-distractor
            // case.
            if (wrongAnswersVisible == 0 || correctAnswersVisible == 0 || (correctAnswersVisible + wrongAnswersVisible) == 0)
            {
                return 0;
            }

            float newKnowledge = 0;
            if (correct)
            {
                // Correct answers earn more when targets were few among the choices. One target
                // and three distractors give ratio 0.25, so 0.1 / 0.29 × 3 ≈ 1.03 times
                // reliability. Ratio 0.5 gives about 0.56, and 0.99 or more gives nothing.
                float ratioCorrect = (float)correctAnswersVisible / ((correctAnswersVisible + wrongAnswersVisible) * 1.0f);
                if (ratioCorrect < 0.99) // Close enough to 100%
                {
                    newKnowledge = reliabilityMultiplier * (0.1f / (ratioCorrect + 0.04f)) * 3; // Let's have the scaling factor around 3 items.
                }
            }
            else
            {
                // Wrong answers cost more when distractors were few. With one target and three
                // distractors the ratio is 0.75 and the change is -4 times reliability; with one
                // of each it is -6.
                float ratioInCorrect = wrongAnswersVisible / ((correctAnswersVisible + wrongAnswersVisible) * 1.0f);
                newKnowledge = -reliabilityMultiplier * (1 / ratioInCorrect) * 3;
            }

            return newKnowledge;
        }

        /// <summary>
        /// Returns text converted to preferred casing
        /// </summary>
        /// <param name="itemText">Item text.</param>
        /// <param name="letterCaseSetting">Letter case setting.</param>
        internal static string HandleCase(string itemText, ItemCase letterCaseSetting)
        {
            // Uses the invariant culture. Undefined, Automatic and any other value
            // return the text unchanged.
            switch (letterCaseSetting)
            {
                case ItemCase.Undefined:
                    return itemText;
                case ItemCase.LowerCase:
                    return itemText.ToLowerInvariant();
                case ItemCase.UpperCase:
                    return itemText.ToUpperInvariant();
                default:
                    return itemText;
            }
        }

        /// <summary>
        /// True when adaptation permits player to choose which difficulty instead of being system generated.
        /// Something like easy / normal / hard.
        /// </summary>
        /// <returns><c>true</c>, if trial difficulty supproted was ised, <c>false</c> otherwise.</returns>
        public virtual bool IsTrialDifficultySupported()
        {
            return false;
        }

        /// <summary>
        /// The difficulty of the task that the user desires.
        /// </summary>
        /// <value>The type of the trial difficulty.</value>
        public TrialDifficulty PreferredTrialDifficulty { get; set; }
    }
}
