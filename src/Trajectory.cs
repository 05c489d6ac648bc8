using UnityEngine;

public class Trajectory
{
    /// <summary>
    /// Calculates the underhanded throwing speed at which we can hit the target after a given time.
    /// </summary>
    public static Vector3 CalculateBestThrowSpeed(Vector3 toTarget, float timeToTarget)
    {
        Vector3 toTargetXY = toTarget;
        toTargetXY.y = 0f;

        float y = toTarget.y;
        float xz = toTargetXY.magnitude;

        float t = timeToTarget;

        // Vertical speed under constant gravity: y = vy*t - g*t^2/2, so vy = y/t + g*t/2. With y =
        // 0, t = 1 and g = 9.81, vy is about 4.9.
        float vy = y / t + 0.5f * Physics.gravity.magnitude * t;
        float vx = xz / t;

        Vector3 result = toTargetXY.normalized;
        result *= vx;
        result.y = vy;

        return result;
    }

    /// <summary>
    /// Returns the correct trajectory vector given the start point, end point, and speed.
    /// </summary>
    public static Vector3 CalculateAngle(Vector3 startPoint, Vector3 targetPoint, float v, PreferredTrajectory preferredTrajectory)
    {
        // v^4
        float vv = v * v;
        float vvvv = vv * vv;

        // gravity
        float gravity = Mathf.Abs(Physics.gravity.y);

        // height difference y
        float dy = targetPoint.y - startPoint.y;

        // distance x,z
        Vector3 toTarget = targetPoint - startPoint;
        toTarget.y = 0f;
        float dd = toTarget.magnitude;
        float ddSquared = dd * dd;

        // Standard launch-angle solution: tan(theta) = (v^2 ± sqrt(v^4 - g(g*x^2 + 2*y*v^2))) /
        // (g*x). A negative root gives NaN when the target cannot be reached at speed v.
        float root = Mathf.Sqrt(vvvv - gravity * ((gravity * ddSquared) + (2.0f * dy * vv)));

        float tan1 = (vv + root) / (gravity * dd);
        float tan2 = (vv - root) / (gravity * dd);

        float angRad1 = Mathf.Atan(tan1);
        float angRad2 = Mathf.Atan(tan2);

        // An unreachable target falls back to 45 degrees, the angle that gives the greatest range
        // on flat ground.
        if (float.IsNaN(angRad1))
            angRad1 = 45 * Mathf.Deg2Rad;

        if (float.IsNaN(angRad2))
            angRad2 = 45 * Mathf.Deg2Rad;

        float topAngleRad;

        // Use the top trajectory
        if (preferredTrajectory == PreferredTrajectory.HIGH)
            topAngleRad = Mathf.Max(angRad1, angRad2);
        // Use the bottom trajectory
        else
            topAngleRad = Mathf.Min(angRad1, angRad2);

        // A target straight above or below the start gives dd = 0, so this divides by zero.
        Vector3 direction = toTarget / dd;

        // calculate y value for launch direction
        float tgnt = Mathf.Tan(topAngleRad);

        Vector3 launchDirection = direction;
        launchDirection.y = tgnt;
        launchDirection.Normalize();

        return launchDirection;
    }
}
