/*
 * Keeps a registry of map billboards and turns only those the main camera can see, using a Unity
 * CullingGroup bound to that camera. Registering or unregistering marks the culling data dirty,
 * and the next LateUpdate rebuilds one bounding sphere per billboard, in list order. Visibility
 * reaches each billboard's IsVisible flag in two ways: through the group's state-change callback,
 * and through a coroutine that polls every sphere two frames after each rebuild. Sphere indices
 * equal list positions as of the last rebuild, so the list order and the sphere array must stay in
 * step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    ///  Required for using MapBillboard!
    /// </summary>
    public class MapBillboardManager : MonoBehaviour
    {
        public static bool HasInstance
        {
            get
            {
                return _instance != null;
            }
        }
        public static MapBillboardManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Set by whichever manager ran Awake last; OnDestroy clears it only while it still points
        /// at that object, so destroying an older manager never wipes a newer one.
        /// </summary>
        private static MapBillboardManager _instance;

        private Camera mainCam;
        private CullingGroup cullingGroup;
        /// <summary>
        /// Array handed to the CullingGroup; slot i holds the sphere for billboards[i] as of the
        /// last rebuild. It is only ever replaced by a larger one, so its length can exceed the
        /// number of spheres in use.
        /// </summary>
        private BoundingSphere[] cullingSpheres;
        private List<MapBillboard> billboards = new List<MapBillboard>();

        /// <summary>
        /// Set by register and unregister and consumed in LateUpdate, so many changes in one frame
        /// cost a single rebuild.
        /// </summary>
        private bool rebuildCulling;
        private int billboardCount; // billboards to evaluate when culling is done


        private void Awake()
        {
            _instance = this;

            mainCam = Camera.main;
            if (mainCam == null)
            {
                Debug.LogError("Couldn't find main camera for billboards!");
                // With the component disabled LateUpdate never runs and cullingGroup stays null,
                // so no culling or rotation work happens.
                enabled = false;
                return;
            }

            cullingGroup = new CullingGroup();
            cullingGroup.targetCamera = mainCam;
            cullingGroup.onStateChanged = CullingStateChanged;
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }

            if (cullingGroup != null)
            {
                cullingGroup.Dispose();
                cullingGroup = null;
            }
        }

        public void RegisterBillboard(MapBillboard b)
        {
            // lose duplicates
            if (billboards.Contains(b))
            {
                return;
            }

            // Registration still goes ahead after this error; the check only reports the setup
            // problem.
            if (b.billboard == b.transform)
            {
                Debug.LogError("Billboard target cannot be in the same transform as the billboard script: " + b.name);
            }

            billboards.Add(b);
            // The culling spheres are not touched here; the new billboard gets its sphere at the
            // next LateUpdate.
            rebuildCulling = true;
            // rotation should happen instantly
            b.UpdateBillboard(mainCam, 0);
        }

        public void UnregisterBillboard(MapBillboard b)
        {
            billboards.Remove(b);
            rebuildCulling = true;
        }

        private void RebuildCulling()
        {
            // only allocate new spheres if absolutely needed
            if (cullingSpheres == null || cullingSpheres.Length < billboards.Count)
            {
                // Sizes grow in powers of two with a floor of 64: 10 billboards give max(64, 16) =
                // 64 slots, 100 give 128.
                int size = Mathf.Max(64, Mathf.NextPowerOfTwo(billboards.Count));
                cullingSpheres = new BoundingSphere[size];
                cullingGroup.SetBoundingSpheres(cullingSpheres);
            }

            for (int i = 0; i < billboards.Count; ++i)
            {
                MapBillboard b = billboards[i];
                // Positions are sampled only here, so a billboard that moves keeps its old sphere
                // until the next rebuild.
                cullingSpheres[i] = new BoundingSphere(b.transform.position, b.cullingRadius);
            }

            // count needs to be set after setting the spheres
            cullingGroup.SetBoundingSphereCount(billboards.Count);

            billboardCount = billboards.Count;
            rebuildCulling = false;

            // Each rebuild starts its own coroutine, and each one polls visibility once, two
            // frames later.
            StartCoroutine(UpdateCulling());
        }

        private void LateUpdate()
        {
            if (cullingGroup != null && rebuildCulling)
            {
                RebuildCulling();
            }

            // Only billboards flagged visible are rotated, using this frame's delta time; the flag
            // comes from the culling callback or the delayed poll.
            for (int i = 0; i < billboards.Count; i++)
            {
                MapBillboard b = billboards[i];
                if (b.IsVisible)
                {
                    b.UpdateBillboard(mainCam, Time.deltaTime);
                }
            }
        }

        private IEnumerator UpdateCulling()
        {
            yield return null; // wait for 1 frames to allow culling to do it's work
            yield return null; // wait for 2 frames to allow culling to do it's work

            // check how many billboards actually
            // were processed by culling
            int count = Mathf.Min(billboardCount, billboards.Count);

            // set the state
            for (int i = 0; i < count; i++)
            {
                // The count is clamped by billboardCount because slots past the last rebuild hold
                // no current data, and by billboards.Count because entries may have been removed
                // since.
                billboards[i].IsVisible = cullingGroup.IsVisible(i);
            }
        }

        private void CullingStateChanged(CullingGroupEvent evt)
        {
            // Event indices are positions as of the last rebuild; a removal since then shifts list
            // entries, and an index past the end of the list is dropped here.
            if (billboards.Count <= evt.index)
            {
                return;
            }

            MapBillboard b = billboards[evt.index];
            if (evt.hasBecomeInvisible)
            {
                b.IsVisible = false;
            }
            else if (evt.hasBecomeVisible)
            {
                b.IsVisible = true;
            }
        }
    }
}
