/*
 * On Start, a fluff node first queues level creation for itself when it sits next to a closed
 * path. If any fluff prefabs are configured, it spawns one picked at random, with its sound and an
 * optional timed destruction. It then converts its gem reward to coins by the shop's price system,
 * spawns them, and removes itself as a dynamic map object. It stores no serialized state. As a
 * path-blocking object it reports that it never blocks, so path searches pass through it.
 */
using QuateVia.adventuremap.serialization;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Fluff node spawns a random fluff effect, optionally gives reward gems and then removes itself.
    /// It never blocks a path.
    /// </summary>
    [DisallowMultipleComponent]
    public class FluffNode : MapNodeState, IPathBlockingObject
    {
        [System.Serializable]
        public struct FluffPrefab
        {
            public GameObject prefab;
            public AudioClip sound;
            public float autoDestroyAfterSeconds;
            public Vector3 posOffset;
        }

        [SerializeField] FluffPrefab[] fluffPrefabs;

        [Header("Fluff effects")]
        [SerializeField] int rewardGems = 10;

        private void Start()
        {
            if (AdventureMap.Instance.PathManager.IsNextToAClosedPath(GetComponent<IdentifiableMapObject>()))
            {
                AdventureState.Instance.QueueLevelCreation(GetComponent<IdentifiableMapObject>());
            }

            // With no prefabs configured, nothing is spawned, no gems are given and the node is
            // not destroyed.
            if (fluffPrefabs != null && fluffPrefabs.Length > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so any index from 0 to
                // Length-1 can be picked.
                FluffPrefab fp = fluffPrefabs[Random.Range(0, fluffPrefabs.Length)];

                GameObject spawned = Instantiate(fp.prefab, transform.position + fp.posOffset, fp.prefab.transform.rotation);
                if(spawned != null && fp.autoDestroyAfterSeconds > 0)
                {
                    Destroy(spawned, fp.autoDestroyAfterSeconds);
                }

                if (fp.sound != null)
                {
                    SoundEngine.Instance.Play3D(fp.sound, spawned);
                }

                if(Game.IsDebugBuild)
                    Debug.Log("Spawned FLUFF:\n" + spawned, spawned);

                if(rewardGems > 0)
                {
                    var gemSpawner = GetComponent<GemSpawner>();
                    if (gemSpawner != null)
                    {
                        int coinReward = 0;

                        // Under any other price system coinReward stays 0, and SpawnRewardGems is
                        // still called with 0.
                        if (QuateVia.game.GameSettings.shopSettings.priceSystem == QuateVia.game.ShopSettings.ShopPriceType.WordsRead)
                        {
                            coinReward = BaseTrialGame.ConvertRewardCoins(rewardGems);
                        }
                        else if (QuateVia.game.GameSettings.shopSettings.priceSystem == QuateVia.game.ShopSettings.ShopPriceType.Adaptive)
                        {
                            coinReward = ShopContents.ConvertCardPrice(rewardGems, null, CardPriceCategory.TRASH);
                        }

                        Debug.Log("Giving money from fluff: " + coinReward);
                        gemSpawner.SpawnRewardGems(coinReward);
                    }
                    else
                        Debug.LogWarning("Missing GemSpawner-component to give reward gems!");
                }

                DynamicMapObject.DestroyDynamic(gameObject);
            }
        }

        public override NodeType Type { get { return NodeType.FluffNode; } }

        public override byte[] SerializeBytes()
        {
            return null;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
        }
        
        public void UnblockPath()
        {
        }

        /// <summary>
        /// Returning false lets MapPathManager.GetConnectingEmptyNodePaths continue through this
        /// node to the paths beyond it.
        /// </summary>
        public bool BlocksPathUntilActivated()
        {
            return false;
        }
    }
}
