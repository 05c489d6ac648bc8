/*
 * Map node that opens the shop scene with its assigned inventory. On the first visit it advances
 * that inventory's shop progress, and this visited flag is saved as one byte so the advance is not
 * repeated after loading. It never blocks paths.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapShopNode : MapNodeState, IPathBlockingObject
    {
        [SerializeField]
        private ShopInventory shopInventoryPrefab;

        public override NodeType Type => NodeType.ShopNode;

        public override bool PostponeLevelCreation()
        {
            // Defers to RestrictedModule2.QueryRestriction for whether level creation is
            // postponed.
            return RestrictedModule2.QueryRestriction();
        }

        private bool shopVisited = false;

        public void OpenShop()
        {
            // When HandleRestriction returns true, the shop does not open.
            if (RestrictedModule2.HandleRestriction())
                return;

            if (AdventureMapLevelSelector.HasInstance)
            {
                ShopScreen.shopInventory = shopInventoryPrefab;
                if (shopInventoryPrefab == null)
                {
                    Debug.LogWarning("Shop inventory not set for " + gameObject, this.gameObject);
                    return;
                }

                // Progress advances once per saved state, keyed by the inventory prefab's name.
                if (!shopVisited)
                {
                    Debug.Log("First time visiting " + gameObject.name + ", inventory " + shopInventoryPrefab.name);
                    string invName = shopInventoryPrefab.name;
                    ShopInventory.AdvanceShopProgress(invName);
                    shopVisited = true;
                }

                AdventureMapLevelSelector.Instance.SaveAndChangeScene(SceneName.ShopScreen, true, true, transform.position);
            }
        }

        public bool BlocksPathUntilActivated()
        {
            return false;
        }

        public void UnblockPath()
        {
        }

        public override byte[] SerializeBytes()
        {
            var data = new byte[] { shopVisited ? (byte)1 : (byte)0 };
            return data;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            // Only the first byte is read; a value of 1 means visited, and any other value means
            // not visited.
            shopVisited = (bytes[0] == 1);
        }
    }
}
