/*
 * Remembers which pairs of level IDs already have a generated path between them and stores that
 * list in the saved progress. AddFinishedPath adds pairs, and HasFinishedPath checks them in
 * either direction. On load, DeserializeBytes rebuilds the list and at once makes those paths
 * walkable on the nav mesh, while ColorFinishedPaths has to be called separately to recolor them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.adventuremap.serialization {
/// <summary>
/// Saveable piece of progress, keeping track of which levels have had paths between them generated
/// </summary>
public class LevelPathState : SaveableScript
    {
        /// <summary>
        /// Pairs are kept in the order they were added, and duplicates are not filtered, so the
        /// same path can appear more than once.
        /// </summary>
        List<Tuple<int, int>> generatedLevelPaths = new List<Tuple<int, int>>();
        
        public override bool NeedsToSave()
        {
            // Nothing is saved while no path has been recorded.
            return generatedLevelPaths.Count > 0;
        }

        /// <summary>
        /// Add a map path between given levels to saved state
        /// </summary>
        /// <param name="path"></param>
        public void AddFinishedPath(MapPath path)
        {
            generatedLevelPaths.Add(new Tuple<int, int>(path.fromID, path.toID));
        }

        /// <summary>
        /// Check if path is already generated
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool HasFinishedPath(MapPath path)
        {
            foreach (var tuple in generatedLevelPaths)
            {
                // Direction is ignored: a stored pair of 3 and 7 matches a path from 7 to 3 as
                // well as one from 3 to 7.
                if ((tuple.First == path.fromID && tuple.Second == path.toID) ||
                    (tuple.First == path.toID && tuple.Second == path.fromID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unblock nav mesh under finished paths, so they are traversable
        /// </summary>
        public void UnblockFinishedPaths(AdventureMap map)
        {
            foreach (var tuple in generatedLevelPaths)
            {
                // Pairs whose path the manager cannot find, or whose path has no nav mesh
                // modifier, are skipped.
                var path = map.PathManager.GetPathBetween(tuple.First, tuple.Second);
                if (path != null && path.navMeshModifier != null)
                {
                    path.SetNavMeshWalkable();
                }
            }
        }

        /// <summary>
        /// Color generated paths to given color
        /// </summary>
        /// <param name="map"></param>
        /// <param name="openColor"></param>
        public void ColorFinishedPaths(AdventureMap map, Color openColor)
        {
            foreach (var tuple in generatedLevelPaths)
            {
                var path = map.PathManager.GetPathBetween(tuple.First, tuple.Second);
                if (path != null)
                {
                    path.SetRuntimePathColor(openColor);
                }
            }
        }

        public override byte[] SerializeBytes()
        {
            using (MemoryStream memOut = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(memOut))
                {
                    // The layout is a 16-bit unsigned count followed by two 32-bit integers per
                    // pair, which DeserializeBytes reads back in the same order.
                    bw.Write((ushort) generatedLevelPaths.Count);
                    for (int i = 0; i < generatedLevelPaths.Count; i++)
                    {
                        var idPair = generatedLevelPaths[i];
                        bw.Write(idPair.First);
                        bw.Write(idPair.Second);
                    }
                }

                return memOut.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            // Clearing first makes loading replace, rather than add to, any pairs recorded before
            // the load.
            generatedLevelPaths.Clear();
            using (MemoryStream memIn = new MemoryStream(bytes))
            {
                using (BinaryReader br = new BinaryReader(memIn))
                {
                    var count = br.ReadUInt16();
                    for (int i = 0; i < count; i++)
                    {
                        var id1 = br.ReadInt32();
                        var id2 = br.ReadInt32();
                        generatedLevelPaths.Add(new Tuple<int, int>(id1, id2));
                    }
                }

                // This uses AdventureMap.Instance, so the map's paths must already be present when
                // the data is loaded.
                UnblockFinishedPaths(AdventureMap.Instance);
            }
        
        }
    }
}
