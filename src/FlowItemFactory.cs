/*
 * Builds the items of one flow-game trial from pooled item objects and lays them out on a rough
 * ellipse around the camera. GenerateTrial resets the pool and assembles a shuffled list of capped
 * and padded distractors plus all targets. It then calls CreateItem for each entry, which reuses a
 * deactivated pooled object or instantiates the prefab. All items of a trial share one randomly
 * chosen FlowItemType, each with its own random sprite variant. Afterwards the worm is recentred
 * on the camera and set idle, and the module's camera speed is reset.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.ingame.flowgame;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FlowItemFactory : PositioningItemFactory
{
    [Header("FlowItemFactory")]
    public FlowGame module;
    public Color textColor;

    /// <summary>
    /// Used only to pick random distractors when padding the item list.
    /// </summary>
    private readonly MersenneTwister rand = new MersenneTwister();

    public override BaseTrialObject CreateItem(float itemSize, TrialItem item, string text, bool showText = true, float x = 0, float y = 0, float speedX = 0, float speedY = 0)
    {
        if (item == null)
            return null;

        // When no prefab was assigned, it is loaded from Resources on first use and kept for later
        // calls.
        if (itemPrefab == null)
            itemPrefab = Resources.Load("ItemObject") as TrialObject;

        // check if pooling is possible
        BaseTrialObject newItem = null;
        // Takes the first pooled object whose state is DEACTIVATED; ResetItemObject clears it
        // before reuse.
        for (int i = 0; i < trialItemPool.Count; i++)
        {
            if (trialItemPool[i].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
            {
                newItem = trialItemPool[i];
                ResetItemObject(newItem);
                break;
            }
        }

        // couldn't pool, instantiate a new one
        if (newItem == null)
        {
            newItem = Instantiate(itemPrefab) as TrialObject;
            // New objects join the pool so that later trials can reuse them once they are
            // deactivated.
            trialItemPool.Add(newItem);

        }
        newItem.ItemState = BaseTrialObject.TrialItemState.ACTIVE;

        SetTrialItemParent(newItem.transform, true, true);
        newItem.name = "ItemObject " + item.name;
        newItem.Item = item;
        // Null or empty text leaves the label untouched. Alpha is forced back to 1 and the
        // renderer re-enabled because the worm disables this MeshRenderer when it eats an item,
        // and pooled objects keep that state.
        if (showText && text != null && text.Length > 0)
        {
            TextMeshPro tmp = newItem.GetComponentInChildren<TextMeshPro>();
            if (tmp != null)
            {
                tmp.text = text;
                Color col = tmp.color;
                col.a = 1;
                tmp.color = col;
                tmp.GetComponent<MeshRenderer>().enabled = true;
            }
        }

        newItem.tag = GameObjectType.INGAME.tag;

        return newItem;
    }

    public override List<BaseTrialObject> GenerateTrial(Trial activeTrial, LayoutParameter layout,
        GameEventListener<BaseEvent> eventListener,
        GameEventListener<BaseEvent> removeItemListener)
    {
        ResetTrialItems();

        float cameraX = Camera.main.gameObject.GetLogicalPositionX();
        float cameraY = Camera.main.gameObject.GetLogicalPositionY();

        int maxItemsOnScreen = module.adaptation.levelSettings.moduleSettings.maxItemsOnScreen;

        List<TrialItem> fullList = new List<TrialItem>();
        IList<TrialItem> targets = activeTrial.GetTargets();
        IList<TrialItem> distractors = activeTrial.GetDistractors();

        // Distractors are capped so that targets plus distractors fit within maxItemsOnScreen; if
        // the targets alone reach the cap, no distractors are added.
        if (distractors.Count > 0)
        {
            int targetDistractorCount = distractors.Count;
            if (targetDistractorCount + targets.Count > maxItemsOnScreen)
            {
                targetDistractorCount = maxItemsOnScreen - targets.Count;

                Debug.LogWarning(string.Format("FlowGame can only show {0} items, reducing distractor count from {1} to {2}", maxItemsOnScreen, distractors.Count, targetDistractorCount));
            }
            for (int i = 0; i < targetDistractorCount; i++)
            {
                fullList.Add(distractors[i]);
            }
            // Pads the distractors up to minItems - 1, reusing them first in order and then at
            // random. Example: with minItems 5 and two distractors, count is 2, so distractors 0
            // and 1 are each added a second time.
            int minItems = module.adaptation.levelSettings.adaptationSettings.minItems;
            int count = Mathf.Max(0, minItems - 1 - fullList.Count);
            for (int i = 0; i < count; i++)
            {
                var distractor = distractors[i < distractors.Count ? i : RandRange.RandInt(rand, 0, distractors.Count)];
                fullList.Add(distractor);
            }
        }

        fullList.AddRange(targets);
        fullList.Shuffle();

        float itemSize = 0.33f;

        int flowItemType = -1;
        List<TextMeshPro> textMeshPros = new List<TextMeshPro>();
        // Angular step per item. Each step is scaled by 0.9 to 1.0, so the items cover 90 to 100
        // percent of a circle from a random start and never wrap past the first. With four items
        // the base step is a quarter turn.
        float moveDir = 2 * Mathf.PI / (fullList.Count);
        float phase = RandRange.RandFloat(0, 2 * Mathf.PI);

        List<BaseTrialObject> trialObjects = new List<BaseTrialObject>(fullList.Count);
        for (int i = 0; i < fullList.Count; i++)
        {
            var trial = fullList[i];
            BaseTrialObject tmp = CreateItem(itemSize, trial, trial.RichText, true, 0f, 0f, 0f, 0f);
            FlowItem flowItem = tmp.GetComponent<FlowItem>();

            tmp.Item = trial.Clone();

            // Only clickable items get the click listener; FlowTrialObject removes all click
            // listeners on reset, so reused objects do not keep old ones.
            if (trial.canClick)
                tmp.gameObject.AddEventListener<MouseClickedEvent>(eventListener.Invoke);

            // The type is drawn once, from the first item's options, and reused for every item in
            // the trial.
            if (flowItemType == -1)
                flowItemType = RandRange.RandInt(0, flowItem.flowItemTypes.Length);

            flowItem.selectedFlowItemIndex = flowItemType;
            flowItem.SelectedFlowItemType.RandomizeSprite();
            flowItem.UpdateSprite(false);

            // Ellipse radii in logical units, wider horizontally: 0.5 to 0.6 across and 0.45 to
            // 0.5 up and down.
            float distX = RandRange.RandFloat(0.5f, 0.6f);
            float distY = RandRange.RandFloat(0.45f, 0.5f);

            float offsetX = Mathf.Cos(phase) * distX;
            float offsetY = Mathf.Sin(phase) * distY;
            phase += RandRange.RandFloat(0.9f, 1f) * moveDir;

            tmp.gameObject.SetObjectLayer(ObjectLayer.FOREGROUND_2);
            tmp.gameObject.SetLogicalPosition(cameraX + offsetX, cameraY + offsetY);

            textMeshPros.Add(tmp.GetComponentInChildren<TextMeshPro>());
            trialObjects.Add(tmp.GetComponent<BaseTrialObject>());
        }
        // Text sizes are normalized across the whole set, once all labels exist.
        ItemTextResizer.NormalizeTextSize(textMeshPros);

        // Sends the worm back to the camera centre while keeping its own z.
        module.worm.TargetLogicalPosition = new Vector3(cameraX, cameraY, module.worm.transform.position.z);
        module.worm.State = Worm.WormState.IDLE;
        module.cameraSpeed = FlowGame.DEFAULT_CAMERA_SPEED;

        return trialObjects;
    }
}
