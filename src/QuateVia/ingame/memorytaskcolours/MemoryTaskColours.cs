/*
 * Runs a colour memory task in which items are clicked in some order and the trial is submitted by
 * clicking a flower button. GenerateTrial clears the recorded order and lays the items out, and
 * the item behaviour appends each clicked item's logging name. The flower handler fades all items,
 * settles the trial result, reports the order joined with "|" and ends the trial.
 */
using System.Collections.Generic;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
    public class MemoryTaskColours : BaseTrialGame
    {
        public GameObject flowerButton;

        private List<string> SelectionOrder
        {
            get
            {
                // Casts and caches the item behaviour on first use; yields null while none is
                // assigned.
                if (_itemBehaviour == null)
                {
                    _itemBehaviour = (MemoryTaskItemBehaviour)itemBehaviour;
                }

                if (_itemBehaviour == null) return null;

                return ((MemoryTaskItemBehaviour)_itemBehaviour).SelectionOrder;
            }
        }

        public override GameLevel GetLevelForTesting()
        {
            var level = new GameLevel("MemoryTaskColours");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            level.settings.adaptationSettings.trialCount = 3;

            return level;
        }

        protected override void Start()
        {
            base.Start();

            flowerButton.AddEventListener<MouseClickedEvent>(HandleFlowerClicked);
            UseTemplateBackground();

            PlayLevelInstructionsAndStartTrial(1f);
        }

        private void HandleFlowerClicked(MouseClickedEvent e)
        {
            var mtBehaviour = trialBehaviour as MemoryTaskTrialBehaviour;
            // Clicks are ignored with no active trial, after the level has ended or while an
            // instruction is playing.
            if (activeTrial != null && !levelEnded && !mtBehaviour.IsPlayingInstruction)
            {
                if(levelSounds.itemClickedSound != null)
                    SoundEngine.Instance.Play(levelSounds.itemClickedSound, 1f, 1f);

                for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++)
                {
                    FadeAndResetTrialItem(trialItemFactory.activeTrialObjects[i].gameObject, false);
                }
                // A first-try correct result is downgraded to Wrong if the behaviour still reports
                // a target item left over; a trial never decided becomes Wrong and counts as a
                // mistake.
                if (trialResult == TrialResult.CorrectOnFirst)
                {
                    var trialObject = trialBehaviour.GetTargetAnswerObject(true);
                    if (trialObject != null && trialObject.Item.isTarget)
                    {
                        trialResult = TrialResult.Wrong;
                    }
                }
                else if (trialResult == TrialResult.Undetermined)
                {
                    trialResult = TrialResult.Wrong;

                    RecordItemMistake();
                }
                // e.g. clicks on items logged as a then b report "a|b".
                itemBehaviour.itemEvents.InvokeTrialSelectedEvent(string.Join("|", SelectionOrder.ToArray()), trialResult == TrialResult.CorrectOnFirst);

                trialBehaviour.SetTrialItemsClickable(false);

                trialBehaviour.EndTrial();
            }
        }

        protected override void RecordItemMistake()
        {
            // Mistakes are only recorded for trials with a first target.
            if (activeTrial.firstTarget != null)
            {
                base.RecordItemMistake();
            }
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            SelectionOrder.Clear();

            var factory = trialItemFactory as SpriteItemFactory;
            factory.GenerateLineTrial(activeTrial, activeTrial.Items.Count, itemBehaviour.ItemClicked);

            return activeTrial.Items;

        }
    }
}
