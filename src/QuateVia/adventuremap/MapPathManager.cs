/*
 * Keeps the list of paths between map nodes and derives from it runtime path lines, reachability
 * queries, dynamically placed level nodes and the navigation mesh. Paths are stored by node IDs,
 * with their from/to node references filled in when missing, and each lookup scans the whole list
 * and treats a path as undirected. Nav mesh baking can be scheduled with a delay that Update
 * counts down, run synchronously, or run as a coroutine that updates existing data. A bake briefly
 * shows the hidden path meshes under the nav path holder so the surface collects them.
 * CreateLevelNodes places level nodes along unfinished level paths reached through empty or
 * non-blocking nodes, then marks those paths finished.
 */
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.ingame;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Manages the map paths and the navigation mesh built from them.
    /// </summary>
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class MapPathManager : MonoBehaviour {

        /// <summary>
        /// Every lookup below checks both fromID and toID, so the stored direction only decides
        /// which end counts as the far side.
        /// </summary>
        [HideInInspector]
        public List<MapPath> paths = new List<MapPath>();

        [Header("Runtime Path Lines")]
        [SerializeField] LineRenderer pathLinePrefab;        // just a simple prefab to be drawn on top of a path at runtime in-game
        [SerializeField] Transform pathLineHolder;
        /// <summary>
        /// Multiplied by a path's approximate length to get its line segment count, which
        /// CreatePathLines clamps to 1..31.
        /// </summary>
        [SerializeField] float pathPointsPerUnit = 1.0f;
        [SerializeField] bool placeLinesOnTerrain = true;
        /// <summary>
        /// Added to the terrain hit height of each line point so the line sits above the ground.
        /// </summary>
        [SerializeField] float lineOffsetFromTerrain = 0.1f;
        [SerializeField] LayerMask terrainLayer;
        [SerializeField] SortingLayerOverride.SortingLayer lineSortingLayer;
        [SerializeField] short lineSortingOrder;

        [Header("Nav Mesh Paths")]
        [SerializeField] NavMeshSurface navMeshSurf;
        [SerializeField] NavPathMeshes navPathMeshes;

        internal const string NAV_PATH_HOLDER = "_NavMeshPaths_";
        /// <summary>
        /// Looked up by the NAV_PATH_HOLDER name when missing. Its children are expected to carry a
        /// Renderer, a MeshCollider and a MapPathID.
        /// </summary>
        GameObject navPathHolder; // full of the baked navmesh surface objects (hidden)

        AdventureMap _map;
        public AdventureMap Map
        {
            // Cached on first access from the same game object.
            get
            {
                if (_map == null) { _map = GetComponent<AdventureMap>(); }
                return _map;
            }
        }

        Coroutine asyncBakeRoutine;
        /// <summary>
        /// Seconds left until a scheduled async bake; zero or less means none is scheduled.
        /// </summary>
        float scheduleBakeTime;

        internal bool NavMeshBaked()
        {
            return navMeshSurf.navMeshData != null;
        }

        /// <summary>
        /// Raised with true before a bake gathers the path meshes and with false right after they
        /// are hidden again.
        /// </summary>
        public static event BoolDelegate OnNavMeshCollectSurfaces;

        void Start()
        {
            // The component also runs in edit mode, so paths whose nodes cannot be found are
            // pruned whenever it starts.
            RemovePathsWithMissingNodes();

            if (Application.isPlaying)
            {
                // At play time the path meshes stay hidden; a bake only shows them while it
                // collects sources.
                if (navPathHolder == null)
                    navPathHolder = TransformExtensions.FindTransformInChildren(transform, NAV_PATH_HOLDER)?.gameObject;

                if (navPathHolder != null)
                {
                    for (int i=0; i < navPathHolder.transform.childCount; i++)
                    {
                        Transform child = navPathHolder.transform.GetChild(i);
                        Renderer r = child.GetComponent<Renderer>();
                        r.enabled = false;
                    }
                }  
            }

            if (pathLinePrefab != null)
                CreatePathLines();
        }

        void OnDestroy()
        {
            // The event is static and shared by all instances, so destroying this manager clears
            // every subscriber.
            OnNavMeshCollectSurfaces = null;
        }

        public int PathCount { get { return paths.Count; } }

        public int CreateLevelNodes(int nodeID, float levelNodesPerUnit = 0.08f, int maxNodesPerPath = 8)
        {
            // Returns the number of level paths processed; 0 outside play mode, for node ID 0, or
            // when the holder or its LevelPathState is missing.
            if (!Application.isPlaying || nodeID == 0) { return 0; }

            var levelHolder = Map.levelNodesHolder;

            if (levelHolder == null)
            {
                Debug.LogError("Cannot create dynamic level nodes, no level node holder set for the map!");
                return 0;
            }

            var pathState = levelHolder.GetComponent<LevelPathState>();

            if (pathState == null)
            {
                Debug.LogError("Cannot create dynamic level nodes, LevelPathState is missing!");
                return 0;
            }

            return CreateLevelNodesInternal(nodeID, levelNodesPerUnit, maxNodesPerPath, levelHolder, pathState);
        }

        public bool IsNextToAClosedPath(IdentifiableMapObject node)
        {
            // A spawnable node is checked through its spawner object instead. The result is true
            // when any path touching that node is not yet recorded as finished in the level
            // holder's LevelPathState.
            var sn = node.GetComponent<SpawnableNode>();

            if (sn)
                node = AdventureMap.Instance.FindMapObjectByID(sn.SpawnerObjectID);

            IdentifiableMapObject levelHolder = Map.levelNodesHolder;
            LevelPathState pathState = levelHolder.GetComponent<LevelPathState>();

            if (node != null)
            {
                List<MapPath> paths = new List<MapPath>();
                GetAllPathsForNode(node.mapObjectID, ref paths);

                foreach(var path in paths)
                {
                    if (!pathState.HasFinishedPath(path))
                        return true;
                }
            }

            return false;
        }

        int CreateLevelNodesInternal(int nodeID, float levelNodesPerUnit, int maxNodesPerPath, IdentifiableMapObject levelNodeHolder, LevelPathState levelPaths)
        {
            // These are the start node's direct paths; the search below widens them through empty
            // and non-blocking nodes.
            List<MapPath> conectingPaths = new List<MapPath>();
            GetAllPathsForNode(nodeID, ref conectingPaths);

            if (conectingPaths.Count <= 0) { return 0; }

            HashSet<MapPath> connectedPaths = new HashSet<MapPath>();

            // GetConnectingEmptyNodePaths throws on a path whose far node is null; that case is
            // logged and no levels are created.
            try
            {
                GetConnectingEmptyNodePaths(nodeID, conectingPaths, ref connectedPaths);

                if (connectedPaths.Count <= 0) { return 0; }
            }
            catch(Exception e)
            {
                Debug.LogError("Exception while finding connected paths: " + e);
                return 0;
            }     

            int result = 0;

            foreach (var path in connectedPaths)
            {
                // Only unfinished level paths get nodes; other path types reached by the search
                // are skipped.
                if (path.type != MapPathType.LevelPath) { continue; }
                if (levelPaths.HasFinishedPath(path)) { continue; }

                float arcLength = path.ApproximateLength();
                // Example: at the default 0.08 per unit, a 50-unit path gives 4 nodes and a
                // 100-unit path gives 8, and 8 is the cap above that. Below about 6 units, the
                // count rounds to 0.
                int count = Mathf.Clamp(Mathf.RoundToInt(levelNodesPerUnit * arcLength), 0, maxNodesPerPath);

                if (count <= 0)
                {
                    Debug.LogWarning("No levels will be generated for path " + path + ", maybe it is too short?");
                }
                else
                {
                    float[] mapPathTime = null;
                    // Two extra points stand for the path ends, which the loop skips, so nodes
                    // fall strictly between the endpoints. Example: count 3 gives pointCount 5 and
                    // progress values 0.25, 0.5 and 0.75.
                    int pointCount = count + 2;

                    for (int i = 0; i < pointCount; i++)
                    {
                        if (i == 0 || i == pointCount - 1)
                        {
                            continue;
                        }

                        float progress = i / ((float)pointCount - 1);
                        float lengthSoFar;
                        // mapPathTime starts null for each path and is passed by ref, so whatever
                        // the path stores in it stays available for the following nodes of the
                        // same path.
                        Vector3 pos = path.ComputePathPointEvenly(progress, ref mapPathTime, arcLength, out lengthSoFar);

                        // raycast from terrain, set the position

                        RaycastHit hit;
                        // The ray starts 10 units above the path point and reaches up to 50 units
                        // down. Without a terrain hit, the raw path point is used.
                        if (TerrainRaycast(pos + new Vector3(0, 10, 0), out hit))
                        {
                            pos = hit.point;
                        }

                        GameObject nodeGo = DynamicMapObject.InstantiatePrefab(Map.levelNodePrefab, Map);
                        // The local placement is discarded because the world position is set
                        // explicitly below, after the terrain offset is added.
                        nodeGo.transform.SetParent(levelNodeHolder.transform, false);

                        PlaceOnTerrain terrainFix = nodeGo.GetComponent<PlaceOnTerrain>();

                        if (terrainFix != null)
                        {
                            pos = pos + terrainFix.offset;
                        }

                        MapLevelNode levelNode = nodeGo.GetComponent<MapLevelNode>();

                        if (levelNode != null)
                        {
                            levelNode.OwnerPath = path;
                        }

                        nodeGo.transform.position = pos;
                    }
                }

                // Even when count is 0, the path is still marked finished, made walkable,
                // recolored and counted in the result.
                levelPaths.AddFinishedPath(path);
                path.SetNavMeshWalkable();
                path.SetRuntimePathColor(MapPath.OPEN_PATH_COLOR);
                result++;

                ErrorLog.LogWithoutConsole("Created " + count + " levels for level path " + path);
            }

            return result;
        }

        internal MapPath GetPathAtPoint(Vector3 position)
        {
            // The ray starts one unit above the position and each child collider is tested up to
            // 10 units. The first child hit wins, and its MapPathID end IDs select the path.
            var ray = new Ray(position + new Vector3(0, 1, 0), Vector3.down);

            if (navPathHolder != null)
            {
                RaycastHit hit;

                for (int i = 0; i < navPathHolder.transform.childCount; i++)
                {
                    Transform child = navPathHolder.transform.GetChild(i);

                    MeshCollider collider = child.GetComponent<MeshCollider>();

                    if (collider.Raycast(ray, out hit, 10))
                    {
                        var mpid = child.GetComponent<MapPathID>();

                        return GetPathBetween(mpid.from, mpid.to);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search from startNodeID over all path types, with processedNodes shared
        /// across the recursion to stop revisits. A path touching endNodeID ends the search at
        /// once. When routePaths is given, each path of the found route is inserted at the front
        /// while the recursion unwinds, so the list runs from the start node to the end node.
        /// </summary>
        public bool IsNodeReachable(int startNodeID, int endNodeID, HashSet<int> processedNodes = null, List<MapPath> routePaths = null)
        {
            if(processedNodes == null) { processedNodes = new HashSet<int>(); }

            List<MapPath> conectingPaths = new List<MapPath>();
            GetAllPathsForNode(startNodeID, ref conectingPaths);

            if (conectingPaths.Count <= 0) { return false; }

            foreach (var path in conectingPaths)
            {
                processedNodes.Add(startNodeID);

                if (path.fromID == endNodeID || path.toID == endNodeID)
                {
                    if (routePaths != null)
                    {
                        routePaths.Insert(0, path);
                    }

                    return true;
                }

                // The neighbour is whichever end of the path is not startNodeID.
                int psn = path.fromID == startNodeID ? path.toID : path.fromID;

                if (processedNodes.Contains(psn))
                {
                    continue;
                }

                bool moreReachable = IsNodeReachable(psn, endNodeID, processedNodes, routePaths);

                if (moreReachable)
                {
                    if (routePaths != null)
                    {
                        routePaths.Insert(0, path);
                    }

                    return true;
                }
            }
            
            return false;
        }

        public void BakeNavMesh(float maxDelay)
        {
            // Keeps the earliest deadline: a request only starts a delay when none is pending, or
            // shortens a longer one. Example: pending 2 s with maxDelay 0.5 becomes 0.5, while
            // pending 0.5 with maxDelay 2 stays 0.5. A maxDelay of zero or less schedules nothing,
            // because Update only counts down positive values.
            if(scheduleBakeTime <= 0 || scheduleBakeTime > maxDelay)
            {
                scheduleBakeTime = maxDelay;
            }
        }

        /// <summary>
        /// Groups all path surfaces to be baked and ask the NavMeshSurface to bake/upgrade the NavMesh.
        /// </summary>
        /// <param name="asyncBake">Bake asynchronously in a coroutine when a nav mesh already exists</param>
        public void BakeNavMesh(bool asyncBake = true)
        {
            // While an async bake runs, further async requests are dropped; synchronous requests
            // still go ahead.
            if (asyncBake && asyncBakeRoutine != null) { return; }

            if (navMeshSurf == null)
            {
                Debug.LogError("AdventureMap needs a NavMeshSurface!");
                return;
            }

            if (navPathHolder == null)
                navPathHolder = TransformExtensions.FindTransformInChildren(transform, NAV_PATH_HOLDER).gameObject;                               // Find the nav mesh (holder object) container/holder

            Debug.Log("<color=cyan>Rebuilding nav-mesh..</color>\nAsync: " + asyncBake);

            // Without existing nav mesh data there is nothing to update, so the first bake is
            // always a full synchronous build.
            if (!asyncBake || navMeshSurf.navMeshData == null)
            {
                Stopwatch timer = new Stopwatch();
                timer.Start();

                // The path meshes are shown only for the duration of the build so the surface
                // collects them, then hidden again.
                GatherMeshes();
                navMeshSurf.BuildNavMesh();
                HideMeshes();

                timer.Stop();

                ErrorLog.LogWithoutConsole("<color=cyan>Nav mesh bake took " + timer.ElapsedMilliseconds + " ms.</color>");
            }
            else
            {
                asyncBakeRoutine = StartCoroutine(AsyncNavMeshBakeRoutine());
            }
        }

        private void HideMeshes()
        {
            for (int i = 0; i < navPathHolder.transform.childCount; i++)
            {
                Transform child = navPathHolder.transform.GetChild(i);
                Renderer r = child.GetComponent<Renderer>();
                r.enabled = false; // hide!
            }

            if (OnNavMeshCollectSurfaces != null)
                OnNavMeshCollectSurfaces(false);
        }

        private void GatherMeshes()
        {
            for (int i = 0; i < navPathHolder.transform.childCount; i++)
            {
                Transform child = navPathHolder.transform.GetChild(i);
                Renderer r = child.GetComponent<Renderer>();
                r.enabled = true;
            }

            if (OnNavMeshCollectSurfaces != null)
                OnNavMeshCollectSurfaces(true);
        }

        private IEnumerator AsyncNavMeshBakeRoutine()
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();

            yield return null;
            yield return new WaitForFixedUpdate();

            GatherMeshes();
            AsyncOperation updateMethod = navMeshSurf.UpdateNavMesh(navMeshSurf.navMeshData);
            // NavMeshSurface.UpdateNavMesh collects its sources when it is called, so the meshes
            // can be hidden again before the async operation finishes.
            HideMeshes();

            yield return updateMethod;

            // Cleared only after the operation completes, which is what makes BakeNavMesh(true)
            // skip overlapping requests.
            asyncBakeRoutine = null;

            timer.Stop();
            ErrorLog.LogWithoutConsole("<color=cyan>Async nav mesh bake took " + timer.ElapsedMilliseconds + " ms.</color>");
        }

        [ContextMenu("Recreate path lines")]
        void CreatePathLines() // runtime lines
        {
            // Does nothing in edit mode or with no paths. Otherwise every existing line object is
            // destroyed and all lines are rebuilt.
            if (paths.Count <= 0 || !Application.isPlaying) { return; }
            
            if (pathLineHolder == null)
            {
                GameObject g = new GameObject("Runtime Path Lines");
                g.transform.SetParent(transform, false);
                pathLineHolder = g.transform;
            }

            for (int i = pathLineHolder.childCount - 1; i >= 0; i--)
            {
                Destroy(pathLineHolder.GetChild(i).gameObject);
            }

            foreach (var path in paths)
            {
                // Missing end references are resolved by ID. Paths with an unresolved end, or of
                // the invisible type, get no line.
                if (path.from == null) { path.from = Map.NodeManager.FindMapNodeByID(path.fromID); }
                if (path.to == null) { path.to = Map.NodeManager.FindMapNodeByID(path.toID);  }

                if ((path.from == null || path.to == null) ||
                    path.type == MapPathType.InvisiblePath) { continue; }

                LineRenderer newLine = Instantiate(pathLinePrefab, path.from.transform.position, pathLinePrefab.transform.rotation);
                newLine.transform.SetParent(pathLineHolder, true);

                // Level paths start in the closed color; finished ones are recolored to the open
                // color after the loop.
                newLine.endColor = newLine.startColor = path.type == MapPathType.LevelPath ? MapPath.CLOSED_PATH_COLOR : MapPath.OPEN_PATH_COLOR;
                path.pathLineRenderer = newLine;

                float length = path.ApproximateLength();
                // Example: a length of 12.4 at 1 point per unit gives 12 segments and 13
                // positions. The clamp keeps the segment count between 1 and 31.
                int nrOfPoints = Mathf.Clamp(Mathf.RoundToInt(length * pathPointsPerUnit), 1, 31);

                if(!placeLinesOnTerrain)
                {
                    // When lines are not snapped to terrain, a path within 0.025 units of the
                    // straight distance between its ends is drawn as a single segment.
                    if (Mathf.Abs(length - (path.from.transform.position - path.to.transform.position).magnitude) < 0.025f) // straight links without going around an obstacle
                    {
                        nrOfPoints = 1;
                    }
                }

                newLine.sortingLayerName = lineSortingLayer.ToString();
                newLine.sortingOrder = lineSortingOrder;

                newLine.useWorldSpace = true;
                newLine.positionCount = nrOfPoints + 1;

                for (int p = 0; p <= nrOfPoints; p++)
                {
                    // p runs from 0 to nrOfPoints, so progress covers 0..1 inclusive and both
                    // endpoints are on the line.
                    float progress = p / (float)nrOfPoints;
                    newLine.SetPosition(p, path.GetPathPoint(progress));
                }

                if (placeLinesOnTerrain)
                {
                    for (int i = 0; i < newLine.positionCount; i++)
                    {
                        Vector3 pos = newLine.GetPosition(i);

                        RaycastHit hit;
                        // The ray starts 20 units above each point. Points without a terrain hit
                        // keep their path height and get no offset.
                        if (TerrainRaycast(pos + Vector3.up * 20, out hit))
                        {
                            pos = hit.point;
                            pos.y += lineOffsetFromTerrain;
                            newLine.SetPosition(i, pos);
                        }
                    }
                }
            }

            // Finished-path coloring and main-route highlighting run only after every path has its
            // line renderer assigned.
            IdentifiableMapObject levelHolder = Map.levelNodesHolder;
            var pathState = levelHolder.GetComponent<LevelPathState>();

            if (pathState != null)
            {
                pathState.ColorFinishedPaths(Map, MapPath.OPEN_PATH_COLOR);
            }

            if (MapGuidanceSystem.HasInstance)
                MapGuidanceSystem.Instance.HighlightMainRoute(Map);
        }

        private bool TerrainRaycast(Vector3 pos, out RaycastHit hitInfo)
        {
            // Hits only colliders on terrainLayer within 50 units straight below the given point.
            return Physics.Raycast(pos, Vector3.down, out hitInfo, 50, terrainLayer);
        }

        void Update()
        {
            // The countdown triggers one async bake when it crosses zero, and BakeNavMesh(float)
            // can shorten it in the meantime.
            if (scheduleBakeTime > 0)
            {
                scheduleBakeTime -= Time.deltaTime;

                if (scheduleBakeTime <= 0)
                {
                    BakeNavMesh(true);
                }
            }
        }

        public void GetAllPathsForNode(int nodeID, ref List<MapPath> nodePaths)
        {
            // The list is cleared first, so callers can reuse one list; a path whose both ends
            // match is still added once.
            nodePaths.Clear();

            foreach (var p in paths)
            {
                if (p.toID == nodeID || p.fromID == nodeID)
                {
                    nodePaths.Add(p);
                }
            }
        }

        public void GetConnectingEmptyNodePaths(int nodeID, List<MapPath> nodePaths, ref HashSet<MapPath> connectingPaths)
        {
            // Recursive flood from nodeID that adds each path once, with the set also preventing
            // cycles. The search continues past the far node only when it is an empty node, or a
            // path-blocking object that does not block, and that node has more than one path. A
            // path leading to a blocking node is still added; only the search stops there.
            if (connectingPaths == null) { connectingPaths = new HashSet<MapPath>(); }

            foreach (var p in nodePaths)
            {
                if (connectingPaths.Contains(p))
                {
                    continue;
                }

                connectingPaths.Add(p);

                // The far end is taken from the node references rather than the IDs, so those
                // references must already be resolved.
                var node = p.fromID == nodeID ? p.to : p.from;

                if (node == null)
                    throw new NullReferenceException("Found null-node in a path! Check paths in path manager; offending path is " + p);

                var spn = node.GetComponent<IPathBlockingObject>();

                if (node.Type == NodeType.EmptyNode || spn != null)
                {
                    if (node.Type != NodeType.EmptyNode)
                    {

                        if (spn == null || spn.BlocksPathUntilActivated())
                            continue;
                    }

                    List<MapPath> nodepaths = new List<MapPath>();
                    GetAllPathsForNode(node.mapObjectID, ref nodepaths);

                    // A node with a single path is a dead end, because that path is the one just
                    // added.
                    if (nodepaths.Count <= 1) { continue; }

                    GetConnectingEmptyNodePaths(node.mapObjectID, nodepaths, ref connectingPaths);
                }
            }
        }

        public int CountAllPathsForNode(int nodeID)
        {
            int result = 0;

            foreach (var p in paths)
            {
                if (p.fromID == nodeID || p.toID == nodeID)
                {
                    result++;
                }
            }
           
            return result;
        }

        public bool AddPathBetween(MapNode a, MapNode b, MapPathType type)
        {
            // Refuses a second path between the same two nodes in either direction.
            if(GetPathBetween(a.mapObjectID, b.mapObjectID) != null) { return false; }

            MapPath newMP = new MapPath();
            
            newMP.from = a;
            newMP.fromID = a.mapObjectID;

            newMP.to = b;
            newMP.toID = b.mapObjectID;

            newMP.type = type;
            newMP.SetToStraightLine();

            paths.Add(newMP);

            return true;
        }

        public bool RemovePathBetween(int nodeIdA, int nodeIdB)
        {
            // Removes only the first matching path, in either direction.
            for (int i = 0; i < paths.Count; i++)
            {
                var p = paths[i];

                if ((p.fromID == nodeIdA && p.toID == nodeIdB) ||
                    (p.fromID == nodeIdB && p.toID == nodeIdA))
                {
                    paths.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        public bool RemoveAllPathsForNode(int nodeID, bool destroyNavMeshPaths = false)
        {
            bool didRemove = false;

            // Iterating backwards keeps the remaining indices valid while entries are removed.
            for (int i = paths.Count - 1; i >= 0; i--)
            {
                var p = paths[i];

                if (p.fromID == nodeID || p.toID == nodeID)
                {
                    paths.RemoveAt(i);
                    didRemove = true;

                    // The nav mesh modifier object is destroyed only at play time and only when
                    // requested.
                    if (destroyNavMeshPaths && Application.isPlaying && p.navMeshModifier != null)
                    {
                        Destroy(p.navMeshModifier.gameObject);
                        p.navMeshModifier = null;
                    }
                }
            }

            return didRemove;
        }

        public MapPath GetPathBetween(int nodeIdA, int nodeIdB)
        {
            foreach (var p in paths)
            {
                if ((p.fromID == nodeIdA && p.toID == nodeIdB) ||
                    (p.fromID == nodeIdB && p.toID == nodeIdA))
                {
                    return p;
                }
            }

            return null;
        }

        public bool HasPathBetween(int nodeIdA, int nodeIdB)
        {
            return !(GetPathBetween(nodeIdA, nodeIdB) == null);
        }

        public bool HasPathBetween(MapNode a, MapNode b)
        {
            return !(GetPathBetween(a.mapObjectID, b.mapObjectID) == null);
        }

        public void RemovePathsWithMissingNodes()
        {
            int removed = 0;

            // Backwards loop so RemoveAt does not skip entries.
            for (int i = paths.Count-1; i >= 0; i--)
            {
                var p = paths[i];

                if (Map.NodeManager.FindMapNodeByID(p.fromID) == null ||
                    Map.NodeManager.FindMapNodeByID(p.toID) == null)
                {
                    paths.RemoveAt(i);
                    removed++;
                }
            }

            if(removed > 0)
            {
                Debug.Log("Removed " + removed + " paths with missing nodes.");
            }
        }

        internal void RefreshPathsForNode(MapNode node)
        {
            int id = node.mapObjectID;

            foreach (var p in paths)
            {
                // Because of the else, a path with both ends on this node only gets its from
                // reference updated.
                if (p.fromID == id)
                {
                    p.from = node;
                }
                else if (p.toID == id)
                {
                    p.to = node;
                }
            }
        }
    }
}
