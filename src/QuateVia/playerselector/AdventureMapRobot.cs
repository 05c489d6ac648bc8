/*
 * Plays the adventure map automatically through a coroutine that starts one second after the
 * component is enabled. The coroutine then makes one pass about every 0.125 real seconds. On each
 * pass the first open piece of UI found gets a button click. Otherwise, while the avatar stands
 * still, it clicks the nearest visible clickable that was not visited recently, or else walks
 * toward a quest object or the end portal along map paths. Between passes it keeps a pending click
 * with its timeout and a quest target ID, and static visit records spread clicks out over time.
 * All waits use real time, so Time.timeScale does not slow the robot.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adventuremap;
using QuateVia.treasure;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.playerselector
{
    public class AdventureMapRobot : Robot
    {
        /// <summary>
        /// Holds the running routine so that enabling or disabling first stops any earlier run,
        /// leaving at most one running.
        /// </summary>
        private Coroutine robotRoutine;
        public static string selectPlayerName;
        private AdventureMapLevelSelector module;
        private MapPortalNode endPortal;
        /// <summary>
        /// A bit mask for the layer named Terrain, used by the raycasts in TryToFollowPath.
        /// </summary>
        private int terrainLayer;
        /// <summary>
        /// Holds the clickable most recently clicked. While it is set, a pass does nothing but wait
        /// for its onClick or for the timer to pass 1.
        /// </summary>
        private MapObjectClickable WaitingToClick;
        private float WaitingToClickTimer;
        /// <summary>
        /// Holds the map object ID being walked to; 0 means none. Being static, it survives
        /// re-enabling and is shared by all robots.
        /// </summary>
        private static int GoingToQuestObjectPathNode;

        public override void Awake()
        {
            base.Awake();
            terrainLayer = 1 << LayerMask.NameToLayer("Terrain");
            if (module == null)
            {
                module = GameModule.FindModule<AdventureMapLevelSelector>();
            }
        }
        private IEnumerator RunRobot(float delay = 0)
        {
            if (delay > 0)
            {
                yield return new WaitForSecondsRealtime(delay);
            }
            // Polls every 0.25 s until an avatar navigator exists.
            AvatarNavigator avatarNav = null;
            while (avatarNav == null)
            {
                avatarNav = AvatarNavigator.Instance;
                yield return new WaitForSecondsRealtime(0.25f);
            }
            // The locomotion component is read once, from the navigator found here.
            AvatarLocomotion locomotion = avatarNav.GetComponent<AvatarLocomotion>();
            while (true)
            {
                if (AvatarNavigator.Instance == null)
                {
                    yield return new WaitForSecondsRealtime(0.5f);
                    continue;
                }
                Vector3 avatarPosition = AvatarNavigator.Instance.transform.position;
                if (WaitingToClick != null)
                {
                    // Standing still adds 0.15 per 0.15 s step, so the wait clears after 7 steps
                    // (1.05). Moving adds 0.0225 per step, so it needs 45 steps (1.0125), about
                    // 6.75 s.
                    float waitTime = 0.15f;
                    if (!locomotion.IsMoving)
                    {
                        WaitingToClickTimer += waitTime;
                    }
                    else
                    {
                        WaitingToClickTimer += waitTime * 0.15f;
                    }

                    if (WaitingToClickTimer > 1f)
                    {
                        ClearWaitingToClick();
                    }

                    yield return new WaitForSecondsRealtime(waitTime);
                    continue;
                }
                AdventureMap map = AdventureMap.Instance;

                // The quest target is dropped when its object can no longer be found, or once the
                // avatar is within about 4.47 units of it. The test compares the squared distance
                // with 20.
                if (GoingToQuestObjectPathNode != 0)
                {
                    IdentifiableMapObject obj = map.FindMapObjectByID(GoingToQuestObjectPathNode);
                    if (obj == null)
                    {
                        GoingToQuestObjectPathNode = 0;
                    }
                    else
                    {
                        float distance = (obj.transform.position - avatarPosition).sqrMagnitude;
                        if (distance < 20)
                        {
                            Debug.Log("Visited quest object "+obj.name);
                            GoingToQuestObjectPathNode = 0;
                        }
                    }
                }
                // Open UI is checked in a fixed order: inventory, banner popup, treasure cards,
                // conversation, then the level inputs. Only the first match is handled on each
                // pass.
                var bannerPopup = FindObjectOfType<AnimatedBannerPopup>();
                var cardMenu = FindObjectOfType<TreasureCardsMenu>();
                if (AdventureMapLevelSelector.Instance.inventoryActivator.IsInventoryOpen)
                {
                    ClickRandomClickable();
                }
                else if (bannerPopup != null && bannerPopup.gameObject.activeInHierarchy)
                {
                    ClickSomeButtonUnder(bannerPopup.transform);
                }
                else if (cardMenu != null && cardMenu.gameObject.activeInHierarchy)
                {
                    ClickSomeButtonUnder(cardMenu.transform);
                }
                else if (ConversationSystem.HasInstance && ConversationSystem.Instance.gameObject.activeInHierarchy && ConversationSystem.Instance.enabled)
                {
                    ClickSomeButtonUnder(ConversationSystem.Instance.transform);
                }
                else if (AdventureMapLevelSelector.Instance.EnableInputs)
                {
                    if (AdventureMapLevelSelector.Instance.radialLevelMenu.gameObject.activeInHierarchy)
                    {
                        var buttons = AdventureMapLevelSelector.Instance.radialLevelMenu.transform.GetComponentsInChildren<Button>();
                        // The radial level menu gets a click on the first button after Shuffle.
                        buttons.Shuffle();
                        buttons[0].OnPointerClick(new PointerEventData(EventSystem.current));
                    }
                    else if (!locomotion.IsMoving)
                    {
                        // New targets are chosen only while the avatar stands still.
                        List<MapObjectClickable> objects = new List<MapObjectClickable>(FindObjectsOfType<MapObjectClickable>());
                        bool foundSomethingToClick = false;
                        if (objects.Count > 0)
                        {
                            if (objects.Count > 1)
                            {
                                // Sorting by squared distance, ascending, puts the nearest
                                // clickable first, so the first one that qualifies is clicked.
                                objects.Sort((a, b) =>
                                {
                                    float distA = (a.transform.position - avatarPosition).sqrMagnitude;
                                    float distB = (b.transform.position - avatarPosition).sqrMagnitude;
                                    if (distA < distB) return -1;
                                    if (distA > distB) return 1;
                                    return 0;
                                });
                            }

                            foreach (MapObjectClickable clickable in objects)
                            {
                                // A clickable qualifies when it can be clicked, is active, and is
                                // inside the map camera's view. It must also not have been visited
                                // recently and must not be the start portal.
                                if (clickable.CanClick() && clickable.gameObject.activeInHierarchy && CameraFrustumPlanes.IsPointVisibleInViewPort(AdventureMap.Instance.MapCamera, clickable.transform.position) && !VisitedRecently(clickable) && !IsBackPortal(clickable))
                                {
                                    clickable.OnPointerClick(new PointerEventData(EventSystem.current));
                                    // The listener is added after the synthetic click, so only a
                                    // later onClick call ends the wait early.
                                    clickable.onClick.AddListener(WaitClickListener);
                                    foundSomethingToClick = true;
                                    WaitingToClick = clickable;
                                    WaitingToClickTimer = 0;
                                    // Yielding inside the loop and then breaking ends this pass
                                    // after one click.
                                    RememberVisit(clickable);
                                    Debug.Log("Going to click " + clickable.name);
                                    yield return new WaitForSecondsRealtime(0.25f);
                                    break;
                                }
                            }
                        }

                        if (!foundSomethingToClick)
                        {
                            MapPath pathUnderPlayer = AdventureMap.Instance.PathManager.GetPathAtPoint(avatarPosition);

                            if (pathUnderPlayer == null)
                            {
                                // Off any path the avatar takes a random step. The int version of
                                // Random.Range excludes its upper bound, so each axis offset is
                                // between -10 and 9.
                                AvatarNavigator.Instance.NavigateTo(AvatarNavigator.Instance.transform.position + new Vector3(Random.Range(-10, 10), 0, Random.Range(-10, 10)));
                                yield return new WaitForSecondsRealtime(0.25f);
                            }
                            else
                            {
                                int targetObjectID = GoingToQuestObjectPathNode;
                                // With no quest target, the default is the end portal. With an
                                // active quest, one random existing object is stored as the quest
                                // target: a key location while keys remain, otherwise the quest's
                                // begin node or end gate.
                                if (targetObjectID == 0)
                                {
                                    targetObjectID = map.endPortalID;
                            
                                    QuestState.Quest quest = AdventureState.Instance.QuestState.ActiveQuest;
                                    if (quest != null)
                                    {
                                        var objectChoices = new List<int>();
                                        if (!quest.AreAllKeysCompleted())
                                        {
                                            objectChoices.AddRange(quest.keyLocations);
                                        }
                                        else
                                        {
                                            objectChoices.Add(quest.questBeginNodeID);
                                            objectChoices.Add(quest.endGateNodeID);
                                        }
                                        objectChoices.Shuffle();
                                        
                                        foreach (int choice in objectChoices)
                                        {
                                            IdentifiableMapObject choiceObject = map.FindMapObjectByID(choice);
                                            if (choiceObject == null)
                                            {
                                                continue;
                                            }

                                            GoingToQuestObjectPathNode = choice;
                                            Debug.Log("Going to quest object "+ choice +" "+ choiceObject.name);
                                            break;
                                        }
                                    }
                                }


                                IdentifiableMapObject objectWereGoingTo = map.FindMapObjectByID(targetObjectID);
                                // Direct navigation is tried first. When it fails, the robot
                                // follows the route of map paths toward the target.
                                bool result = AvatarNavigator.Instance.NavigateTo(objectWereGoingTo.transform.position);
                                

                                if (!result)
                                {
                                    List<MapPath> mainRoute1 = new List<MapPath>();
                                    // Routes toward the target are gathered from both ends of the
                                    // path under the avatar.
                                    map.PathManager.IsNodeReachable(pathUnderPlayer.fromID, targetObjectID, null, mainRoute1);

                                    List<MapPath> mainRoute2 = new List<MapPath>();
                                    map.PathManager.IsNodeReachable(pathUnderPlayer.toID, targetObjectID, null, mainRoute2);

                                    List<MapPath> pathToFollow = mainRoute1;
                                    // The longer route is kept; lengths 3 and 5 pick route 2. When
                                    // the lengths are equal and not zero, the route that starts
                                    // with the current path wins, and route 1 wins if both do.
                                    if (mainRoute2.Count > mainRoute1.Count)
                                    {
                                        pathToFollow = mainRoute2;
                                    }
                                    else if (mainRoute2.Count == mainRoute1.Count && mainRoute1.Count > 0)
                                    {
                                        if (mainRoute2[0] == pathUnderPlayer)
                                        {
                                            pathToFollow = mainRoute2;
                                        }

                                        if (mainRoute1[0] == pathUnderPlayer)
                                        {
                                            pathToFollow = mainRoute1;
                                        }
                                    }

                                    bool FoundLocation = false;
                                    // The second path of the route is tried first, then the first
                                    // path. A success waits one second so the avatar can start
                                    // moving.
                                    if (pathToFollow.Count > 1)
                                    {
                                        FoundLocation = TryToFollowPath(pathToFollow, 1);
                                    }

                                    if (!FoundLocation && pathToFollow.Count > 0)
                                    {
                                        FoundLocation = TryToFollowPath(pathToFollow, 0);
                                    }

                                    if (FoundLocation)
                                    {
                                        yield return new WaitForSecondsRealtime(1f);
                                    }
                                }
                            }

                        }
                    }

                }

                // Sets the delay between ordinary passes.
                yield return new WaitForSecondsRealtime(0.125f);
            }
        }

        private bool IsBackPortal(MapObjectClickable o)
        {
            // The start portal is excluded so clicks do not lead the avatar back out the way it
            // came.
            return AdventureMap.Instance.startPortalID == o.GetComponent<IdentifiableMapObject>().mapObjectID;
        }

        private void ClearWaitingToClick()
        {
            WaitingToClick.onClick.RemoveListener(WaitClickListener);
            WaitingToClick = null;
        }

        private void WaitClickListener()
        {
            Debug.Log("Clicked "+WaitingToClick.name);
            ClearWaitingToClick();
        }

        /// <summary>
        /// Does nothing when there are no buttons. Random.Range(0, 3) gives 0, 1 or 2, so a button
        /// named NextButton, if present, is pressed two times in three. Otherwise the first button
        /// after Shuffle is pressed.
        /// </summary>
        private static void ClickSomeButtonUnder(Transform transform)
        {
            var buttons = transform.GetComponentsInChildren<Button>();
            if (buttons.Length == 0)
            {
                return;
            }

            Button nextButton = null;
            foreach (Button b in buttons)
            {
                if (b.name == "NextButton")
                {
                    nextButton = b;
                    break;
                }
            }

            if (Random.Range(0, 3) != 0 && nextButton != null)
            {
                nextButton.OnPointerClick(new PointerEventData(EventSystem.current));
                return;
            }
            buttons.Shuffle();
            buttons[0].OnPointerClick(new PointerEventData(EventSystem.current));
        }

        private bool TryToFollowPath(List<MapPath> pathToFollow, int pathIndex)
        {
            // A route of a single path is sampled at one random point. Every point is accepted
            // only if a ray cast from 20 units above, reaching 50 units down, hits terrain, the
            // point is in the map camera's view, and NavigateTo succeeds.
            if (pathToFollow.Count == 1)
            {
                float sample = Random.Range(0.0f, 1.0f);
                Vector3 pointOnPath = pathToFollow[pathIndex].GetPathPoint(sample);
                RaycastHit hit;
                if (Physics.Raycast(pointOnPath + Vector3.up * 20, Vector3.down, out hit, 50f, terrainLayer))
                {
                    Debug.DrawLine(AvatarNavigator.Instance.transform.position, pointOnPath, Color.green, 1f);
                    if (CameraFrustumPlanes.IsPointVisibleInViewPort(AdventureMap.Instance.MapCamera,
                        pointOnPath))
                    {
                        bool result = AvatarNavigator.Instance.NavigateTo(pointOnPath);
                        if (result)
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                // reverse stays true unless this path's from end joins the next path or, for the
                // last path, its to end joins the previous path.
                bool reverse = true;
                if (pathToFollow.Count > pathIndex + 1)
                {
                    if (pathToFollow[pathIndex].fromID == pathToFollow[pathIndex + 1].toID ||
                        pathToFollow[pathIndex].fromID == pathToFollow[pathIndex + 1].fromID)
                    {
                        reverse = false;
                    }
                }
                else if (pathIndex > 0)
                {
                    if (pathToFollow[pathIndex].toID == pathToFollow[pathIndex - 1].toID ||
                        pathToFollow[pathIndex].toID == pathToFollow[pathIndex - 1].fromID)
                    {
                        reverse = false;
                    }
                }

                float multiplier = 1;
                float start = 1;
                if (!reverse)
                {
                    multiplier = -1;
                    start = 0;
                }

                // Eleven samples are taken: reverse walks t from 1.0 down to 0.0 in steps of 0.1,
                // otherwise from 0.0 up to 1.0. The first sample that is accepted wins.
                for (int i = 0; i <= 10; i++)
                {
                    Vector3 pointOnPath = pathToFollow[pathIndex].GetPathPoint(start - (i * 0.1f) * multiplier);
                    RaycastHit hit;
                    if (Physics.Raycast(pointOnPath + Vector3.up * 20, Vector3.down, out hit, 50f, terrainLayer))
                    {
                        Debug.DrawLine(AvatarNavigator.Instance.transform.position, pointOnPath, Color.green, 1f);
                        if (CameraFrustumPlanes.IsPointVisibleInViewPort(AdventureMap.Instance.MapCamera,
                            pointOnPath))
                        {
                            bool result = AvatarNavigator.Instance.NavigateTo(pointOnPath);
                            if (result)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        private class Visit
        {
            public float RemoveTime;
            public int id;
        }

        /// <summary>
        /// Visit records are static, so the history is shared by all robots and kept across
        /// re-enabling.
        /// </summary>
        private static List<Visit> recentVisits = new List<Visit>();
        private static Dictionary<int, int> VisitedTimes = new Dictionary<int, int>();

        private static bool VisitedRecently(MapObjectClickable o)
        {
            // Expired records are removed before the lookup, and the index is stepped back so no
            // entry is skipped.
            float time = Time.realtimeSinceStartup;
            for (int i = 0; i < recentVisits.Count; ++i)
            {
                Visit visit = recentVisits[i];
                if (visit.RemoveTime < time)
                {
                    recentVisits.RemoveAt(i);
                    i--;
                }
            }

            int id = o.GetComponent<IdentifiableMapObject>().mapObjectID;
            foreach (Visit visit in recentVisits)
            {
                if (visit.id == id)
                {
                    return true;
                }
            }

            return false;
        }

        private static void RememberVisit(MapObjectClickable o)
        {
            int id = o.GetComponent<IdentifiableMapObject>().mapObjectID;

            // The count per object never decreases, so each revisit is blocked longer: the third
            // visit holds for 15 s.
            int visitedTimes = 0;
            VisitedTimes.TryGetValue(id, out visitedTimes);
            visitedTimes++;
            VisitedTimes[id] = visitedTimes;

            Visit v = new Visit();
            v.id = id;
            v.RemoveTime = Time.realtimeSinceStartup + (5 * visitedTimes);
            // Shop and sticker book nodes use a fixed 60 s instead of the growing hold.
            if (o.GetComponent<MapShopNode>() != null || o.GetComponent<MapStickerBookNode>() != null)
            {
                v.RemoveTime = Time.realtimeSinceStartup + 60;
            }
            recentVisits.Add(v);
        }

        private void OnDisable()
        {
            if (robotRoutine != null)
            {
                StopCoroutine(robotRoutine);
            }

            robotRoutine = null;
        }

        private void OnEnable()
        {
            if (robotRoutine != null)
            {
                StopCoroutine(robotRoutine);
            }

            // Each enable restarts the robot with a one-second delay.
            robotRoutine = StartCoroutine(RunRobot(1));
        }
    }
}
