/*
 * Places each step as the base path does, then shifts it sideways by a share of the step sprite's
 * width, even indices to one side and odd to the other, using the curve direction at
 * stepIndex/stepCount.
 */
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Creates a footstep path, that is aligned to the curve.
    /// </summary>
    public class FootstepPath : StepPath
    {
        public float relativeLegDistance = 0.85f;

        public override void PositionStep(Transform step, int stepIndex, int stepCount, float stepLength)
        {
            base.PositionStep(step, stepIndex, stepCount, stepLength);
            float c = ((float) stepIndex) / stepCount;

            var direction = curve.DirectionAt(c);
            bool isLeft = stepIndex % 2 == 0;
            float stride = StepSprite.bounds.size.x * relativeLegDistance;

            // Do the rotation too
            if (isLeft)
            {
                // Only even (left) steps are turned to point along the curve.
                step.rotation = Quaternion.LookRotation(grid.transform.forward, direction);
            }
            step.position +=  Vector3.Cross(-grid.transform.forward, direction).normalized * (stride * (isLeft ? 1f : -1f));
        }
    }
}
