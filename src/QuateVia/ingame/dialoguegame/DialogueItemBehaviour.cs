/*
 * Tints a clicked answer's background with correctColor or wrongColor, but only when the trial
 * feedback for that outcome is enabled. It then passes the click on to the base handling.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.dialoguegame
{
    public class DialogueItemBehaviour : BaseItemBehaviour
    {
        [Header("DialogueItemBehaviour")]
        [SerializeField] private Color correctColor = Color.green;
        [SerializeField] private Color wrongColor = Color.red;

        internal protected override void CorrectItemClicked(GameObject gameItem)
        {
            if (baseModule.trialBehaviour.feedback.HasCorrectTrialFeedback)
            {
                // The clicked object must carry a UITrialObject with an itemBackground for the
                // tint to be applied.
                UITrialObject trialObject = gameItem.GetComponent<UITrialObject>();
                Image itemBg = trialObject.itemBackground;
                itemBg.color = correctColor;
            }
            
            base.CorrectItemClicked(gameItem);
        }

        internal protected override void WrongItemClicked(GameObject gameItem)
        {
            if (baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                UITrialObject trialObject = gameItem.GetComponent<UITrialObject>();
                Image itemBg = trialObject.itemBackground;
                itemBg.color = wrongColor;
            }

            base.WrongItemClicked(gameItem);
        }
    }
}
