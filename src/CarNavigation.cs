/*
 * Drives an object along a list of waypoints each frame. It turns toward the current target at a
 * capped rate and moves more slowly the further it must turn. Drive and Stop both go through the
 * Navigating setter, which also picks a new target by calling NextPoint. NextPoint walks the array
 * in the current direction. At either end it reverses direction when looping, or returns null so
 * Update stops the car.
 */
using System;
using UnityEngine;

[Serializable]
public class CarNavigation : MonoBehaviour
{
    public enum MovingDirection { Forward, Backward }

    /// <summary>
    /// Next target to go.
    /// </summary>
    private CarNavigationPoint m_target;
    [SerializeField]
    private bool m_navigating = false;
    [SerializeField]
    private MovingDirection m_direction = MovingDirection.Forward;
    [SerializeField]
    private float m_speed = 0.5f;
    [SerializeField]
    private float m_turningSpeed = 90f;
    [SerializeField]
    private CarNavigationPoint[] m_navigationPoints = new CarNavigationPoint[0];
    [SerializeField]
    private Boolean m_loop = true;

    public bool Loop
    {
        get { return m_loop; }
        set { m_loop = value; }
    }

    public CarNavigationPoint[] NavigationPoints
    {
        get { return m_navigationPoints; }
        set { m_navigationPoints = value; }
    }

    public CarNavigationPoint Target
    {
        get { return m_target; }
        set { m_target = value; }
    }

    public float Speed
    {
        get { return m_speed; }
        set { m_speed = value; }
    }

    public MovingDirection Direction
    {
        get { return m_direction; }
        set { m_direction = value; }
    }

    public bool Navigating
    {
        get { return m_navigating; }
        set
        {
            // Setting the flag to either value recomputes the target from the current one, so
            // calling Drive twice advances past a waypoint not yet reached.
            m_target = NextPoint();
            m_navigating = value;
        }
    }

    public void Drive()
    {
        Navigating = true;
    }

    public void Stop()
    {
        Navigating = false;
    }

    /// <summary>
    /// Find the next CarNavigationPoint to go to.
    /// </summary>
    /// <returns>
    /// the next CarNavigationPoint or null
    /// </returns>
    private CarNavigationPoint NextPoint()
    {
        // With no current target, the walk starts at the first point when moving forward or the
        // last when moving backward.
        if (m_navigationPoints.Length > 0)
        {
            if (m_target != null)
            {
                // IndexOf gives -1 for a target not in the array, so moving forward then yields
                // index 0.
                int currentIndex = Array.IndexOf(m_navigationPoints, m_target);
                int nextIndex = currentIndex + (m_direction == MovingDirection.Forward ? +1 : -1);
                if (nextIndex >= 0 && nextIndex < m_navigationPoints.Length)
                {
                    return m_navigationPoints[nextIndex];
                }
                else
                {
                    // With 3 points, a target at index 2 and Forward, nextIndex is 3. Looping
                    // flips to Backward and the return below gives index 2 again. The car is
                    // already inside that point's radius, so the next Update advances to index 1.
                    if (m_loop)
                    {
                        m_direction = (m_direction == MovingDirection.Forward ? MovingDirection.Backward : MovingDirection.Forward);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return m_direction == MovingDirection.Forward ? m_navigationPoints[0] : m_navigationPoints[m_navigationPoints.Length - 1];
        }
        else
            return null;
    }

    void Update()
    {
        if (m_target != null && m_navigating)
        {
            var deltaVector = m_target.position - transform.position;

            float angle = Vector3.Angle(deltaVector.normalized, transform.forward);

            // Converts degrees per second to radians per frame for RotateTowards: 90 degrees per
            // second at 0.02 seconds per frame gives about 0.0314 radians.
            float turnAmount = (m_turningSpeed / (180 / (float)Math.PI))* Time.deltaTime;

            transform.forward = Vector3.RotateTowards(transform.forward, deltaVector, turnAmount, 0F ).normalized;

            // The base step is capped at the remaining distance to the target.
            float moveAmount = Mathf.Min(m_speed * Time.deltaTime, deltaVector.magnitude);

            float angleClamped = Mathf.Clamp(angle, 0f, 90f);

            // slowDown runs from 0 when facing the target to 1 at 90 degrees or more. At 45
            // degrees the step is halved, and at 90 or more the car stops advancing until it has
            // turned.
            float slowDown = angleClamped/90f;
            moveAmount *= (1 - slowDown);

            // Adds the car's facing, weighted by three times slowDown, to the direction of the
            // target, so a sharply turning car moves more along its nose.
            Vector3 motion = ((deltaVector.normalized) + (transform.forward.normalized * slowDown * 3)) * moveAmount;
            transform.Translate(motion, Space.World);

            // Entering the target's radius selects the next point, and a null result stops the
            // car. Stop's setter assigns a fresh target again, so from then on Update is halted by
            // the flag rather than by a null target.
            if ((transform.position - m_target.position).magnitude <= m_target.radius)
            {
                m_target = NextPoint();
                if (m_target == null)
                {
                    Stop();
                }
            }
        }
    }
}
