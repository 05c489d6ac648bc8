using System.Collections.Generic;
using QuateVia.game;
using UnityEngine;
using QuateVia.ingame;
using QuateVia.adaptation;
using TMPro;

/// <summary>
///  Item factory that places the trial items on the planks of the shooting range
/// </summary>
public class ShootingRangeItemFactory : ItemFactory {


    [Header("ShootingRangeItemFactory")]
    public GameObject[] planks;


    public QuateVia.ingame.shootingrangegame.ShootingRangeGame module;

    private List<BaseTrialObject> createdObjects = new List<BaseTrialObject>();
    /// <summary>
    /// Generates a trial that has been configured on the task.
    /// </summary>
    /// <param name="activeTrial"> Trial object describing our current trial </param>
    /// <param name="eventListener"> Event listener informing about the outcome of the trial. </param>
    /// <returns> List of target objects that need to be clicked to complete the trial. </returns>
    public override IList<BaseTrialObject> GenerateTrial(Trial activeTrial, GameEventListener<BaseEvent> eventListener, GameEventListener<BaseEvent> removeItemListener) {
        ResetTrialItems();
        int maxItems = module.adaptation.levelSettings.moduleSettings.maxItemsOnScreen;
        List<TrialItem> targets = activeTrial.GetTargets(null);
        List<TrialItem> distractors = activeTrial.GetDistractors();

        List<BaseTrialObject> trialObjects = new List<BaseTrialObject>(maxItems); //Preallocated memory for the items.

        //Loop through both lists without making a new collection
        List<TrialItem>[] lists = { targets, distractors };
        foreach (var itemList in lists) {
            bool foundNull = false;
            foreach (var item in itemList) {
                // Checked before each item, so once maxItems objects exist the rest of this list
                // is dropped and the outer loop stops too, distractors included.
                foundNull = trialObjects.Count >= maxItems;
                if (foundNull) {
                    Debug.LogWarning(string.Format("Unable to create all the {0} + {1} items, since the maximum count limit is {2} items", targets.Count, distractors.Count, maxItems));
                    break;
                }
                //Create the item
                BaseTrialObject trialObject = CreateItem(item);
                trialObjects.Add(trialObject);
                // Pooled objects come back on later trials; the click listener is only attached
                // the first time an object is seen, so clicks never fire twice.
                if (!createdObjects.Contains(trialObject)) {
                    createdObjects.Add(trialObject);
                    trialObject.gameObject.AddEventListener<MouseClickedEvent>(eventListener.Invoke);
                }
            }
            if (foundNull) {
                break;
            }
        }
        // if not empty, create item layout
        if (trialObjects.Count > 0) {
            trialObjects.Shuffle();

            // Calculate bounds of rotating item
            var bounds = ((ShootingTrialObject)trialObjects[0]).rotatingItem.plate.GetBounds(false, true);
            var itemRadius = bounds.extents.x;
            // Depth of the plate bounds minus its diameter; used to lower the row below the
            // plank's half height.
            var pitch = bounds.size.z - 2f * itemRadius;
            var delta = itemRadius * 2f;

            int spawnIndex = 0;
            bool spawnSide = false;
            for (int p = 0; p < planks.Length; p++) {
                var plank = planks[p];
                float y = plank.GetBounds(false, true).size.y;
                // Spreads items evenly and gives the leftovers to the first planks, e.g. 7 items
                // on 3 planks gives 3, 2, 2.
                int amount = trialObjects.Count / planks.Length + (p < trialObjects.Count % planks.Length ? 1 : 0);

                if (p == 0) {
                    // Set only from the first plank: an even count there shifts every row by half
                    // a slot so the items sit centred around the plank position.
                    spawnSide = (amount & 1) == 0;
                }

                var initialSpawnPos = new Vector3((spawnSide ? delta * 0.5f : 0f), y * 0.5f - pitch * 0.75f, 0.05f);
                for (int trialObjectIndex = 0; trialObjectIndex < amount; trialObjectIndex++) {
                    BaseTrialObject trialObject = trialObjects[spawnIndex++];
                    // Items fan out from the centre: index 0,1,2,3,4 gives offsets 0, -1, +1, -2,
                    // +2 slots.
                    int offsetIndex = (trialObjectIndex + 1) / 2;
                    var offsetPos = initialSpawnPos + delta * new Vector3((((trialObjectIndex & 1) == 0) ? 1 : -1) * offsetIndex, 0f, 0f);
                    trialObject.transform.position = plank.transform.position + offsetPos;
                }

            }
        }


        // Runs even when no items were created, so it gets an empty list.
        ItemTextResizer.NormalizeTextSize(trialObjects);

        return trialObjects;

    }

    /// <summary>
    /// Creates a TrialObject out of a TrialItem.
    /// </summary>
    /// <param name="item"> TrialItem containing the information for creating a TrialObject</param>
    /// <returns> TrialObject created from the TrialItem which holds the requested object.</returns>
    public override BaseTrialObject CreateItem(TrialItem item) {
        if (item == null) {
            return null;
        }

        //Load resource is it is not yet loaded.
        if (itemPrefab == null) {
            itemPrefab = Resources.Load("ItemObject") as TrialObject;
        }
        BaseTrialObject trialObject = null;

        // Check if we have existing TrialItem instances in the pool that we can simply activate
        // and assign the new item that the user should see.
        for (int i = 0; i < trialItemPool.Count; i++) {
            // The first DEACTIVATED pooled object is reused; a new one is created only when none
            // is free.
            if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED) {
                trialObject = trialItemPool[i];
                // Found an existing instance in the pool. Reset the properties there
                ResetItemObject(trialObject);
                // Set clickable
                if (item.canClick) {
                    trialObject.gameObject.SetClickable(true);
                }
                break;
            }
        }

        // If we found no existing TrialItem instances in pool, create a new one    
        if (trialObject == null) {
            trialObject = UnityEngine.Object.Instantiate(itemPrefab) as TrialObject;
            // Set options for the trial object
            ResetItemObject(trialObject);
            //Add the object to the pool for reuse.
            trialItemPool.Add(trialObject);
        }

        trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

        SetTrialItemParent(trialObject.transform, true, true);

        // Set name as handy
        trialObject.name = "ItemObject " + item.name;

        // This bit sets the item variable in the TrialObject. This in turn causes
        // ItemObject to change to the viewable prefab.
        trialObject.Item = item;

        // Rich text replaces the item text only when a TextMeshPro child exists; null or empty
        // RichText leaves the text as the item set it.
        if (item.RichText != null && item.RichText.Length > 0) {
            var color = Color.black;
            color.a = 0;
            var textMesh = trialObject.GetComponentInChildren<TextMeshPro>();
            if (textMesh != null) {
                textMesh.text = item.RichText;
            }

        }


        trialObject.tag = GameObjectType.INGAME.tag;
        return trialObject;
    }

}
