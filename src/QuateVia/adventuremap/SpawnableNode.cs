/*
 * Records which random node spawned this object, so saved maps can link the spawn back to its
 * spawner. It only saves when an ID is set.
 */
using System;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class SpawnableNode : SaveableScript
    {
        public int SpawnerObjectID { get; set; } = 0;

        public override bool NeedsToSave()
        {
            return SpawnerObjectID != 0;
        }

        public override byte[] SerializeBytes()
        {
            byte[] objectIdData = BitConverter.GetBytes(SpawnerObjectID);
            // Bytes are always stored little-endian, reversing them on big-endian machines both
            // when writing and when reading.
            if (!BitConverter.IsLittleEndian) Array.Reverse(objectIdData);
            return objectIdData;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian) Array.Reverse(bytes);
            SpawnerObjectID = BitConverter.ToInt32(bytes, 0);
        }
    }
}
