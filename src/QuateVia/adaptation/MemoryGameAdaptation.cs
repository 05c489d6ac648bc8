/*
 * Builds memory-game trials whose pair count rises by one each trial, from a configured first
 * count to a last count; each pair is an image card and a text card made from one pooled item.
 * SetContent fills the pool, and SetupAdaptation reads and clamps the pair range and sets the
 * trial budget. GetNextTrialInternal draws items with no repeats inside a trial, and TrialFinished
 * raises the pair count after every result. SetupAdaptation has to run before trials are
 * requested, because it sets currentPairs and trialsLeft.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.ingame;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.adaptation
{
    public class MemoryGameAdaptation : AdaptationBase
    {
        #region Parameters used from level_settings.xml
        /// <summary>
        /// These are the keys SetupAdaptation reads from the level's adaptation settings, each
        /// marked with the type of the field it overrides.
        /// </summary>
        public enum AdaptationParams {
            [Template(typeof(int))]
            firstTrialPairs,
            [Template(typeof(int))]
            lastTrialPairs,
            [Template(typeof(bool))]
            textCardHasSound,
            [Template(typeof(bool))]
            imageCardHasSound
        }
        #endregion Parameters used from level_settings.xml
        
        /// <summary>
        /// These defaults stay in force when the settings give no value for a key; the image card
        /// is silent unless configured otherwise.
        /// </summary>
        private int firstTrialPairs = 2;
        private int lastTrialPairs = 5;
        private bool textCardHasSound = true;
        private bool imageCardHasSound;

        /// <summary>
        /// This is the number of pairs in the next trial. It starts at firstTrialPairs and is
        /// raised by TrialFinished.
        /// </summary>
        private int currentPairs;
        private int trialsLeft;
        private List<TrialItem> itemPool;

        public MemoryGameAdaptation() { }


        public override Trial GetNextTrialInternal()
        {
            // Returns null when there is no pool, the pool is empty, or every trial in the budget
            // has been used.
            if (itemPool == null || itemPool.Count <= 0 || trialsLeft <= 0)
            {
                return null;
            }

            var t = new Trial();
            t.IsMultipleChoice = true;

            // The copy loses each drawn item, so no item appears twice in one trial, while
            // itemPool stays whole for later trials.
            var pool = new List<TrialItem>(itemPool);
            // Stops early once the copy is empty, since Random.Range(0, 0) on an empty
            // copy gives an index that fails.
            for (var i = 0; i < currentPairs && pool.Count > 0; i++)
            {
                var index = UnityEngine.Random.Range(0,pool.Count);
                var baseItem = pool[index];
                pool.RemoveAt(index);

                //Make Image card
                var imageItem = new TrialItem(baseItem.name, null, baseItem.Image);
               //Make Text card
                var textItem = new TrialItem("txt_"+baseItem.name, baseItem.RichText, null);

                // The card sound is the item's preset sound name when it has one, otherwise the
                // item name.
                var name = !string.IsNullOrEmpty(baseItem.presetSoundName) ? baseItem.presetSoundName : baseItem.name;
                if (textCardHasSound)
                {
                    textItem.presetSoundName = name;
                    textItem.InitItemSound();
                }
                if (imageCardHasSound)
                {
                    imageItem.presetSoundName = name;
                    imageItem.InitItemSound();
                }

                // Only the image card looks up its picture, in the level's image folder.
                imageItem.FindImage(level.settings.trialSettings.imageFolder);

                t.AddItem(imageItem);
                t.AddItem(textItem);
            }
            // Cards are added image-then-text per pair, so shuffling is what separates the two
            // halves of each pair.
            CollectionExtensions.Shuffle(t.Items);

            trialsLeft--;

            return t;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }

        public override void SetContent(IList<string> content)
        {
            // The as-cast gives null when ParseItemList returns another list type, and
            // GetNextTrialInternal then returns null.
            this.itemPool = ParseItemList(content) as List<TrialItem>;
        }

        public override void SetupAdaptation()
        {
            firstTrialPairs = level.adaptationSettings.GetAdaptationParam(AdaptationParams.firstTrialPairs, firstTrialPairs);
            lastTrialPairs = level.adaptationSettings.GetAdaptationParam(AdaptationParams.lastTrialPairs, lastTrialPairs);
            textCardHasSound = level.adaptationSettings.GetAdaptationParam(AdaptationParams.textCardHasSound, textCardHasSound);
            imageCardHasSound = level.adaptationSettings.GetAdaptationParam(AdaptationParams.imageCardHasSound, imageCardHasSound);
            
            // Both ends are kept within 2 to 5. For example, settings of 7 and 1 clamp to 5 and 2,
            // and the swap below turns them into 2 and 5.
            firstTrialPairs = Mathf.Clamp(firstTrialPairs, 2, 5);
            lastTrialPairs = Mathf.Clamp(lastTrialPairs, 2, 5);
            //Flip them if they are wrong order.
            if (firstTrialPairs > lastTrialPairs)
            {
                var flip = firstTrialPairs;
                firstTrialPairs = lastTrialPairs;
                lastTrialPairs = flip;
            }
            currentPairs = firstTrialPairs;
            // One trial per pair count in the range. A range of 2 to 5 gives 4 trials, with 2, 3,
            // 4 and 5 pairs.
            trialsLeft = (lastTrialPairs - firstTrialPairs) +1;

        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // The count rises whatever the result, so the pair counts follow the fixed sequence
            // and do not depend on performance.
            currentPairs++;
        }
    }
}
