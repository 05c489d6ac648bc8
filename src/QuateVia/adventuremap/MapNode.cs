/*
 * Map object whose node type comes from a MapNodeState on the same object, or EmptyNode when there
 * is none. It registers itself with the map's node manager.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    [SelectionBase]
    [ExecuteInEditMode]
    public class MapNode : SaveableMapObject
    {
        public NodeType Type
        {
            get
            {
                var nodeState = GetComponent<MapNodeState>();
                return nodeState != null ? nodeState.Type : NodeType.EmptyNode;
            }
        }

        internal override void RegisterToMap()
        {
            base.RegisterToMap();
            ParentMap.NodeManager.RegisterMapNode(this);
        }

        protected override void UnregisterFromMap()
        {
            if (Application.isPlaying)
            {
                // it makes no sense to have paths that lead nowhere unless editor is used.
                ParentMap.PathManager.RemoveAllPathsForNode(mapObjectID, true);
            }
            // Node-manager unregistering happens before the base call, the reverse of the order in
            // RegisterToMap.
            ParentMap.NodeManager.UnregisterMapNode(this);
            base.UnregisterFromMap();
        }
    }
}
