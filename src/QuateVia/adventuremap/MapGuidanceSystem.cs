/*
 * Guides the player across the adventure map by marking the main route between the start and end
 * portals, and by laying animated arrows and a scrolling path material along a route to the
 * current quest goal. Quest and conversation events, and large movements of the avatar or of the
 * goal, only raise a dirty flag. LateUpdate consumes that flag, RepointGuideArrows picks a
 * destination and finds a route through the path manager, and PointArrowsTo rebuilds the arrows.
 * Before marking a new route, PointArrowsTo restores the line materials it swapped and the line
 * points it reversed. AnimateArrows then moves each arrow along its path and fades it by distance
 * to the avatar.
 */
using System;
using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    ///  Required for arrows to point on the map, also responsible for highlighting main route.
    /// </summary>
    public class MapGuidanceSystem : MonoBehaviour
    {
        public static bool HasInstance
        {
            get
            {
                return _instance != null;
            }
        }

        public static MapGuidanceSystem Instance
        {
            get
            {
                return _instance;
            }
        }

        private static MapGuidanceSystem _instance;

        /// <summary>
        /// Sampled with the squared distance to the player, normalised to 0..1; multiplied with the
        /// curve below, which is sampled with the arrow's position along its path.
        /// </summary>
        [SerializeField] private AnimationCurve arrowAlphaCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        [SerializeField] private AnimationCurve arrowAlphaCurvePath = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        [SerializeField] private GameObject guideArrowPrefab;
        [SerializeField] private float guideArrowSpeed = 0.25f;
        [SerializeField] private Material guidedPathMat;
        /// <summary>
        /// Per-instance copy so that changing its scroll property never alters the shared material
        /// asset; it is destroyed in OnDestroy.
        /// </summary>
        private Material guidedPathMatInstance;
        private List<GuideArrow> arrows;
        private float arrowAnimationTime;
        private bool arrowsActive;
        /// <summary>
        /// Seconds of fade, clamped to 0..1, that scale every arrow's alpha; it is never reset in
        /// this class.
        /// </summary>
        private float fadeIn;

        /// <summary>
        /// Dirty flag consumed once per LateUpdate, so several events in one frame cause a single
        /// re-route.
        /// </summary>
        private bool needToRepointQuestGuideArrows;

        public List<MapPath> MainRoutePaths { get; private set; }

        /// <summary>
        /// Compared by reference in PointArrowsTo; passing the same list object again leaves the
        /// arrows and materials untouched.
        /// </summary>
        private List<MapPath> currentlyPointedPath;
        /// <summary>
        /// Materials replaced by the guided material, kept so they can be put back when the route
        /// changes.
        /// </summary>
        private readonly Dictionary<MapPath, Material> originalPathMaterials = new Dictionary<MapPath, Material>();
        /// <summary>
        /// Paths whose line renderer points were flipped; flipping them again restores the original
        /// order.
        /// </summary>
        private readonly HashSet<MapPath> visuallyReversedPaths = new HashSet<MapPath>();

        /// <summary>
        /// Goal chosen by the last successful quest route; null when no quest route is active,
        /// which turns off the movement checks in LateUpdate.
        /// </summary>
        private IdentifiableMapObject arrowsPointToNode;
        /// <summary>
        /// These positions are recorded when the route is built; moving more than sqrt(300), about
        /// 17.3 units, away from either triggers a re-route.
        /// </summary>
        private Vector3 arrowsPointToNodeLastPosition;
        private Vector3 playerLastPosition;

        private void Awake()
        {
            _instance = this;

            if (guidedPathMat != null)
            {
                guidedPathMatInstance = Instantiate(guidedPathMat);
            }
        }

        private void Start()
        {
            // The same dirty flag is also raised when the active quest changes state or a key is
            // collected.
            ConversationSystem.Instance.conversationEndCallback += ConversationStarted;
            // Quest begin and end re-run AddQuestListeners so whichever quest is then active gets
            // its listeners.
            AdventureState.Instance.QuestState.questBeginEvent += QuestChangedEvent;
            AdventureState.Instance.QuestState.questEndEvent += QuestChangedEvent;
            AddQuestListeners();

            // Routing is deferred to the first LateUpdate.
            needToRepointQuestGuideArrows = true;
        }

        private void OnDestroy()
        {
            _instance = null;

            if (guidedPathMatInstance != null)
            {
                Destroy(guidedPathMatInstance);
                guidedPathMatInstance = null;
            }

            if (ConversationSystem.Instance != null)
            {
                ConversationSystem.Instance.conversationEndCallback -= ConversationStarted;
            }
        }

        /// <summary>
        ///  Highlight the route on the map between current position and end position!
        /// </summary>
        public void HighlightMainRoute(AdventureMap map)
        {
            try
            {
                // Exceptions thrown in this block land in the catch below, where they are logged
                // and not rethrown.
                if (map.startPortalID == 0)
                {
                    throw new InvalidOperationException("Start portal should be set!");
                }

                // end portal is looked up if missing
                if (map.endPortalID == 0)
                {
                    List<MapPortalNode> nodes = map.NodeManager.FindPortalNodes();
                    MapPortalNode endPortalNode = nodes.Find(p => p.portalType == MapPortalNode.PortalType.End);
                    if (endPortalNode == null)
                    {
                        throw new NullReferenceException("No end portal found!");
                    }
                    // The found ID is written back to the map, so later calls skip this search.
                    map.endPortalID = endPortalNode.GetComponent<IdentifiableMapObject>().mapObjectID;
                }

                // get main route paths
                List<MapPath> mainRoutePaths = new List<MapPath>();
                // The empty list is passed as routePaths and read back afterwards as the ordered
                // route.
                if (!map.PathManager.IsNodeReachable(map.startPortalID, map.endPortalID, routePaths: mainRoutePaths))
                {
                    Debug.LogWarning("Cannot highlight main route through map!");
                    // portal cannot be reached
                    return;
                }

                for (var index = 0; index < mainRoutePaths.Count; index++)
                {
                    MapPath path = mainRoutePaths[index];
                    path.SetIsMainRoute(true);
                }

                // Assigned only when a route was found, so a failed call keeps any earlier value.
                this.MainRoutePaths = mainRoutePaths;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception while highlighting main route on the map!");
                Debug.LogException(e);
            }
        }

        private void PointArrowsTo(List<MapPath> pathToFollow, int startNode, int endNode)
        {
            try
            {
                // Reference comparison: RepointGuideArrows builds a new list per quest route, so
                // these always rebuild, while repeated main-route calls pass the same list and do
                // nothing.
                if (this.currentlyPointedPath != pathToFollow)
                {
                    currentlyPointedPath = pathToFollow;

                    if (arrows != null)
                    {
                        foreach (GuideArrow a in arrows)
                        {
                            Destroy(a.arrow);
                        }
                    }

                    // Previous materials are restored before the new route is marked; otherwise
                    // the guided material would stay on paths that are no longer part of the
                    // route.
                    foreach (KeyValuePair<MapPath, Material> pair in originalPathMaterials)
                    {
                        pair.Key.pathLineRenderer.sharedMaterial = pair.Value;
                    }
                    originalPathMaterials.Clear();

                    foreach (MapPath reversedPath in visuallyReversedPaths)
                    {
                        // A second reversal returns the points to their original order, so the new
                        // route starts from the paths' stored direction.
                        ReverseVisualPath(reversedPath);
                    }
                    visuallyReversedPaths.Clear();

                    HashSet<MapPath> reversedPaths = new HashSet<MapPath>();
                    // Reversal here happens whether or not an arrow prefab is set; only arrow
                    // creation depends on the prefab.
                    FixRoutePathDirections(pathToFollow, startNode, endNode, reversedPaths);
                    visuallyReversedPaths.UnionWith(reversedPaths);

                    // construct new arrows
                    if (guideArrowPrefab != null)
                    {
                        arrows = new List<GuideArrow>();
                        foreach (MapPath path in pathToFollow)
                        {
                            // The material is swapped on every path of the route, including short
                            // ones that get no arrow.
                            if (guidedPathMatInstance != null)
                            {
                                if (!originalPathMaterials.ContainsKey(path))
                                {
                                    originalPathMaterials[path] = path.pathLineRenderer.sharedMaterial;
                                }
                                path.pathLineRenderer.sharedMaterial = guidedPathMatInstance;
                            }

                            float pathLength = path.ApproximateLength();
                            // Paths whose approximate length is under 12 get no arrow but keep the
                            // guided material.
                            if (pathLength < 12)
                            {
                                continue;
                            }

                            bool reversed = reversedPaths.Contains(path);
                            float pathAnimTime = 0.5f;
                            float relativeArcLength;
                            float[] arcLengths = null;
                            // Only the initial placement uses time 0.5; AnimateArrows moves each
                            // arrow along its path afterwards.
                            Vector3 pathPoint = path.ComputePathPointEvenly(pathAnimTime, ref arcLengths, pathLength, out relativeArcLength, 256);
                            Vector3 pathDir = path.GetPathDirection(relativeArcLength);
                            if (reversed)
                            {
                                // On a reversed path the direction is negated so the arrow faces
                                // the way the route is travelled.
                                pathDir = -pathDir;
                            }
                            GameObject newArrow = Instantiate(guideArrowPrefab, pathPoint, Quaternion.LookRotation(pathDir), transform);
                            // Arrows start inactive; resetting arrowsActive below makes
                            // AnimateArrows switch them on at its next call.
                            newArrow.SetActive(false);
                            arrows.Add(new GuideArrow(newArrow, path, reversed));
                        }
                        arrowsActive = false;
                    }

                    // The whole guidance object is shown or hidden from the player's guide-arrow
                    // setting, which defaults to shown.
                    if (player.PlayerHandler.CurrentPlayer != null && player.PlayerHandler.CurrentPlayer.progress != null)
                        gameObject.SetActive(player.PlayerHandler.CurrentPlayer.progress.GetSetting<bool>(player.ProgressID.showAdventureMapGuideArrowsSetting, true));
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception while highlighting main route on the map!");
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// One spawned arrow, the path it runs along, and whether it travels that path from its end
        /// to its start.
        /// </summary>
        private class GuideArrow
        {
            public GameObject arrow;
            public SpriteRenderer spriteRenderer;
            public MapPath path;
            public bool reversedPath;

            public GuideArrow(GameObject arrow, MapPath path, bool reversedPath)
            {
                this.arrow = arrow;
                this.path = path;
                this.reversedPath = reversedPath;
                this.spriteRenderer = arrow.GetComponentInChildren<SpriteRenderer>();
            }
        }

        /// <summary>
        /// Walks the route from the start node and flips any path stored in the opposite direction.
        /// For example, with start node 3 and a first path stored from 5 to 3, fromID 5 differs
        /// from 3, so that path is reversed and node 5 becomes the next expected start.
        /// </summary>
        private void FixRoutePathDirections(List<MapPath> route, int startNodeID, int endNodeID, HashSet<MapPath> reversedPaths)
        {
            // validate route
            if (route == null || route.Count < 1)
            {
                return;
            }

            AdventureMap map = AdventureMap.Instance;

            IdentifiableMapObject startNode = map.FindMapObjectByID(startNodeID);
            IdentifiableMapObject endNode = map.FindMapObjectByID(endNodeID);
            if (startNode == null || endNode == null)
            {
                Debug.LogError("Didn't find route start and/or end nodes, with IDs: " + startNodeID + ", " + endNodeID);
                return;
            }

            int nextNode = startNodeID;
            for (int i = 0; i < route.Count; ++i)
            {
                MapPath path = route[i];

                bool reversed = false;

                // fix paths
                if (path.fromID != nextNode)
                {
                    ReverseVisualPath(path);
                    reversed = true;
                    reversedPaths.Add(path);
                }

                // A flipped path is travelled from toID to fromID, so fromID is the node reached.
                nextNode = reversed ? path.fromID : path.toID;

                // validate end node
                if (i == (route.Count - 1))
                {
                    if (nextNode != endNodeID)
                    {
                        Debug.LogWarning("Route final path " + path + " does not connect to the given end node " + endNodeID);
                    }
                }
            }
        }

        private void ReverseVisualPath(MapPath path)
        {
            if (path.pathLineRenderer != null)
            {
                // Only the renderer's point order changes; fromID and toID stay the same, which is
                // why reversals are tracked in a separate set.
                Vector3[] positions = new Vector3[path.pathLineRenderer.positionCount];
                path.pathLineRenderer.GetPositions(positions);
                Array.Reverse(positions);
                path.pathLineRenderer.SetPositions(positions);
            }
        }

        protected void QuestStateChanged()
        {
            needToRepointQuestGuideArrows = true;
        }

        private void ConversationStarted()
        {
            needToRepointQuestGuideArrows = true;
        }

        private void LateUpdate()
        {
            if (arrowsPointToNode != null)
            {
                // The squared distance is compared with 300, so a move of about 17.3 units or more
                // re-routes.
                if ((arrowsPointToNodeLastPosition - arrowsPointToNode.transform.position).sqrMagnitude > 300)
                {
                    needToRepointQuestGuideArrows = true;
                }

                if ((playerLastPosition - AvatarNavigator.Instance.transform.position).sqrMagnitude > 300)
                {
                    needToRepointQuestGuideArrows = true;
                }
            }

            if (needToRepointQuestGuideArrows)
            {
                needToRepointQuestGuideArrows = false;
                RepointGuideArrows();
            }

            // Arrows animate every frame, whether or not a re-route happened.
            AnimateArrows();
        }

        private void QuestChangedEvent()
        {
            AddQuestListeners();
        }

        private void AddQuestListeners()
        {
            serialization.QuestState.Quest quest = AdventureState.Instance.QuestState.ActiveQuest;
            if (quest != null)
            {
                // These checks prevent double subscription when AddQuestListeners runs again for
                // the same quest.
                if (!quest.HaveQuestStateListener(QuestStateChanged))
                {
                    quest.questStateChangedEvent += QuestStateChanged;
                }
                if (!quest.HaveKeyCollectedListener(QuestStateChanged))
                {
                    quest.keyCollectedEvent += QuestStateChanged;
                }
            }
        }

        private void RepointGuideArrows()
        {
            serialization.QuestState.Quest quest = AdventureState.Instance.QuestState.ActiveQuest;
            IdentifiableMapObject pathEnd = null;
            if (quest != null)
            {
                List<int> QInts = quest.questObjectIDs;
                float shortestDist = float.MaxValue;
                foreach (int i in QInts)
                {
                    IdentifiableMapObject qNode = AdventureMap.Instance.FindMapObjectByID(i);
                    if (qNode != null)
                    {
                        AttentionIndicator attIn = qNode.gameObject.GetComponentInChildren<AttentionIndicator>();
                        if (attIn != null && attIn.isActive())
                        {
                            // Candidates are compared by the squared distance from the avatar to
                            // their route node, not to the quest object itself.
                            IdentifiableMapObject target = GetClosestNode(qNode.GetComponent<QuestObject>());
                            float distance = (target.transform.position - AvatarNavigator.Instance.transform.position).sqrMagnitude;
                            if (distance < shortestDist)
                            {
                                pathEnd = target;
                                shortestDist = distance;
                            }
                        }
                    }
                }

                //check for keys
                if (pathEnd == null)
                {
                    if (quest.CurrentPhase == serialization.QuestState.QuestPhase.InProgress)
                    {
                        for (int i = 0; i < quest.keyLocations.Count; i++)
                        {
                            // A key location is considered only when the keySpawnQueue flag at the
                            // same index is set; the first unused QuestKey trigger wins.
                            if (quest.keySpawnQueue[i])
                            {

                                IdentifiableMapObject keyNode = AdventureMap.Instance.FindMapObjectByID(quest.keyLocations[i]);
                                QuestTrigger keySpwr = keyNode.GetComponent<QuestTrigger>();
                                if (keySpwr.TriggerType == QuestTrigger.QuestTriggerType.QuestKey && !keySpwr.TriggerUsed)
                                {
                                    pathEnd = keyNode;
                                    break;
                                }
                            }
                        }
                    }

                    // The later phase checks run after the key search and overwrite any key it
                    // found if the phase matches.
                    if (quest.CurrentPhase == serialization.QuestState.QuestPhase.NeedToOpenLock)
                    {
                        pathEnd = AdventureMap.Instance.FindMapObjectByID(quest.endGateNodeID);
                    }

                    if (quest.CurrentPhase == serialization.QuestState.QuestPhase.ReadyToTurnIn)
                    {
                        pathEnd = AdventureMap.Instance.FindMapObjectByID(quest.questBeginNodeID);
                    }
                }
            }

            // Cleared before routing, so the movement checks stop unless a new route is actually
            // built.
            arrowsPointToNode = null;
            if (pathEnd != null)
            {
                IdentifiableMapObject pathStart = GetClosestNode(AvatarNavigator.Instance.transform.position);

                // When the avatar's nearest node is already the goal node, or the goal can't be
                // reached, nothing is re-pointed and the previous arrows stay.
                if (pathStart.mapObjectID != pathEnd.mapObjectID)
                {
                    List<MapPath> newGuidedPath = new List<MapPath>();
                    if (AdventureMap.Instance.PathManager.IsNodeReachable(pathStart.mapObjectID, pathEnd.mapObjectID, routePaths: newGuidedPath))
                    {
                        arrowsPointToNode = pathEnd;
                        arrowsPointToNodeLastPosition = pathEnd.transform.position;

                        playerLastPosition = AvatarNavigator.Instance.transform.position;

                        PointArrowsTo(newGuidedPath, pathStart.mapObjectID, pathEnd.mapObjectID);
                    }
                }
            }
            else
            {
                // With no quest goal the arrows fall back to the main route between the map's
                // portals.
                PointArrowsTo(this.MainRoutePaths, AdventureMap.Instance.startPortalID, AdventureMap.Instance.endPortalID);
            }
        }

        private void AnimateArrows()
        {
            if (arrows != null && arrows.Count > 0)
            {
                // At the default speed of 0.25 the phase wraps once every 4 seconds.
                arrowAnimationTime += Time.deltaTime * guideArrowSpeed;
                if (arrowAnimationTime > 1)
                {
                    arrowAnimationTime -= 1;
                }

                fadeIn += Time.deltaTime;
                fadeIn = Mathf.Clamp01(fadeIn);

                // After the clamp fadeIn is zero only when no frame time has passed; then active
                // arrows are hidden for that call.
                if (fadeIn <= 0)
                {
                    if (arrowsActive)
                    {
                        arrowsActive = false;
                        foreach (GuideArrow a in arrows)
                        {
                            a.arrow.SetActive(false);
                            a.spriteRenderer.enabled = false;
                        }
                    }
                    return;
                }
                else if (!arrowsActive)
                {
                    arrowsActive = true;
                    foreach (GuideArrow a in arrows)
                    {
                        a.arrow.SetActive(true);
                        // Sprites stay off on activation; the distance check below turns on only
                        // those near the player.
                        a.spriteRenderer.enabled = false;
                    }
                }


                // Positions and alpha update on even frames only, so arrows hold still on odd
                // frames.
                if (Time.frameCount % 2 == 0)
                {
                    Vector3 playerPos = AvatarNavigator.Instance.transform.position;
                    foreach (GuideArrow a in arrows)
                    {
                        float animTime = a.reversedPath ? (1f - arrowAnimationTime) : arrowAnimationTime;//get point from end to start
                        Vector3 pathPoint;
                        Vector3 pathDir;
                        a.path.GetPathPointAndDirection(animTime, out pathPoint, out pathDir);
                        // The sampled direction follows the stored path order, so reversed arrows
                        // negate it to face the direction of travel.
                        if (a.reversedPath) pathDir = -pathDir;
                        a.arrow.transform.position = pathPoint;
                        a.arrow.transform.rotation = Quaternion.LookRotation(pathDir);//not velocity which can be low when target is reachedd

                        SpriteRenderer spr = a.spriteRenderer;

                        float disFromPlayerSqr = (a.arrow.transform.position - playerPos).sqrMagnitude;
                        // Arrows within 20 units of the player are drawn; farther ones are hidden.
                        if (disFromPlayerSqr < 20 * 20)
                        {
                            spr.enabled = true;
                            float pathAlpha = arrowAlphaCurvePath.Evaluate(animTime);
                            // animTime is reused as the normalised squared distance: an arrow 10
                            // units away gives 100 / 400 = 0.25.
                            animTime = disFromPlayerSqr / (20 * 20);
                            Color color = spr.color;
                            color.a = arrowAlphaCurve.Evaluate(animTime) * pathAlpha * fadeIn;
                            spr.color = color;
                        }
                        else
                        {
                            spr.enabled = false;
                        }
                    }
                }

                if (guidedPathMatInstance != null)
                {
                    // Runs every frame, not only on even ones; since the material is this object's
                    // own copy, only paths currently using it scroll.
                    guidedPathMatInstance.SetFloat("_UVScrollX", -Time.time);
                }
            }
        }

        #region HELPERS

        private IdentifiableMapObject GetClosestNode(QuestObject o)
        {
            // A quest object within sqrt(5), about 2.24 units, of its assigned path node uses that
            // node; otherwise the node nearest its position is used.
            IdentifiableMapObject closest = AdventureMap.Instance.FindMapObjectByID(o.QuestPathNodeID);
            if ((o.transform.position - closest.transform.position).sqrMagnitude < 5)
            {
                return closest;
            }
            return GetClosestNode(o.transform.position);
        }

        private IdentifiableMapObject GetClosestNode(Vector3 position)
        {
            // A position on a path resolves to the nearer of that path's two end nodes; otherwise
            // the node manager's nearest node is returned.
            MapPath currentPath = AdventureMap.Instance.PathManager.GetPathAtPoint(position);
            if (currentPath != null)
            {
                Vector3 dirToNode1 = position - currentPath.from.transform.position;
                Vector3 dirToNode2 = position - currentPath.to.transform.position;
                if (dirToNode1.sqrMagnitude < dirToNode2.sqrMagnitude)
                {
                    return currentPath.from;
                }
                else
                {
                    return currentPath.to;
                }
            }

            return AdventureMap.Instance.NodeManager.FindClosestNode(position);
        }
        #endregion

        public void OnGuideArrowsToggled(bool enabled)
        {
            // This is the same object toggle that PointArrowsTo applies from the saved setting.
            if (gameObject != null)
                gameObject.SetActive(enabled);
        }
    }
}
