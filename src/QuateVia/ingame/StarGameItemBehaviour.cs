/*
 * Marks the trial animation as playing for the whole of the inherited delayed item enabling, and
 * detaches a trial item from its parent through the item factory before the inherited disable
 * runs.
 */
namespace QuateVia.ingame
{
    using System.Collections;
    using UnityEngine;


    public class StarGameItemBehaviour : BaseItemBehaviour
    {
        protected override IEnumerator EnableItemsAfterDelay(float delay)
        {
            baseModule.trialBehaviour.trialAnimPlaying = true;
            yield return StartCoroutine(base.EnableItemsAfterDelay(delay));
            baseModule.trialBehaviour.trialAnimPlaying = false;
        }


        protected internal override void DisableTrialItem(BaseTrialObject itemObject, float fadeTime, float delay)
        {
            baseModule.trialItemFactory.SetTrialItemParent(itemObject.transform, false, true);
            base.DisableTrialItem(itemObject, fadeTime, delay);
        }
    }
}
