/*
 * Runs a word-categorisation exercise: a word is flashed and the player picks its category, while
 * the time the word stays on screen adapts and the word length grows across sessions.
 * SetupAdaptation must run first. It loads the category and word text, merges the words into one
 * length-sorted list, and reads the player's saved progress under progressName. From these it
 * picks one word length and a starting presentation time. GetNextTrialInternal then builds one
 * trial per word: the word as model plus one choice per category. PlayerSelectedAnswer collects
 * reaction times while the starting time is measured, TrialFinished measures or steps the
 * presentation time, and EndAdaptation records a best time per word length and writes the progress
 * back to the player.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using QuateVia;
using QuateVia.ingame;
using QuateVia.ingame.flashingwords;
using QuateVia.player;
using QuateVia.Protobuf.Logging;

namespace QuateVia.adaptation {

    /// <summary>
    /// Trigger-word in a flurry of other words.
    /// </summary>
    public class FlashingWordsAdaptation : AdaptationBase {

        /// <summary>
        /// SetupAdaptation reads each key once through GetAdaptationParam with a default.
        /// fixedPresentationTime and forceInitialPresentationTime are given in milliseconds and
        /// divided by 1000 there. A value of 0 for either, or for forceWordLength, means the option
        /// is off.
        /// </summary>
        public enum AdaptationParams {
            [Template(typeof(string))] contentFile,

            /// <summary>
            /// Overrides adaptation progress.
            /// </summary>
            [Template(typeof(int))] forceWordLength,

            /// <summary>
            /// Fix presentation time for all words/stimuli in the session (in ms). Disables the adaptation algorithm (skips it).
            /// </summary>
            [Template(typeof(float))] fixedPresentationTime,

            /// <summary>
            /// Overrides adaptation progress.
            /// </summary>
            [Template(typeof(float))] forceInitialPresentationTime,

            /// <summary>
            /// The progress saved in the player is stored by this name.
            /// </summary>
            [Template(typeof(string))] progressName,
        }

        /// <summary>
        /// A category is one answer choice. Words starts empty and is filled by LoadContent after
        /// the category line has been parsed. Parameter keys are lower-cased before matching, so
        /// "Caption" and "CAPTION" both set Caption. Unknown keys are only logged.
        /// </summary>
        public class Category {

            internal const string PARAM_CAPTION = "caption";
            internal const string PARAM_ICON = "icon";

            public string Name { get; private set; }
            public HashSet<string> Words { get; private set; }
            public string Caption { get; private set; }
            public string Icon { get; private set; }

            public Category(string name, List<KeyValuePair<string, string>> paramsList) {
                this.Name = name;
                this.Words = new HashSet<string>();

                if (paramsList != null) {
                    foreach (var item in paramsList) {
                        switch (item.Key.ToLowerInvariant()) {
                            default:
                                UnityEngine.Debug.LogWarning("Unknown category line parameter: " + item.Key + " = " + item.Value + " for category " + Name);
                                break;

                            case PARAM_CAPTION:
                                Caption = item.Value;
                                break;

                            case PARAM_ICON:
                                Icon = item.Value;
                                break;
                        }
                    }
                }
            }

            public override string ToString() {
                return $"[{Name}, caption:{Caption}, icon:{Icon}, words:{Words.Count}]";
            }
        }

        /// <summary>
        /// Pairs a word with the category it was merged under in SetupAdaptation; ToString prints
        /// it as "word[categoryName]", or "word[null]" without a category.
        /// </summary>
        public class Word {

            public string word;
            public Category category;

            public Word(string word, Category category) {
                this.word = word;
                this.category = category;
            }

            public override string ToString() {
                return category != null ? string.Format("{0}[{1}]", word, category.Name) : string.Format("{0}[null]", word);
            }
        }

        /// <summary>
        /// Number of trials used at the start of a session to measure reaction time before stepwise
        /// adaptation begins; also the minimum number of shown trials for EndAdaptation to count
        /// the level.
        /// </summary>
        private const int TRIALS_VISIBLE_AT_START = 4;
        /// <summary>
        /// Presentation times are kept in seconds between 35 ms and 5 s; a best time within 5 ms of
        /// the minimum also counts as mastering a word length in SetupAdaptation.
        /// </summary>
        private const float MAX_PRESENTATION_TIME = 5.0f;
        private const float MIN_PRESENTATION_TIME = 35.0f / 1000.0f;
        /// <summary>
        /// Number of counted trials (first-try correct or wrong) between two adjustments of the
        /// presentation time.
        /// </summary>
        private const int TRIAL_STEPS_LIMIT = 2;

        private TargetSelector targetSelector = new TargetSelector();
        private System.Random rand = new MersenneTwister();

        /// <summary>
        /// trialsLeft drops only on CorrectOnFirst or Wrong results. trialCounter counts answers
        /// within the current two-trial step. recentCorrectTrials counts first-try correct answers
        /// since the last reset: either the measuring window or the current step.
        /// </summary>
        private int trialsLeft;
        private int trialCounter;
        private int recentCorrectTrials;
        private string contentFile = "levels/FlashingWordsContent.txt";
        private string progressName = "progress";

        internal Dictionary<string, Category> categories = new Dictionary<string, Category>();
        private List<Category> categoriesList = new List<Category>();
        private List<Word> mergedWords;
        private int wordLengthToTrain;
        /// <summary>
        /// Holds the saved progress for this progressName; wordLengthProgress points at the record
        /// for the word length being trained and is updated in EndAdaptation.
        /// </summary>
        private FlashingWordsProgress progress = new FlashingWordsProgress();
        private FlashingWordsProgress.ContentProgress wordLengthProgress;
        /// <summary>
        /// True while the starting presentation time is still being measured from reaction times.
        /// </summary>
        private bool computeAverageAnswerTime;
        private float cumulativeAnswerTime;
        /// <summary>
        /// Set by RapidClickingDetected and cleared at the start of every trial, so it only affects
        /// the TrialFinished call of the trial in which it was reported.
        /// </summary>
        private bool rapidClicking;
        private FlashingWordsGame.TrialType trialType;
        private float currentPresentationTime;

        /// <summary>
        /// While measuring during the first four shown trials this returns -1 instead of a time;
        /// trialsShown is the base class counter.
        /// </summary>
        public float WordPresentationTimeSeconds { get { if (computeAverageAnswerTime && trialsShown < TRIALS_VISIBLE_AT_START) return -1; return currentPresentationTime; } }
        public Word CurrentTarget { get; private set; }
        public bool MadeNewRecord { get; private set; }
        public float PreviousRecordTimeSeconds { get; private set; }
        public bool FixedPresentationTime { get; private set; }

        public override void SetupAdaptation() {
            this.trialType = levelSettings.moduleSettings.GetModuleParam<FlashingWordsGame.TrialType>(FlashingWordsGame.ModuleParams.trialType, FlashingWordsGame.TrialType.FlashWords);

            this.trialsLeft = levelSettings.adaptationSettings.trialCount;
            progressName = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.progressName, progressName);

            UnityEngine.Debug.Log(" FLASHING WORDS progress name: " + progressName + ", trials left: " + trialsLeft + ", trial type: " + trialType);

            // The fixed time is configured in milliseconds; e.g. 150 becomes 0.15 s and turns
            // FixedPresentationTime on, while the default 0 leaves it off.
            this.currentPresentationTime = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedPresentationTime, 0.0f) / 1000.0f;
            FixedPresentationTime = currentPresentationTime > 0.0f;

            contentFile = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.contentFile, contentFile);
            var contents = ResourceList.Instance.GetText(contentFile);
            // On a missing or empty resource setup stops after logging, so no words, progress or
            // word length are set up.
            if (string.IsNullOrEmpty(contents)) {
                UnityEngine.Debug.LogError("Failed to load FlashingWords text content from " + contentFile + "!");
                return;
            }

            LoadContent(contents);

            // merge all the words with their categories, keep reference to originating category
            var uniqueWords = new HashSet<string>();
            this.mergedWords = new List<Word>();
            foreach (var categoryKvp in categories) {
                var words = categoryKvp.Value.Words;
                foreach (var word in words) {
                    if (uniqueWords.Contains(word)) {
                        UnityEngine.Debug.LogError("Word " + word + " appears in several categories!");
                        continue;
                    }
                    mergedWords.Add(new Word(word, categoryKvp.Value));
                    uniqueWords.Add(word);
                }
            }

            // The shuffle mixes words of equal length before the sort by length, so the first
            // element is a shortest word and the last a longest one, which the length limits below
            // rely on.
            mergedWords.Shuffle();
            mergedWords.Sort((a,b) => { return a.word.Length - b.word.Length; });

            // read progress

            byte[] progressBytes = null;
            // null is the default returned when the player has no entry stored under this progress
            // name.
            progressBytes = PlayerHandler.CurrentPlayer.progress.GetFromDictionary(ProgressID.FlashingWordsProgress, this.progressName, progressBytes);
            progress.DeserializeFromBytes(progressBytes);
            progress.progressName = this.progressName;


            // determine word length based on progress & available lengths (will be at least shortestWordLength)

            int shortestWordLength = mergedWords[0].word.Length;
            int longestWordLength = mergedWords[mergedWords.Count - 1].word.Length;
            
            // Captured before it may be overwritten just below, so a first run (0 here) later
            // differs from wordLengthToTrain and starts a measuring phase.
            int currentWordLengthProgress = progress.currentProgress.wordLength;
            if (currentWordLengthProgress <= 0) {
                // first level with this adaptation / save game
                progress.currentProgress.wordLength = shortestWordLength;
            }

            // A positive forceWordLength skips the progress-based choice below; the default 0 uses
            // the saved progress.
            this.wordLengthToTrain = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.forceWordLength, 0);
            if (wordLengthToTrain <= 0) {
                // read the progress to determine word length
                wordLengthProgress = progress.currentProgress;
                // Max keeps the length at least as long as the shortest loaded word even if the
                // saved length is shorter.
                wordLengthToTrain = UnityEngine.Mathf.Max(shortestWordLength, wordLengthProgress.wordLength);

                //
                // word length progression criteria:
                // - best/fastest time below threshold OR,
                // - at least X levels played & at least X levels without new record
                //
                if (wordLengthToTrain < longestWordLength) {
                    bool advance = false;
                    // Advance when the best time is within 5 ms of 35 ms: since times are clamped
                    // at 35 ms, a best of 0.038 s qualifies and 0.041 s does not.
                    if (wordLengthProgress.bestResult > 0 && UnityEngine.Mathf.Abs(wordLengthProgress.bestResult - MIN_PRESENTATION_TIME) <= 0.005f) {
                        advance = true;
                    }
                    else if (wordLengthProgress.levelsPlayed >= 5 && wordLengthProgress.levelsWithoutNewRecord >= 5) {
                        advance = true;
                    }
                    if (advance) {
                        // Only one step longer per session; the content needs words of that next
                        // length, since all other lengths are removed below and an empty list
                        // makes GetNextTrialInternal throw.
                        wordLengthToTrain++;

                        progress.PrintState();
                        wordLengthProgress = progress.GetContentProgress(wordLengthToTrain);

                        UnityEngine.Debug.Log("<color=lime>Advancing into longer words! New word length: " + wordLengthToTrain + "</color>");
                    }
                }
            }
            else {
                // A forced length outside the loaded range is pulled into it; e.g. forcing 12 when
                // the longest word has 9 letters trains length 9.
                wordLengthToTrain = UnityEngine.Mathf.Clamp(wordLengthToTrain, shortestWordLength, longestWordLength);
                wordLengthProgress = progress.GetContentProgress(wordLengthToTrain);
                UnityEngine.Debug.Log("Forcing word length " + wordLengthToTrain + "..");
            }


            // From here on only words of exactly the trained length can become targets.
            mergedWords.RemoveAll(w => w.word.Length != wordLengthToTrain);
            UnityEngine.Debug.Log("MERGED WORDS, word length: " + wordLengthToTrain + " (min: " + shortestWordLength + ", max: " + longestWordLength + ")");

            mergedWords.PrintList();

            progress.PrintState();


            // compute initial presentation time IF this is the first instance in which a new wordLength comes into play or no info is available
            computeAverageAnswerTime = currentWordLengthProgress != wordLengthToTrain || wordLengthProgress.levelsPlayed == 0;
            if (FixedPresentationTime) {
                computeAverageAnswerTime = false;
                UnityEngine.Debug.Log("Fixed presentation time: " + (currentPresentationTime * 1000.0f) + " ms");
            }
            cumulativeAnswerTime = 0;
            if (computeAverageAnswerTime) {
                UnityEngine.Debug.Log("Word length changed (or started from scratch), need to measure response time..");
            }
            if (!computeAverageAnswerTime && !FixedPresentationTime) {
                // With no measuring and no fixed time, the last saved presentation time is reused,
                // clamped to 35 ms–5 s.
                currentPresentationTime = UnityEngine.Mathf.Clamp(progress.currentPresentationTime, MIN_PRESENTATION_TIME, MAX_PRESENTATION_TIME);
            }
            else {
                // initial presentation time can be overridden (even if fixed, given by user)
                float presentationTime = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.forceInitialPresentationTime, 0.0f);
                if(presentationTime > 0.0f) {
                    currentPresentationTime = UnityEngine.Mathf.Clamp(presentationTime / 1000.0f, MIN_PRESENTATION_TIME, MAX_PRESENTATION_TIME);
                    computeAverageAnswerTime = false;
                }
            }
        }

        /// <summary>
        /// Returns null once trialsLeft reaches zero, which ends the level; each trial holds one
        /// MODEL item for the word and one SELECTION item per category.
        /// </summary>
        public override Trial GetNextTrialInternal() {
            rapidClicking = false;
            if (trialsLeft <= 0) {
                return null;
            }

            //
            // Randomize target
            //
            if (mergedWords.Count <= 0) {
                throw new InvalidOperationException("No content words! Word length is " + wordLengthToTrain);
            }

            // target selector works based on the .word of the merged word object,
            // thus bypassing the .category of the merged object and stability of the correct answer
            // (if the target selector suggests the same word as last time, there's only one category anyway,
            // which should give a valid result)
            Word target = targetSelector.GetTarget(mergedWords, rand, (w) => { return w.word; });
            Category targetCategory = target.category;
            // categoriesList is in the order the category lines appear in the file; the choice at
            // this index is marked as the correct one.
            int categoryIndex = categoriesList.IndexOf(targetCategory);


            CurrentTarget = target;


            List<TrialItem> trialItems = new List<TrialItem>();


            //
            // trial items
            //

            Trial trial = new Trial();
            trial.trialName = target.word;
            trial.ItemCase = GetItemCase();

            // setup the target item

            TrialItem trialTarget = new TrialItem(target.word, target.word, null);
            trialTarget.itemType = ItemType.MODEL;
            trialTarget.ItemCase = trial.ItemCase;

            trialItems.Add(trialTarget);

            // The number of choices equals the number of category lines in the content, whether or
            // not a category holds words of the trained length.
            for (int i = 0; i < categoriesList.Count; i++) {
                var category = categoriesList[i];
                var trialChoice = new TrialItem(category.Name, category.Caption, category.Icon);
                trialChoice.itemType = ItemType.SELECTION;
                trialChoice.ItemCase = trial.ItemCase;
                trialChoice.isTarget = (i == categoryIndex);

                trialItems.Add(trialChoice);
            }

            trial.AddItems(trialItems);

            return trial;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return trialsLeft;
        }

        /// <summary>
        /// Only raises the flag for the current trial; the click count does not change the
        /// adjustment.
        /// </summary>
        internal void RapidClickingDetected(int clickCount) {
            rapidClicking = true;
        }

        public override void SetContent(IList<string> content) {
            // n/a
        }

        /// <summary>
        /// Only first-try correct and wrong answers use up a trial; any other result leaves
        /// trialsLeft and the correct count unchanged.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            if (trialResult == TrialResult.CorrectOnFirst || trialResult == TrialResult.Wrong)
                trialsLeft--;
            if (trialResult == TrialResult.CorrectOnFirst)
                recentCorrectTrials++;

            // With a fixed time only the trial counts are kept; the presentation time never
            // changes.
            if (FixedPresentationTime)
                return;

            if (computeAverageAnswerTime) { // compute initial presentation time
                // Measuring ends once trialsShown reaches four, whatever this trial's result was.
                if (trialsShown >= TRIALS_VISIBLE_AT_START) {
                    // compute current presentation time for a length of session in words:

                    computeAverageAnswerTime = false;
                    // E.g. four answers totalling 6.0 s give 1.5 × 0.7 = 1.05 s; with one
                    // first-try correct answer the three others add 1.2 s, giving 2.25 s. The
                    // result is capped at 5 s and lowered by 0.15 s on rapid clicking, to 2.10 s.
                    currentPresentationTime = (cumulativeAnswerTime / TRIALS_VISIBLE_AT_START) * 0.7f;


                    // Every one of the four trials not answered correctly on the first try counts
                    // as wrong here.
                    int wrongCount = TRIALS_VISIBLE_AT_START - recentCorrectTrials; // also counts misses
                    currentPresentationTime = currentPresentationTime + 0.4f * wrongCount;


                    currentPresentationTime = UnityEngine.Mathf.Min(MAX_PRESENTATION_TIME, currentPresentationTime);

                    if (rapidClicking) {
                        currentPresentationTime = UnityEngine.Mathf.Max(MIN_PRESENTATION_TIME, currentPresentationTime - 0.15f);
                    }

                    UnityEngine.Debug.Log("<color=orange>--> Initial presentation time: " + (currentPresentationTime * 1000.0f) + " ms. Correct: " + recentCorrectTrials + "/" + TRIALS_VISIBLE_AT_START + "</color>");
                    recentCorrectTrials = 0;
                }
            }
            else if(trialResult == TrialResult.CorrectOnFirst || trialResult == TrialResult.Wrong) { // adapt according to how many (X) trials answered:
                // Stepwise adaptation: after every two counted trials the time grows by 25 ms if
                // both were wrong, shrinks by a factor if both were right, and stays for one of
                // two (50 %).
                float previousPresentationTime = currentPresentationTime;

                trialCounter++;
                if (trialCounter >= TRIAL_STEPS_LIMIT) {
                    trialCounter = 0;

                    float correctPercent = recentCorrectTrials / (float)TRIAL_STEPS_LIMIT;

                    // increase/decrease presentation time
                    float decreaseDelta = 0.025f;

                    if (correctPercent <= 0.25f) { // less than half correct..
                        currentPresentationTime = UnityEngine.Mathf.Min(MAX_PRESENTATION_TIME, currentPresentationTime + decreaseDelta);

                        UnityEngine.Debug.Log("<color=yellow> - Increasing presentation time: " + (currentPresentationTime * 1000.0f) + ", correct %: " + (correctPercent * 100.0f) + "</color>, delta: " + ((currentPresentationTime - previousPresentationTime) * 1000.0f));
                    }
                    else if (correctPercent >= 0.75f) { // more than half correct..
                        // E.g. at 0.200 s with word trials the time drops to 0.180 s (×0.9), or to
                        // 0.170 s (×0.85) on rapid clicking; letter trials use the gentler 0.95
                        // and 0.9.
                        float decreaseMultiplier = trialType == FlashingWordsGame.TrialType.FlashLetters ? 0.95f : 0.9f;
                        if (rapidClicking) {
                            decreaseMultiplier = trialType == FlashingWordsGame.TrialType.FlashLetters ? 0.9f : 0.85f;
                        }
                        currentPresentationTime = UnityEngine.Mathf.Max(MIN_PRESENTATION_TIME, currentPresentationTime * decreaseMultiplier);

                        UnityEngine.Debug.Log("<color=yellow> - Decreasing presentation time: " + (currentPresentationTime * 1000.0f) + ", correct %: " + (correctPercent * 100.0f) + "</color>, mul: " + decreaseMultiplier + ", delta: " + ((previousPresentationTime - currentPresentationTime) * 1000.0f));
                    }
                    else {
                        UnityEngine.Debug.Log("<color=yellow> - Presentation time stays at " + (currentPresentationTime * 1000.0f) + ", correct %: " + (correctPercent * 100.0f) + "</color>");
                    }

                    recentCorrectTrials = 0;
                }

            }
        }

        /// <summary>
        /// Reaction times in seconds are summed only during measuring; TrialFinished divides the
        /// sum by four.
        /// </summary>
        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime) {
            base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);

            if (computeAverageAnswerTime) {
                UnityEngine.Debug.Log("Got player answer in " + (reactionTime * 1000.0f) + " ms");
                cumulativeAnswerTime += reactionTime;
            }
        }

        /// <summary>
        /// PreviousRecordTimeSeconds is captured before any update. A lower presentation time is a
        /// better result, and a best of 0 means no record exists yet.
        /// </summary>
        public override void EndAdaptation(ProtoMiniLog log, LevelResult result) {
            MadeNewRecord = false;
            PreviousRecordTimeSeconds = wordLengthProgress.bestResult;

            // A level with fewer than four shown trials, or a total trial time below four, leaves
            // the saved progress untouched.
            if (trialsShown < TRIALS_VISIBLE_AT_START || log.GetTotalTrialTime() < TRIALS_VISIBLE_AT_START) {
                UnityEngine.Debug.Log("Level skipped, ignoring adaptation progress..");
                return;
            }

            wordLengthProgress.levelsPlayed++;
            if (wordLengthProgress.bestResult <= 0f || currentPresentationTime < wordLengthProgress.bestResult) {
                // new record
                wordLengthProgress.bestResult = currentPresentationTime;
                wordLengthProgress.levelsWithoutNewRecord = 0;
                UnityEngine.Debug.Log("<color=lime>NEW RECORD! : " + (currentPresentationTime * 1000.0f) + " ms</color>");
                MadeNewRecord = true;
            }
            else {
                wordLengthProgress.levelsWithoutNewRecord++;
                UnityEngine.Debug.Log("<color=orange>NO RECORD IN " + wordLengthProgress.levelsWithoutNewRecord + " levels..</color>" +
                    "\nBest time is " + (PreviousRecordTimeSeconds * 1000.0f) + " ms");
            }

            // Stored as the starting time for the next session that needs no measuring.
            progress.currentPresentationTime = currentPresentationTime;

            progress.PrintState();

            // update progress
            PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.FlashingWordsProgress, this.progressName, progress.SerializeToBytes(), DataChangeImportance.DoesNotTriggerSaveToServer);
        }


        //
        // content parsing
        //

        private void LoadContent(string contents) {
            // Line format: blank lines and lines starting with ';' or '#' are skipped. "name |
            // params" declares a category and "[name]" selects the current one. Any other line is
            // a word of the current category. Words before any valid "[name]" line are dropped.
            using (StringReader sr = new StringReader(contents)) {

                string line = null;
                Category category = null;
                while ((line = sr.ReadLine()) != null) {
                    line = line.Trim();

                    if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#")) // comment or empty line
                        continue;

                    // new category: name | parameters
                    if (line.IndexOf('|') > 0) {
                        ParseCategoryLine(line);
                        continue;
                    }


                    int indexOfCategoryStart   = line.IndexOf('[');
                    int indexOfCategoryEnd     = line.IndexOf(']');

                    if (indexOfCategoryStart >= 0 && indexOfCategoryEnd > indexOfCategoryStart) {
                        // E.g. "[animals]" gives "animals". The lookup is case-sensitive and never
                        // creates a category. An unknown name sets the current category to null,
                        // so the words after it are dropped until the next valid header.
                        string categoryName = line.Substring(indexOfCategoryStart+1, indexOfCategoryEnd - indexOfCategoryStart-1);
                        category = GetCategory(categoryName);
                        if (category == null) {
                            UnityEngine.Debug.LogError("Didn't find category named '" + categoryName + "'!");
                            continue;
                        }
                        continue;
                    }

                    if (category != null) {
                        // Duplicates within one category are logged and skipped.
                        if (!category.Words.Contains(line))
                            category.Words.Add(line);
                        else
                            UnityEngine.Debug.LogWarning("Word " + line + " already added, ignoring duplicate..");

                    }
                }
            }

            UnityEngine.Debug.Log("Parsed " + categories.Count + " categories.");
            foreach (var kvp in categories) {
                UnityEngine.Debug.Log(" - " + kvp.Value);
            }
        }

        /// <summary>
        /// Splits at the first pipe: "animals | ..." gives the name "animals", and the right side
        /// is parsed by TempleGameAdaptation.ParseLineParameters. A second line with an existing
        /// name returns that category without applying its parameters.
        /// </summary>
        private Category ParseCategoryLine(string line) {
            List<KeyValuePair<string, string>> initList = null;

            int pipeIdx = line.IndexOf('|');
            string leftPart = line.Substring(0, pipeIdx).Trim();
            string rightPart = line.Substring(pipeIdx + 1).Trim();

            initList = TempleGameAdaptation.ParseLineParameters(rightPart, true);

            return GetCategory(leftPart, initList);
        }

        /// <summary>
        /// Returns an existing category by name, or creates and registers one only when parameters
        /// are given; creation order defines categoriesList and thus the order of the answer
        /// choices.
        /// </summary>
        internal Category GetCategory(string name, List<KeyValuePair<string, string>> paramsList = null) {
            Category category = null;

            categories.TryGetValue(name, out category);

            if (category == null && paramsList != null) {
                category = new Category(name, paramsList);
                categories[name] = category;

                categoriesList.Add(category);
            }

            return category;
        }
    }
}
