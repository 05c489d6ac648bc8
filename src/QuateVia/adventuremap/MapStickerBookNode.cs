/*
 * Map node that opens the sticker book scene unless RestrictedModule2 handles a restriction first.
 * It never blocks paths and saves no data.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class MapStickerBookNode : MapNodeState, IPathBlockingObject
    {
        public override bool PostponeLevelCreation()
        {
            return RestrictedModule2.QueryRestriction();
        }

        public override NodeType Type => NodeType.StickerBookNode;

        public void OpenStickerBook()
        {
            if (RestrictedModule2.HandleRestriction())
                return;
            if (AdventureMapLevelSelector.HasInstance)
                AdventureMapLevelSelector.Instance.SaveAndChangeScene(SceneName.StickerBook, true, true, transform.position);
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
            // Returns null because the node has no state to store.
            return null;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
        }
    }
}
