using System;
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;

using Object = UnityEngine.Object;

/// <summary>
/// Creates sprite-based item trial items using the given prefab
/// </summary>
public class SpriteItemFactory : PositioningItemFactory
{
    [Header("SpriteItemFactory")]
    
    /// <summary>
    /// The base sprite for an item trial object
    /// </summary>
    public Sprite baseSprite;

    /// <summary>
    /// The sprite for a correct item trial object when the correct answer is chosen
    /// </summary>
    public Sprite correctSprite;

    /// <summary>
    /// The sprite for an incorrect item trial object when the incorrect answer is chosen
    /// </summary>
    public Sprite wrongSprite;

    /// <summary>
    /// Rebuilds the visible items for a trial. Only CORRECT, TEXT and DISTRACTOR items take part in
    /// the layout pass that sets the shared size, but every item in the trial gets an object.
    /// </summary>
    public override List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener)
    {
        // Stored before anything else so that CreateItem and ResolutionChanged both see this
        // trial's layout.
        this.lastLayout = layout;

        // Returns the pooled objects before creating new ones, so the pool search in CreateItem
        // can hand them out again.
        ResetTrialItems();
        var result = new List<BaseTrialObject>();

        // Compile list of items to be placed onto the screen
        var itemsToPlace = new List<TrialItem>();
        var trialItems = activeTrial.Items;
        for (int i = 0; i < trialItems.Count; i++)
        {
            var item = trialItems[i];
            if (item.itemType == ItemType.SELECTION || item.itemType == ItemType.TEXT || item.itemType == ItemType.DISTRACTOR)
            {
                itemsToPlace.Add(item);
            }
        }

        // A value below 0.01 counts as unset and falls back to DEFAULT_ITEM_WIDTH, so a zero
        // override never yields zero-sized items.
        float baseItemSize = overridingItemSize < 0.01f ? DEFAULT_ITEM_WIDTH : overridingItemSize;
        float normalizedItemSize = PlaceItems(itemsToPlace, layout, baseItemSize, DEFAULT_ITEM_AREA_X, DEFAULT_ITEM_AREA_Y, DEFAULT_ITEM_AREA_WIDTH, DEFAULT_ITEM_AREA_HEIGHT);
        List<TextMeshPro> textsToNormalize = null;
        foreach (var item in trialItems)
        {
            // Every item is created at the size from the layout pass, including MODEL and POSTVIEW
            // items that were left out of it.
            var trialObject = CreateItem(normalizedItemSize, item, item.RichText);
            // MODEL items never get the click listener, even when canClick is set.
            if (item.canClick && item.itemType != ItemType.MODEL)
            {
                trialObject.gameObject.AddEventListener<MouseClickedEvent>(eventListener.Invoke);
            }

            if (item.itemType == ItemType.MODEL)
            {

                // MODEL and POSTVIEW items get fixed logical positions; all other items use the
                // position from their definition.
                trialObject.gameObject.SetLogicalPosition(0.0f, -0.8f);
            }
            else if (item.itemType == ItemType.POSTVIEW)
            {
                // POSTVIEW is set to ACTIVE a second time, after creation.
                trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
                trialObject.gameObject.SetLogicalPosition(0.0f, -0.5f);
            }
            else trialObject.gameObject.SetLogicalPosition(item.logicalPosition.x, item.logicalPosition.y);
         
            result.Add(trialObject);
            var textComponent = trialObject.gameObject.GetComponentInChildren<TMPro.TextMeshPro>();
            if (textComponent != null)
            {
                // The list is only allocated once a text component turns up, so a trial without
                // any text skips normalization altogether.
                if (textsToNormalize == null)
                {
                    textsToNormalize = new List<TMPro.TextMeshPro>();
                }
                textsToNormalize.Add(textComponent);
            }
        }
        if (null != textsToNormalize)
        {
            // Every text is normalized in a single call after the loop, so it works on the
            // complete set of texts.
            ItemTextResizer.NormalizeTextSize(textsToNormalize);
        }

        return result;
    }

    /// <summary>
    /// Create a new item trial object (sprite)
    /// </summary>
    /// <param name="item">Trial item definition</param>
    /// <param name="x">World position X</param>
    /// <param name="y">World position Y</param>
    /// <param name="speedX">Unused</param>
    /// <param name="speedY">Unused</param>
    /// <returns>Item trial object</returns>
    public override BaseTrialObject CreateItem(float itemSize, TrialItem item, string text, bool showText = true, float x = 0.0f, float y = 0.0f, float speedX = 0.0f, float speedY = 0.0f)
    {
        // Load the prefab if necessary // The default prefab - if not assigned, attempt to load automatically from resources
        if (itemPrefab == null)
        {
            // The prefab is loaded lazily once; if the cast fails it stays null and Instantiate
            // gets null.
            itemPrefab = Resources.Load("ItemObject") as TrialObject;
        }
        BaseTrialObject trialObject = null;

        // Scan all pooled objects
        for (int i = 0; i < trialItemPool.Count; i++)
        {
            // Search for a free item of the correct kind
            if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
            {
                trialObject = trialItemPool[i];
                // A reused object is reset before clickability is restored, so its previous state
                // is gone. Non-clickable items do not have clickability set here.
                ResetItemObject(trialObject);
                if (item != null)
                {
                    if (item.canClick)
                    {
                        trialObject.gameObject.SetClickable(true);
                    }
                }
                // Takes the first DEACTIVATED pooled object; the rest are left in the pool.
                break;
            }
        }

        // No free items - create a new item instance and add it to the pool
        if (trialObject == null)
        {
            trialObject = Object.Instantiate(itemPrefab) as TrialObject;
            trialItemPool.Add(trialObject);

            // Only sprite objects are given the factory's base sprite, and only when they are
            // first created.
            if (trialObject is SpriteTrialObject)
            {
                ((SpriteTrialObject)trialObject).baseSprite = baseSprite;
            }

            ResetItemObject(trialObject);
        }

        trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
        SetTrialItemParent(trialObject.transform, true, true);

        if (item != null)
        {
            // Update item object name
            trialObject.name = "ItemObject " + item.name;

            // Update item object parameters
            trialObject.Item = item;
        }

        // Update item object logical position and layer (layer is required to raycast against it apparently)
        trialObject.gameObject.SetObjectLayer(ObjectLayer.ITEM);

        // Under a custom layout, items keep whatever position and scale they already have.
        if (lastLayout == null || !lastLayout.customLayout)
        {
            // Update item object size & position
            PositionAndScaleItem(trialObject.gameObject, new Vector2(x, y), itemSize);
        }

        trialObject.gameObject.AddOrGetComponent<WispTarget>();

        // If the item has an image and doesn't have a text, don't show text
        if (item != null && !string.IsNullOrEmpty(item.Image) && string.IsNullOrEmpty(item.RichText))
        {
            // Image-only items drop the text; this also overrides a showText argument of true.
            showText = false;

            // Hide the text component entirely
            Transform textTransform = trialObject.transform.Find("Text");
            if (textTransform != null)
            {
                textTransform.gameObject.SetActive(false);
            }
        }

        // TEXT items never receive text through this call.
        if (item != null && (item.itemType != ItemType.TEXT) && showText && text != null && text.Length > 0)
        {
            TextRenderer.SetText(trialObject.gameObject, text);
        }

        // Set trial object tag
        trialObject.tag = GameObjectType.INGAME.tag;

        return trialObject;
    }

    void OnEnable()
    {
        // The listener is attached each time the object is enabled and removed in OnDisable, so
        // attaching and detaching stay paired.
        ResolutionChange.Instance.AttachListener(ResolutionChanged, true);
    }

    void OnDisable()
    {
        // Nothing is detached once the game has exited.
        if (!Game.Exited)
        {
            ResolutionChange.DetachListener(ResolutionChanged);
        }
    }

    /// <summary>
    /// Lays out the active pooled objects again after a resolution change; nothing happens under a
    /// custom layout or before the first trial.
    /// </summary>
    private void ResolutionChanged()
    {
        if (lastLayout != null && !lastLayout.customLayout)
        {
            // Do another layout to recalculate scaling
            List<BaseTrialObject> activeTrialObjects = new List<BaseTrialObject>();
            for(int i=0; i < trialItemPool.Count; i++)
            {
                if (trialItemPool[i].gameObject.activeSelf)
                    activeTrialObjects.Add(trialItemPool[i]);
            }

            // A base size of 0 is passed here, unlike the item size used in GenerateTrial.
            if (activeTrialObjects.Count > 0)
                PlaceItems(activeTrialObjects, lastLayout, 0, DEFAULT_ITEM_AREA_X, DEFAULT_ITEM_AREA_Y, DEFAULT_ITEM_AREA_WIDTH, DEFAULT_ITEM_AREA_HEIGHT);
        }
    }
}
