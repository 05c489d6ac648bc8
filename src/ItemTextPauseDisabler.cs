/*
 * Shows or hides just the text of each active trial item. For every item it looks for a TMP_Text
 * among its children and toggles that text's game object, leaving the item itself as it is.
 */
using UnityEngine;

/// <summary>
/// Allows for independent text visualization during menus.
/// </summary>
public class ItemTextPauseDisabler : BaseItemPauseDisabler {

    public ItemTextPauseDisabler() { 
    }

    public override void SetTrialItemsVisible(GameObject itemsHolder, System.Collections.Generic.List<BaseTrialObject> activeItemObjects, bool visible) {
        for (int i = 0; i < activeItemObjects.Count; ++i) {
            BaseTrialObject item = activeItemObjects[i];
            var textMesh = item.gameObject.GetComponentInChildrenRecursive<TMPro.TMP_Text>();
            if (textMesh != null) {
                textMesh.gameObject.SetActive(visible);
            }
        }
    }

}
