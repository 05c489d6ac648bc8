using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.quizgame
{
    /// <summary>
    /// Item behaviour for the quiz game, whose items are UI buttons with an Image. Correct and
    /// wrong clicks run the base handling and then trigger an audience reaction. A wrong click
    /// tints the button with wrongColor when wrong-answer feedback is on. Disabled items leave the
    /// active list before the base disable runs.
    /// </summary>
    public class QuizGameItemBehaviour : BaseItemBehaviour
    {
        public AudienceReactions audience;

        public Color correctColor = Color.green;

        public Color wrongColor = Color.red;

        protected internal override void CorrectItemClicked(GameObject gameItem)
        {
            base.CorrectItemClicked(gameItem);
            // Plays an ooh when correct-trial feedback is on, and a gasp otherwise.
            audience.React(baseModule.trialBehaviour.feedback.HasCorrectTrialFeedback);
        }

        protected override IEnumerator EnableItemsAfterDelay(float delay)
        {
            // trialAnimPlaying stays set for the whole delayed enable, so code waiting on it holds
            // until the items are enabled again.
            baseModule.trialBehaviour.trialAnimPlaying = true;
            yield return StartCoroutine(base.EnableItemsAfterDelay(delay));
            baseModule.trialBehaviour.trialAnimPlaying = false;
        }

        protected internal override void WrongItemClicked(GameObject gameItem)
        {
            if (baseModule.trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                var button = gameItem.GetComponent<Image>();
                button.color = wrongColor;
            }
            base.WrongItemClicked(gameItem);
            audience.React(baseModule.trialBehaviour.feedback.HasWrongTrialFeedback);
        }
        protected override void MarkSelectedItem(BaseTrialObject trialObject)
        {
            if (trialObject != null && trialObject.Item != null)
            {
                var button = trialObject.GetComponent<Image>();
                // Shows correctColor for a target item and wrongColor otherwise. A null object or
                // item leaves the colour unchanged.
                button.color = trialObject.Item.isTarget ? correctColor : wrongColor;
            }
        }

        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
        {
            // Removing the object first means the base disable, and anything after it, no longer
            // finds it among activeTrialObjects.
            baseModule.trialItemFactory.activeTrialObjects.Remove(itemObject);
            base.DisableTrialItem(itemObject, fadeTime, delay);
        }
    }
}
