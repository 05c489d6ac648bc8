/*
 * Runs a memory-span task in which each trial shows all items and plays the sounds of a random
 * subset as a spoken sequence, between two beeps. Each picked item is marked with the position it
 * must be chosen in, reversed when backwards is set. The subset grows by one every second trial,
 * for at most ten trials. TrialFinished counts errors in windows of two non-practice trials and
 * ends the level early when a window's errors reach the limit. IsLevelPassed then requires more
 * than half of played trials to be correct on the first try.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.ingame;
using QuateVia.sound;

namespace QuateVia.adaptation
{
    public class MemorySpanTaskAdaptation : AdaptationBase
    {
        #region Parameters used from level_settings.xml
        public enum AdaptationParams {
            [Template(typeof(bool))]
            backwards,
            [Template(typeof(bool))]
            fixedOrderItems,
            [Template(typeof(int))]
            maxWrongAnswers
        }
        #endregion Parameters used from level_settings.xml

        private bool backwards = true;
        private bool fixedOrderItems = true;
        private int maxWrongAnswersLimit = 2;

        // Item pool
        private IList<TrialItem> allItems;

        // Constants
        private const int maxTrials = 10;

        // Counters
        private int trialsLeft;
        /// <summary>
        /// twoCounter counts non-practice trials in the current window of two, and errorCounter
        /// counts the errors in that window; both reset when the window fills.
        /// </summary>
        private int twoCounter;
        private int errorCounter;

        // Audio data
        private RandomSound instructionsEndedAudioClip;

        /// <summary>
        /// passedTrialCounter and playedTrialCounter count only non-canceled, non-practice trials
        /// and feed IsLevelPassed.
        /// </summary>
        private int passedTrialCounter;
        private int playedTrialCounter;

        /// <summary>
        /// The fixed seed set in SetupAdaptation makes the picks and shuffles repeat in the same
        /// order for the same content.
        /// </summary>
        private System.Random rand;

        public MemorySpanTaskAdaptation()
        {
        }

        public override void SetupAdaptation()
        {
            passedTrialCounter = 0;
            playedTrialCounter = 0;

            errorCounter = 0;
            twoCounter = 0;
            trialsLeft = maxTrials;
            // The same beep opens and closes each trial's instruction sequence.
            instructionsEndedAudioClip = TrialItem.FindItemSound("piip.ogg", "sound/effects/");

            backwards = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.backwards, backwards);
            fixedOrderItems = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrderItems, fixedOrderItems);
            maxWrongAnswersLimit = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.maxWrongAnswers, maxWrongAnswersLimit);

            // The generator is re-seeded on each setup, so every run starts the same random
            // sequence again.
            rand = new System.Random(100);
        }

        public override Trial GetNextTrialInternal()
        {
            if (allItems.Count == 0)
                return null;

            if (trialsLeft <= 0)
                return null;

            Trial t = new Trial();
            t.AddSoundInstruction(instructionsEndedAudioClip);

            List<TrialItemWithOrder> itempool = new List<TrialItemWithOrder>(allItems.Count);

            // Walks allItems from last to first, so with fixedOrderItems the items are shown in
            // reverse content order.
            for (int i = allItems.Count - 1; i >= 0; i--)
            {
                var item = new TrialItemWithOrder(allItems[i]);
                if (!string.IsNullOrEmpty(item.Image))
                {
                    item.itemType = ItemType.TEXT;
                }
                // An order of -1 marks an item that is not part of the sequence the player must
                // reproduce.
                item.correctOrder = -1;
                itempool.Add( item );
                t.AddItem( item );
            }

            // Determine number of objects to show in this trial
            //2 objects in 1 trial + 1 more object every second trial. First trial starts with 2 objects. (2, 2, 3, 3, 4, 4, 5, 5, 6, 6)
            int numObjects = 2 + ((maxTrials - trialsLeft) / 2);

            for (int i = 0; i < numObjects; i++)
            {
                // Stops early once every item has been picked.
                if ( itempool.Count <= 0 )
                    break;

                int obj = rand.Next( itempool.Count );
                var item = itempool[obj];
                itempool.RemoveAt( obj );

                // With 3 objects and backwards set, the picks get orders 2, 1 and 0. Their sounds
                // play in pick order, so the player answers in reverse.
                item.correctOrder = backwards ? (numObjects - i -1) : i;
                // Sounds are queued in pick order, so the spoken sequence follows i.
                t.AddSoundInstruction(item.ItemSounds);
            }

            // Randomize objects
            if (!fixedOrderItems)
                CollectionExtensions.Shuffle<TrialItem>(t.Items, rand);

            //Add an instruction to be played in the end
            t.AddSoundInstruction(instructionsEndedAudioClip);


            trialsLeft--;

            return t;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // Canceled trials leave every counter unchanged.
            if (trialResult == TrialResult.Canceled)
                return;

            if (!activeTrial.practiceTrial)
            {
                playedTrialCounter++;
                if (trialResult != TrialResult.CorrectOnFirst)
                {
                    errorCounter++;
                    // With the default limit of 2, two errors inside one window of two trials end
                    // the level by setting trialsLeft to 0.
                    if (errorCounter == maxWrongAnswersLimit)
                    {
                        trialsLeft = 0;
                    }
                }
                else
                {
                    passedTrialCounter++;
                }

                twoCounter++;
                // Closing the window clears its error count, so errors from earlier windows never
                // add up toward the limit.
                if (twoCounter == 2)
                {
                    twoCounter = 0;
                    errorCounter = 0;
                }
            }
        }

        public override void SetContent(IList<string> content)
        {
            this.allItems = ParseItemList(content);
            foreach (var it in allItems)
            {
                // Every item's sound is set up here, because any item may be picked into a
                // sequence.
                it.InitItemSound(true);
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }


        public override bool IsLevelPassed()
        {
            // For example, 3 passed out of 5 played gives 3 > 2.5, so the level passes. With no
            // played trials the result is 0 > 0, so it fails.
            return (passedTrialCounter > 0.5f * playedTrialCounter);
        }
    }
}
