/*
 * Declares the contract for a Unity component that builds the objects of a trial from its items,
 * keeps the active ones, and resets, parents or toggles clicking on them.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.adaptation;
using UnityEngine;

public abstract class BaseItemFactory : MonoBehaviour 
{
    public abstract List<BaseTrialObject> activeTrialObjects { get; protected set; }
    public abstract void ResetTrialItems();
    /// <summary>
    /// The listener for item removal is optional and defaults to null.
    /// </summary>
    public abstract IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<QuateVia.game.BaseEvent> eventListener, GameEventListener<QuateVia.game.BaseEvent> removeItemListener = null);
    public abstract BaseTrialObject CreateItem(TrialItem item);
    public abstract void SetTrialItemsClickable(bool value);
    public abstract void ResetItemObject(BaseTrialObject trialObject);
    public abstract void SetTrialItemParent( Transform item, bool activeParent, bool worldPositionStays = true );
    public abstract BaseTrialObject ItemPrefab { get; }
}
