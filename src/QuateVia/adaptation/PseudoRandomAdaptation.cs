/*
 * Runs single-target trials whose number of options adapts to the player. SetContent puts every
 * parsed item into the distractor pool and clones each non-distractor item itemOccurs times into
 * trialItems. GetNextTrialInternal uses up one target per trial, so GetTrialsLeft is the size of
 * that pool. Each trial shows the target plus currentNumberOfItems - 1 other items, with every
 * item repeated itemMultiplier times. TrialFinished changes that option count after non-practice
 * answers, and CheckLimits clamps it before the next trial. A canceled trial, or a wrong one when
 * redoWrongAnswers is set, brings the same target back, and PlayerSelectedAnswer gives answers
 * during that redo zero reliability.
 */
using System.Collections.Generic;
using System;
using QuateVia.Analysis;
using UnityEngine;

namespace QuateVia.adaptation
{
    public class PseudoRandomAdaptation : AdaptationBase
    {
        /// <summary>
        /// Keys read in SetupAdaptation; most default to the matching field's current value, while
        /// startItemCount defaults to numberOfItems.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(bool))] fixedOrder,           // false || fixed_order
            [Template(typeof(bool))] redoWrongAnswers,     // false
            [Template(typeof(int))] startItemCount,       // minimum || start_item_count
            [Template(typeof(int))] redoingDoesntReduceCount, // true || redoing_doesnt_reduce_count, -red_100_cent, @use_hundred_cent
            [Template(typeof(int))] itemOccurs,           // 1 || repeat_each_item, repeat, word_repeat, content_words_repeat, pseudoword_repeat, item_repeat, points_per_zalnenor_visible, distributed_words_repeat_correct, figure_repeats, word.item_multi, 
            [Template(typeof(int))] increaseItemsNeededCount,    // true || @add_a_row_after_two_correct_answers, add_any_new_word_after_two_correct, add_row_after_two_correct_answers
        }
        
        /// <summary>
        /// Maximum number of items that will be shown at the same time.
        /// </summary>
        private int maxNumberOfItems;
        /// <summary>
        /// Minimum and maximum come from the level settings, and CheckLimits lowers both to the
        /// content size when it is smaller.
        /// </summary>
        private int minNumberOfItems;
        /// <summary>
        /// Options shown per trial, target included.
        /// </summary>
        private int currentNumberOfItems;

        /// <summary>
        /// Count of all parsed items, distractors included; CheckLimits uses it as the upper bound
        /// for the option count.
        /// </summary>
        int numberOfItems = 0;
        protected internal int numberOfTrials;

        private bool fixedOrder;
        private bool redoWrongAnswers;

        /// <summary>
        /// Targets still to be shown, one entry per occurrence.
        /// </summary>
        protected internal IList<TrialItem> trialItems = new List<TrialItem>();
        /// <summary>
        /// Every parsed item, targets included; wrong options are drawn from here, skipping items
        /// with the current target's name.
        /// </summary>
        protected internal IList<TrialItem> distractors = new List<TrialItem>();
        
        protected internal int itemOccurs = 1;
        private bool redoingDoesntReduceCount = true;

        /// <summary>
        /// Clone of the last shown target, used to find the same target again for a redo.
        /// </summary>
        private TrialItem previousTarget;
        private int startItemCount;
        /// <summary>
        /// First-try correct non-practice answers since the option count last changed.
        /// </summary>
        private int increaseItemsCounter;

        private int increaseItemsNeededCount = 2;
        
        /// <summary>
        /// Set by TrialFinished and read by the next GetNextTrialInternal and by
        /// PlayerSelectedAnswer during the redo trial.
        /// </summary>
        protected bool needRedoPreviousTarget = false;

