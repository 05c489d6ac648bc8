/*
 * Keeps a shadow object under a target and tilts it to match the terrain below. A full
 * re-orientation runs in Start, and again whenever the target has moved more than updateThreshold
 * from the last placed point or its yaw differs from the last oriented yaw by more than 10
 * degrees. That re-orientation probes the terrain from above the target. Between re-orientations
 * the shadow only follows the target, keeping the vertical gap stored in lastHeightDiff.
 */
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class AlignedBlobShadow : MonoBehaviour
    {
        [SerializeField]
        private Transform target = null;
        
        [SerializeField]
        private LayerMask terrainLayer = 0;
        [SerializeField]
        private float terrainOffset = 0.1f;
        [SerializeField]
        private float normalSampleArea = 0.5f;

        [SerializeField, Tooltip("Update the shadow orientation after this much movement")]
        private float updateThreshold = 0.1f;
        /// <summary>
        /// Holds the placed shadow position from the last re-orientation, including the terrain
        /// offset, not the target's position.
        /// </summary>
        private Vector3 lastOrientPos = Vector3.zero;
        private float lastOrientAngle = 0f;
        /// <summary>
        /// Holds the target's height above the placed shadow, so frames without a probe can reuse
        /// it.
        /// </summary>
        private float lastHeightDiff = 0f;

        private void Start()
        {
            transform.position = target.position;
            UpdateShadowOrientation(target.position, target.rotation.eulerAngles.y);
        }

        private void LateUpdate()
        {
            var targetPos = target.position;
            var posDiff = targetPos - lastOrientPos;
            var currentAngle = target.rotation.eulerAngles.y;
            // Comparing squared lengths avoids a square root; the default 0.1 threshold becomes
            // 0.01. The yaw check compares raw Euler values, so a turn from 355 to 5 degrees reads
            // as 350 and also triggers.
            if (posDiff.sqrMagnitude > updateThreshold * updateThreshold || Mathf.Abs(lastOrientAngle - currentAngle) > 10f)
            {
                UpdateShadowOrientation(targetPos, currentAngle);
            }
            else
            {
                // For example, with the target at y 3.0 and a stored gap of 0.9, the shadow sits
                // at y 2.1.
                transform.position = new Vector3(targetPos.x, targetPos.y - lastHeightDiff, targetPos.z);
            }
        }

        private void UpdateShadowOrientation(Vector3 targetPos, float currentAngle)
        {
            lastOrientAngle = currentAngle;

            Vector3 onGround = targetPos;
            Vector3 groundNormal;
            int lastHitLayer;
            // The probe starts 5 units above the target rather than at it.
            var result = PlaceOnTerrain.GetTerrainPlacement(targetPos + new Vector3(0, 5, 0), out onGround, out groundNormal, out lastHitLayer, terrainLayer, normalSampleArea);
            if (result)
            {
                // Lifting along the normal rather than straight up keeps the shadow clear of
                // sloped ground.
                onGround += groundNormal * terrainOffset;

                // Pointing forward along the normal makes the shadow's local z axis stand out of
                // the surface.
                transform.forward = groundNormal;
            }
            else
            {
                // On a miss the previous gap is kept; before any hit that gap is 0, so the shadow
                // sits at the target's height.
                onGround = new Vector3(targetPos.x, targetPos.y - lastHeightDiff, targetPos.z);
            }
            
            transform.position = onGround;

            lastOrientPos = onGround;
            // The gap includes the terrain offset, so the follow-only path keeps that lift.
            lastHeightDiff = targetPos.y - onGround.y;
        }
    }
}
