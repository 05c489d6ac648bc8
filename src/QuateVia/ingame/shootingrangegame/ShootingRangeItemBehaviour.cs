/*
 * Handles clicks in the shooting range. The clicked trial object is exposed through
 * LastClickedTrialObject only while the base handler runs. Afterwards, the level animation flag is
 * set once the round should stop taking clicks, and each selected item is disabled.
 */
using QuateVia.game;
using UnityEngine;

namespace QuateVia.ingame.shootingrangegame
{
    public class ShootingRangeItemBehaviour : BaseItemBehaviour
    {
        private ShootingRangeGame module {
            get { return baseModule as ShootingRangeGame; }
        }

        public BaseTrialObject LastClickedTrialObject
        {
            get; private set;
        }

        internal override void ItemClicked(BaseEvent e)
        {
            LastClickedTrialObject = e.sender.GetComponent<BaseTrialObject>();
            // The target flag is read before the base call, because the property is cleared right
            // after it.
            bool isTargetWord = LastClickedTrialObject.Item.isTarget;

            base.ItemClicked(e);
            LastClickedTrialObject = null;

            // Since && binds tighter than ||, the last clause stops input only for a wrong pick
            // made while feedback forbids clicking after a wrong answer.
            if (!baseModule.itemBehaviour.HasMoreCorrectAnswers() || 
                baseModule.trialItemFactory.activeTrialObjects.Count == 0 || 
                !baseModule.trialBehaviour.feedback.AllowClickingAfterWrong && !isTargetWord)
            {
                baseModule.levelAnimPlaying = true;
            }
        }

        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            base.MarkSelectedItem(trialObject);
            DisableTrialItem(trialObject, 0.6f, 0);
        }
    }
}
