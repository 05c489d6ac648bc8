using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// When bringing objects back into the game, we have to manually create nav mesh space around
    /// the objects, otherwise the avatar can just walk through the object
    /// </summary> 
    [DisallowMultipleComponent]
    public class NavMeshSpace : SaveableScript
    {
        private GameObject navMeshDisc;

        [Tooltip("If true, nav mesh disc will be instantiated around the object, resulting in walkable area that allows the avatar to go around.")]
        public bool makeNavMeshSpace = true;
        [Tooltip("Used to scale the nav mesh walkable area around the object.")]
        public float navMeshDiscScale = 1;

        /// <summary>
        /// Turning off only unsubscribes from the surface-collection event; the disc object itself
        /// stays in place.
        /// </summary>
        public void SetMakeNavMeshSpace(bool value, bool bakeNavMesh)
        {
            // Only toggle in case it's actually different - otherwise only unnecessary performance hit
            if (makeNavMeshSpace != value)
            {
                makeNavMeshSpace = value;
                if (!value)
                    MapPathManager.OnNavMeshCollectSurfaces -= ToggleNavMeshDisc;
                else
                    EnableSpace();
                if(bakeNavMesh)
                    AdventureMap.Instance.PathManager.BakeNavMesh(0.5f);
            }
        }

        private void Awake()
        {
            EnableSpace();
        }

        public void OnEnable()
        {
            EnableSpace();
        }

        /// <summary>
        /// Locates or creates a nav mesh disc around the object
        /// LEGACY: Used to find or create a prefab of a dark nav mesh area and make it visible
        /// after this object is on the map. But this did not turn out well due to the lack of
        /// textures and thus it is now made invisible. The white space could be made visible
        /// </summary>
        private void EnableSpace()
        {
            if (makeNavMeshSpace)
            {
                if (navMeshDisc == null)
                {
                    navMeshDisc = GameObjectExtensions.FindApproximate(transform, "NavMeshDisc");
                }

                if (navMeshDisc == null)
                {
                    navMeshDisc = Instantiate(Resources.Load<GameObject>("NavMeshDisc"));
                }

                if (navMeshDisc != null)
                {
                    var discTransform = navMeshDisc.transform;
                    // The disc is 1.25 times navMeshDiscScale; with the default scale of 1 it is
                    // 1.25 units wide.
                    var scale = Vector3.one * 1.25f * navMeshDiscScale;
                    var position = transform.position;
                    var posAdjustment = GetComponent<PlaceOnTerrain>();
                    if (posAdjustment != null)
                    {
                        // Places the disc at the object's position before its terrain offset.
                        position -= posAdjustment.offset;
                    }

                    discTransform.position = position;
                    discTransform.localScale = scale;
                    discTransform.SetParent(transform, true);
                    // The disc stays hidden normally; the path manager toggles it through the
                    // event while collecting surfaces for a bake.
                    ToggleNavMeshDisc(false);
                    // Remove the event reference in order to prevent duplication.
                    MapPathManager.OnNavMeshCollectSurfaces -= ToggleNavMeshDisc;
                    // Unsubscribing first keeps exactly one handler, since EnableSpace runs from
                    // Awake, OnEnable and deserialization.
                    MapPathManager.OnNavMeshCollectSurfaces += ToggleNavMeshDisc;
                }

                // Rebakes only when a nav mesh already exists, so new space appears on the live
                // map.
                if(AdventureMap.Instance.PathManager.NavMeshBaked())
                    AdventureMap.Instance.PathManager.BakeNavMesh(0.5f);
            }
        }

        private void OnDestroy()
        {
            if (makeNavMeshSpace)
            {
                MapPathManager.OnNavMeshCollectSurfaces -= ToggleNavMeshDisc;
            }
        }

        private void ToggleNavMeshDisc(bool visible)
        {
            // Hiding always works, but showing only while makeNavMeshSpace is on, so a disabled
            // space never adds walkable area.
            if (makeNavMeshSpace || !visible)
            {
                if (navMeshDisc != null)
                {
                    navMeshDisc.SetActive(visible);
                }
            }
        }

        public override byte[] SerializeBytes()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Unlike the other saveables, the version here is a single byte, and
                // DeserializeBytes reads one byte.
                writer.Write((byte)0);
                writer.Write(makeNavMeshSpace);
                
                return stream.ToArray();
            }
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            using (var reader = new BinaryReader(stream))
            {
                reader.ReadByte();
                makeNavMeshSpace = reader.ReadBoolean();

                if (makeNavMeshSpace)
                {
                    EnableSpace();
                }
            }
        }
    }
}
