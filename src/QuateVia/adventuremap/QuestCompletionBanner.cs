using QuateVia.adventuremap.serialization;
using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /* Shows banner after completing a quest and then gives points */
    public class QuestCompletionBanner : AnimatedBannerPopup
    {
        private QuestAsset.QuestRewardType rewardType;

        /// <summary>
        /// The single live banner. Open() uses it and loads the prefab from Resources when it is
        /// absent.
        /// </summary>
        private static QuestCompletionBanner _instance;

        protected override void Awake()
        {
            base.Awake();
            // The loaded prefab runs Awake on Instantiate, which fills _instance before the load
            // callback checks it.
            _instance = this;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _instance = null;
        }

        /// <summary>
        /// Call this after completing a quest.
        /// </summary>
        /// <param name="bannerDelay">Seconds to wait before showing banner. This is done to give other completion animations time to run.</param>
        /// <param name="rewardType">Quest reward to show.</param>
        public static void Open(float bannerDelay, QuestAsset.QuestRewardType rewardType)
        {
            if (_instance == null)
            {
                // Loading is asynchronous, so the banner opens on a later frame than the call.
                var prefabRequest = Resources.LoadAsync<GameObject>("QuestCompletionBanner");
                prefabRequest.completed += prefab =>
                {
                    var uiInGame = UnityEngine.Object.Instantiate(((ResourceRequest)prefab).asset as GameObject);
                    if (uiInGame == null || _instance == null)
                    {
                        Debug.LogError("Failed to load quest completion banner!");
                        return;
                    }
                    // Hidden right after spawning; OpenInternal then opens it through the base
                    // popup after the delay.
                    uiInGame.SetActive(false);
                    _instance.OpenInternal(bannerDelay, rewardType);
                };
            }
            else
                _instance.OpenInternal(bannerDelay, rewardType);
        }

        public void OpenInternal(float bannerDelay, QuestAsset.QuestRewardType rewardType)
        {
            this.rewardType = rewardType;
            Open(bannerDelay);
        }

        public override void Close()
        {
            // A Coins reward awards a flat 5000 points; None awards nothing.
            if (rewardType == QuestAsset.QuestRewardType.Coins)
                PointsCounter.Increase(5000);
            base.Close();
        }
    }
}
