/*
 * Drives an adaptive word-hint game. A content text file is parsed into item word forms, named
 * symbol sets and hint templates, and the hints are sorted into difficulty groups. Each trial then
 * picks a difficulty group, a distractor count, a hint template and a target with distractors.
 * GetNextTrialInternal stores the chosen hint in currentHint, and GetCurrentHintText fills that
 * hint's {form-slot} placeholders with word forms of the target and distractors. TrialFinished
 * moves the per-group and global difficulty progress up or down from the result. SetupAdaptation
 * has to build groupedHints and itemDefs before trials, because item parsing in SetContent checks
 * names against itemDefs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using QuateVia.Protobuf.Logging;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.adaptation
{
    // ReSharper disable once InconsistentNaming
    public class TempleGameAdaptation : AdaptationBase
    {
        #region hint and item wrapper classes

        /// <summary>
        /// Holds one definition of an item as an array of texts indexed by WordForm, with fallbacks
        /// on lookup. One item key can have several such definitions, told apart by
        /// DifficultyRestriction.
        /// </summary>
        public class ItemWithWordForms
        {
            private readonly string[] wordForms;

            public ItemWithWordForms()
            {
                // Sized to NUM_FORMS, so each form from Nominative to Compound has a slot; slots
                // that are never set stay null.
                wordForms = new string[(int)TempleGameAdaptation.WordForm.NUM_FORMS];
            }
            
            /// <summary>
            /// Index of the lowest difficulty group this definition may be used in; 0 allows every
            /// group. It is set from a [group] suffix on the symbol key during parsing.
            /// </summary>
            public int DifficultyRestriction { get; set; }

            /// <summary>
            /// Falls back in two steps. A missing ElativePlural is retried as Elative, and any form
            /// that is still empty returns the Nominative text, which is itself null if it was
            /// never set. Example: an item with only Nominative "a", asked for ElativePlural,
            /// returns "a".
            /// </summary>
            public string GetForm(WordForm form)
            {
                if (form == WordForm.ElativePlural && string.IsNullOrEmpty(wordForms[(int)form]))
                {
                    form = WordForm.Elative;
                }
            
                if (wordForms.Length < (int)form || string.IsNullOrEmpty(wordForms[(int)form]))
                {
                    return wordForms[(int)WordForm.Nominative];
                }

                return wordForms[(int)form];
            }

            public void SetForm(WordForm form, string text)
            {
                wordForms[(int)form] = text;
            }

            public string this[WordForm form]
            {
                get { return GetForm(form); }
                set { SetForm(form, value); }
            }
        }

        /// <summary>
        /// A named set of item keys. A hint that names this set limits the trial's target and
        /// distractors to items whose name is in Symbols.
        /// </summary>
        public class SymbolSet
        {
            public SymbolSet(string name)
            {
                Name = name;
                Symbols = new HashSet<string>();
            }

            public HashSet<string> Symbols { get; private set; }

            public string Name { get; private set; }
        }

        /// <summary>
        /// One hint template from the content file, with its {form-slot} placeholders, optional
        /// parameters and a difficulty used to order hints within their group.
        /// </summary>
        public class Hint
        {
            /// <summary>
            /// Parameter keys accepted before the '|' on a hint line. They match case-insensitively
            /// because the constructor lower-cases each key before the switch.
            /// </summary>
            internal const string PARAM_SYMBOLSET = "set";
            internal const string PARAM_TARGET = "target";
            internal const string PARAM_DIFFICULTY_OFFSET = "difficulty";

            /// <summary>
            /// Base difficulty before DifficultyOffset is added.
            /// </summary>
            private int difficulty;

            public Hint(string text, HintGroup parentGroup, List<KeyValuePair<string, string>> paramsList = null)
            {
                ParentGroup = parentGroup;
                Text = text;
                // Counts distinct slot digits, so {N0} and {G0} count once.
                NumSlots = CountUniqueFormatSlots(text);

                // Scores 100 points per distractor slot. Text length is multiplied by
                // HINT_TEXT_LENGTH_POINTS, which is 0, so length adds nothing. Example: a text
                // using slots 0, 1 and 2 has two distractor slots and scores 200.
                Difficulty = NumDistractorSlots * DISTRACTOR_COUNT_POINTS + text.Length * HINT_TEXT_LENGTH_POINTS;
                // Random tiebreaker for hints of equal normalized difficulty. It is drawn once per
                // hint, so their relative order stays the same across sorts.
                SortingFudge = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

                if (paramsList != null)
                {
                    foreach (var p in paramsList)
                    {
                        // Unknown keys are logged and ignored. A difficulty value that does not
                        // parse as int leaves DifficultyOffset unchanged.
                        switch (p.Key.ToLowerInvariant())
                        {
                            case PARAM_SYMBOLSET:
                                SymbolSet = p.Value;
                                break;
                            case PARAM_TARGET:
                                ForcedTarget = p.Value;
                                break;
                            case PARAM_DIFFICULTY_OFFSET:
                                int offs = 0;
                                if (int.TryParse(p.Value, out offs))
                                {
                                    DifficultyOffset = offs;
                                }
                                break;
                            default:
                                Debug.LogWarning("Unknown hint line parameter: " + p.Key + " = " + p.Value + " for line: " + text);
                                break;
                        }
                    }
                }
            }

            public HintGroup ParentGroup { get; private set; }

            public string Text { get; private set; }

            public string SymbolSet { get; private set; }
            
            public string ForcedTarget { get; private set; }

            public int DifficultyOffset { get; private set; }

            public int SortingFudge { get; private set; }

            /// <summary>
            /// Includes the offset from the hint line, so an offset can move a hint past hints that
            /// have more slots.
            /// </summary>
            public int Difficulty
            {
                get { return difficulty + DifficultyOffset; }
                private set { difficulty = value; }
            }

            /// <summary>
            /// Adds the group's difficulty, which is 1000 times the group's creation index, so
            /// hints in later groups rank above hints in earlier ones. It is read only for log
            /// output here.
            /// </summary>
            public int TotalDifficulty { get { return Difficulty + ParentGroup.Difficulty; } }

            /// <summary>
            /// Maps Difficulty onto 0..1 between the group's lowest and highest hint difficulty,
            /// bounds that NormalizeHintDifficulty sets after parsing. When every hint shares one
            /// difficulty the range is 0 and the result is 0. Example: min 0, max 200 and
            /// difficulty 100 give 0.5.
            /// </summary>
            public float DifficultyNormalized
            {
                get
                {
                    return (ParentGroup.maxHintDifficulty - ParentGroup.minHintDifficulty) > 0 ?
                        (float)(Difficulty - ParentGroup.minHintDifficulty) / (float)(ParentGroup.maxHintDifficulty - ParentGroup.minHintDifficulty)
                        : 0;
                }
            }

            public int NumSlots { get; private set; }

            /// <summary>
            /// NOTE: Sensible only for hints with target specified, as otherwise 
            /// there is no way to differentiate target and distactor slots as
            /// new random distractors are added to the hint pool with
            /// each trial...
            /// </summary>
            public int NumDistractorSlots { get { return NumSlots - 1; } }
        }

        /// <summary>
        /// A difficulty tier of hints, one per [group] header that has hints, in the order the
        /// groups are first used. Hints sit in pools by slot count, and the group keeps its own
        /// 0..1 progress, which drives the distractor count and the hint window.
        /// </summary>
        public class HintGroup
        {
            /// <summary>
            /// Static counter that gives each new group the next rank. SetupAdaptation resets it to
            /// 0, so a restarted activity numbers its groups from 1 again.
            /// </summary>
            internal static int nextDifficultyIndex = 0;
            private float difficultyProgress = 0;
            /// <summary>
            /// Bounds over the group's hint difficulties; they stay -1 until
            /// NormalizeHintDifficulty runs.
            /// </summary>
            internal int minHintDifficulty = -1;
            internal int maxHintDifficulty = -1;

            public HintGroup(string groupName)
            {
                GroupName = groupName;
                // The first group created gets 1000, the second 2000, and so on.
                Difficulty = ++nextDifficultyIndex * GROUP_DIFFICULTY_POINTS;

                // The pool index is the distinct slot count minus one. Indexes 0..3 therefore hold
                // hints with 1 to 4 slots, that is 0 to 3 distractors.
                HintTextPools = new List<Hint>[MAX_DISTRACTOR_SLOTS_IN_HINTS + 1];
                for (int i = 0; i < HintTextPools.Length; i++)
                {
                    HintTextPools[i] = new List<Hint>();
                }
            }

            public List<Hint>[] HintTextPools { get; private set; }

            public string GroupName { get; private set; }

            /// <summary>
            /// Total hints over all pools. TrialFinished divides by this, so a group with more
            /// hints advances in smaller steps.
            /// </summary>
            public int NumHints
            {
                get
                {
                    int nh = 0;

                    foreach (var pool in HintTextPools)
                    {
                        nh += pool.Count;
                    }

                    return nh;
                }
            }

            public int Difficulty { get; private set; }

            public float DifficultyProgress
            {
                get { return difficultyProgress; }
                // Clamped, so wrong answers cannot push progress below 0 and correct ones cannot
                // lift it above 1.
                set { difficultyProgress = Mathf.Clamp01(value); }
            }

            /// <summary>
            /// Largest distractor slot count among the group's hints, which is what the most
            /// demanding hint needs; 0 for a group without hints.
            /// </summary>
            public int GetRequiredDistractorCount()
            {
                int mx = 0;
                foreach (var pool in HintTextPools)
                {
                    foreach (var hint in pool)
                    {
                        int nd = hint.NumDistractorSlots;
                        if (mx < nd)
                        {
                            mx = nd;
                        }
                    }
                }

                return mx;
            }

            /// <summary>
            /// Must run after all hints are parsed and before DifficultyNormalized is read. With no
            /// hints the bounds stay at int.MaxValue and -1; their difference is negative, so
            /// DifficultyNormalized returns 0.
            /// </summary>
            public void NormalizeHintDifficulty()
            {
                minHintDifficulty = int.MaxValue;
                maxHintDifficulty = -1;

                foreach (var pool in HintTextPools)
                {
                    foreach (var hint in pool)
                    {
                        int diff = hint.Difficulty;

                        if (diff > maxHintDifficulty)
                        {
                            maxHintDifficulty = diff;
                        }

                        if (diff < minHintDifficulty)
                        {
                            minHintDifficulty = diff;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The values double as indexes into ItemWithWordForms' array and as the order of
        /// unprefixed forms on a symbol line. NUM_FORMS is the count, not a form.
        /// </summary>
        public enum WordForm
        {
            Unknown = -1,
            Nominative = 0,
            Genitive = 1,
            Partitive = 2,
            Elative = 3,
            ElativePlural = 4,
            Accusative = 5,
            Dative = 6,
            Compound = 7,
            NUM_FORMS
        }

        #endregion

        #region fields

        /// <summary>
        /// Slot digits in hints may run 0..3, meaning one target plus at most three distractors.
        /// Each group's pool array has this many entries plus one.
        /// </summary>
        public const int MAX_DISTRACTOR_SLOTS_IN_HINTS = 3;

        /// <summary>
        /// Weights for group rank and distractor slots in hint difficulty.
        /// </summary>
        private const int GROUP_DIFFICULTY_POINTS = 1000;
        private const int DISTRACTOR_COUNT_POINTS = 100;
        private const int HINT_TEXT_LENGTH_POINTS = 0;
        private const string DEFAULT_GROUP = "default";

        /// <summary>
        /// Index into groupedHints of the group chosen for the current trial. TrialFinished and
        /// GetCurrentHintText read it after GetNextTrialInternal sets it.
        /// </summary>
        private int trialDifficulty = 0;
        private readonly List<TrialItem> trialItems = new List<TrialItem>();
        /// <summary>
        /// Scratch list of candidate distractors, rebuilt for each trial.
        /// </summary>
        private List<TrialItem> distractors = new List<TrialItem>();

        // Read from file
        private readonly Dictionary<string, List<ItemWithWordForms>> itemDefs = new Dictionary<string, List<ItemWithWordForms>>();
        /// <summary>
        /// Named symbol sets from 'name = a b c' lines, keyed by the name as written.
        /// </summary>
        private readonly Dictionary<string, SymbolSet> symbolSets = new Dictionary<string, SymbolSet>();
        /// <summary>
        /// Created anew by SetupAdaptation. Groups are appended in the order they are first used,
        /// and that order is their difficulty order.
        /// </summary>
        private List<HintGroup> groupedHints;
        /// <summary>
        /// Hint chosen for the current trial, or null when no hint fit; GetCurrentHintText then
        /// returns only the target's nominative.
        /// </summary>
        private Hint currentHint;
        private readonly TargetSelector targetSelector = new TargetSelector();

        // Settings read from configs:
        private int minNumberOfItems = 0;
        /// <summary>
        /// Caps the target plus distractors, so distractors are held to one less than this.
        /// </summary>
        private int maxNumberOfItems = 6;
        /// <summary>
        /// Counts down in TrialFinished and is reported by GetTrialsLeft.
        /// </summary>
        private int trialsLeft = 0;
        /// <summary>
        /// Wrong picks in the current trial, reset when a trial is built. Each one enlarges the
        /// progress loss on a wrong result.
        /// </summary>
        private int wrongSelectionsMadeInTrial = 0;

        // adaptation setting variables & defaults
        private string contentFile = "levels/TempleGameContent.txt";
        /// <summary>
        /// Scale how far group progress moves on a first-try correct answer and on a wrong result.
        /// </summary>
        private float difficultyAdvanceMul = 1;
        private float difficultyReduceMul = 1;
        /// <summary>
        /// Scale how far global progress moves when a group's progress is at 1 or at 0.
        /// </summary>
        private float globalDifficultyAdvanceMul = 1;
        private float globalDifficultyReduceMul = 1;


        // stateful per trial
        private int correctAnswersInRowForFullDifficulty = 0; // only in the hardest group

        /// <summary>
        /// Target followed by distractors, so a slot digit indexes it directly and slot 0 is the
        /// target.
        /// </summary>
        private readonly List<TrialItem> substitutions = new List<TrialItem>();
        /// <summary>
        /// Static buffers shared by every instance and also borrowed by SplitWithQuotes, which
        /// clears them. Their contents are valid only within one call.
        /// </summary>
        private static readonly StringBuilder hintBuf = new StringBuilder();
        private static readonly StringBuilder wordBuf = new StringBuilder();

        /// <summary>
        /// Hints allowed for the current trial, sorted by normalized difficulty.
        /// </summary>
        private readonly List<Hint> potentialHints = new List<Hint>();
        /// <summary>
        /// Texts of the most recently used hints, at most four of them, checked to avoid repeating
        /// a template.
        /// </summary>
        private readonly List<string> lastHintTextFormats = new List<string>();

        /// <summary>
        /// Global progress across groups, held as a fractional group index and rounded to pick the
        /// trial's group.
        /// </summary>
        float playerDifficultyProgress = 0;
        /// <summary>
        /// Passed only to the target selector; the other random picks here use UnityEngine.Random.
        /// </summary>
        System.Random rand = new MersenneTwister(); // pseudo-rnd

        // progression curve for distractors - X: difficulty progress in the group, Y: distractor count

        AnimationCurve distractorCurve = AnimationCurve.Linear(0, 0, 1, 1);

        /// <summary>
        /// Maps group progress (0..1) to a blend factor between the lowest and highest distractor
        /// counts. The default is the identity line.
        /// </summary>
        public AnimationCurve DistractorCurve
        {
            get { return distractorCurve; }
            set { distractorCurve = value; }
        }

        #endregion

        #region init

        public TempleGameAdaptation() : base()
        {
            
        }




        #endregion

        #region AdaptationBase overrides etc

        /// <summary>
        /// Keys for the optional level parameters read in SetupAdaptation; each attribute gives the
        /// value type expected.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(System.String))]
            contentFile = 0,
            [Template(typeof(System.Single))]
            difficultyAdvanceMul = 1,
            [Template(typeof(System.Single))]
            difficultyReduceMul = 2,
            [Template(typeof(System.Single))]
            globalDifficultyAdvanceMul = 3,
            [Template(typeof(System.Single))]
            globalDifficultyReduceMul = 4,
        }

        /// <summary>
        /// The setter clamps to 0..(group count - 1), so groupedHints must exist before a value is
        /// set.
        /// </summary>
        private float PlayerDifficultyProgress
        {
            get { return playerDifficultyProgress; }
            set { playerDifficultyProgress = Mathf.Clamp(value, 0, groupedHints.Count - 1); }
        }

        /// <summary>
        /// Rounds global progress to the nearest group index; for example 1.4 gives 1 and 1.5 gives
        /// 2. The full-difficulty streak is cleared whenever the group differs from the previous
        /// trial's group.
        /// </summary>
        private int ChooseTrialDifficultyGroup()
        {
            int prevTrialDiff = trialDifficulty;
            int cur = Mathf.Clamp((int)(PlayerDifficultyProgress + 0.5f), 0, groupedHints.Count-1);

            Debug.Log(" - Trial diff: " + cur + ", progress: " + PlayerDifficultyProgress + " -> " + (int)(PlayerDifficultyProgress + 0.5f));

            if (prevTrialDiff < cur)
            {
                Debug.Log("ADVANCING in trial difficulty, to " + cur);
                correctAnswersInRowForFullDifficulty = 0;
            }
            else if (prevTrialDiff > cur)
            {
                Debug.Log("REDUCING trial difficulty, to " + cur);
                correctAnswersInRowForFullDifficulty = 0;
            }

            return cur;
        }

        /// <summary>
        /// Builds one trial. It chooses the group and distractor count, picks a hint, narrows the
        /// items by the hint's symbol set, selects a forced target or one from the selector, fills
        /// the distractors, then shuffles. Returns null when no items are loaded.
        /// </summary>
        public override Trial GetNextTrialInternal()
        {
            if (trialItems.Count == 0)
            {
                return null;
            }

            // The distractor count then blends two bounds. The lower one is the larger of
            // minItems-1 and the group's required count capped at maxItems-1. The upper one is
            // that lower bound plus 2 plus the group index, also capped, and the curve value at
            // group progress picks the point between them. Example: min 2, max 6, required 1,
            // group 1, progress 0.5 on a linear curve gives lower 1 and upper 4; the blend is 2.5,
            // which rounds to 2.
            trialDifficulty = ChooseTrialDifficultyGroup();

            //The minimum possible number of distractors for this trial
            int lowestDistractorCount = Mathf.Max(minNumberOfItems - 1, Mathf.Min(maxNumberOfItems - 1, groupedHints[trialDifficulty].GetRequiredDistractorCount()));
            //How many distractors should be displayed in the current difficulty progress
            float curveValue =  DistractorCurve.Evaluate(groupedHints[trialDifficulty].DifficultyProgress);
            //Get that amount of items. We add two items so that there is atleast something to progress, for example only fourth slot would have progression
            //(in no case should be exceed the maximum set amount of items)
            int numDistractors = Mathf.RoundToInt(Mathf.Lerp(lowestDistractorCount, Mathf.Min(maxNumberOfItems - 1, lowestDistractorCount + 2 + trialDifficulty), curveValue));

            // While the count is below what the group's most demanding hint needs, the trial steps
            // down one group and recomputes the count without the curve. Group 0 is kept whatever
            // the count.
            while (trialDifficulty > 0 && numDistractors < groupedHints[trialDifficulty].GetRequiredDistractorCount())
            {
                --trialDifficulty;
                Debug.LogWarning(" - Too few distractors (" + numDistractors + ") for " + groupedHints[trialDifficulty + 1].GroupName
                    + ", reduced to " + groupedHints[trialDifficulty].GroupName);
                numDistractors = Mathf.Max(lowestDistractorCount, Mathf.Min(maxNumberOfItems - 1, groupedHints[trialDifficulty].GetRequiredDistractorCount()));
            }

            // Defaults to every loaded item and is replaced by a filtered copy when the hint names
            // a known symbol set.
            var trialItemSet = trialItems;
            SymbolSet currentSymbolSet = null;

            // Only hints in the chosen group with at most numDistractors distractor slots qualify.
            currentHint = PickNextHintText(numDistractors);

            if (currentHint != null && !string.IsNullOrEmpty(currentHint.SymbolSet))
            {
                // An unknown set name is logged, and the full item list is used instead.
                if (!symbolSets.TryGetValue(currentHint.SymbolSet, out currentSymbolSet))
                {
                    Debug.LogError("Invalid symbol set: " + currentHint.SymbolSet);
                }
                else
                {
                    trialItemSet = new List<TrialItem>();

                    foreach (var i in trialItems)
                    {
                        if (currentSymbolSet.Symbols.Contains(i.name))
                        {
                            trialItemSet.Add(i);
                        }
                    }

                    // Fewer than two matching items is only logged; the trial is still built from
                    // them.
                    if (trialItemSet.Count < 2)
                    {
                        Debug.LogError("Too few items in symbol set: " + currentSymbolSet.Name);
                    }
                }
            }

            Trial result = new Trial();

            TrialItem target = null;

            if (currentHint != null && !string.IsNullOrEmpty(currentHint.ForcedTarget))
            {
                // Matches the forced target by name, ignoring case, within the current item set.
                // If nothing matches, the selector below chooses the target instead.
                target = trialItemSet.Find(i => i.name.EqualsIgnoreCase(currentHint.ForcedTarget));

                if (target == null)
                {
                    Debug.LogErrorFormat("Forced target {0} was not found!", currentHint.ForcedTarget);
                }
                else
                {
                    targetSelector.FeedTarget(target);
                }
            }

            if (target == null)
            {
                target = targetSelector.GetTarget(trialItemSet, rand);
            }

            // The target is added as a clone flagged isTarget; the original stays in the item
            // list.
            var targetClone = target.Clone();
            targetClone.isTarget = true;
            targetClone.presetSoundName = String.Empty; // avoids playing item sound in target mode
            targetClone.InitItemSound(true);
            result.AddItem(targetClone);

            // Candidates are all items in the set with the target removed.
            distractors.Clear();
            distractors.AddRange(trialItemSet);
            distractors.Remove(target);

            // Each distractor is drawn without replacement. Once the pool runs out, further
            // distractors copy items already in the trial, drawn from index 1 upward so the target
            // at index 0 is skipped.
            for (int i = 0; i < numDistractors; i++)
            {
                int ri;
                TrialItem distractor;

                if (distractors.Count > 0)
                {
                    ri = Random.Range(0, distractors.Count);
                    distractor = distractors[ri];
                    // pop from distractor set
                    distractors.RemoveAt(ri);
                }
                else
                {
                    ri = Random.Range(1, result.Items.Count);
                    distractor = result.Items[ri];
                }

                result.AddItem(distractor.Clone());
            }

            // Shuffling after filling moves the target, which was added first, to a random
            // position.
            result.Items.Shuffle();

            // Resets the wrong-pick count that PlayerSelectedAnswer builds up during the new
            // trial.
            wrongSelectionsMadeInTrial = 0;
            
            return result;
        }

        /// <summary>
        /// Counts wrong picks within the trial after the base handling has run; TrialFinished uses
        /// the count.
        /// </summary>
        public override void PlayerSelectedAnswer(
            string selectedItem,
            bool correct,
            float reliabilityMultiplier,
            List<string> correctAnswersVisible,
            List<string> wrongAnswersVisible,
            float reactionTime)
        {
            base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible,
                wrongAnswersVisible, reactionTime);
            
            if (!correct)
            {
                ++wrongSelectionsMadeInTrial;
            }
        }

        /// <summary>
        /// A first-try correct adds 1/NumHints times difficultyAdvanceMul to the group's progress.
        /// Whenever that progress is at 1 after the addition, global progress also rises by
        /// globalDifficultyAdvanceMul and the streak grows. Canceled trials change nothing and are
        /// not counted.
        /// </summary>
        public override void TrialFinished(ingame.TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == ingame.TrialResult.Canceled)
            {
                return;
            }


            // Uses the group this trial was built for, so a trial must have been built first.
            var hintGroup = groupedHints[trialDifficulty];

            if (trialResult == ingame.TrialResult.CorrectOnFirst)
            {
                // Example: with 8 hints and a multiplier of 1, each first-try correct adds 0.125,
                // so eight of them reach 1.
                hintGroup.DifficultyProgress += (1.0f / hintGroup.NumHints) * difficultyAdvanceMul;
                if (hintGroup.DifficultyProgress >= 1)
                {
                    PlayerDifficultyProgress += 1 * globalDifficultyAdvanceMul;
                    ++correctAnswersInRowForFullDifficulty;
                }
                Debug.Log("CORRECT -> diff: " + hintGroup.DifficultyProgress + ", global: " + PlayerDifficultyProgress 
                    + ", correct in row @ 100%: " + correctAnswersInRowForFullDifficulty);
            }
            else if(trialResult == ingame.TrialResult.Wrong)
            {
                correctAnswersInRowForFullDifficulty = 0;
                // The loss grows with wrong picks in the trial: 0.25 plus 0.2 per pick, times
                // difficultyReduceMul. Example: two wrong picks give 0.65.
                float diffDelta = (0.25f + wrongSelectionsMadeInTrial * 0.20f) * difficultyReduceMul;
                // Progress minus the loss, taken before clamping. Example: progress 0.3 and loss
                // 0.65 give -0.35; the group clamps to 0, global progress drops, and the group
                // below loses 0.35.
                float prevDelta = hintGroup.DifficultyProgress - diffDelta;
                hintGroup.DifficultyProgress -= diffDelta;

                if (hintGroup.DifficultyProgress <= 0)
                {
                    PlayerDifficultyProgress -= 1 * globalDifficultyReduceMul;

                    if (trialDifficulty > 0)
                    {
                        groupedHints[trialDifficulty - 1].DifficultyProgress += prevDelta; // pass the remainder to the lower group
                    }
                }
                Debug.Log("WRONG -> diff: " + hintGroup.DifficultyProgress + ", global: " + PlayerDifficultyProgress + " (-" + diffDelta + ")");
            }

            // Counts down only while positive. With CountOnlyCorrectTrialsForLevelEnding, only
            // first-try corrects count; otherwise every non-canceled result does.
            if (trialsLeft > 0)
            {
                if (levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    if (trialResult == ingame.TrialResult.CorrectOnFirst)
                        trialsLeft--;
                }
                else
                {
                    trialsLeft--;
                }
            }
        }

        /// <summary>
        /// Gathers hints with no more distractor slots than available and sorts them from easy to
        /// hard. It then picks at random within a window of the sorted list placed around the
        /// group's progress, and redraws to avoid recently used texts.
        /// </summary>
        private Hint PickNextHintText(int numDistractors)
        {
            var pools = groupedHints[trialDifficulty].HintTextPools;

            potentialHints.Clear();

            // add all "compatible" hints (i.e. hints with less or equal distractor slots)
            for (int i = 0; i <= Mathf.Min(numDistractors, pools.Length - 1); i++)
            {
                // Pool i holds hints with i distractor slots, so pools 0..numDistractors all fit;
                // the Min keeps the loop within the pool array.
                potentialHints.AddRange(pools[i]);
            }

            // Approximately equal values fall back to SortingFudge, so ties come out in a random
            // order that is fixed per hint.
            potentialHints.Sort((a, b) =>
            {
                if (Mathf.Approximately(a.DifficultyNormalized, b.DifficultyNormalized))
                    return a.SortingFudge.CompareTo(b.SortingFudge); // randomization

                return a.DifficultyNormalized.CompareTo(b.DifficultyNormalized);
            });

            // Returns null when no hint fits, and GetCurrentHintText then uses the target's
            // nominative alone.
            if (potentialHints.Count <= 0)
            {
                Debug.LogError("No suitable hint texts found, distractors: " + numDistractors + ", group: " + groupedHints[trialDifficulty].GroupName);
                return null;
            }

            Debug.Log("<color=yellow>(" + groupedHints[trialDifficulty].GroupName + ") DISTRACTORS: " 
                + numDistractors + ", " + potentialHints.Count + " potential texts -></color>");

            foreach (var i in potentialHints)
            {
                Debug.LogFormat("  - {0}{1}, diff: <color=yellow>{2} ({3})</color>", 
                    i.SymbolSet != null ? "<color=white>(" + i.SymbolSet +")</color> " : string.Empty, 
                    i.Text, 
                    i.TotalDifficulty,
                    i.DifficultyNormalized);
            }

            // pick fudged "window" from the potential sentences
            float pdp = groupedHints[trialDifficulty].DifficultyProgress;
            // aiw is the share of 0..1 covered by each sorted hint. The window runs from 0.2 below
            // progress to 0.6 above it, clamped to 0..1, so it leans toward harder hints.
            float aiw = 1.0f / potentialHints.Count;

            float fudge = 0.20f;
            float sMin = Mathf.Clamp01(pdp - fudge);
            float sMax = Mathf.Clamp01(pdp + 3 * fudge);

            int i0 = 0;
            int i1 = potentialHints.Count;

            // custom solution for the LAST difficulty hint group: pick freely from full range of the group
            if (trialDifficulty >= groupedHints.Count - 1 && pdp >= 1 && correctAnswersInRowForFullDifficulty > 2)
            {
                // Reached only in the last group, with progress at 1 and more than two first-try
                // corrects in a row at that level; the whole sorted list is then eligible.
                i0 = 0;
                i1 = potentialHints.Count;
                Debug.Log(" ** Reached the end, pick from whole range in " + groupedHints[trialDifficulty].GroupName);
            }
            else
            {
                // i0 is the first hint whose slice ends beyond sMin, and i1 is one past the last
                // hint whose slice starts at or below sMax. Example: 5 hints (aiw 0.2) and
                // progress 0.5 give the window [0.3, 1]. i0 is 1 because 0.3 < 0.4, and i1 is 5
                // because 1 >= 0.8, so indexes 1..4 are eligible.
                for (int i = 0; i < potentialHints.Count; i++)
                {
                    if (sMin < (i + 1) * aiw)
                    {
                        i0 = i;
                        break;
                    }
                }

                for (int i = potentialHints.Count; i > 0; i--)
                {
                    if (sMax >= (i - 1) * aiw)
                    {
                        i1 = i;
                        break;
                    }
                }
            }

            Debug.LogFormat("<color=lightblue>Difficulty P: {0}, window [{1},{2}] -> indices: [{3},{4}]</color>",
                pdp, sMin, sMax, i0, i1);

            // The int overload of Random.Range excludes its upper bound, so i1 works as an
            // exclusive end.
            var hint = potentialHints[Random.Range(i0, i1)];

            // PREVENT SAME HINT TEXT SHOWING UP TOO MANY TIMES IN ROW
            int nt = 0;
            // Redraws up to 99 times while the text was used recently. The first ten redraws stay
            // in the window if it holds more than one hint, and later ones draw from the whole
            // list. If every draw repeats, the last one is used anyway.
            while ((++nt) < 100 && lastHintTextFormats.Contains(hint.Text))
            {
                // tries to find an alternative from the last selection window
                // (eg for repetitive hints)
                if (nt <= 10 && (i1 - i0) > 1)
                {
                    hint = potentialHints[Random.Range(i0, i1)];
                }
                else // fallback to full selection
                {
                    hint = potentialHints[Random.Range(0, potentialHints.Count)];
                }
            }

            return hint;
        }

        /// <summary>
        /// Fills each {Xd} placeholder of the current hint with the word form given by letter X of
        /// the item at index d of target-then-distractors, using definitions allowed in the trial's
        /// group. It also records the template for the repeat check and clears the per-trial lists.
        /// </summary>
        public string GetCurrentHintText(TrialItem target, List<TrialItem> distractors)
        {
            if (currentHint == null)
            {
                return GetItemWordForms(target.name)[WordForm.Nominative];
            }

            var text = currentHint.Text;

            hintBuf.Length = 0;
            hintBuf.Append(text);

            substitutions.Clear();
            substitutions.Add(target);
            substitutions.AddRange(distractors);

            var matches = GetSlotMatches(text.ToString());

            foreach (Match m in matches)
            {
                if (!m.Success)
                {
                    continue;
                }

                // The placeholder layout is '{', form letter, slot digit, '}', so the letter sits
                // one past the match start and the digit two past.
                char form = text[m.Index + 1];
                var wf = ParseWordForm(form);

                if (wf == WordForm.Unknown)
                {
                    Debug.LogWarning("Unknown word form in " + m.Value);
                    continue;
                }

                // Example: {G1} takes the Genitive of the first distractor.
                int itemSlot = text[m.Index + 2] - '0';

                var trialItem = substitutions[itemSlot];
                // Passing the group index lets restricted definitions appear only in their own
                // group and above.
                var item = GetItemWordForms(trialItem.name, trialDifficulty);

                if (item == null)
                {
                    Debug.LogError("Didn't find content for " + trialItem.name);
                    continue;
                }

                wordBuf.Length = 0;
                wordBuf.Append(item.GetForm(wf));

                // Capitalizes the first letter when the slot starts the text, or when only
                // whitespace separates it from a preceding '.', '!', '?' or ';'.
                if (levelSettings.itemSettings.allowChangeItemCase)
                {
                    if (m.Index == 0 || IsFirstWordInSentence(text, m.Index))
                    {
                        wordBuf[0] = Char.ToUpperInvariant(wordBuf[0]);
                    }
                }

                // Replace works over the whole buffer, so a placeholder that appears twice gets
                // the word chosen at its first match everywhere, and its later matches find
                // nothing left to replace.
                hintBuf.Replace(m.Value, wordBuf.ToString());
            }

            Debug.Log("<color=lime>Used hint " + 
                (currentHint.Text.Length > 16 ? currentHint.Text.Substring(0, 16) : currentHint.Text) 
                + "..., diff: " + currentHint.TotalDifficulty + "</color>");

            // memorize text formats so that same cannot be repeated successively
            while (lastHintTextFormats.Count > 3) lastHintTextFormats.RemoveAt(0); // only tracks last X formats
            // Stores the raw template with its placeholders, since PickNextHintText compares
            // against Hint.Text.
            lastHintTextFormats.Add(text);

            potentialHints.Clear();
            substitutions.Clear();

            return hintBuf.ToString();
        }

        /// <summary>
        /// Returns one definition for the key, chosen at random. With several definitions, only
        /// those restricted at or below the group index are eligible, with a fallback to any
        /// definition if none qualify. Unknown keys give null. Example: definitions restricted to 0
        /// and 2, asked for group 1, always return the first.
        /// </summary>
        public ItemWithWordForms GetItemWordForms(string item, int difficultyGroupIndex = 0)
        {
            List<ItemWithWordForms> wordForms = null;

            if (itemDefs.TryGetValue(item, out wordForms))
            {
                if (wordForms.Count > 1)
                {
                    var wfc = new List<ItemWithWordForms>(wordForms);
                    wfc.RemoveAll(w => w.DifficultyRestriction > difficultyGroupIndex);

                    if (wfc.Count <= 0)
                    {
                        return wordForms[Random.Range(0, wordForms.Count)];
                    }
                    else
                    {
                        return wfc[Random.Range(0, wfc.Count)];
                    }
                }
                else
                {
                    return wordForms[Random.Range(0, wordForms.Count)];
                }
            }

            return null;
        }

        /// <summary>
        /// Reads level settings and optional parameters, then parses the content file line by line
        /// and finalizes the groups. Each line resolves against what was read before it, so a group
        /// is used by hint lines before symbols restrict to it, and symbols precede the sets that
        /// name them.
        /// </summary>
        public override void SetupAdaptation()
        {
            HintGroup.nextDifficultyIndex = 0; // reset for activity restart

            minNumberOfItems = levelSettings.adaptationSettings.minItems;
            maxNumberOfItems = levelSettings.adaptationSettings.maxItems;
            Debug.Log("ITEMS, min: " + minNumberOfItems + ", max: " + maxNumberOfItems);
            trialsLeft = levelSettings.adaptationSettings.trialCount;
            groupedHints = new List<HintGroup>();

            // optional parameters
            difficultyAdvanceMul = levelSettings.adaptationSettings.GetAdaptationParam<float>(AdaptationParams.difficultyAdvanceMul, difficultyAdvanceMul);
            difficultyReduceMul = levelSettings.adaptationSettings.GetAdaptationParam<float>(AdaptationParams.difficultyReduceMul, difficultyReduceMul); 
            globalDifficultyAdvanceMul = levelSettings.adaptationSettings.GetAdaptationParam<float>(AdaptationParams.globalDifficultyAdvanceMul, globalDifficultyAdvanceMul); 
            globalDifficultyReduceMul = levelSettings.adaptationSettings.GetAdaptationParam<float>(AdaptationParams.globalDifficultyReduceMul, globalDifficultyReduceMul);

            // experiment report
            Debug.LogFormat("Difficulty progression multipliers:\n da:{0}, dr:{1} , ga:{2}, gr:{3}", 
                difficultyAdvanceMul, difficultyReduceMul, globalDifficultyAdvanceMul, globalDifficultyReduceMul);
            
            // Read in content file:
            contentFile = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.contentFile, contentFile);

            // If the content is missing, setup stops after logging, leaving groupedHints empty and
            // global progress not loaded.
            var content = ResourceList.Instance.GetText(contentFile);

            if (string.IsNullOrEmpty(content))
            {
                Debug.LogError("Failed to load TempleGame text content from " + contentFile + "!");
                return;
            }

            using (var reader = new StringReader(content))
            {
                string line;
                string currentGroup = DEFAULT_GROUP; // default group until told otherwise

                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    {
                        continue;
                    }

                    // Lines are classified in order: a line with braces, or with both '|' and '=',
                    // is a hint; a line with '[' that ends in ']' is a group header; a line with
                    // '=' is a symbol set; any other line defines a symbol. Blank lines and lines
                    // starting with ';' or '#' are skipped earlier.
                    if ((line.IndexOf('{') >= 0 && line.IndexOf('}') > 0)
                        || (line.IndexOf('|') > 0 && line.IndexOf('=') > 0)) // difficulty metadata & {0}-style slots
                    {
                        ParseHintLine(line, currentGroup);
                    }
                    else if (line.IndexOf('[') >= 0 && line.IndexOf(']') == line.Length - 1) // group, e.g. [easy]
                    {
                        ParseGroupLine(line, ref currentGroup);
                    }
                    else if (line.IndexOf('=') > 0) // symbol set
                    {
                        ParseSymbolSetLine(line);
                    }
                    else
                    {
                        ParseSymbolLine(line);
                    }
                }
            }

            // Normalization needs each group's full hint list, so it runs only after the whole
            // file is read.
            foreach (var tg in groupedHints)
            {
                tg.NormalizeHintDifficulty();
            }

            VerifySymbolDefinitions();
            
            // Loaded last, because the setter clamps to the group count that was just built.
            PlayerDifficultyProgress = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(QuateVia.player.ProgressID.TempleGameDifficultyProgress, 0.0f);
        }

        /// <summary>
        /// Saves global progress with a flag marking the change as not triggering a server save.
        /// </summary>
        public override void EndAdaptation(ProtoMiniLog log, ingame.LevelResult result)
        {
            QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(QuateVia.player.ProgressID.TempleGameDifficultyProgress, PlayerDifficultyProgress, player.DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        #endregion

        #region parsing

        /// <summary>
        /// Takes the text between the first '[' and the last ']' as the new current group for the
        /// hint lines that follow. A group is created only when a hint line uses it.
        /// </summary>
        private void ParseGroupLine(string line, ref string currentGroup)
        {
            int s = line.IndexOf('[');
            int e = line.LastIndexOf(']');

            if (s < 0 || e <= s)
            {
                Debug.LogError("Invalid group line: " + line);
                return;
            }

            string groupName = line.Substring(s + 1, e - s - 1);
            currentGroup = groupName;
        }

        /// <summary>
        /// Parses 'params | text' or plain text, checks the slots and stores the hint in its
        /// group's pool by distinct slot count. Without a target parameter, the text must have 1..4
        /// distinct slots and a slot-0 placeholder; with one, those checks are skipped.
        /// </summary>
        private void ParseHintLine(string line, string currentGroup)
        {
            var parentGroup = GetHintTextGroup(currentGroup);
            var pools = parentGroup.HintTextPools;
            List<KeyValuePair<string, string>> hintParams = null;

            int pi = line.IndexOf('|');

            // Parameters are split off only when the '|' has at least one character before it;
            // otherwise the whole line is the text.
            if (pi > 0)
            {
                string paramsLine = line.Substring(0, pi).Trim();
                hintParams = ParseLineParameters(paramsLine);
                line = line.Substring(pi + 1).Trim();
            }

            bool requireTarget = true;

            if (hintParams != null)
            {
                foreach (var p in hintParams)
                {
                    if (p.Key.EqualsIgnoreCase(Hint.PARAM_TARGET))
                    {
                        requireTarget = false;
                        break;
                    }
                }
            }

            int numSlots = CountUniqueFormatSlots(line);

            if (requireTarget)
            {
                if (numSlots <= 0 || numSlots > pools.Length)
                {
                    Debug.LogError("Invalid number of format slots in hint text line: " + line);
                    return;
                }
                
                // require target slot 
                if (line.IndexOf("0}") <= 0)
                {
                    Debug.LogError("Hint text line didn't contain target slot, skipping: " + line);
                    return;
                }
            }

            //// slot checks
            bool error = false;

            // Every placeholder must use a known form letter and a digit from 0 to 3. One bad
            // placeholder rejects the line, after all of them have been logged.
            var matches = GetSlotMatches(line);

            foreach (Match m in matches)
            {
                if (!m.Success) // this should never happen
                {
                    continue;
                }

                char form = line[m.Index + 1];
                var wf = ParseWordForm(form);

                if (wf == WordForm.Unknown)
                {
                    Debug.LogError("Unknown word form " + m.Value + " in line " + line);
                    error = true;
                    continue;
                }

                int itemSlot = line[m.Index + 2] - '0';

                if (itemSlot < 0 || itemSlot > MAX_DISTRACTOR_SLOTS_IN_HINTS)
                {
                    Debug.LogError("Invalid slot index " + itemSlot + " (should be 0-" + MAX_DISTRACTOR_SLOTS_IN_HINTS 
                        + ") in " + m.Value + ", line: " + line);
                    error = true;
                    continue;
                }
            }

            if (error)
            {
                Debug.LogError("Line " + line + " had errors, skipping..");
                return;
            }

            // The two-character sequence backslash-n in the file becomes a real newline in the
            // stored text.
            var hint = new Hint(line.Replace("\\n", "\n"), parentGroup, hintParams);

            // Hints with zero slots, possible only with a target parameter, share pool 0 with the
            // one-slot hints.
            pools[Mathf.Max(0, (numSlots - 1))].Add(hint);
        }

        /// <summary>
        /// Splits 'a=1, b=2' on commas into trimmed key and value pairs, kept in order and with
        /// duplicates. Entries with no '=', or with '=' as their first character, are logged and
        /// dropped. With supportQuotes, commas inside double quotes do not split.
        /// </summary>
        public static List<KeyValuePair<string, string>> ParseLineParameters(string paramsLine, bool supportQuotes = false)
        {
            var result = new List<KeyValuePair<string, string>>();

            string[] paramTuples;

            if (!supportQuotes)
            {
                paramTuples = paramsLine.Split(COMMA_SEPARATED, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                paramTuples = SplitWithQuotes(COMMA_SEPARATED, paramsLine);
            }

            foreach (var paramTuple in paramTuples)
            {
                int eq = paramTuple.IndexOf('=');
                if (eq <= 0)
                {
                    Debug.LogError("Invalid parameter syntax: " + paramTuple);
                    continue;
                }

                string paramName = paramTuple.Substring(0, eq).Trim();
                string paramValue = paramTuple.Substring(eq + 1).Trim();

                var val = new KeyValuePair<string, string>(paramName, paramValue);
                result.Add(val);
            }

            return result;
        }

        /// <summary>
        /// Parses a key followed by its forms, separated by space, comma or '|'; quotes keep
        /// separators inside a token. Each form is either prefixed with a letter and ':' or taken
        /// by position from Nominative onward. Example: 'k a b' gives Nominative a and Genitive b
        /// for key k, and 'k a P:c' gives Nominative a and Partitive c.
        /// </summary>
        private void ParseSymbolLine(string line)
        {
            var def = new ItemWithWordForms();

            string[] parts = SplitWithQuotes(SYMBOL_SEPARATORS, line);

            if (parts == null || parts.Length < 2)
            {
                Debug.LogError("Invalid symbol line: " + line);
                return;
            }

            var key = parts[0];

            // check group restriction
            var grs = key.IndexOf('[');
            // A key such as 'k[g]' restricts this definition to the index of group g and above.
            // The group must already exist; otherwise the key is still shortened but the
            // restriction stays 0.
            if (grs > 0)
            {
                var gre = key.IndexOf(']');
                if (gre > grs)
                {
                    var groupName = key.Substring(grs + 1, gre - grs - 1);
                    key = key.Substring(0, grs);

                    for (int i = 0; i < groupedHints.Count; i++)
                    {
                        var g = groupedHints[i];

                        if (g.GroupName.EqualsIgnoreCase(groupName))
                        {
                            def.DifficultyRestriction = i;
                            Debug.LogFormat(" - Symbol <b>{0}</b> will only appear on <b>{1} ({2})</b> and higher difficulties.", key, groupName, def.DifficultyRestriction);
                            break;
                        }
                    }
                    
                }
            }

            for (int i = 1; i < parts.Length; i++)
            {
                var part = parts[i];
                int colon = part.IndexOf(':');

                if (colon > 0)
                {
                    // The form letter is the character just before the colon; the text after the
                    // colon is used as the value without trimming.
                    var wfPrefix = part[colon - 1]; // the letter that designates the word form
                    var val = part.Substring(colon + 1);
                    var wf = ParseWordForm(wfPrefix);

                    if (wf == WordForm.Unknown)
                    {
                        Debug.LogWarning("Unknown item prefix " + wfPrefix + " in " + part + "!");
                        continue;
                    }

                    def[wf] = val;
                }
                else // no word form prefix, word form defined by order
                {
                    // Position i gives form i-1, and a part past Compound ends the line. Prefixed
                    // parts also take up positions, so mixing the two styles shifts later
                    // positional forms.
                    var wf = (WordForm)(i - 1);
                    if (wf == WordForm.NUM_FORMS)
                    {
                        Debug.LogWarning("Too many word forms given in line " + line + ", word: " + part);
                        break;
                    }

                    def[wf] = part;
                }
            }

            List<ItemWithWordForms> curDefs = null;

            // we allow for multiple definitions of the same item, grouping the values
            if (!itemDefs.TryGetValue(key, out curDefs))
            {
                curDefs = new List<ItemWithWordForms>();
            }

            curDefs.Add(def);

            // A repeated key appends another definition, and GetItemWordForms picks among them at
            // random.
            itemDefs[key] = curDefs;
        }

        /// <summary>
        /// Parses 'name = a b c'. Items must already be defined as symbols; unknown ones are logged
        /// and left out. A later line with the same name replaces the set.
        /// </summary>
        private void ParseSymbolSetLine(string line)
        {
            int epos = line.IndexOf('=');
            var key = line.Substring(0, epos).Trim();

            var items = line.Substring(epos + 1).Split(SYMBOL_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);

            var set = new SymbolSet(key);

            foreach (var i in items)
            {
                var def = GetItemWordForms(i);

                if (def == null)
                {
                    Debug.LogError("Undefined symbol: " + i + " in symbol set " + key);
                }
                else
                {
                    set.Symbols.Add(i);
                }
            }

            symbolSets[key] = set;
        }

        /// <summary>
        /// Finds a group by exact, case-sensitive name, or creates and appends one, which fixes its
        /// difficulty rank at that moment.
        /// </summary>
        private HintGroup GetHintTextGroup(string groupName)
        {
            foreach (var hg in groupedHints)
            {
                if (hg.GroupName.Equals(groupName))
                {
                    return hg;
                }
            }

            var group = new HintGroup(groupName);
            groupedHints.Add(group);
           
            return group;
        }

        /// <summary>
        /// Warns for each item key whose definitions all carry a group restriction, since such an
        /// item has no definition for the lower groups and GetItemWordForms then falls back to any
        /// of them.
        /// </summary>
        private void VerifySymbolDefinitions()
        {
            var containsGlobalDef = new HashSet<string>();

            foreach (var sd in itemDefs)
            {
                var sds = sd.Value;
                foreach (var s in sds)
                {
                    if (s.DifficultyRestriction == 0)
                    {
                        containsGlobalDef.Add(sd.Key);
                        break;
                    }
                }
            }

            foreach (var sd in itemDefs)
            {
                if (!containsGlobalDef.Contains(sd.Key))
                {
                    Debug.LogWarning("Symbol " + sd.Key + " has only difficulty restricted description(s)!");
                }
            }
        }

        /// <summary>
        /// Form letters are case-sensitive: 'E' is Elative and 'e' is ElativePlural.
        /// </summary>
        private WordForm ParseWordForm(char prefix)
        {
            switch (prefix)
            {
                case 'N': return WordForm.Nominative;
                case 'G': return WordForm.Genitive;
                case 'P': return WordForm.Partitive;
                case 'E': return WordForm.Elative;
                case 'e': return WordForm.ElativePlural;
                case 'A': return WordForm.Accusative;
                case 'D': return WordForm.Dative;
                case 'C': return WordForm.Compound;
                default: return WordForm.Unknown;
            }
        }

        #endregion

        #region etc

        /// <summary>
        /// Returns the countdown kept by TrialFinished; the practice flag makes no difference here.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        /// <summary>
        /// Replaces the trial item list; a null list leaves it empty.
        /// </summary>
        public override void SetContent(IList<string> content)
        {
            trialItems.Clear();

            if (content != null)
            {
                trialItems.AddRange((IEnumerable<TrialItem>)ParseItemList(content));
            }
        }

        /// <summary>
        /// Turns each content line into an item, dropping comments, blanks and names without a
        /// symbol definition. Returns null for null input.
        /// </summary>
        protected internal override IList<TrialItem> ParseItemList(IList<string> content)
        {
            // risk of content being null
            if (content == null)
                return null;
            var result = new List<TrialItem>(content.Count);

            for (int i = 0; i < content.Count; ++i)
            {
                TrialItem item = ParseTempleItem(content[i]);
                if (item != null)
                    result.Add(item);
            }

            if (result.Count <= 0)
            {
                Debug.LogError("No valid temple game items found! Missing translations on all symbols?");
            }
            
            return result;
        }

        /// <summary>
        /// The item name is one of three things: the text inside a leading pair of double quotes,
        /// the text up to the first space (or an earlier tab), or else the whole trimmed line.
        /// Example: 'k note' gives k.
        /// </summary>
        private TrialItem ParseTempleItem(string s)
        {
            s = s.Trim();

            if (s.StartsWith(";") || s.StartsWith("//") || s.Length == 0)
            {
                return null;
            }

            int si = 0;
            int ei = -1;

            // support for explicit quotes in case someone
            // wants to put a comment behind the symbol..
            if (s.StartsWith("\""))
            {
                si = 1;
                ei = s.IndexOf('\"', 1);
            }
            else
            {
                // slight optimization for eg. "N" symbols
                ei = s.IndexOf(' ');
                int tei = s.IndexOf('\t');
                if (tei < ei && tei >= 0)
                    ei = tei; // prefer tabulator exit if whitespace exit isnt available..
            }

            if (ei < 0)
                ei = s.Length;

            var letter = s.Substring(si, ei - si);

            if (!itemDefs.ContainsKey(letter))
            {
                Debug.LogWarning("Didn't find translations for symbol named '" + letter + "'!");
                return null;
            }

            // (no translation naming at data -> default from ID)
            var ti = new TrialItem(letter, letter, letter);
            // The stored sound name is null here; the target clone in a trial gets an empty one
            // instead.
            ti.presetSoundName = null;
            ti.FindImage(levelSettings.trialSettings.imageFolder);

            return ti;
        }

        /// <summary>
        /// Counts distinct digits by reading the character two past each '{', following the {Xd}
        /// layout. Example: '{N0} {G1} {P0}' gives 2.
        /// </summary>
        private static int CountUniqueFormatSlots(string text)
        {
            bool[] flag = new bool[10];
            int index = -1;

            while (true)
            {
                int prevIndex = index;
                index = text.IndexOf('{', index + 1);

                if (index > prevIndex)
                {
                    int slot = text[index + 2] - 48;
                    flag[slot] = true;
                }
                else if (index < 0)
                {
                    break;
                }
            }

            int uniSlots = 0;
            for (int i = 0; i < flag.Length; i++)
            {
                if (flag[i])
                {
                    ++uniSlots;
                }
            }

            return uniSlots;
        }

        /// <summary>
        /// Matches a brace, one word character, one digit and a closing brace; callers read the
        /// letter and digit by position within each match.
        /// </summary>
        private static MatchCollection GetSlotMatches(string text)
        {
            var reg = new Regex(@"(\{\w\d\})", RegexOptions.IgnoreCase);
            return reg.Matches(text);
        }

        // hard-coded, doesnt handle abbrevation marker..
        private static bool IsFirstWordInSentence(string text, int index)
        {
            // Scans back over whitespace and returns true only when the first other character is
            // '.', '!', '?' or ';'. The start of the text or any other character gives false,
            // which is why callers test index 0 separately.
            for (int i = index-1; i >= 0; i--)
            {
                var c = text[i];

                if (char.IsWhiteSpace(c))
                {
                    continue;
                }
                else if (c == '.' || c == '!' || c == '?' || c == ';')
                {
                    return true;
                }
                else
                {
                    break;
                }
            }

            return false;
        }

        #endregion

        #region string parsing helpers

        /// <summary>
        /// Separators used for symbol lines and symbol sets.
        /// </summary>
        public static readonly char[] SYMBOL_SEPARATORS = new char[] { ' ', ',', '|' };
        
        internal static readonly char[] COMMA_SEPARATED = new char[] { ','};

        /// <summary>
        /// Marker placed around a separator's index while quoted text is split. A separator inside
        /// quotes becomes marker, index, marker and is restored after the split.
        /// </summary>
        private const string ESCAPE_PREFIX = "¤";

        /// <summary>
        /// Reused list pairing each escape token with its separator; it is filled on each call and
        /// cleared at the end.
        /// </summary>
        private static List<Tuple<string, string>> splitEscapes;

        /// <summary>
        /// Basically String.Split with support for substituting text in double quotes
        /// with a special prefix that tells to match the separator - allowing the
        /// separator character inside the quotes to not split the result.
        /// </summary>
        /// <returns>split pieces of text (tokens) with as specified with the quote example</returns>
        public static string[] SplitWithQuotes(char[] separators, string input)
        {
            // Without any double quote this is a plain split that drops empty tokens.
            if (!input.Contains("\""))
            {
                return input.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            }

            // Borrows the shared static buffers, so it must not run while GetCurrentHintText is
            // filling a hint with them.
            var buf0 = wordBuf; // use for substituting escape separator values
            var buf1 = hintBuf; // use for temp operations

            if (splitEscapes == null)
            {
                splitEscapes = new List<Tuple<string,string>>(separators.Length);
            }

            for (int i = 0; i < separators.Length; i++)
            {
                buf0.Length = 0;
                buf0.Append(ESCAPE_PREFIX);
                buf0.Append(i);
                buf0.Append(ESCAPE_PREFIX);

                splitEscapes.Add(new Tuple<string, string>(buf0.ToString(), separators[i].ToString()));
            }

            buf0.Length = 0;

            // Walks the quote pairs. Text outside quotes is copied as is, while text inside has
            // each separator swapped for its escape token and the quotes dropped. An unpaired
            // quote and everything after it are copied unchanged. Example with separators space
            // and comma: 'a "b c",d' becomes 'a b¤0¤c,d', which splits into 'a', 'b c' and 'd'.
            for (int i = 0, ei; i < input.Length; i = ei + 1)
            {
                int si = input.IndexOf('\"', i);
                ei = input.IndexOf('\"', si + 1);

                // no "pairs"
                if (si < 0 || ei < 0)
                {
                    buf0.Append(input, i, input.Length - i);
                    break;
                }
                
                buf0.Append(input, i, si - i);

                buf1.Length = 0;
                buf1.Append(input, si + 1, ei - si - 1);

                for (int s = 0; s < separators.Length; s++)
                {
                    var esc = splitEscapes[s];
                    buf1.Replace(esc.Second, esc.First);
                }

                buf0.Append(buf1);
            }
            
            var result = buf0.ToString().Split(separators, StringSplitOptions.RemoveEmptyEntries);

            // restore escaped positions

            buf0.Length = 0;

            // Turns escape tokens back into their separators within each token after the split.
            for (int i = 0; i < result.Length; i++)
            {
                buf1.Length = 0;
                buf1.Append(result[i]);

                for (int s = 0 ; s < splitEscapes.Count; s++)
                {
                    var esc = splitEscapes[s];
                    buf1.Replace(esc.First, esc.Second);
                }

                result[i] = buf1.ToString();
            }

            buf1.Length = 0;
            splitEscapes.Clear();

            return result;
        }

        #endregion

    }
}
