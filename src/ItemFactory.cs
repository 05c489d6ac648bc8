/*
 * Moves trial item objects between two holder transforms. Active items sit under
 * ActiveTrialItemsHolder and are listed in activeTrialObjects, while pooled ones sit under
 * ItemsPoolHolder. SetTrialItemParent keeps that list and the parenting in step, and the reset
 * methods send every item back to the pool through it. Awake must run before any other member,
 * since it creates both lists, subscribes OnPause to the game's pause event and picks the pause
 * disabler. Destroyed objects left in a list are dropped when a reset walks over them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia;
using QuateVia.adaptation;
using UnityEngine;
using UnityEngine.UI;


public abstract class ItemFactory : BaseItemFactory {
    public const string TRIAL_ITEMS_POOL_NAME = "TrialItemsPool";
    public const string TRIAL_ITEMS_OBJ_NAME = "ActiveTrialItems";

    [Header("ItemFactory")]
    [SerializeField]
    private Transform _itemsPoolHolder;
    [SerializeField]
    [Tooltip("The items holder transform that will act as a parent to all the active trial item objects.")]
    private Transform activeTrialItemsHolder;
    [SerializeField]
    [Tooltip("The items holder that will be disabled when the game is paused. If no value is set, use activeTrialItemsHolder.")]
    private Transform itemsHolderToDisable;
    [SerializeField]
    protected BaseTrialObject itemPrefab;
    /// <summary>
    /// ResetTrialItems and ClearPooledItemObjects act only on objects in this list, and
    /// RemoveItemObject drops objects from it.
    /// </summary>
    protected List<BaseTrialObject> trialItemPool;

    public BaseItemPauseDisabler itemPauseDisabler;


    /// <summary>
    /// When nothing is assigned, or the assigned holder was destroyed and so compares equal to
    /// null, this uses the object FindOrCreateGameObject returns for TRIAL_ITEMS_POOL_NAME and
    /// caches its transform so later reads skip the lookup.
    /// </summary>
    public Transform ItemsPoolHolder {
        get {
            if (_itemsPoolHolder == null) {
                var go = GameObjectExtensions.FindOrCreateGameObject (TRIAL_ITEMS_POOL_NAME);
                _itemsPoolHolder = go.transform;
            }

            return _itemsPoolHolder;
        }
    }

    public Transform ActiveTrialItemsHolder {
        get {
            if (activeTrialItemsHolder == null) {
                var go = GameObjectExtensions.FindOrCreateGameObject (TRIAL_ITEMS_OBJ_NAME);
                activeTrialItemsHolder = go.transform;
            }

            return activeTrialItemsHolder;
        }
    }

    public override BaseTrialObject ItemPrefab {
        get { return this.itemPrefab; }
    }

    public override List<BaseTrialObject> activeTrialObjects {
        get;
        protected set;
    }

    protected virtual void Awake () {
        trialItemPool = new List<BaseTrialObject> (8);
        activeTrialObjects = new List<BaseTrialObject> (8);

        // OnDestroy undoes this subscription.
        Game.Instance.PauseEvent += OnPause;
        // Falling back to ActiveTrialItemsHolder may create that holder here, and pausing then
        // acts on the whole active holder.
        if (itemsHolderToDisable == null) {
            itemsHolderToDisable = ActiveTrialItemsHolder;
        }

        // The disabler is chosen in this order: the inspector value, then any
        // BaseItemPauseDisabler in the scene, then a new ItemTextPauseDisabler on this object, so
        // the field is set once Awake ends.
        if (itemPauseDisabler == null) {
            itemPauseDisabler = FindObjectOfType<BaseItemPauseDisabler> ();

            if (itemPauseDisabler == null) {
                itemPauseDisabler = gameObject.AddComponent<ItemTextPauseDisabler> ();
            }
        }
    }

    private void OnDestroy () {
        // When Game.Exited is true the handler stays attached and Game.Instance is not read.
        if (!Game.Exited) {
            Game.Instance.PauseEvent -= OnPause;
        }
    }

    private void OnPause (bool value, PauseCause cause) {
        // value is true while paused, so the items are passed as hidden (!value). Nothing happens
        // while no item is active.
        if (itemPauseDisabler != null && itemsHolderToDisable != null && activeTrialObjects.Count > 0) {
            itemPauseDisabler.SetTrialItemsVisible (itemsHolderToDisable.gameObject, activeTrialObjects, !value);
        }
    }

    public override void ResetTrialItems () {
        if (trialItemPool != null) {
            // The loop walks backwards so that RemoveAt on a destroyed entry does not shift the
            // entries still to visit. A destroyed Unity object compares equal to null.
            for (int i = trialItemPool.Count - 1; i >= 0; i--) {
                BaseTrialObject trialObject = trialItemPool[i];
                if (trialObject == null) {
                    trialItemPool.RemoveAt (i);
                } else {
                    ResetItemObject (trialItemPool[i]);
                }
            }
        }
    }

    /// <summary>
    /// Creates one object for each item of the trial, in the trial's order.
    /// </summary>
    public override IList<BaseTrialObject> GenerateTrial (Trial activeTrial, GameEventListener<QuateVia.game.BaseEvent> eventListener, GameEventListener<QuateVia.game.BaseEvent> removeItemListener = null) {
        // Capacity and order follow activeTrial.Items. The new objects are not added to
        // activeTrialObjects here.
        List<BaseTrialObject> list = new List<BaseTrialObject> (activeTrial.Items.Count);
        for (int i = 0; i < activeTrial.Items.Count; i++) {
            list.Add (CreateItem (activeTrial.Items[i]));
        }
        return list;
    }

    public void ResetActiveTrialItems () {
        // Backward iteration matters twice here. Null entries are removed, and ResetItemObject
        // itself removes the item at i from activeTrialObjects through SetTrialItemParent, so the
        // next step at i - 1 is still valid.
        for (int i = activeTrialObjects.Count - 1; i >= 0; i--) {
            BaseTrialObject trialObject = activeTrialObjects[i];
            if (trialObject == null) {
                activeTrialObjects.RemoveAt (i);
            } else {
                ResetItemObject (trialObject);
            }
        }
    }

    public override void SetTrialItemsClickable (bool value) {
        for (int i = 0; i < activeTrialObjects.Count; i++) {
            var trialObject = activeTrialObjects[i];
            // Items with a null Item or with canClick false keep their current state.
            if (trialObject.Item != null && trialObject.Item.canClick) {
                trialObject.ItemState = value ? BaseTrialObject.TrialItemState.ACTIVE : BaseTrialObject.TrialItemState.DISABLED;
            }
        }
    }

    public override void ResetItemObject (BaseTrialObject trialObject) {
        trialObject.ResetTrialObject ();
        // false moves the object under ItemsPoolHolder and out of activeTrialObjects.
        SetTrialItemParent (trialObject.transform, false);
    }

    public override void SetTrialItemParent (Transform item, bool activeParent, bool worldPositionStays = true) {
        // An object without a BaseTrialObject is only reparented and never listed.
        var trialItem = item.GetComponent<BaseTrialObject> ();

        if (activeParent) {
            // The Contains check keeps each object listed at most once, which the backward reset
            // loops rely on.
            if (trialItem != null && !activeTrialObjects.Contains (trialItem)) {
                activeTrialObjects.Add (trialItem);
            }
            // worldPositionStays defaults to true, so the object keeps its world position under
            // the new parent.
            item.SetParent (ActiveTrialItemsHolder, worldPositionStays);
        } else {
            if (trialItem != null && activeTrialObjects.Contains (trialItem)) {
                activeTrialObjects.Remove (trialItem);
            }
            item.SetParent (ItemsPoolHolder, worldPositionStays);
        }
    }

    public void SetTrialItemEnabled (BaseTrialObject trialObject, bool value) {
        SetTrialItemParent (trialObject.transform, value);
        // For example, value false sends the object to the pool holder, sets it DISABLED and hides
        // its text.
        trialObject.ItemState = value ? BaseTrialObject.TrialItemState.ACTIVE : BaseTrialObject.TrialItemState.DISABLED;
        trialObject.TextEnabled = value;
    }

    internal void RemoveItemObject (BaseTrialObject trialObject) {
        // This only forgets the object; it is neither reparented nor destroyed.
        activeTrialObjects.Remove (trialObject);
        trialItemPool.Remove (trialObject);
    }

    /// <summary>
    /// Destroys every pooled object, active ones too, and empties the pool, so CreateItem
    /// instantiates new objects from the prefab.
    /// </summary>
    public void ClearPooledItemObjects () {
        // Objects listed only in activeTrialObjects and not in the pool are left alone.
        for (int i = 0; i < trialItemPool.Count; i++) {
            BaseTrialObject trialObject = trialItemPool[i];
            if (trialObject != null) {
                // The object is removed from activeTrialObjects before Destroy, so that list keeps
                // no reference to it.
                activeTrialObjects.Remove (trialObject);
                Destroy (trialObject.gameObject);
            }
        }
        trialItemPool.Clear ();
    }
}
