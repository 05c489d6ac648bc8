// Stand-in for the A* Pathfinding Project plug-in: not its code.
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Walks its object to target at speed (units a second). Whenever there is no path yet or the
    /// target has moved from the path's end, a new path is asked of the Seeker on the object (a
    /// straight one, given to OnPathComplete); each Update then moves the object along the path by
    /// speed * Time.deltaTime, stopping on the end point.
    /// </summary>
    public class AIPath : MonoBehaviour
    {
        public Transform target;

        public float speed = 3f;

        Path _path;
        int _waypoint;

        protected virtual void Start()
        {
            SearchPathIfNeeded();
        }

        protected virtual void Update()
        {
            SearchPathIfNeeded();
            if (_path == null)
                return;

            float step = speed * Time.deltaTime;
            Vector3 position = transform.position;
            while (_waypoint < _path.vectorPath.Count && step > 0f)
            {
                Vector3 waypoint = _path.vectorPath[_waypoint];
                Vector3 toWaypoint = new Vector3(waypoint.x - position.x, waypoint.y - position.y, waypoint.z - position.z);
                float distance = (float)System.Math.Sqrt(toWaypoint.x * toWaypoint.x + toWaypoint.y * toWaypoint.y + toWaypoint.z * toWaypoint.z);
                if (distance <= step)
                {
                    position = waypoint;
                    step -= distance;
                    _waypoint++;
                }
                else
                {
                    float f = step / distance;
                    position = new Vector3(position.x + toWaypoint.x * f, position.y + toWaypoint.y * f, position.z + toWaypoint.z * f);
                    step = 0f;
                }
            }
            transform.position = position;
        }

        public virtual void OnPathComplete(Path p)
        {
            _path = p;
            _waypoint = 0;
        }

        void SearchPathIfNeeded()
        {
            if (target == null)
            {
                return;
            }
            Vector3 goal = target.position;
            if (_path != null && _path.vectorPath.Count > 0)
            {
                Vector3 end = _path.vectorPath[_path.vectorPath.Count - 1];
                if (end.x == goal.x && end.y == goal.y && end.z == goal.z)
                    return;
            }
            Seeker seeker = GetComponent<Seeker>();
            if (seeker != null)
                seeker.StartPath(transform.position, goal, OnPathComplete);
            else
                OnPathComplete(Path.Straight(transform.position, goal));
        }
    }
}
