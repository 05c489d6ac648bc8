/*
 * Loads a completion banner prefab by resource name asynchronously and creates it inactive. It
 * then passes the delay and reward type to the banner's own component, which opens through the
 * base popup. Closing a coin-reward banner adds 5000 points before the base close runs.
 */
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class CollectibleCompletionBanner : AnimatedBannerPopup
    {
        /// <summary>
        /// Stored by OpenInternal so that Close knows which reward to grant.
        /// </summary>
        private QuestAsset.QuestRewardType rewardType;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
        
        public static void Open(float bannerDelay, QuestAsset.QuestRewardType rewardType, string prefabName)
        {
            // Open returns at once; the banner exists only after the load finishes.
            Resources.LoadAsync<GameObject>(prefabName).completed += prefab =>
            {
                var prefabAsset = ((ResourceRequest) prefab).asset as GameObject;
                // A missing prefab, or an asset that is not a GameObject, ends here with an error
                // log.
                var banner = prefabAsset != null ? Instantiate(prefabAsset) : null;
                if (banner == null)
                {
                    Debug.LogError("Failed to load quest completion banner!");
                    return;
                }

                banner.SetActive(false);
                // The prefab must carry this component; otherwise controller is null and the next
                // line throws.
                CollectibleCompletionBanner controller = banner.GetComponent<CollectibleCompletionBanner>();
                controller.OpenInternal(bannerDelay, rewardType);
            };
        }

        public void OpenInternal(float bannerDelay, QuestAsset.QuestRewardType rewardType)
        {
            this.rewardType = rewardType;
            Open(bannerDelay);
        }

        public override void Close()
        {
            // Only the Coins reward adds points, 5000 per close. Other reward types close without
            // one.
            if (rewardType == QuestAsset.QuestRewardType.Coins)
                global::PointsCounter.Increase(5000);
            base.Close();
        }
    }
}
