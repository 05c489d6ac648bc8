/*
 * Hides terrain chunks the map camera cannot see and sets up their colliders and materials. Awake
 * stores one world-space box per chunk, raises its floor to the water plane, adds height for
 * chunks that have children, and may swap in a low-quality material. Start moves each chunk's mesh
 * collider onto a separate object and makes the avatar ignore these colliders. Once the camera has
 * moved far enough, LateUpdate rebuilds the shared Frustum and activates each chunk only if its
 * stored box passes TestAABBInFrustum. chunkBounds is indexed in step with terrainChunks, so the
 * two arrays must stay in the same order.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.adventuremap
{
    public class TerrainChunks : MonoBehaviour
    {
        [Header("Terrain Chunk Culling")]
        public GameObject[] terrainChunks;
        [SerializeField]
        private Material lowQualityTerrainMat;
        [Space]
        [SerializeField]
        private Camera mapCamera;

        [Header("Chunk mesh optimization")]
        public Transform waterPlane;        
        [SerializeField]
        private float chunkExtraHeight = 10f;

        /// <summary>
        /// Filled once in Awake, one box per chunk at the same index as terrainChunks. A chunk that
        /// moves later keeps its old box.
        /// </summary>
        private Bounds[] chunkBounds;
        /// <summary>
        /// Reused on every camera update, so its plane and corner arrays are not reallocated.
        /// </summary>
        private Frustum frustum = new Frustum();
        private Vector3 lastCameraPos;

        // Cache 
        private void Awake()
        {
            // True only when a low-quality material is assigned and the game runs on a mobile
            // platform or at quality level 0 or 1.
            var mobileOrLowQuality = lowQualityTerrainMat != null && (Application.isMobilePlatform || QualitySettings.GetQualityLevel() < 2);

            chunkBounds = new Bounds[terrainChunks.Length];
            for (int i = 0; i < chunkBounds.Length; ++i)
            {
                var r = terrainChunks[i].GetComponent<Renderer>();
                // Renderer.bounds is in world space, so the stored box stays valid only while the
                // chunk does not move.
                this.chunkBounds[i] = r.bounds;

                if (waterPlane != null)
                {
                    var origBmin = chunkBounds[i].min;
                    var waterHeight = waterPlane.transform.position.y;
                    if (origBmin.y < waterHeight)
                    {
                        // Raises the box floor to the water surface, so parts under the water
                        // cannot keep a chunk visible. For example, min y -5 with water at 0
                        // becomes 0.
                        chunkBounds[i].min = new Vector3(origBmin.x, waterHeight, origBmin.z);
                    }
                }

                // If chunk has a child with vector nav, include a bit extra height to allow culling to work. (Sometimes vector instance gets inficed..?).
                if (terrainChunks[i].transform.childCount > 0)
                {
                    Vector3 bmax = chunkBounds[i].max;
                    // Example: max y 20 with chunkExtraHeight 10 becomes 30, so child objects
                    // standing above the mesh still count as inside the box.
                    chunkBounds[i].max = new Vector3(bmax.x, bmax.y + chunkExtraHeight, bmax.z);
                }

                // Set low quality mat for all levels if using low mat. Note: we need to have an actual Frustum Culling!
                if (mobileOrLowQuality)
                {
                    r.sharedMaterial = lowQualityTerrainMat;
                }
            }

            if (mapCamera == null)
            {
                Debug.LogWarning("Didn't find map camera, disabling chunk culling..");
                // Disabling the component stops LateUpdate, which would otherwise dereference the
                // missing camera every frame.
                this.enabled = false;
            }
        }

        private void Start()
        {
            // Starting from a far-away value means the first LateUpdate always passes the movement
            // check, so culling runs on the first frame.
            lastCameraPos = new Vector3(-10000f, -10000f, -10000f);
            // A chunk that culling deactivates also disables any collider inside it. The copies
            // placed under this holder stay active whatever the chunks' state.
            var newcolliders = new GameObject("_TerrainColliders_");
            newcolliders.layer = LayerMask.NameToLayer("Terrain");
            newcolliders.transform.SetParent(this.transform, false);
            newcolliders.transform.localPosition = Vector3.zero;
            newcolliders.transform.localScale = Vector3.one;

            foreach (var item in terrainChunks)
            {
                var oldCollider = item.GetComponentInChildren<MeshCollider>();
                if (oldCollider != null)
                {
                    var child = new GameObject(item.name);
                    child.layer = newcolliders.layer;
                    child.transform.SetParent(newcolliders.transform, false);
                    // The world pose is copied from the chunk and the same mesh is reused, so the
                    // copy matches the original collider's shape and place.
                    child.transform.SetPositionAndRotation(item.transform.position, item.transform.rotation);
                    child.transform.localScale = item.transform.localScale;

                    var newCollider = child.AddComponent<MeshCollider>();
                    newCollider.convex = oldCollider.convex;
                    newCollider.isTrigger = oldCollider.isTrigger;
                    newCollider.sharedMesh = oldCollider.sharedMesh;
                    // Only the first MeshCollider found under each chunk is moved. Destroy takes
                    // effect at the end of the frame.
                    Destroy(oldCollider);
                }
            }

            // Without an avatar, or without a collider on it, the colliders are still moved but no
            // collisions are ignored.
            if (!AvatarNavigator.HasInstance) return;

            var avatarCollider = AvatarNavigator.Instance.GetComponent<Collider>();
            if (avatarCollider == null) return;

            foreach (var terrainCollider in newcolliders.GetComponentsInChildren<MeshCollider>())
                Physics.IgnoreCollision(avatarCollider, terrainCollider, true);

            foreach (var chunk in terrainChunks)
            {
                // Also ignores any collider still found under the chunk itself.
                Physics.IgnoreCollision(avatarCollider, chunk.GetComponentInChildren<Collider>(), true);
                if (Game.IsDebugBuild)
                    print(" - Ignoring avatar collisions with " + chunk);
            }
        }

        private void LateUpdate()
        {
            Vector3 pos = mapCamera.transform.position;
            // 0.25 is a squared distance, so updates wait until the camera has moved 0.5 units.
            // For example, a 0.4 unit move gives 0.16 and is skipped.
            if ((pos - lastCameraPos).sqrMagnitude < 0.25f) return;

            lastCameraPos = pos;

            // With zero or one chunk nothing is culled, so a lone chunk is never hidden.
            if (terrainChunks != null && terrainChunks.Length > 1)
            {
                frustum.UpdateWithCamera(mapCamera);

                for (int i = 0; i < chunkBounds.Length; ++i)
                {
                    var bounds = chunkBounds[i];
                    var seen = TestAABBInFrustum(frustum, bounds);
                    terrainChunks[i].SetActive(seen);
                }
            }
        }

        /// <summary>
        /// Returns false only when one of the checks below proves the box lies outside the frustum.
        /// A box near the frustum edges can pass without being visible.
        /// </summary>
        private static bool TestAABBInFrustum(Frustum frustum, Bounds bounds)
        {
            var bmin = bounds.min;
            var bmax = bounds.max;
            int outCount = 0;

            //case 1 , fast and inaccurate version
            for (int i = 0; i < 6; ++i)
            {
                var planeNormal = frustum.planes[i].normal;
                var planeDistance = frustum.planes[i].distance;
                var plane = new Vector4(planeNormal.x, planeNormal.y, planeNormal.z, planeDistance);  
                outCount = 0;
                // The code treats a negative value (normal·p + distance) as outside, so the planes
                // must face into the frustum.
                outCount += Vector4.Dot(plane, new Vector4(bmin.x, bmin.y, bmin.z, 1.0f)) < 0.0f ? 1 : 0;
                outCount += Vector4.Dot(plane, new Vector4(bmax.x, bmin.y, bmin.z, 1.0f)) < 0.0f ? 1 : 0;
                outCount += Vector4.Dot(plane, new Vector4(bmin.x, bmax.y, bmin.z, 1.0f)) < 0.0f ? 1 : 0;
                outCount += Vector4.Dot(plane, new Vector4(bmax.x, bmax.y, bmin.z, 1.0f)) < 0.0f ? 1 : 0;
                outCount += Vector4.Dot(plane, new Vector4(bmin.x, bmin.y, bmax.z, 1.0f)) < 0.0f ? 1 : 0;
                outCount += Vector4.Dot(plane, new Vector4(bmax.x, bmin.y, bmax.z, 1.0f)) < 0.0f ? 1 : 0;
                outCount += Vector4.Dot(plane, new Vector4(bmin.x, bmax.y, bmax.z, 1.0f)) < 0.0f ? 1 : 0;
                outCount += Vector4.Dot(plane, new Vector4(bmax.x, bmax.y, bmax.z, 1.0f)) < 0.0f ? 1 : 0;

                // All eight corners are behind this one plane, so the box is fully outside.
                if (outCount == 8)
                    return false;
            }

            //case 2
            outCount = 0;
            // Reverse check: if all eight frustum corners lie beyond one face of the box on one
            // axis, the two cannot overlap. This rejects large boxes near the frustum corners that
            // pass every plane test.
            for (int i = 0; i < 8; ++i)
                outCount += frustum.points[i].x > bmax.x ? 1 : 0;
            if (outCount == 8)
                return false;

            outCount = 0;
            for (int i = 0; i < 8; ++i)
                outCount += frustum.points[i].x < bmin.x ? 1 : 0;
            if (outCount == 8)
                return false;

            outCount = 0;
            for (int i = 0; i < 8; ++i)
                outCount += frustum.points[i].y > bmax.y ? 1 : 0;
            if (outCount == 8)
                return false;

            outCount = 0;
            for (int i = 0; i < 8; ++i)
                outCount += frustum.points[i].y < bmin.y ? 1 : 0;
            if (outCount == 8)
                return false;

            outCount = 0;
            for (int i = 0; i < 8; ++i)
                outCount += frustum.points[i].z > bmax.z ? 1 : 0;
            if (outCount == 8)
                return false;

            outCount = 0;
            for (int i = 0; i < 8; ++i)
                outCount += frustum.points[i].z < bmin.z ? 1 : 0;
            if (outCount == 8)
                return false;

            return true;
        }

        private class Frustum
        {
            public Plane[] planes = new Plane[6];
            public Vector3[] points = new Vector3[8];

            public void UpdateWithCamera(Camera cam)
            {
                // Fills planes in place through ref and copies the returned corners. The test uses
                // all six planes and all eight points, so their order does not matter.
                var fp = CameraFrustumPlanes.CalculateFrustumPlanes(cam, ref planes);
                points[0] = fp.farLeftTop;
                points[1] = fp.farRightTop;
                points[2] = fp.farLeftBottom;
                points[3] = fp.farRightBottom;
                points[4] = fp.nearLeftTop;
                points[5] = fp.nearRightTop;
                points[6] = fp.nearLeftBottom;
                points[7] = fp.nearRightBottom;
            }
        }
    }
}
