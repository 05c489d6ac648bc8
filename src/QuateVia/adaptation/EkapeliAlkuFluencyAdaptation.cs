/*
 * Serves syllable-recognition trials and adapts which syllables are practised from per-player
 * knowledge. SetContent builds the syllable list, and SetupAdaptation reads the trial count and
 * letter case; both are expected to run before GetNextTrialInternal. The requested difficulty
 * decides how the target is chosen. Each built Trial stays in a field, so TrialFinished can credit
 * its target, raise stored knowledge and drop mastered syllables from the learning set, which
 * FillCurrentSyllablesList later refills. EndAdaptation compares the session's average answer time
 * with the latest earlier session of the same adaptation and adds speed feedback.
 */
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.Protobuf.Logging;
using QuateVia.player;
using System;
using System.Collections.Generic;
using UnityEngine;
using Localization;

namespace QuateVia.adaptation
{
    public class EkapeliAlkuFluencyAdaptation : AdaptationBase
    {
        /// <summary>
        /// Syllables in content order, each the first comma-separated option of an entry; the EASY
        /// and HARD ranges are index ranges into this list.
        /// </summary>
        private IList<string> content;
        private ItemCase letterCaseSetting;
        /// <summary>
        /// Knowledge threshold. A syllable whose stored knowledge is below it is still being
        /// learned, and reaching it removes the syllable from the learning set. Each first-try
        /// correct answer adds 1, so this takes 30 such answers.
        /// </summary>
        public static int HowManyTimesToAskSyllable = 30;
        /// <summary>
        /// Stays -1 until SetupAdaptation copies the configured count in.
        /// </summary>
        private int trialsLeft = -1;
        /// <summary>
        /// Most recent trial; TrialFinished reads its first target to know which syllable was
        /// answered.
        /// </summary>
        private Trial trial;
        /// <summary>
        /// Syllables drilled by DEFAULT trials. They are topped up to concurrentSyllablesCount and
        /// shrink when one is mastered.
        /// </summary>
        private System.Collections.Generic.List<string> currentlyLearningSyllables = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Cache of PlayerKnowledge values per syllable, filled on first sight during a scan and
        /// updated by TrialFinished after each increase.
        /// </summary>
        private Dictionary<string, float> knowledge = new Dictionary<string, float>();
        private const int defaultDistractorCount = 1;
        /// <summary>
        /// Start index of the learning scan. It moves past each syllable that scan adds, and it
        /// also bounds the EASY and HARD index ranges.
        /// </summary>
        private int minimumSyllableNumber = 0;

        private int concurrentSyllablesCount = 8;

        public EkapeliAlkuFluencyAdaptation()
        {
        }

        public override Trial GetNextTrialInternal()
        {
            string correctAnswer = null;
            int distractorCount = 1;
            switch (PreferredTrialDifficulty)
            {
                // DEFAULT and any difficulty not listed here top up the learning set and then pick
                // uniformly from it.
                case TrialDifficulty.DEFAULT:
                default:
                    FillCurrentSyllablesList();
                    // We still learn the syllable itself, give it first
                    correctAnswer = HandleCase(currentlyLearningSyllables[UnityEngine.Random.Range(0, currentlyLearningSyllables.Count)], letterCaseSetting);
                    break;
                case TrialDifficulty.EASY:
                    // We know the syllable well, give either the one we just learned with a low chance, or from the beginning of the list with a high chance
                    int maxSyllableFromList = Mathf.Min((int)(content.Count * 0.1f), Mathf.Max(10, minimumSyllableNumber));
                    // The index range is [0, maxSyllableFromList), the smaller of a tenth of the
                    // content and max(10, minimumSyllableNumber). With 200 syllables and
                    // minimumSyllableNumber 5: min(20, 10) = 10, so indices 0 to 9.
                    correctAnswer = HandleCase(content[UnityEngine.Random.Range(0, maxSyllableFromList)], letterCaseSetting);
                    break;
                case TrialDifficulty.HARD:
                    // HARD picks from minimumSyllableNumber to the end, with the start capped at
                    // 60% of the content so the last 40% stays reachable. With 100 syllables and
                    // minimumSyllableNumber 70: min(70, 60) = 60, so indices 60 to 99.
                    int minSyllable = Mathf.Min(minimumSyllableNumber, (int)(content.Count * 0.6f));
                    // We just learned these, they are harder, ask syllables that we know from our set but aren't in the currentlyLearningSyllables list
                    correctAnswer = HandleCase(content[UnityEngine.Random.Range(minSyllable, content.Count)], letterCaseSetting);
                    // Harder trials start from two base distractors instead of one.
                    distractorCount = 2;
                    break;
            }

            // Replaces the previous trial in the field that TrialFinished reads.
            trial = new Trial();

            int additionalDistractorCount = 0;
            if (UnityEngine.Random.Range(0, 4) == 0)
            {
                additionalDistractorCount = 1;  // 1 in 4 chance of getting one extra distractor
            }

            // Hyphens are stripped only from the generator's input. The target item below keeps
            // correctAnswer as cased, hyphens included.
            string[] distractors = FinnishWordDistractorGenerator.GetRandomDistractors(correctAnswer.Replace("-", string.Empty), distractorCount, additionalDistractorCount, null);
            for (int i = 0; i < distractors.Length; ++i)
            {
                string distractor = HandleCase(distractors[i].Replace("-", string.Empty), letterCaseSetting); // Only adds the case
                TrialItem distractorItem = new TrialItem(distractor, distractor, null);
                trial.AddItem(distractorItem);
            }

            // Add isTarget to be able to find the first syllable
            TrialItem correctItem = new TrialItem(correctAnswer, correctAnswer, null);
            correctItem.isTarget = true;
            correctItem.InitItemSound(true);
            trial.AddItem(correctItem);

            // The target is added last, so the shuffle is what keeps its position from giving the
            // answer away.
            trial.Items.Shuffle();

            return trial;
        }

