/*
 * Pauses trial items by hiding a serialized CanvasGroup, saving its alpha, interactable and
 * raycast settings on hide and writing them back on show; a null items holder makes both calls do
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class CanvasGroupPauseDisabler : BaseItemPauseDisabler
{
    [SerializeField] private CanvasGroup canvasGroup;

    private float alphaBeforePause;
    private bool interactable;
    private bool blockRaycasts;

    public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible)
    {
        if ( itemsHolder != null )
        {
            if ( !visible )
            {
                // The saved values come from the last hide; a show with no earlier hide writes the
                // field defaults: alpha 0, not interactable, no raycast blocking.
                alphaBeforePause = canvasGroup.alpha;
                interactable = canvasGroup.interactable;
                blockRaycasts = canvasGroup.blocksRaycasts;
                // On hide, alpha, interactable and raycast blocking are all turned off until show
                // restores the saved values.
                canvasGroup.alpha = 0.0f;
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
            else
            {
                canvasGroup.alpha = alphaBeforePause;
                canvasGroup.interactable = interactable;
                canvasGroup.blocksRaycasts = blockRaycasts;
            }
        }
    }
}
