/*
 * Lays out the hot air balloons that carry one round's answer items. Balloons are arranged in an
 * arc in front of the terrain camera at cloud height, and any balloon already standing on a target
 * spot is reused. GenerateTrial picks the items, shuffles them and passes them to
 * InitializeBalloons. InitializeBalloons gets each balloon either from the on-screen set given by
 * VisibleBalloons or from CreateItemBalloon, which pulls an idle balloon from trialItemPool or
 * instantiates itemItemPrefab. Visible balloons that are not reused are sent fleeing, so a new
 * round replaces the old one without popping.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PirateGameItemFactory : ItemFactory
{
    /// <summary>
    /// Gives the adaptation settings that size the arc and the active trial that picks the rise
    /// value.
    /// </summary>
    public PirateGame module;

    /// <summary>
    /// Camera whose position, forward axis, field of view and aspect set where balloons are placed.
    /// </summary>
    public Camera terrainCamera;

    /// <summary>
    /// Its position gives both the viewing distance of the arc and the base height of every
    /// balloon.
    /// </summary>
    public Transform cloudLevel;

    /// <summary>
    /// Hard cap on balloons per round, both when items are picked and when the arc is sized.
    /// </summary>
    public int maxBalloonLimit = 8;

    /// <summary>
    /// Builds a new list on each read from the active and pooled objects that are not DEACTIVATED
    /// and whose balloon is not rising, fleeing or dropping. Callers may remove from it freely.
    /// </summary>
    public List<HotAirBalloon> VisibleBalloons
    {
        get
        {
            List<HotAirBalloon> list = new List<HotAirBalloon>();

            foreach (var trialItemList in new List<BaseTrialObject>[]{ activeTrialObjects, trialItemPool })
            {
                foreach (var baseItem in trialItemList)
                {
                    if (baseItem.ItemState != BaseTrialObject.TrialItemState.DEACTIVATED)
                    {
                        var balloon = baseItem.GetComponent<HotAirBalloon>();
                        if (!balloon.IsRising && !balloon.IsFleeing && !balloon.IsDropping)
                        {
                            list.Add(balloon);
                        }
                    }
                }
            }

            return list;
        }
    }

    /// <summary>
    /// Places the given number of balloons with null items. CreateItemBalloon shows empty text for
    /// these.
    /// </summary>
    internal List<BaseTrialObject> InitializeBalloons(int balloonCount, GameEventListener<BaseEvent> eventListener = null)
    {
        return InitializeBalloons(new List<TrialItem>(new TrialItem[balloonCount]), eventListener);
    }

    internal List<BaseTrialObject> InitializeBalloons(
        Trial activeTrial, IList<TrialItem> selectedTrialItems,
        GameEventListener<BaseEvent> eventListener)
    {
        // Works out the font and a common text size for the selected items before placing them.
        float itemSize = 8f;
        string trialFont = activeTrial.GetTrialFont();
        float textSize = TrialItem.GetItemTextSize(selectedTrialItems, trialFont, itemSize);

        return InitializeBalloons(selectedTrialItems, eventListener, itemSize, trialFont, textSize);
    }

    internal List<BaseTrialObject> InitializeBalloons(IList<TrialItem> selectedTrialItems,
        GameEventListener<BaseEvent> eventListener = null,
        float itemSize = 0, string trialFont = "", float textSize = 0)
    {
        // Only logs here. The clamp below drops the extra items.
        if (selectedTrialItems.Count > maxBalloonLimit)
        {
            Debug.LogError(string.Format("Maximum balloon count exceeded: {0} > {1}", selectedTrialItems.Count, maxBalloonLimit));
        }

        int defaultItemCount = module.adaptation.levelSettings.adaptationSettings.maxItems * module.adaptation.levelSettings.adaptationSettings.itemCountMultiplier;
        // Rounds the item count up to even, then caps it: maxItems 3 times multiplier 1 gives 3 +
        // 1 = 4, and min(8, 4) = 4.
        int balloonCount = Mathf.Min(maxBalloonLimit, defaultItemCount + (defaultItemCount & 1));

        int requestedItemsCount = Mathf.Clamp(selectedTrialItems.Count, 0, balloonCount);

        List<HotAirBalloon> visibleBalloons = VisibleBalloons;
        List<BaseTrialObject> itemObjects = new List<BaseTrialObject>(requestedItemsCount);
        List<TextMeshPro> balloonTextMeshProInstances = new List<TextMeshPro>();

        if (requestedItemsCount > 0)
        {
            // Distance from the camera to the cloud level, measured along the view axis.
            float cloudLevelCameraDistance = Vector3.Project(cloudLevel.position - terrainCamera.transform.position, terrainCamera.transform.forward).magnitude;

            var aspectFactor = Mathf.Clamp(terrainCamera.aspect, 1, 1.4f);
            // Splits the clamped horizontal view into balloonCount + 1 slots. For example, a 60°
            // FOV with aspect clamped to 1.4 and 4 balloons gives 84 / 5 = 16.8° per slot.
            float angleSpan = terrainCamera.fieldOfView * aspectFactor / (balloonCount + 1) * Mathf.Deg2Rad;

            for (int i = 0; i < requestedItemsCount; ++i)
            {
                TrialItem item = selectedTrialItems[i];

                // Fans out from the centre: i = 0, 1, 2, 3 gives -0.5, +0.5, -1.5 and +1.5 slots.
                float angle = angleSpan * ((i / 2) + 0.5f) * (i % 2 == 0 ? -1 : 1);

                Vector3 position = Vector3.RotateTowards(terrainCamera.transform.forward, terrainCamera.transform.right, angle, 0) * cloudLevelCameraDistance;
                position += terrainCamera.transform.position;
                // Gives heights of +7, +2.5, +2.5 and +7 above cloud level for i = 0 to 3. Read
                // left to right by angle (i = 2, 0, 1, 3), the balloons sit low, high, low, high.
                position.y = cloudLevel.position.y + 4.5f + (((i + 1) / 2) % 2 == 0 ? 2.5f : -2f);

                HotAirBalloon balloon = null;
                for (int j = 0; j < visibleBalloons.Count; ++j)
                {
                    HotAirBalloon preExistingBalloon = visibleBalloons[j];

                    // we are reusing the pre-existing balloon object if it is viable
                    if (!preExistingBalloon.isHit && !preExistingBalloon.IsFleeing && !preExistingBalloon.IsRising
                        && Vector3.Distance(preExistingBalloon.transform.position, position) < 0.05f)
                    {
                        // Removing it keeps the reused balloon out of the fleeing pass below.
                        visibleBalloons.RemoveAt(j);
                        preExistingBalloon.GetComponent<TrialObject>().ItemState = BaseTrialObject.TrialItemState.DISABLED;
                        preExistingBalloon.SetText(item.RichText);

                        balloon = preExistingBalloon;
                        break;
                    }
                }

                if (balloon == null)
                {
                    // tell this balloon that it is about to rise
                    balloon = CreateItemBalloon(item, position, eventListener);

                    // Makes sure the new balloon is not in the list that is sent fleeing below.
                    for (int j = 0; j < visibleBalloons.Count; j++)
                    {
                        if (object.ReferenceEquals(balloon, visibleBalloons[j]))
                        {
                            visibleBalloons.RemoveAt(j);
                            break;
                        }
                    }

                    // With no active trial, a random value between 2 and 2.5 is used. Otherwise
                    // 0.2 is used.
                    float animationPercentage = module.activeTrial == null ? RandRange.RandFloat(2, 2.5f) : 0.2f;
                    balloon.StartRisingAnimation(animationPercentage);
                } else
                {
                    balloon.Item = item;
                }

                itemObjects.Add(balloon.GetComponent<TrialObject>());

                SetTrialItemParent(balloon.transform, true, true);
                balloonTextMeshProInstances.Add(balloon.tmp);
            }
        }

        // Runs backwards so RemoveAt does not skip entries. Every visible balloon not claimed
        // above flees toward the side of x = 0 it is on.
        for (int i = visibleBalloons.Count - 1; i >= 0; --i)
        {
            HotAirBalloon balloon = visibleBalloons[i];
            if (!balloon.IsFleeing && !balloon.IsDropping)
            {
                balloon.StartFleeingAnimation(balloon.transform.position.x < 0 ? HotAirBalloon.Direction.LEFT : HotAirBalloon.Direction.RIGHT);
            }

            visibleBalloons.RemoveAt(i);
            SetTrialItemParent(balloon.transform, false, true);
        }

        // Evens out text size across only the balloons used this round.
        ItemTextResizer.NormalizeTextSize(balloonTextMeshProInstances);
        return itemObjects;
    }

    public override IList<BaseTrialObject> GenerateTrial(
        Trial activeTrial,
        GameEventListener<BaseEvent> eventListener,
        GameEventListener<BaseEvent> removeItemListener)
    {
        // Clears the previous round's items before new ones are picked.
        ResetTrialItems();

        List<TrialItem> distractorTrialItems = activeTrial.GetDistractors();
        List<TrialItem> targetTrialItems = activeTrial.GetTargets();

        List<TrialItem> selectedTrialItems = new List<TrialItem>(maxBalloonLimit);
        // Targets are taken before distractors, so when the cap is hit only distractors are
        // dropped.
        foreach (var items in new [] { targetTrialItems, distractorTrialItems })
        {
            bool maxedOut = false;
            foreach (var item in items)
            {
                if (selectedTrialItems.Count >= maxBalloonLimit)
                {
                    maxedOut = true;
                    Debug.LogWarning(string.Format("Unable to create all the {0} + {1} items, since the maximum count limit is {2} items", targetTrialItems.Count, distractorTrialItems.Count, maxBalloonLimit));
                    break;
                }

                selectedTrialItems.Add(item);
            }

            if (maxedOut)
            {
                break;
            }
        }

        // Shuffling decides which arc slot each item gets.
        selectedTrialItems.Shuffle();

        return InitializeBalloons(activeTrial, selectedTrialItems, eventListener);
    }

    public override BaseTrialObject CreateItem(TrialItem item)
    {
        // Placed at the world origin with no click listener.
        Vector3 itemPosition = Vector3.zero;
        HotAirBalloon balloon = CreateItemBalloon(item, itemPosition, null);
        if (balloon == null)
        {
            return null;
        }
        return balloon.GetComponent<TrialObject>();
    }

    public HotAirBalloon CreateItemBalloon(TrialItem item, Vector3 position,
        GameEventListener<BaseEvent> eventListener,
        bool showText = true)
    {
        HotAirBalloon trialObject = null;
        // Reuses the first idle pooled balloon, skipping any that are still animating.
        for (int i = 0; i < trialItemPool.Count; i++)
        {
            BaseTrialObject baseTrialObject = trialItemPool[i];
            if (baseTrialObject.ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
            {
                HotAirBalloon balloon = baseTrialObject.GetComponent<HotAirBalloon>();
                if (balloon.IsFleeing || balloon.IsDropping || balloon.IsRising)
                {
                    continue;
                }

                trialObject = balloon;

                ResetItemObject(baseTrialObject);
                baseTrialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
                
                baseTrialObject.gameObject.SetClickable(false);
                
                break;
            }
        }

        if (trialObject == null)
        {
            // Only newly made balloons get the click listener attached.
            var behaviour = UnityEngine.Object.Instantiate(itemPrefab) as TrialObject;
            trialObject = behaviour.GetComponent<HotAirBalloon>();

            if (eventListener != null)
            {
                behaviour.gameObject.AddEventListener<MouseClickedEvent>(eventListener.Invoke);
            }

            if (trialObject != null)
            {
                ResetItemObject(behaviour);
                behaviour.ItemState = BaseTrialObject.TrialItemState.DISABLED;

                trialItemPool.Add(behaviour);
            }
            else
            {
                Debug.LogError("Unable to use prefab " + itemPrefab.name + " as a HotAirBalloon");
            }
        }

        // Detaches the balloon from the trial parent before it is placed.
        SetTrialItemParent(trialObject.transform, false, true);
        trialObject.transform.position = position;
        trialObject.tag = GameObjectType.INGAME.tag;

        // A reused or new balloon must start with no hit or animation state.
        if (trialObject.isHit || trialObject.IsFleeing || trialObject.IsDropping || trialObject.IsRising)
        {
            throw new Exception(string.Format("Balloon should be resetted, but for some reason it's not! Fleeing: {0}, hit: {1}, dropping: {2}, rising: {3}", trialObject.IsFleeing, trialObject.isHit, trialObject.IsDropping, trialObject.IsRising) );
        }

        trialObject.Item = item;
        // Starts with its text faded, and the balloon stays unclickable until another caller
        // enables it.
        trialObject.FadeText(true, 0f, 0f);

        if (item != null)
        {
            trialObject.SetText(item.RichText);
        } else
        {
            trialObject.Text = string.Empty;
        }

        trialObject.gameObject.SetClickable(false);
        return trialObject;
    }
}