        public override Trial GetNextTrialInternal()
        {
            if (trialItems.Count == 0)
            {
                return null;
            }
            
            Trial t = new Trial();

            CheckLimits();

            t.IsMultipleChoice = itemMultiplier > 1;

            TrialItem target = null;
            // With redoingDoesntReduceCount, a fresh copy of the previous target is added first,
            // so the redo uses it up instead of one of the target's remaining occurrences. Without
            // it, the redo takes a remaining entry with the same name, or a random target when
            // none is left.
            if (needRedoPreviousTarget)
            {
                if (redoingDoesntReduceCount)
                {
                    trialItems.Add(previousTarget.Clone());
                }
                foreach (TrialItem trialItem in trialItems)
                {
                    if (trialItem.name.Equals(previousTarget.name))
                    {
                        target = trialItem;
                        break;
                    }
                }
            }
            
            if (target == null)
            {
                int index = 0;
                // Fixed order always takes the first remaining item.
                if (!fixedOrder) index = UnityEngine.Random.Range(0, trialItems.Count);
                target = trialItems[index];
            }

            // The chosen entry leaves the pool, so each trial uses up one occurrence.
            trialItems.Remove(target);
            target.InitItemSound(true);
            previousTarget = target.Clone();
            previousTarget.isTarget = true;
            previousTarget.canClick = true;

            t.AddItem(previousTarget);
            // With itemMultiplier 2, the target appears twice, and each wrong option below is also
            // added twice.
            for (int i = 1; i < itemMultiplier; i++)
            {
                t.AddItem(previousTarget.Clone());
            }
                        
            // Add distractors / non-targets
            IList<TrialItem> tempList = new List<TrialItem>(4);
            foreach (TrialItem s in distractors)
            {
                // Items sharing the target's name are skipped, so that name appears only on target
                // copies.
                if (s.name.Equals(target.name)) continue;
                tempList.Add(s.Clone());
            }

            // Picks currentNumberOfItems - 1 distinct options without replacement and stops early
            // when the pool runs out. Example: 4 options with itemMultiplier 2 give 2 target
            // copies plus 3 × 2 option copies, 8 items.
            for (int i = 0; i < currentNumberOfItems - 1; i++)
            {
                if (tempList.Count == 0) break;
                
                int randomIndex = UnityEngine.Random.Range(0, tempList.Count);
                TrialItem nonTarget = tempList[randomIndex];
                nonTarget.isTarget = false;
                nonTarget.canClick = true;
                t.AddItem(nonTarget.Clone());
                
                if (itemMultiplier > 1)
                {
                    for (int j = 1; j < itemMultiplier; j++)
                    {
                        t.AddItem(nonTarget.Clone());
                    }
                }
                tempList.RemoveAt(randomIndex);
            }

            t.Items.Shuffle();
            
            return t;
        }

