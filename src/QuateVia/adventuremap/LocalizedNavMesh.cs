/*
 * Keeps the NavMeshSurface's bake region centred on a followed transform and rebakes through the
 * adventure map's path manager when the target drifts beyond updateDistanceThreshold. The static
 * Instance points to the most recently awakened component and is cleared when that component is
 * destroyed.
 */
using QuateVia.adventuremap;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [RequireComponent(typeof(UnityEngine.AI.NavMeshSurface))]
    public class LocalizedNavMesh : MonoBehaviour
    {
        [SerializeField]
        private Transform followTransform = default;
        [SerializeField]
        private Vector3 followOffset = Vector3.zero;
        [SerializeField]
        private float updateDistanceThreshold = 5f;

        private AdventureMap map;
        private UnityEngine.AI.NavMeshSurface navMeshSurf;

        private static LocalizedNavMesh _instance;

        public static LocalizedNavMesh Instance
        {
            get { return _instance; }
        }

        void Awake()
        {
            map = AdventureMap.Instance;
            navMeshSurf = GetComponent<UnityEngine.AI.NavMeshSurface>();
            _instance = this;
        }

        private void OnDestroy()
        {
            _instance = null;
        }

        void LateUpdate()
        {
            if (followTransform != null)
            {
                // The comparison is squared. With a threshold of 5, a target 6 units from the
                // centre (36 > 25) triggers a rebake. The rebake also recentres, so the next check
                // measures from the new spot.
                if ((navMeshSurf.center - (followTransform.position + followOffset)).sqrMagnitude > updateDistanceThreshold * updateDistanceThreshold)
                {
                    UpdateNavMesh();
                }
            }
        }

        /// <summary>
        /// If no AdventureMap existed at Awake, this does nothing. Async baking is the default.
        /// </summary>
        public void UpdateNavMesh(bool asyncBake = true)
        {
            if (map == null)
            {
                return;
            }

            if (followTransform != null)
            {
                navMeshSurf.center = followTransform.position + followOffset;
            }
            map.PathManager.BakeNavMesh(asyncBake);
        }

        /// <summary>
        /// Recentres on an explicit position and calls BakeNavMesh with asyncBake false.
        /// followOffset still applies here. Unlike UpdateNavMesh, this does not check whether map
        /// exists.
        /// </summary>
        public void UpdateNavMeshWithPosition(Vector3 pos)
        {
            navMeshSurf.center = pos + followOffset;
            map.PathManager.BakeNavMesh(false);
        }
    }
}
