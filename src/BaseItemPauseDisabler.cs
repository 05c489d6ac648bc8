/*
 * Declares one hook that shows or hides trial items around a pause.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseItemPauseDisabler : MonoBehaviour
{
    public abstract void SetTrialItemsVisible(GameObject itemsHolder, List<BaseTrialObject> itemObjects, bool visible);
}