        /// <summary>
        /// Adds one syllable per pass until the set reaches concurrentSyllablesCount. Each pass
        /// scans from minimumSyllableNumber, caching knowledge on first sight, and takes the first
        /// syllable below the threshold that is not already in the set. minimumSyllableNumber then
        /// jumps past it, so later passes never revisit earlier indices. When no such syllable
        /// remains, a random one from the whole content is added without a membership check, so
        /// each pass still adds exactly one entry.
        /// </summary>
        private void FillCurrentSyllablesList()
        {
            while (currentlyLearningSyllables.Count < concurrentSyllablesCount)
            {
                bool foundKnowledgeBelowThreshold = false;
                // Find an item from the content that we do not know perfectly yet. That should not be on the currently learning syllables list, though
                for (int i = minimumSyllableNumber; i < content.Count; i++)
                {
                    string syllable = content[i];
                    float currentKnowledgeForToken;
                    if (!knowledge.TryGetValue(syllable, out currentKnowledgeForToken))
                    {
                        currentKnowledgeForToken = PlayerKnowledge.GetItemKnowledge(syllable);
                        knowledge[syllable] = currentKnowledgeForToken;
                    }

                    if (currentKnowledgeForToken < HowManyTimesToAskSyllable && !currentlyLearningSyllables.Contains(syllable))
                    {
                        foundKnowledgeBelowThreshold = true;
                        currentlyLearningSyllables.Add(syllable);
                        minimumSyllableNumber = i + 1;
                        break;
                    }
                }

                // Just add some random syllable from our content
                if (!foundKnowledgeBelowThreshold)
                {
                    currentlyLearningSyllables.Add(content[UnityEngine.Random.Range(0, content.Count)]);
                }
            }
        }

        /// <summary>
        /// Returns the counter as is, so it reads -1 before SetupAdaptation.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        /// <summary>
        /// HandleCase later applies the letter case read here to both targets and distractors.
        /// </summary>
        public override void SetupAdaptation()
        {
            trialsLeft = levelSettings.adaptationSettings.trialCount;
            letterCaseSetting = PlayerHandler.CurrentPlayer.progress.GetLetterCase();
        }

        /// <summary>
        /// Canceled trials change nothing, including the remaining-trials counter. A first-try
        /// correct answer raises the target's stored knowledge by 1, mirrors the new value into the
        /// cache, and drops the syllable from the learning set once it reaches
        /// HowManyTimesToAskSyllable. Other results leave knowledge unchanged.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
                return;

