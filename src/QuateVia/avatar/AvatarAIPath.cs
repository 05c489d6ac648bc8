/*
 * Extends the AIPath path follower so that finished paths are announced through
 * PathFinishedListener and movement speed follows the avatar's scale. A coroutine wakes every 0.1
 * s, and when the scale has changed it multiplies speed by the ratio of new to old x scale. For
 * example, x going from 1 to 2 turns a speed of 3 into 6.
 */
using UnityEngine;
using Pathfinding;
using System.Collections;

namespace QuateVia.avatar
{
    [RequireComponent (typeof(Seeker))]
    [RequireComponent (typeof(CharacterController))]
    public class AvatarAIPath : AIPath
    {
        Coroutine speedScaleUpdaterRoutine;
        private static readonly YieldInstruction speedScaleUpdateDelay = new WaitForSeconds(0.1f);
        Vector3 previousScale = Vector3.one;

        public event PathFinishedHandle PathFinishedListener;
        public delegate void PathFinishedHandle(Path path);

        protected override void Start()
        {
            base.Start();

            if (speedScaleUpdaterRoutine == null)
                StartCoroutine(UpdatePathSeekerSpeedScale());
        }

        public override void OnPathComplete(Path _p)
        {
            base.OnPathComplete(_p);

            // A null path completes in the base class without notifying listeners.
            if (_p != null)
            {
                if (PathFinishedListener != null)
                {
                    PathFinishedListener(_p);
                }
            }
        }

        IEnumerator UpdatePathSeekerSpeedScale()
        {
            yield return speedScaleUpdateDelay;

            // Ratio = current/previous , speed * ratio
            if (Vector3.SqrMagnitude(previousScale - transform.lossyScale) > 0.001f)
            {
                speed *= transform.localScale.x / previousScale.x;
                previousScale = transform.lossyScale;
            }

            speedScaleUpdaterRoutine = StartCoroutine(UpdatePathSeekerSpeedScale());
        }
    }
}
