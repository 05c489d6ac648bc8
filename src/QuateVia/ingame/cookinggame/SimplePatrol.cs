/*
 * Moves an avatar through a list of patrol points, waiting a random idle time at each one. Each
 * Update adds to the idle timer only while AvatarAnimationAdjuster reports no movement and points
 * exist. When the wait runs out, the next point is handed to that adjuster as its target, and a
 * new random wait is drawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace QuateVia.ingame.cookinggame
{
    /// <summary>
    /// Cute idle motion.
    /// </summary>
    [RequireComponent(typeof(AvatarAnimationAdjuster))]
    public class SimplePatrol : MonoBehaviour
    {
        [SerializeField]
        private List<Vector3> patrolPoints;

        private AvatarAnimationAdjuster movement;

        private float timer;

        private float idleTime;

        /// <summary>
        /// Incremented before it is used, so the first move targets index 1. With three points the
        /// order is 1, 2, 0, 1 and so on; with one point it is always index 0.
        /// </summary>
        private int currentPoint;

        [SerializeField]
        private float idleTimeMin = 2;

        [SerializeField]
        private float idleTimeMax = 5;

        [SerializeField]
        private bool alwaysTurnWhenIdle = true;

        void Start()
        {
            movement = GetComponent<AvatarAnimationAdjuster>();
            // The first wait is the maximum idle time; later waits are drawn between idleTimeMin
            // and idleTimeMax.
            idleTime = idleTimeMax;
        }

        void Update()
        {
            // Time spent moving does not count toward the idle wait, so each wait starts once the
            // avatar has stopped.
            if (movement != null && !movement.IsMoving && patrolPoints.Count > 0)
            {
                timer += Time.deltaTime;
                if (timer > idleTime)
                {
                    timer = 0;
                    idleTime = Random.Range(idleTimeMin, idleTimeMax);

                    // Go to next point
                    movement.targetPosition =
                        patrolPoints[++currentPoint % patrolPoints.Count];

                    // Always turn to move direction or 50% probability
                    movement.AllowRotationWhileMoving =
                        alwaysTurnWhenIdle || (Random.value > 0.5f ? true : false);
                }
            }
        }
    }
}