            if (trialResult == TrialResult.CorrectOnFirst)
            {
                // The key is the lowercased plain text. The Remove below only matches a
                // learning-set entry with exactly that string.
                string key = trial.firstTarget.PlainText.ToLowerInvariant();
                PlayerKnowledge.IncreaseItemKnowledge(key, 1);
                // We use knowledge here instead, it should be the same as incremeneted stuff we store, just without the serialization nightmare
                float newknowledge = PlayerKnowledge.GetItemKnowledge(key);
                knowledge[key] = newknowledge;
                // We know it perfectly, can remove from the concurrent tokens we ask from
                if (newknowledge >= HowManyTimesToAskSyllable)
                {
                    currentlyLearningSyllables.Remove(key);
                }
            }

            // The counter never drops below 0. When only correct trials count, other results leave
            // it as it is; for example, 3 left and a wrong answer still leaves 3.
            if (trialsLeft > 0)
            {
                if (levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
                {
                    if (trialResult == TrialResult.CorrectOnFirst)
                    {
                        trialsLeft--;
                    }
                }
                else
                {
                    trialsLeft--;
                }
            }
        }

        /// <summary>
        /// Copies into a new list, keeping only the text before the first comma of each entry; for
        /// example, a,b becomes a. An entry without a comma is kept whole.
        /// </summary>
        public override void SetContent(IList<string> content)
        {
            this.content = new List<string>();
            for (int i = 0; i < content.Count; i++)
            {
                // Syllables are comma separated
                string[] options = content[i].Split(',');
                this.content.Add(options[0]);
            }
        }

        public override bool IsTrialDifficultySupported()
        {
            return true;
        }

        public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
            base.EndAdaptation(log, result);
            // This is a fraction, not a percent: 19 correct out of 20 trials gives 0.95, which
            // passes the 0.9 check below.
            float correctPercentage = (float)log.GetCorrectTrialCount() / (float)log.trials.Count;

            float averTrialTime = log.GetTotalTrialSelectableTime() / log.trials.Count;

            // Find previous adaptation to compare speed? Or always compare to same adaptation
            float lastSpeed = 1000;
            var miniLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;
            GameLevels levels = GameLevels.Instance;
            // Walks the saved logs from the end of the list backwards. It skips this session's own
            // log and any log whose level cannot be found, then takes the average time of the
            // first log from a level with the same adaptation setting. If none matches, lastSpeed
            // stays 1000, so any average below 1000 counts as faster.
            for (int i = miniLogs.Count - 1; i >= 0; i--)
            {
                var logN = miniLogs[i];
                if (log == logN)
                {
                    continue;
                }

                GameLevel logNLevel = levels.GetLevel(logN.levelName, false);
                if (logNLevel == null)
                {
                    continue;
                }

                if (logNLevel.settings.adaptationSettings.adaptation == levelSettings.adaptationSettings.adaptation)
                {
                    lastSpeed = logN.GetTotalTrialSelectableTime() / logN.trials.Count;
                    break;
                }
            }

            // There are three outcomes. Faster than last gives GoodSpeed. More than 25% slower
            // gives MoreSpeed if over 90% correct, otherwise NoRush. Anything in between adds no
            // speed feedback. For example, last 2.0 and now 2.6: 2.6 > 2.5, and at 0.95 correct
            // MoreSpeed is added.
            if (averTrialTime < lastSpeed)
            {
                LevelFeedback goodSpeed = new LevelFeedback(LevelFeedback.LevelFeedbackID.GoodSpeed, 0);
                goodSpeed.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                goodSpeed.AddGenericGood();
                goodSpeed.AddText(Language.Get("feedback_goodSpeed"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "goodspeed"));
                baseTrialGame.AddLevelFeedback(goodSpeed);
            }
            else if (averTrialTime > lastSpeed * 1.25f)
            {
                if (correctPercentage > 0.9f)
                {
                    LevelFeedback moreSpeed = new LevelFeedback(LevelFeedback.LevelFeedbackID.MoreSpeed, 3);
                    moreSpeed.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                    moreSpeed.AddGenericGood();
                    moreSpeed.AddText(Language.Get("feedback_moreSpeed"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "morespeed"));
                    baseTrialGame.AddLevelFeedback(moreSpeed);
                }
                else
                {
                    LevelFeedback noRush = new LevelFeedback(LevelFeedback.LevelFeedbackID.NoRush, 2);
                    noRush.importance = LevelFeedback.LevelFeedbackImportance.Normal;
                    noRush.AddText(Language.Get("feedback_noRush"), ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "norush"));
                    baseTrialGame.AddLevelFeedback(noRush);
                }
            }
        }

    }
}
