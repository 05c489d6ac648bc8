using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap.serialization {
/// <summary>
/// Holds all the information related to a navmesh between two map levels (path meshes, triangulations etc..). Referenced by MapPath component.
/// <para>
/// NOTE: Data in this shared asset should NOT be modified at runtime!
///
/// Currently all triangulations for a navmesh are always included (needed for editing store etc.), could possibly trim the asset data to contain just
/// what's needed for loading the path. Consider only one copy unloaded needs to be maintained for any runtime game configurations.
/// </para>
/// </summary>
public class NavPathMeshes : ScriptableObject
    {
        /// <summary>
        /// Stored path meshes for the finished path, from loadable triangulation
        /// </summary>
        public List<Mesh> meshes;
    }
}
