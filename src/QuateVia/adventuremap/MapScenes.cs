using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Holds all the scenes in a resourceful way. Easier to include when building.
    /// </summary>
    [CreateAssetMenu(menuName = "Adventure Map/Map Scenes List")]
    public class MapScenes : ScriptableObject
    {
        [Header("All these need to be included in build settings!")]
        public SceneField[] sceneAssets;

        /// <summary>
        /// Matching ignores letter case. A null or empty name never matches.
        /// </summary>
        public bool HasScene(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName)) { return false; }

            foreach (var sc in sceneAssets)
            {
                if (sceneName.EqualsIgnoreCase(sc)) { return true; }
            }

            return false;
        }
    }
}
