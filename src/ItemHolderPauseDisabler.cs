/*
 * Pauses trial items by deactivating their holder object and remembering whether it was active, so
 * showing restores that state.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemHolderPauseDisabler : BaseItemPauseDisabler
{
    private bool itemsHolderActiveBeforePause;
    
    public override void SetTrialItemsVisible( GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible )
    {
        // A null holder is ignored for both hide and show.
        if ( itemsHolder != null )
        {
            if ( !visible )
            {
                itemsHolderActiveBeforePause = itemsHolder.activeSelf;
                // A holder that is already inactive is left alone on hide and stays inactive on
                // show.
                if ( itemsHolderActiveBeforePause )
                {
                    itemsHolder.SetActive( false );
                }
            }
            else
            {
                itemsHolder.SetActive( itemsHolderActiveBeforePause );
            }
        }
    }
}
