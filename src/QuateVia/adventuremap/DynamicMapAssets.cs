using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// The prefabs that a map can create at runtime, each saved under an ID so the object can be
    /// created again when the map is loaded.
    /// </summary>
    [CreateAssetMenu(menuName = "Adventure Map/Dynamic Map Assets")]
    public class DynamicMapAssets : ScriptableObject
    {
        [System.Serializable]
        public struct Asset
        {
            public string id;
            public GameObject prefab;
        }

        public List<Asset> assets = new List<Asset>();

        /// <summary>
        /// The prefab saved under the ID, or null.
        /// </summary>
        public GameObject GetAsset(string assetID)
        {
            foreach (var asset in assets)
            {
                if (asset.id == assetID)
                {
                    return asset.prefab;
                }
            }
            return null;
        }

        /// <summary>
        /// The ID of the prefab, or null when the prefab is not in the collection.
        /// </summary>
        public string GetAssetID(GameObject prefab)
        {
            foreach (var asset in assets)
            {
                if (asset.prefab == prefab)
                {
                    return asset.id;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the prefab on the map. The copy registers to the map in its Awake.
        /// </summary>
        public GameObject InstantiateDynamicPrefab(GameObject prefab, string assetID, AdventureMap map)
        {
            return Instantiate(prefab);
        }
    }
}
