/*
 * Creates trial item objects from a pool, without any layout. It reuses the first deactivated
 * pooled object or instantiates and pools a new one, then marks it active and parents it. It names
 * the object after the item, adds a WispTarget, and renders the item's rich text unless the item
 * has TEXT type.
 */
using UnityEngine;

using QuateVia.ingame;
using QuateVia.adaptation;

public class SimpleItemFactory : ItemFactory {

    public override BaseTrialObject CreateItem(TrialItem item) {
        BaseTrialObject trialItem = null;
        for (int i = 0; i < this.trialItemPool.Count; ++i) {
            if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED) {
                trialItem = trialItemPool[i];
                ResetItemObject(trialItem);
                // A null item is allowed: it still gets an active pooled object, but no name, item
                // data, clickability or text.
                if (item != null && item.canClick) {
                    trialItem.gameObject.SetClickable(true);
                }
                break;
            }
        }
        if (trialItem == null) {
            trialItem = Object.Instantiate(itemPrefab) as TrialObject;
            trialItemPool.Add(trialItem);
            // A new instance is reset just like a reused one, so both start from the same state
            // before being marked active.
            ResetItemObject(trialItem);
        }

        // Needs to be after resetting
        trialItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
        SetTrialItemParent(trialItem.transform, true, true);

        if (item != null) {
            trialItem.name = "ItemObject " + item.name;
            trialItem.Item = item;
        }
        trialItem.gameObject.SetObjectLayer(ObjectLayer.INGAME);

        trialItem.gameObject.AddOrGetComponent<WispTarget>();

        if (item != null && item.itemType != ItemType.TEXT) {
            if (!string.IsNullOrEmpty(item.RichText)) {
                TextRenderer.SetText(trialItem.gameObject, item.RichText, 0f, 0f, TextAnchor.MiddleCenter, TextAlignment.Center);
            }
        }
        trialItem.tag = GameObjectType.INGAME.tag;

        return trialItem;
    }
}
