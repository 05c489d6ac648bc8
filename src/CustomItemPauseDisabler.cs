/*
 * Hands pause visibility changes to a UnityEvent wired in the inspector, passing the item list and
 * the visible flag.
 */
using System.Collections.Generic;

public class CustomItemPauseDisabler : BaseItemPauseDisabler
{
    public override void SetTrialItemsVisible(UnityEngine.GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible)
    {
        // With no event assigned, the call does nothing.
        onSetTrialItemsVisible?.Invoke(itemObjects, visible);
    }
    
    [System.Serializable]
    public class CustomPauseDisablerEvent : UnityEngine.Events.UnityEvent<List<BaseTrialObject>, bool>
    {
    }

    public CustomPauseDisablerEvent onSetTrialItemsVisible;
}
