/*
 * Builds the objects for a trial from pooled mesh items. GenerateTrial first collects the
 * selection, text and distractor items and has the inherited PlaceItems compute a grid and one
 * shared item size for them. It then creates an object for every item of the trial through
 * CreateItem, adds click listeners and sets each final position. CreateItem reuses a deactivated
 * pooled object or instantiates a new one. For clickable selection or distractor items that show a
 * background, it assigns the base material and adds a MeshItemHighlighter carrying both materials.
 */
using System.Collections.Generic;
using UnityEngine;

using QuateVia.adaptation;
using QuateVia.game;

using QuateVia.ingame;

/// <summary>
/// Item factory that creates items from the 3D items prefab, and also handles positioning of items.
/// </summary>
public class MeshItemFactory : PositioningItemFactory {

    /// <summary>
    /// baseMaterial and highlightMaterial are given to each highlighter that CreateItem adds, and
    /// baseMaterial also goes on the item's renderer.
    /// </summary>
    [Header("MeshItemFactory")]
    public Material baseMaterial;
    public Material highlightMaterial;
    public Material correctMaterial;

    public override List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener) {
        // Stored because CreateItem reads it: with a custom layout, CreateItem skips its own
        // position and scale step.
        this.lastLayout = layout;
        List<BaseTrialObject> itemObjects = new List<BaseTrialObject>();

        List<TrialItem> itemToPlace = new List<TrialItem>();
        List<TrialItem> items = activeTrial.Items;
        for (int i = 0; i < items.Count; i++) {
            TrialItem itemT = items[i];
            // Only these three types take part in the grid computation; MODEL and POSTVIEW items
            // are still created below but get fixed positions.
            if (itemT.itemType == ItemType.SELECTION || itemT.itemType == ItemType.TEXT || itemT.itemType == ItemType.DISTRACTOR) {
                itemToPlace.Add(itemT);
            }
        }
        // PlaceItems writes logicalPosition into each listed item and returns the size that every
        // CreateItem call below uses, including for items left out of the grid.
        float itemSize = this.PlaceItems(itemToPlace, layout, 0f, DEFAULT_ITEM_AREA_X, DEFAULT_ITEM_AREA_Y, DEFAULT_ITEM_AREA_WIDTH, DEFAULT_ITEM_AREA_HEIGHT);

        BaseTrialObject itemObject;
        foreach (TrialItem item in items) {
            // Zero coordinates are passed because the real position is set after creation by
            // SetLogicalPosition.
            itemObject = CreateItem(itemSize, item, item.RichText, true, 0f, 0f, 0f, 0f);

            // accept clicks in the button component within a game object
            if (item.canClick && item.itemType != ItemType.MODEL) {
                // The typed MouseDownEvent handler is wrapped so the caller's BaseEvent listener
                // receives the event; MODEL items get no listener even when clickable.
                itemObject.gameObject.AddEventListener<MouseDownEvent>((GameEventListener<MouseDownEvent>)(ev => eventListener((BaseEvent)ev)));
            }

            if (item.itemType == ItemType.MODEL) {
                itemObject.gameObject.SetLogicalPosition(0.0f, -0.8f);
            }
            else if (item.itemType == ItemType.POSTVIEW) {
                // POSTVIEW items start hidden at a fixed spot below the centre.
                itemObject.gameObject.SetActive(false);
                itemObject.gameObject.SetLogicalPosition(0.0f, -0.5f);
            }
            else {
                // Uses the position that PlaceItems wrote into the item.
                itemObject.gameObject.SetLogicalPosition(item.logicalPosition.x, item.logicalPosition.y);
            }


            itemObjects.Add(itemObject);
        }

        return itemObjects;
    }

    public override BaseTrialObject CreateItem(float itemSize, TrialItem item, string text, bool showText = true, float x = 0.0f, float y = 0.0f, float speedX = 0.0f, float speedY = 0.0f) {
        if (item == null) {
            return null;
        }
        if (itemPrefab == null) {
            // The prefab is loaded from Resources on first use and kept for later calls.
            itemPrefab = Resources.Load("ItemObject") as TrialObject;
        }

        BaseTrialObject trialItem = null;
        for (int i = 0; i < this.trialItemPool.Count; ++i) {
            // The first deactivated pooled object is taken; it is reset before reuse and made
            // clickable again if the item allows clicks.
            if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED) {
                trialItem = trialItemPool[i];
                ResetItemObject(trialItem);
                if (item.canClick) {
                    trialItem.gameObject.SetClickable(true);
                }
                break;
            }
        }
        // When no free object exists, a new instance is created and added to the pool so a later
        // trial can reuse it.
        if (trialItem == null) {
            trialItem = Object.Instantiate(itemPrefab) as TrialObject;
            trialItemPool.Add(trialItem);
        }
        trialItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
        SetTrialItemParent(trialItem.transform, true, true);

        trialItem.name = "ItemObject " + item.name;
        trialItem.Item = item;
        trialItem.gameObject.SetObjectLayer(ObjectLayer.INGAME);

        // When no layout is stored, or the layout is not custom, the item is scaled to itemSize at
        // (x, y).
        if (!(lastLayout != null && lastLayout.customLayout)) {
            PositionAndScaleItem(trialItem.gameObject, new Vector2(x, y), itemSize);
        }

        if (showText && text != null && text.Length > 0) {
            // TEXT items get no text through TextRenderer here.
            if (item.itemType != ItemType.TEXT) {
                TextRenderer.SetText(trialItem.gameObject, text, 0f, 0f, TextAnchor.MiddleCenter, TextAlignment.Center);
            }
        }
        
        trialItem.tag = GameObjectType.INGAME.tag;
        if (item.itemType == ItemType.SELECTION || item.itemType == ItemType.DISTRACTOR) {
            if (item.canClick && item.GetShowItemBackground()) {
                // Assign the base material
                var rendy = trialItem.GetComponent<Renderer>();
                if (rendy != null) {
                    rendy.material = baseMaterial;
                }
                // Attach the highlighter component to mark selected item
                var highlighter = trialItem.gameObject.AddComponent<MeshItemHighlighter>();
                highlighter.baseMaterial = baseMaterial;
                highlighter.highlightMaterial = highlightMaterial;
            }
        }
        return trialItem;
    }
}
