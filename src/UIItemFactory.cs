/*
 * Builds UI trial objects from trial items, reusing a deactivated pooled instance before
 * instantiating the prefab. CreateItem fills text, image and selectable from the item, or blanks
 * all of them when the item is null. GenerateTrial makes one object per item in list order, while
 * GenerateGridTrial resizes a GridLayoutGroup to a square and pads it with blank cells.
 * Clickability for the whole set goes through an optional CanvasGroup. SetTrialItemParent takes
 * released objects out of the active list and moves them under the pool holder only when
 * reparenting is allowed.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;

using Object = UnityEngine.Object;

/// <summary>
/// Creates UI items with overlapping positions
/// </summary>
public class UIItemFactory : ItemFactory
{
    [Header("UIItemFactory")]
    [SerializeField] private CanvasGroup itemsGroup;
    [SerializeField,Tooltip("If true, trial objects will be moved from the active trial objects parent to the pool parent.")]
    private bool allowItemReparenting;

    public CanvasGroup ItemsGroup {
        get { return itemsGroup; }
    }

    /// <summary>
    /// Toggles interactivity for every item at once through the CanvasGroup; with no group assigned
    /// nothing changes, and each Selectable keeps its own state.
    /// </summary>
    public override void SetTrialItemsClickable(bool value)
    {
        if (itemsGroup != null)
        {
            itemsGroup.interactable = value;
        }
    }

    public override BaseTrialObject CreateItem(TrialItem item)
    {
        UITrialObject trialObject = null;
        for (int i = 0; i < trialItemPool.Count; i++)
        {
            // The pool must hold only UITrialObject instances, because any other BaseTrialObject
            // makes this cast throw.
            UITrialObject pooledObject = (UITrialObject) trialItemPool[i];
            if (pooledObject.ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
            {
                trialObject = pooledObject;
                trialObject.ResetTrialObject();

                // A reused object keeps its world position when moved back under the active
                // parent, while a fresh instance below is parented with worldPositionStays false.
                SetTrialItemParent(trialObject.transform, true, true);
                break;
            }
        }
        if (trialObject == null)
        {
            trialObject = Object.Instantiate(itemPrefab) as UITrialObject;
            trialItemPool.Add(trialObject);
            SetTrialItemParent(trialObject.transform, true, false);
        }
        trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
        if (item != null)
        {
            trialObject.Item = item;
            if (trialObject.text != null)
            {
                if (string.IsNullOrEmpty(item.RichText))
                {
                    trialObject.text.gameObject.SetActive(false);
                    trialObject.text.text = string.Empty;
                }
                else
                {
                    trialObject.text.gameObject.SetActive(true);
                    trialObject.text.text = item.RichText;
                }
            }
            if (trialObject.itemImage != null)
            {
                // Image is only checked for null, so an empty string still shows the image and
                // asks ResourceList for a sprite.
                if (item.Image == null)
                {
                    trialObject.itemImage.gameObject.SetActive(false);
                    trialObject.itemImage.sprite = null;
                }
                else
                {
                    trialObject.itemImage.gameObject.SetActive(true);
                    trialObject.itemImage.sprite = ResourceList.Instance.GetSprite(item.Image);
                }
            }
            if (trialObject.selectable != null)
            {
                // Per-item interactability follows canClick; the CanvasGroup can still block input
                // for the whole set.
                trialObject.selectable.interactable = item.canClick;
            }
        }
        else
        {
            // A null item gives a blank, non-interactive placeholder; GenerateGridTrial uses these
            // to fill empty grid cells.
            if (trialObject.selectable != null)
            {
                trialObject.selectable.interactable = false;
            }
            if (trialObject.text != null)
            {
                trialObject.text.text = string.Empty;
                trialObject.text.gameObject.SetActive(false);
            }
            if (trialObject.itemImage != null)
            {
                trialObject.itemImage.sprite = null;
                trialObject.itemImage.gameObject.SetActive(false);
            }
        }
        // Reached in both branches, so placeholders are made active and visible as well.
        trialObject.gameObject.SetActive(true);
        return trialObject;
    }

    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener)
    {
        List<BaseTrialObject> list = new List<BaseTrialObject>();
        for (int i = 0; i < activeTrial.Items.Count; i++)
        {
            TrialItem trialItem = activeTrial.Items[i];

            BaseTrialObject trialObject = CreateItem(trialItem);
            list.Add(trialObject);
        }
        return list;
    }

    public List<UITrialObject> GenerateGridTrial(List<TrialItem> trialItems, GridLayoutGroup grid, bool fillGrid = true)
    {
        List<UITrialObject> result = new List<UITrialObject>();
        int count = trialItems.Count;
        // Side length is the ceiling of the square root of the item count, at least 2: 5 items
        // give ceil(2.236) = 3, a 3x3 grid, and 0 or 1 items still give 2x2.
        int gridSize = Mathf.Max(2, Mathf.CeilToInt(Mathf.Sqrt(count)));

        // Totals come from the old constraint count and cell size before either is changed, so the
        // overall area stays fixed: 2 cells of 300 wide become 3 cells of 200 when gridSize is 3.
        // Both totals use constraintCount.
        float cellWidthTotal = grid.constraintCount * grid.cellSize.x;

        float cellHeightTotal = grid.constraintCount * grid.cellSize.y;

        grid.constraintCount = gridSize;
        grid.cellSize = new Vector2(cellWidthTotal / gridSize, cellHeightTotal / gridSize);

        // With fillGrid, gridSize squared objects are made, 9 for 5 items with 4 of them blank;
        // otherwise only count objects.
        for (int j = fillGrid ? (gridSize * gridSize) : count, i = 0; i < j; i++)
        {
            TrialItem trialItem = null;
            if (i < count)
            {
                trialItem = trialItems[i];
            }
            UITrialObject uitrialObject = (UITrialObject)CreateItem(trialItem);
            ItemHolder itemHolder = uitrialObject.GetComponent<ItemHolder>();
            // The prefab must carry an ItemHolder, which receives the item, or null for a padding
            // cell.
            itemHolder.item = trialItem;
            result.Add(uitrialObject);
            if (trialItem == null)
            {
                // Padding cells leave activeTrialObjects but are still returned, so only real
                // items remain tracked as active.
                activeTrialObjects.Remove(uitrialObject);
            }
        }
        return result;
    }

    /// <summary>
    /// Moves to the active parent are handed to the base class. Otherwise the object leaves
    /// activeTrialObjects, and its transform goes under ItemsPoolHolder only when
    /// allowItemReparenting is set; if not, it stays where it is.
    /// </summary>
    public override void SetTrialItemParent(Transform item, bool activeParent, bool worldPositionStays)
    {
        if (activeParent)
        {
            base.SetTrialItemParent(item, activeParent, worldPositionStays);
        }
        else
        {
            // remove from active objects
            BaseTrialObject trialObject = item.GetComponent<BaseTrialObject>();
            activeTrialObjects.Remove(trialObject);

            if (allowItemReparenting)
            {
                item.SetParent(ItemsPoolHolder, worldPositionStays);
            }
        }
    }
    
}
