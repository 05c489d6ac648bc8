/*
 * Runs an adaptive sequence of reading trials over up to three content dimensions (letters,
 * syllables, words). Each dimension is a Dimension object that produces trials and tracks how much
 * the player knows. SetupAdaptation must run first: it reads the level parameters and builds the
 * dimensions, which the other methods then look up by activeContentType. Each round,
 * GetNextTrialInternal either replays the last failed trial or picks a dimension by a weighted
 * random draw on the known percentages. PlayerSelectedAnswer feeds knowledge changes into the
 * active dimension, and TrialFinished then updates the trial budget and the repeat state. At the
 * end, EndAdaptation stores the known percentages in the player's analysis data, and
 * GetScheduleTrainingLevel picks a training level for the weakest dimension.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia;

namespace QuateVia.adaptation.dimension
{
    public class DimensionAdaptation : AdaptationBase, IDimensionAdaptation
    {
        /// <summary>
        /// Keys for the level's adaptation parameters; the Template attribute gives the value type
        /// that SetupAdaptation reads with GetAdaptationParam.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            readOnly,
            [Template(typeof(int))]
            onlyDimension,
            [Template(typeof(bool))]
            onlyHard,

            [Template(typeof(string))]
            dimension0File,
            [Template(typeof(string))]
            dimension1File,
            [Template(typeof(string))]
            dimension2File,

            [Template(typeof(int))]
            forceDistractors,
            [Template(typeof(int))]
            forceRepeatsAfterFailure,
            [Template(typeof(bool))]
            exactTrialCount,

            [Template(typeof(bool))]
            highlightOnLastTry,
            [Template(typeof(string))]
            distractors,
            [Template(typeof(bool))]
            useRandomSyllableDistractor,
            [Template(typeof(bool))]
            useRandomWordDistractor,

            [Template(typeof(int))]
            dimensionVariability0,
            [Template(typeof(int))]
            dimensionVariability1,
            [Template(typeof(int))]
            dimensionVariability2
        }

        /// <summary>
        /// The dimension chosen for the current trial; TrialFinished and PlayerSelectedAnswer index
        /// dimensions with it, so it must be set by GetNextTrialInternal before they run.
        /// </summary>
        ContentType activeContentType = ContentType.Undefined;
        Dictionary<ContentType, Dimension> dimensions = new Dictionary<ContentType, Dimension>();

        /// <summary>
        /// Trial budget; it is replaced by the level's trialCount when that is positive, and a
        /// negative value is turned into int.MaxValue in SetupAdaptation.
        /// </summary>
        int trialsLeft = 25;
        ItemCase trialItemCase;
        /// <summary>
        /// How many times the current failed trial has been replayed; GetNextTrialInternal
        /// increments it, and TrialFinished resets it to 0 once no further repeat is queued.
        /// </summary>
        int repeatPreviousTrialCount = 0;

        /// <summary>
        /// Per-dimension selection weights, rebuilt and normalised to sum to 1 on each call of
        /// GetNextActiveContentType.
        /// </summary>
        Dictionary<ContentType, float> randomizeDimension = new Dictionary<ContentType, float>();

        bool repeatPreviousTrial = false;
        /// <summary>
        /// The last newly generated trial, kept so that a repeat can be cloned from it and its item
        /// count can be passed to the dimension in TrialFinished.
        /// </summary>
        Trial previousTrial = null;
        bool readOnly = false;
        int mistakesCount = 0;

        bool exactTrialCount = true;
        ContentType onlyContentType = ContentType.Undefined;
        int forceRepeatsAfterFailure = 1;

        bool highlightOnLastTry;

        bool useRandomSyllableDistractor = false;
        bool useRandomWordDistractor = false;

        TargetSelector targetSelector = new TargetSelector();

        /// <summary>
        /// Get name of dimension. If dimension is not set returns null
        /// </summary>
        public string GetDimensionName(ContentType type)
        {
            // Undefined and dimensions that were not built both yield null instead of throwing
            // from the dictionary lookup.
            if (type == ContentType.Undefined || dimensions.ContainsKey(type) == false)
            {
                return null;
            }
            return dimensions[type].DimensionName;
        }

        /// <summary>
        /// Return percentage of known knowledge for given dimension type. Returns 0 if dimension totally unknown or is not set.
        /// </summary>
        public float GetPercentageKnown(ContentType type)
        {
            // Same guard as GetDimensionName, so a missing dimension reads as 0 known.
            if (type == ContentType.Undefined || dimensions.ContainsKey(type) == false)
            {
                return 0;
            }
            return dimensions[type].GetPercentageKnown();
        }

        /// <summary>
        /// Resets the per-level options to their defaults, overrides them with any adaptation
        /// parameters from levelSettings, then builds one Dimension per allowed content type, all
        /// sharing one targetSelector.
        /// </summary>
        public override void SetupAdaptation()
        {
            // -1 is passed on to the distractor generators when no forceDistractors parameter is
            // given.
            int forceFixedDistractors = -1;

            onlyContentType = ContentType.Undefined;
            forceRepeatsAfterFailure = 1;

            bool specialTrials = false;

            highlightOnLastTry = false;

            string forceDistractorGeneration = string.Empty;
            useRandomSyllableDistractor = false;
            useRandomWordDistractor = false;

            // Player chooses which trial letter case should be used
            trialItemCase = PlayerHandler.CurrentPlayer.progress.GetLetterCase();

            // Total items shown per trial; the letter generator gets maxItems - 1 distractors
            // because one slot holds the target.
            int maxItems = 6;

            LevelSettings.AdaptationSettings adaptationSettings = null;
            if (levelSettings != null && levelSettings.adaptationSettings != null)
            {
                adaptationSettings = levelSettings.adaptationSettings;
                maxItems = adaptationSettings.maxItems;
            }

            string dimension0Path = "levels/letters.txt";
            string dimension1Path = "levels/syllables.txt";
            string dimension2Path = "levels/words.txt";

            int dimensionVariability0 = 3;
            int dimensionVariability1 = 1;
            int dimensionVariability2 = 1;

            if (adaptationSettings != null && adaptationSettings.HasAdaptationParams)
            {
                useRandomSyllableDistractor = adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.useRandomSyllableDistractor, false);
                useRandomWordDistractor = adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.useRandomWordDistractor, false);
                
                forceFixedDistractors = adaptationSettings.GetAdaptationParam<int>(AdaptationParams.forceDistractors, forceFixedDistractors);
                forceRepeatsAfterFailure = adaptationSettings.GetAdaptationParam<int>(AdaptationParams.forceRepeatsAfterFailure, forceRepeatsAfterFailure);
                readOnly = adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.readOnly, false);
                exactTrialCount = adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.exactTrialCount, true);
                // The parameter is zero-based, so 0 maps to content type value 1, 1 to 2, and 2 to
                // 3; -1 leaves onlyContentType Undefined and allows every dimension.
                int onlyDimension = adaptationSettings.GetAdaptationParam<int>(AdaptationParams.onlyDimension, -1);
                if (onlyDimension >= 0)
                {
                    onlyContentType = (ContentType)(onlyDimension + 1);
                }
                specialTrials = adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.onlyHard, false);

                highlightOnLastTry = adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.highlightOnLastTry, false);
                forceDistractorGeneration = adaptationSettings.GetAdaptationParam<string>(AdaptationParams.distractors, forceDistractorGeneration);

                dimension0Path = adaptationSettings.GetAdaptationParam<string>(AdaptationParams.dimension0File, dimension0Path);
                dimension1Path = adaptationSettings.GetAdaptationParam<string>(AdaptationParams.dimension1File, dimension1Path);
                dimension2Path = adaptationSettings.GetAdaptationParam<string>(AdaptationParams.dimension2File, dimension2Path);

                dimensionVariability0 = adaptationSettings.GetAdaptationParam<int>(AdaptationParams.dimensionVariability0, dimensionVariability0);
                dimensionVariability1 = adaptationSettings.GetAdaptationParam<int>(AdaptationParams.dimensionVariability1, dimensionVariability1);
                dimensionVariability2 = adaptationSettings.GetAdaptationParam<int>(AdaptationParams.dimensionVariability2, dimensionVariability2);
            }

            bool hasLetters = true;
            bool hasSyllables = true;
            bool hasWords = true;

            if (!hasLetters && !hasSyllables && !hasWords)
            {
                // No dimensions defined -> set all dimensions
                hasLetters = true;
                hasSyllables = true;
                hasWords = true;
            }

            // A dimension is built when no single type is forced, or when this type is the forced
            // one; && binds tighter than ||.
            if (onlyContentType == ContentType.Undefined && hasLetters || onlyContentType == ContentType.Letters)
            {
                Debug.Log("Init letter dimension " + dimension0Path);
                Dimension dimension1 = new Dimension(this, ContentType.Letters, "Kirjaimet", ResourceList.Instance.GetText(dimension0Path), RequirementType.knowsNothing, new LetterDistractorGenerator(maxItems - 1, forceFixedDistractors), dimensionVariability0, specialTrials, targetSelector);
                dimensions[ContentType.Letters] = dimension1;
            }

            if (onlyContentType == ContentType.Undefined && hasSyllables || onlyContentType == ContentType.Syllables)
            {
                Debug.Log("Init syllable dimension " + dimension1Path);
                DistractorGenerator generator = null;
                // Syllables and words can each use either a random distractor generator or a
                // Finnish-specific one with the optional distractor generation string.
                if (useRandomSyllableDistractor)
                {
                    generator = new RandomDistractorGenerator(forceFixedDistractors);
                }
                else
                {
                    generator = new FinnishSyllableDistractorGenerator(forceFixedDistractors, forceDistractorGeneration);
                }
                Dimension dimension2 = new Dimension(this, ContentType.Syllables, "Tavut", ResourceList.Instance.GetText(dimension1Path), RequirementType.knowsCharacters, generator, dimensionVariability1, specialTrials, targetSelector);
                dimensions[ContentType.Syllables] = dimension2;
            }

            if (onlyContentType == ContentType.Undefined && hasWords || onlyContentType == ContentType.Words)
            {
                Debug.Log("Init word dimension " + dimension2Path);
                DistractorGenerator generator = null;
                if (useRandomWordDistractor)
                {
                    generator = new RandomDistractorGenerator(forceFixedDistractors);
                }
                else
                {
                    generator = new FinnishWordDistractorGenerator(forceFixedDistractors, forceDistractorGeneration);
                }
                Dimension dimension3 = new Dimension(this, ContentType.Words, "Sanat", ResourceList.Instance.GetText(dimension2Path), RequirementType.knowsAlphabetAndSyllableStructure, generator, dimensionVariability2, specialTrials, targetSelector);
                dimensions[ContentType.Words] = dimension3;
            }

            // Only a positive trialCount overrides the budget; zero or an unset value keeps the
            // current trialsLeft.
            if (adaptationSettings != null && adaptationSettings.trialCount > 0)
            {
                trialsLeft = adaptationSettings.trialCount;
            }

            if (trialsLeft < 0)
            {
                //-1 means no trial limit
                trialsLeft = int.MaxValue;
            }
        }

        /// <summary>
        /// This should be used only for testing purposes
        /// </summary>
        public override void SetContent(IList<string> content)
        {

        }

        /// <summary>
        /// The practice-trial flag is ignored; the same counter is returned either way.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override bool IsTrialDifficultySupported()
        {
            return true;
        }

        /// <summary>
        /// Returns null when the budget is spent or no dimension can produce a trial; otherwise
        /// returns a prepared copy of the trial.
        /// </summary>
        public override Trial GetNextTrialInternal()
        {

            if (trialsLeft <= 0)
            {
                return null;
            }

            // A repeat is queued by TrialFinished after a failure; it is served from the stored
            // trial with reshuffled items and does not draw a new dimension.
            if (repeatPreviousTrial)
            {
                repeatPreviousTrial = false;
                repeatPreviousTrialCount++;
                Trial trial = previousTrial.Clone();
                trial.Items.Shuffle();
                trial.tryCount = repeatPreviousTrialCount;
                // With the default forceRepeatsAfterFailure of 1, the first repeat is also the
                // last one, so it becomes a practice trial with the correct answer highlighted.
                if (highlightOnLastTry && repeatPreviousTrialCount == forceRepeatsAfterFailure)
                {
                    trial.practiceTrial = true;
                    trial.SetHighlightCorrect(true);
                }
                return trial;
            }

            //Get a testtask target
            activeContentType = GetNextActiveContentType();
            if (activeContentType == ContentType.Undefined)
            {
                return null;
            }

            previousTrial = null;

            if (dimensions.ContainsKey(activeContentType))
            {
                previousTrial = dimensions[activeContentType].GetNextTrial();
            }

            //Go back until we found the correct trial
            while (previousTrial == null && activeContentType > 0)
            {
                activeContentType--;
                if (dimensions.ContainsKey(activeContentType))
                {
                    previousTrial = dimensions[activeContentType].GetNextTrial();
                }
            }

            if (previousTrial == null)
            {
                return null;
            }

            //Remove extra items
            if (maxDistractors > 0)
            {
                List<TrialItem> trialItems = previousTrial.Items;
                while (trialItems.Count - 1 > maxDistractors)
                {
                    trialItems.RemoveAt(trialItems.Count - 1);
                }
            }


            //Set audio file for target
            previousTrial.firstTarget.InitItemSound(true);

            for (int i = 0; i < previousTrial.Items.Count; i++)
            {
                TrialItem target = previousTrial.Items[i];
                // Hyphens are stripped from every item's text before shuffling and before the text
                // is copied into name below.
                target.RichText = target.RichText.Replace("-", string.Empty);
            }

            //Shuffle items (movements are removed at this point)
            previousTrial.Items.Shuffle();

            //Set case for the items
            for (int i = 0; i < previousTrial.Items.Count; i++)
            {
                TrialItem target = previousTrial.Items[i];
                target.ItemCase = trialItemCase;
                target.name = target.RichText;
            }

            // Records the type that actually produced the trial, which may be lower than the drawn
            // one after the fallback above.
            previousTrial.contentType = activeContentType;

            if (previousTrial.firstTarget == null)
            {
                Debug.LogWarning("No target in trial " + previousTrial);
            }
            else if (Game.IsDebugBuild)
            {
                Debug.Log("DimensionAdaptation gives " + previousTrial);
                Debug.Log("Trial target: " + previousTrial.firstTarget.RichText);
            }

            // The caller gets a clone, while previousTrial stays in this object for repeats and
            // for TrialFinished.
            return previousTrial.Clone();
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // Unless the trial was skipped or canceled, PlayerSelectedAnswer must already have set
            // selectionLogicIsWorking; otherwise the result is logged as an error and dropped.
            if (trialResult != TrialResult.Skipped &&
                trialResult != TrialResult.Canceled &&
                !selectionLogicIsWorking)
            {
                Debug.LogError("PlayerSelectedAnswer must be called at least once before trialFinished.");
                return;
            }

            // Progress is recorded in the dimension only when readOnly is false; the item count
            // and repeat count are passed so the dimension can weigh the result.
            dimensions[activeContentType].TrialFinished(trialResult, !readOnly, previousTrial.Items.Count, repeatPreviousTrialCount);
            // Any result other than CorrectOnFirst queues a repeat while repeats remain, and uses
            // up a trial only when exactTrialCount is set; a correct answer always uses one up.
            if (trialResult != TrialResult.CorrectOnFirst)
            {
                //Failed and skipped
                if (repeatPreviousTrialCount < forceRepeatsAfterFailure)
                {
                    repeatPreviousTrial = true;
                }

                if (exactTrialCount)
                {
                    trialsLeft--;
                }
            }
            else
            {
                //Correct answer
                trialsLeft--;
            }

            // Once no repeat is queued, the counter goes back to 0, so the next failure starts a
            // new series of repeats.
            if (!repeatPreviousTrial)
            {
                repeatPreviousTrialCount = 0;
            }
        }

        /// <summary>
        /// A forced type is returned directly. Otherwise each built dimension gets a weight: 0.1
        /// when at least 99% known; for syllables and words, max(0, (lettersKnown - 0.45) * 2); for
        /// letters, 1.6. Types that are not built count as fully known. Example: letters 70% known
        /// gives letters 1.6, syllables 0.5 and words 0.5, total 2.6, so the draw picks letters
        /// about 62% of the time and each of the others about 19%.
        /// </summary>
        ContentType GetNextActiveContentType()
        {
            if (onlyContentType != ContentType.Undefined)
            {
                return onlyContentType;
            }

            randomizeDimension.Clear();

            var knownPercentage = new Dictionary<ContentType, float>();
            float total = 0;

            foreach (ContentType dType in Enum.GetValues(typeof(ContentType)))
            {
                if (!dimensions.ContainsKey(dType))
                {
                    knownPercentage[dType] = 1f;
                }
                else
                {
                    knownPercentage[dType] = dimensions[dType].GetPercentageKnown();
                }

                if (dimensions.ContainsKey(dType))
                {
                    if (knownPercentage[dType] >= 0.99f)
                    {
                        randomizeDimension[dType] = 0.1f;
                    }
                    else if (dType == ContentType.Words)
                    {
                        randomizeDimension[dType] = Mathf.Max(0f, (knownPercentage[ContentType.Letters] - 0.45f) * 2);
                    }
                    else if (dType == ContentType.Syllables)
                    {
                        randomizeDimension[dType] = Mathf.Max(0f, (knownPercentage[ContentType.Letters] - 0.45f) * 2);
                    }
                    else
                    {
                        randomizeDimension[dType] = 1.6f;
                    }
                    total += randomizeDimension[dType];
                }
            }

            //normalize
            var normalizedRand = new Dictionary<ContentType, float>();
            foreach (var kvp in randomizeDimension)
            {
                normalizedRand[kvp.Key] = kvp.Value / total;
            }
            randomizeDimension = normalizedRand;


            // Walks the cumulative ranges of the normalised weights; a draw that falls in none of
            // them returns Undefined.
            float curPercent = UnityEngine.Random.value;
            float cum = 0;

            foreach (var kvp in randomizeDimension)
            {
                if (curPercent >= cum && curPercent < cum + kvp.Value)
                {
                    return kvp.Key;
                }
                cum += kvp.Value;
            }

            return ContentType.Undefined;
        }

        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            // Repeats pass zero reliability to the base call and to the knowledge-change
            // calculation.
            if (repeatPreviousTrialCount > 0)
            {
                //In repeat trial we should maximally ignore the result
                reliabilityMultiplier = 0;
            }

            if (!correct)
            {
                mistakesCount++;
            }

            // Marks that an answer was seen, which TrialFinished checks before accepting a
            // non-skipped result.
            selectionLogicIsWorking = true;
            base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);
            float change = AdaptationBase.CalculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count);
            if (Game.IsDebugBuild)
            {
                Debug.Log("Selected " + selectedItem + " " + (correct ? "Correct" : "Incorrect") + " Reliability:" + reliabilityMultiplier + " Guess chance:" + (float)(correctAnswersVisible.Count) / (float)(correctAnswersVisible.Count + wrongAnswersVisible.Count) + " Knowledge Change: " + change);
            }

            if (!readOnly)
            {
                // In readOnly mode the change is computed and logged but is not applied to the
                // dimension.
                dimensions[activeContentType].PlayerSelectedSomething(selectedItem, change);
            }
        }

        /// <summary>
        /// Returns the string "NULL" when no training level applies, including when fewer than
        /// three mistakes were made, no training levels are set, the weakest dimension scores above
        /// 0.7 or is syllables, or any exception is thrown.
        /// </summary>
        public override string GetScheduleTrainingLevel()
        {
            try
            {
                if (mistakesCount <= 2)
                {
                    //Not enough evidence given of player answers.
                    return "NULL";
                }

                var trainingLevelsTxt = levelSettings.trainingLevels;

                if (string.IsNullOrEmpty(trainingLevelsTxt))
                {
                    //No training levels defined!
                    return "NULL";
                }

                ContentType curDim = ContentType.Undefined;
                // Enum values are visited in ascending order, so the lowest-valued built dimension
                // becomes the starting point of the comparison.
                foreach (ContentType dType in Enum.GetValues(typeof(ContentType)))
                {
                    curDim = dType;
                    if (dimensions.ContainsKey(dType))
                    {
                        break;
                    }
                }

                if (curDim == ContentType.Undefined)
                {
                    Debug.LogError("Didn't find the first dimension!");
                    return "NULL";
                }

                var smallestDim = dimensions[curDim].ContentType;
                var smallestCorrectPercentages = dimensions[curDim].GetCorrectPercentageValuedByGuessChance();

                if (Game.IsDebugBuild)
                {
                    Debug.Log("Correct percentages: " + smallestCorrectPercentages);
                }

                foreach (var d in dimensions.Values)
                {
                    if (d.ContentType == curDim)
                    {
                        continue;
                    }

                    // Dimensions for which GetNextTrial returns null are left out of the
                    // weakest-dimension comparison.
                    if (d.GetNextTrial() == null)
                    {
                        continue;
                    }

                    var cp = d.GetCorrectPercentageValuedByGuessChance();
                    if (cp < smallestCorrectPercentages)
                    {
                        smallestDim = d.ContentType;
                        smallestCorrectPercentages = cp;
                    }
                }

                //No training level if the weakest dimension is already good enough
                if (smallestCorrectPercentages > 0.7f)
                {
                    return "NULL";
                }

                if (smallestDim == ContentType.Syllables)
                {
                    return "NULL";
                }


                // trainingLevels is a space-separated list indexed by the weakest type's enum
                // value, falling back to the first entry; for example, "a b c" with type value 3
                // has only 3 entries, so "a" is returned.
                var splits = trainingLevelsTxt.Split(' ');
                var level = splits[0];
                if (splits.Length > (int)smallestDim)
                {
                    level = splits[(int)smallestDim];
                }
                return level;

            } catch (Exception)
            {
            }
            return "NULL";
        }

        /// <summary>
        /// Writes one short per ContentType value: -1 for types with no dimension, otherwise the
        /// known fraction times 100 truncated, so 0.876 becomes 87.
        /// </summary>
        public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
            if (readOnly)
            {
                //Don't save percentages if the progress was not saved
                return;
            }

            var percentageValues = new short[Enum.GetValues(typeof(ContentType)).Length];
            for (int i = 0; i < percentageValues.Length; i++)
            {
                percentageValues[i] = -1;
            }

            foreach (var d in dimensions.Values)
            {
                percentageValues[(int)d.ContentType] = (short)(d.GetPercentageKnown() * 100);
                if (Game.IsDebugBuild)
                {
                    Debug.Log(" - Dimension " + d.ContentType + " percentage: " + percentageValues[(int)d.ContentType]);
                }
            }

            // The timestamp argument is the default DateTime value, not the current time; the
            // game-time field carries the timing.
            PlayerHandler.CurrentPlayer.analysisData.AddDimensionAdaptationState(new DateTime(), PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeMS, percentageValues);
        }

        /// <summary>
        /// One entry per built dimension, keyed by its content type name.
        /// </summary>
        public override Dictionary<string, string> PrintState()
        {
            var retval = new Dictionary<string, string>();
            foreach (var d in dimensions.Values)
            {
                retval[d.ContentType.ToString()] = d.PrintState();
            }
            return retval;
        }

        /// <summary>
        /// Returns Key dict if dimension is included. True for included dimensions.
        /// </summary>
        public Dictionary<ContentType, bool> GetIncludedDimensions()
        {
            // All three types are reported as included regardless of which dimensions
            // SetupAdaptation built.
            var retval = new Dictionary<ContentType, bool>();

            {
                retval.Add(ContentType.Letters, true);
                retval.Add(ContentType.Syllables, true);
                retval.Add(ContentType.Words, true);
            }
            return retval;
        }
    }
}
