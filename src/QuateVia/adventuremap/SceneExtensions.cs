using UnityEngine.SceneManagement;

namespace QuateVia.adventuremap
{
    public static class SceneExtensions
    {
        /// <summary>
        /// True for a scene that exists and has finished loading.
        /// </summary>
        public static bool IsValidAndLoaded(this Scene scene)
        {
            return scene.IsValid() && scene.isLoaded;
        }
    }
}
