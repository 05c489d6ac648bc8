/*
 * Hides and reshows UITrialObject visuals during a pause by toggling image, text, background and
 * selectable. With restoreItemState set, hiding records each object's current state into an array
 * indexed by its position in the list, and showing writes those values back, so both calls need
 * the same list order. Without it, every part is simply set to the visible flag. The plain toggle
 * touches background and interactability only when their control flags are on, while a restore
 * writes them back regardless of those flags.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Toggles the image and text components of UIItemTrialObjects
/// </summary>
public class UIItemPauseDisabler : BaseItemPauseDisabler
{
    [SerializeField, Tooltip("If true, the item image/text/selectable enabled/interactivity status is saved and restored after pause")]
    private bool restoreItemState;
    private ItemState[] itemStates;

    [SerializeField]
    private bool controlItemBackground = true;
    [SerializeField]
    private bool controlItemInteractability = true;

    private struct ItemState
    {
        public bool imageEnabled;
        public bool textEnabled;
        public bool textGOActive;
        public bool backgroundEnabled;
        public bool interactable;
    }


    public override void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible)
    {
        if (restoreItemState)
        {
            // The array grows only when the list outgrows it; a shorter list reuses the leading
            // entries.
            if(itemStates == null || itemStates.Length < itemObjects.Count) {
               itemStates = new ItemState[itemObjects.Count];
            }
        }

        for (var i = 0; i < itemObjects.Count; i++)
        {
            UITrialObject obj = itemObjects[i] as UITrialObject;
            // Non-UI objects are skipped with a warning but keep their index, so stored states
            // stay lined up with list positions.
            if (obj == null)
            {
                Debug.LogWarning("UIItemPauseDisabler should only be used with UITrialObjects!");
                continue;
            }

            if (restoreItemState)
            {
                // State is captured before hiding, so a restore returns each part to what it was
                // rather than simply to visible.
                if (!visible)
                {
                    StoreItemState(obj, i);
                    HideOrShow(obj, false);
                }
                else
                {
                    RestoreItemState(obj, i);
                }
            }
            else
            {
                HideOrShow(obj, visible);
            }
        }
    }

    /// <summary>
    /// Image and background switch the component's enabled flag, whereas text switches its whole
    /// game object; background and selectable stay untouched when their control flags are off.
    /// </summary>
    private void HideOrShow(UITrialObject trialObject, bool visible)
    {
        if (trialObject.itemImage != null)
        {
            trialObject.itemImage.enabled = visible;
        }
        if (trialObject.text != null)
        {
            trialObject.text.gameObject.SetActive(visible);
        }
        if (controlItemBackground && trialObject.itemBackground != null)
        {
            trialObject.itemBackground.enabled = visible;
        }
        if (controlItemInteractability && trialObject.selectable != null)
        {
            trialObject.selectable.interactable = visible;
        }
    }

    private void RestoreItemState(UITrialObject item, int index)
    {
        // An index with no stored slot falls back to showing everything.
        if (index < 0 || index >= itemStates.Length)
        {
            Debug.LogError("Invalid item index: " + index);
            HideOrShow(item, true);
            return;
        }

        var state = itemStates[index];

        if (item.itemImage != null)
        {
            // Each property is written only when it differs from the stored value.
            if (item.itemImage.enabled != state.imageEnabled)
            {
                item.itemImage.enabled = state.imageEnabled;
            }
        }
        if (item.text != null)
        {
            if (item.text.enabled != state.textEnabled)
            {
                item.text.enabled = state.textEnabled;
            }
            if (item.text.gameObject.activeSelf != state.textGOActive)
            {
                item.text.gameObject.SetActive(state.textGOActive);
            }
        }
        if (item.itemBackground != null)
        {
            if (item.itemBackground.enabled != state.backgroundEnabled)
            {
                item.itemBackground.enabled = state.backgroundEnabled;
            }
        }
        if (item.selectable != null)
        {
            if (item.selectable.interactable != state.interactable)
            {
                item.selectable.interactable = state.interactable;
            }
        }
    }

    /// <summary>
    /// Parts that are null keep the default false in the stored state; restore skips them too,
    /// since it checks the same nulls.
    /// </summary>
    private void StoreItemState(UITrialObject item, int index)
    {
        ItemState state = new ItemState();

        if (item.itemImage != null)
        {
            state.imageEnabled = item.itemImage.enabled;
        }

        if (item.text != null)
        {
            state.textEnabled = item.text.enabled;
            state.textGOActive = item.text.gameObject.activeSelf;
        }

        if (item.itemBackground != null)
        {
            state.backgroundEnabled = item.itemBackground.enabled;
        }

        if (item.selectable != null)
        {
            state.interactable = item.selectable.interactable;
        }

        itemStates[index] = state;
    }

}