        public override void SetContent(IList<string> content)
        {
            // Both pools are rebuilt, so a later call replaces earlier content, and null content
            // leaves them empty.
            trialItems.Clear();
            distractors.Clear();
            
            if (content != null)
            {
                IList<TrialItem> parsed = ParseItemList(content);
                numberOfItems = parsed.Count;
                    
                foreach (TrialItem item in parsed)
                {
                    distractors.Add(item);
                    // Distractor-type items serve only as options and never become targets.
                    if (item.itemType == ItemType.DISTRACTOR) continue;
                    
                    for (int i = 0; i < itemOccurs; i++)
                    {
                        trialItems.Add(item.Clone());
                    }
                }

                numberOfTrials = trialItems.Count;
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialItems.Count;
        }
        
        /// <summary>
        /// The first trial uses startItemCount unchanged. Later trials cap both limits at the
        /// content size and clamp the current count between them: with 5 items, min 2 and max 8,
        /// max becomes 5 and a count of 6 drops to 5.
        /// </summary>
        private void CheckLimits()
        {
            if (trialsShown == 0)
            {
                currentNumberOfItems = startItemCount;
                return;
            }
            if (numberOfItems < minNumberOfItems)
            {
                minNumberOfItems = numberOfItems;
            }

            if (maxNumberOfItems > numberOfItems)
            {
                maxNumberOfItems = numberOfItems;
            }

            if (currentNumberOfItems > maxNumberOfItems)
            {
                currentNumberOfItems = maxNumberOfItems;
            }

            if (currentNumberOfItems < minNumberOfItems)
            {
                currentNumberOfItems = minNumberOfItems;
            }
        }

        public override void SetupAdaptation()
        {
            minNumberOfItems = levelSettings.adaptationSettings.minItems;
            maxNumberOfItems = levelSettings.adaptationSettings.maxItems;
            startItemCount = minNumberOfItems;
            
            itemOccurs = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.itemOccurs, itemOccurs);
            fixedOrder = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.fixedOrder, fixedOrder);
            redoWrongAnswers = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.redoWrongAnswers, redoWrongAnswers);
            redoingDoesntReduceCount = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.redoingDoesntReduceCount, redoingDoesntReduceCount);
            // numberOfItems is known only after SetContent, so if setup runs first the default is
            // 0 and the clamp below raises it to the minimum. With min 2 and max 6, a setting of
            // 10 becomes 6.
            startItemCount = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.startItemCount, numberOfItems);
            startItemCount = Math.Max(Math.Min(startItemCount, maxNumberOfItems), minNumberOfItems);
            increaseItemsNeededCount = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.increaseItemsNeededCount, increaseItemsNeededCount);

            // Number of copies of each item, target and options alike, that every trial holds.
            itemMultiplier = levelSettings.adaptationSettings.itemCountMultiplier;
        }

        public override void TrialFinished(ingame.TrialResult trialResult, int answerClickedTimes)
        {
            // A cancel redoes the target without touching the option count.
            if (trialResult == ingame.TrialResult.Canceled)
            {
                needRedoPreviousTarget = true;
                return;
            }
            
            // Every finished trial other than a skip is expected to have passed through
            // PlayerSelectedAnswer, which sets this flag.
            if (trialResult != ingame.TrialResult.Skipped && trialResult != ingame.TrialResult.Canceled && !selectionLogicIsWorking)
            {
                Debug.LogError("PlayerSelectedAnswer must be called at least once before trialFinished.");
            }

            needRedoPreviousTarget = false;
            // Skipped also counts as not correct here, so it is redone as well when
            // redoWrongAnswers is set.
            if (redoWrongAnswers && trialResult != ingame.TrialResult.CorrectOnFirst)
            {                
                needRedoPreviousTarget = true;
            }
            
            // With increaseItemsNeededCount 2, two first-try correct answers in a row add one
            // option, and any other result removes one and restarts the count. The bounds are
            // applied by CheckLimits before the next trial.
            if (activeTrial != null && !activeTrial.practiceTrial)
            {
                if (trialResult == ingame.TrialResult.CorrectOnFirst)
                {
                    increaseItemsCounter++;
                    if (increaseItemsCounter >= increaseItemsNeededCount)
                    {
                        increaseItemsCounter = 0;
                        currentNumberOfItems++;
                    }
                }
                else
                {
                    increaseItemsCounter = 0;
                    currentNumberOfItems--;
                }
            }
        }

        public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier,
            List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
        {
            // Answers during a redo trial start with zero reliability before AdjustReliability
            // runs.
            if (needRedoPreviousTarget)
            {
                reliabilityMultiplier = 0;
            }

            AdjustReliability(ref reliabilityMultiplier, reactionTime);
            
            // TrialFinished checks this flag to log a trial that finished without a reported
            // answer.
            selectionLogicIsWorking = true;
            base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);
            
            // One change value is computed per answer. It is applied to every visible correct item
            // and, on a wrong answer, also to the chosen item.
            float deltaKnowledge = CalculateKnowledgeChange(correct, reliabilityMultiplier,
                correctAnswersVisible.Count, wrongAnswersVisible.Count);
            for (int i = 0; i < correctAnswersVisible.Count; i++)
            {
                PlayerKnowledge.ChangeKnowledge(correctAnswersVisible[i], deltaKnowledge);
            }

            if (!correct)
            {
                PlayerKnowledge.ChangeKnowledge(selectedItem, deltaKnowledge);
            }
            

            if (levelSettings.analysisSettings.contentType == ContentType.Letters
                && correctAnswersVisible.Count == 1 && distractors.Count > 0) // this is a non-visual level
            {
                LetterKnowledge.addItemKnowledge(correctAnswersVisible[0], selectedItem, wrongAnswersVisible);
            }
        }
    }
}
