using UnityEngine;

namespace QuateVia.ingame.flashingwords
{
    /// <summary>
    /// Actually, this is just a one trial wonder, since a new instance of behaviour will be created each trial anyway
    /// </summary>
    public class FlashingWordsItemBehaviour : BaseItemBehaviour
    {
        protected internal override void DisableTrialItem(
            BaseTrialObject itemObject,
            float fadeTime = 0.6f,
            float delay = 0)
        {
            // Only clicking is disabled and the state changed; the item is not faded, whatever
            // fadeTime and delay are passed in.
            SetCanClickItem(itemObject, false);
            itemObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
        }

        protected internal override void WrongItemClicked(GameObject clickedObject)
        {
            //bypass the feedback in UITrialObject because we already have the feedback 
            baseModule.WrongClicked(clickedObject);
            BaseTrialObject trialObject = clickedObject.GetComponent<BaseTrialObject>();
            //disable to prevent multiple trialended feedback sequences starting
            baseModule.trialBehaviour.SetTrialItemsClickable(false);
            DisableTrialItem(trialObject);

            //go directly to end the trial
            baseModule.trialBehaviour.EndTrial();
        }
    }
}
