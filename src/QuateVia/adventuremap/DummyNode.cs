/*
 * A map node that only logs when it is activated. If destroyAfterActivation is set, it also
 * deletes its saveable map object from the parent map by ID and destroys its game object. It
 * stores no serialized state.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Dummy-node is just a test, deleted on first activation.
    /// </summary>
    [DisallowMultipleComponent]
    public class DummyNode : MapNodeState
    {
        [Header("Dummy node (should not be used)")]
        public bool destroyAfterActivation = true;

        public override NodeType Type { get { return NodeType.DummyNode; } }

        public override void OnActivate()
        {
            base.OnActivate();

            print("DUMMY NODE ACTIVATED!");

            if (destroyAfterActivation)
            {
                SaveableMapObject mo = GetComponent<SaveableMapObject>();
                // The map record is removed through the SaveableMapObject's ID, separately from
                // destroying the scene object below.
                mo.ParentMap.DeleteMapObject(mo.mapObjectID);
                Destroy(gameObject);
            }
        }

        public override byte[] SerializeBytes()
        {
            return null;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
        }
    }
}
