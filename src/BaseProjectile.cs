/*
 * Moves a projectile from a start to an end point over a set duration, interpolating linearly and
 * adding height from an animation curve scaled by a multiplier. ShootProjectile stores the flight
 * parameters and enables the component. Update then advances the flight each frame while IsFlying
 * is set. When elapsed time passes the duration, the flight stops, the finished listener is
 * invoked, and the projectile is placed at the end position.
 */
using UnityEngine;
using Prime31.GoKitLite;
using QuateVia;


public abstract class BaseProjectile : MonoBehaviour
{

    public bool IsFlying { get; private set; }


    protected AnimationCurve trajectory;
    protected float trajectoryHeightMultiplier;
    protected float flightDuration;
    protected float time;

    protected Vector3 startPos;
    protected Vector3 endPos;

    public DefaultDelegate ProjectileFlightFinishedListener;

    public virtual void ShootProjectile(Vector3 startPos, Vector3 endPos, float flightDuration, AnimationCurve trajectory, float trajectoryHeightMul, bool adjustForElevation)
    {
        this.startPos = startPos;
        this.endPos = endPos;
        this.flightDuration = flightDuration;
        this.trajectory = trajectory;
        this.trajectoryHeightMultiplier = trajectoryHeightMul;
        time = 0f;
        IsFlying = true;
        enabled = true;
        
        // Scales both values by how far the target sits above the start. An elevation of 1.25
        // gives 0.5, so the height multiplier is multiplied by about 0.354 and the duration is
        // halved. A level or lower target gives 0, which makes the duration zero, so the next
        // update lands the projectile and finishes at once.
        if (adjustForElevation)
        {
            const float elevationDivisor = 2.5f;
            
            var delta = (endPos - startPos);
            var elevation = delta.y;
            var proportionalElevation = Mathf.Clamp01(elevation / elevationDivisor);
            
            // Adjust the parameters for elevation
            trajectoryHeightMultiplier *= Mathf.Pow(proportionalElevation, 1.5f);
            this.flightDuration *= proportionalElevation;
        }

    }

    protected virtual void FollowTrajectory()
    {
        time += Time.deltaTime;
        if (time > flightDuration)
        {
            // Hold the projectile at the target position until destroyed
            time = flightDuration;
            StopFlight();
            FlightFinished();
        }

        // Ratio is between 0 and 1
        float ratio = flightDuration > 0f ? time / flightDuration : 1f;

        // Interpolating in a linear fashion along the x and z axis between the start and end position
        var newPos = startPos + (endPos - startPos) * ratio;

        // Setting the height based on the tragectory heigh curve
        if (trajectory != null)
        {
            newPos.y += trajectory.Evaluate(ratio) * trajectoryHeightMultiplier;
        }

        transform.position = newPos;
    }

    public void StopFlight()
    {
        IsFlying = false;
        // Disabling the component also stops Unity calling Update, so the projectile stays where
        // it is until ShootProjectile enables it again.
        enabled = false;
    }

    protected virtual void FlightFinished()
    {
        if (ProjectileFlightFinishedListener != null)
        {
            ProjectileFlightFinishedListener();
        }
    }

    protected virtual void Update()
    {
        if (IsFlying)
        {
            FollowTrajectory();
        }
    }
}
