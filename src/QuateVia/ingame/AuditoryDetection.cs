/*
 * A two-item auditory trial game. Each trial fills item1 and item2 with the trial's two items in
 * order, and the trial behaviour plays their sounds before they can be clicked. Start routes mouse
 * clicks on both items to the item behaviour's ItemClicked and starts the level instructions and
 * the first trial. After an answer, HideTrialItemsAfterDelay fades out the items and, when asked,
 * keeps the target item visible a while longer. ReplayStimuli lets the player hear the pair again,
 * up to the level's allowedSoundReplays, through the trial behaviour's PlayTrial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame
{
    public class AuditoryDetection : BaseTrialGame
    {

        [Header("AuditoryDetection")]
        public AuditoryDetectionTrialObject item1;
        public AuditoryDetectionTrialObject item2;


        /// <summary>
        /// Level of this class for testing purposes (from Game -> Init Testing). Apply test settings in it.
        /// </summary>
        public override QuateVia.levels.GameLevel GetLevelForTesting()
        {
            // The test level takes its sounds from the general default sound folder and uses the
            // shared feedback test settings.
            QuateVia.levels.GameLevel level = new QuateVia.levels.GameLevel("AuditoryDetectionTest");
            level.settings.trialSettings.soundFolder = QuateVia.game.GameSettings.generalSettings.defaultSoundFolder;
            ApplyFeedbackTestSettings(level);

            return level;
        }


        protected override void Start()
        {
            base.Start();

            UseTemplateBackground();

            // Listen to button clicks
            item1.gameObject.AddEventListener<QuateVia.game.MouseClickedEvent>(itemBehaviour.ItemClicked);
            item2.gameObject.AddEventListener<QuateVia.game.MouseClickedEvent>(itemBehaviour.ItemClicked);

            PlayLevelInstructionsAndStartTrial(1);
        }



        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect, float delay)
        {
            float removeTime = delay;
            // The hold time doubles unless the answer was correct on the first try; for example a
            // delay of 1.5 s becomes 3 s after a wrong first answer.
            if (trialResult != TrialResult.CorrectOnFirst)
            {
                removeTime *= 2;
            }

            BaseTrialObject[] trialObjects = { item1, item2 };

            // Items that are inactive or of type POSTVIEW are left untouched. Every other item is
            // made unclickable at once.
            for (int i = trialObjects.Length - 1; i >= 0; i--)
            {
                GameObject itemObject = trialObjects[i].gameObject;
                if (!itemObject.activeSelf)
                {
                    continue;
                }

                if (trialObjects[i].Item != null && trialObjects[i].Item.itemType == QuateVia.adaptation.ItemType.POSTVIEW)
                {
                    continue;
                }

                itemObject.SetClickable(false);

                // When showCorrect is set, the target item stays until removeTime and is then
                // reset, while every other item starts fading immediately.
                if (showCorrect && trialObjects[i].Item.isTarget)
                {
                    ResetTrialItemAfterDelay(itemObject, removeTime);
                }
                else
                {
                    FadeAndResetTrialItem(itemObject, false);
                }
            }

            // The coroutine returns only after the full hold time, whatever happened to each item.
            yield return new WaitForSeconds(removeTime);
        }

        internal protected override void ReplayStimuliInternal()
        {
            if (this.activeTrial == null) { return; }

            AuditoryDetectionTrialBehaviour behaviour = this.trialBehaviour as AuditoryDetectionTrialBehaviour;
            StartCoroutine(behaviour.PlayTrial());
        }

        internal protected override void ReplayStimuli()
        {
            // A replay starts only during an active trial with nothing queued on the trial sound
            // engine. The count is checked before it is raised, so with allowedSoundReplays = 2
            // the replays at counts 0 and 1 run and the third request is ignored.
            if (activeTrial != null && !trialSoundEngine.HasQueuedSounds())
            {
                if (replayedStimuliWithRightButtonCount >= adaptation.levelSettings.trialSettings.allowedSoundReplays)
                {
                    return;
                }

                ReplayStimuliInternal();
                replayedStimuliWithRightButtonCount++;
            }
        }

        internal protected override List<QuateVia.adaptation.TrialItem> GenerateTrial()
        {
            BaseTrialObject[] trialObjects = { item1, item2 };

            // Each trial must hold exactly two items; any other count throws.
            if (activeTrial.Items.Count != trialObjects.Length)
            {
                throw new System.Exception("AuditoryDetection.GenerateTrial function expects only " + trialObjects.Length + " items per trial.");
            }

            for (int i = 0; i < trialObjects.Length; i++)
            {
                BaseTrialObject targetTrialItem = trialObjects[i];
                // Each object is reset before it receives its new item. Items[0] goes to item1 and
                // Items[1] to item2, and each is then set ACTIVE and reparented through the trial
                // item factory.
                targetTrialItem.ResetTrialObject();
                targetTrialItem.Item = activeTrial.Items[i];
                targetTrialItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
                trialItemFactory.SetTrialItemParent(targetTrialItem.transform, true);
            }

            return activeTrial.Items;
        }
    }
}
