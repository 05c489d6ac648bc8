// Stand-in for the Unity engine (UnityEngine.AI.NavMeshAgent): not Unity's code. On the stand-in's
// navigation mesh (the whole world, see NavMesh) a path runs straight to the destination; each
// frame the agent walks along it at speed, moving its transform (and turning toward the walk when
// updateRotation is set), and stops within stoppingDistance of the end.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public sealed class NavMeshAgent : Behaviour
    {
        private static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();

        private Vector3[] m_Corners;
        private int m_NextCorner;
        private Vector3 m_Destination;
        private Vector3 m_Velocity;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }

        public bool isOnNavMesh
        {
            get { return isActiveAndEnabled; }
        }

        public bool hasPath
        {
            get { return m_Corners != null; }
        }

        public Vector3 destination
        {
            get { return m_Corners != null ? m_Destination : transform.position; }
            set { SetDestination(value); }
        }

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public Vector3 steeringTarget
        {
            get { return m_Corners != null ? m_Corners[m_NextCorner] : transform.position; }
        }

        /// <summary>The distance left along the path; infinity without a path, as Unity's.</summary>
        public float remainingDistance
        {
            get
            {
                if (m_Corners == null)
                {
                    return isOnNavMesh ? 0f : Mathf.Infinity;
                }
                float distance = Vector3.Distance(transform.position, m_Corners[m_NextCorner]);
                for (int i = m_NextCorner + 1; i < m_Corners.Length; i++)
                {
                    distance += Vector3.Distance(m_Corners[i - 1], m_Corners[i]);
                }
                return distance;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            // The path is found and taken at once, so hasPath is already true when this returns;
            // Unity's agent computes the path over later frames and sets pathPending meanwhile.
            NavMeshPath path = new NavMeshPath();
            if (!CalculatePath(target, path))
            {
                return false;
            }
            return SetPath(path);
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            if (!isOnNavMesh)
            {
                path.ClearCorners();
                return false;
            }
            return NavMesh.CalculatePath(transform.position, targetPosition, NavMesh.AllAreas, path);
        }

        public bool SetPath(NavMeshPath path)
        {
            if (!isOnNavMesh || path == null || path.status == NavMeshPathStatus.PathInvalid || path.m_Corners.Length == 0)
            {
                ResetPath();
                return false;
            }
            m_Corners = (Vector3[])path.m_Corners.Clone();
            m_NextCorner = m_Corners.Length > 1 ? 1 : 0;
            m_Destination = m_Corners[m_Corners.Length - 1];
            if (!agents.Contains(this))
            {
                agents.Add(this);
            }
            NavMeshAgentDriver.Ensure();
            return true;
        }

        public void ResetPath()
        {
            m_Corners = null;
            m_Velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            ResetPath();
            transform.position = newPosition;
            return true;
        }

        /// <summary>Moves every agent that has a path by one frame of deltaTime seconds.</summary>
        internal static void StepAll(float deltaTime)
        {
            NavMeshAgent[] current = agents.ToArray();
            foreach (NavMeshAgent agent in current)
            {
                if (agent == null || agent.m_Corners == null)
                {
                    agents.Remove(agent);
                    continue;
                }
                agent.Step(deltaTime);
            }
        }

        private void Step(float deltaTime)
        {
            if (!isActiveAndEnabled || isStopped || deltaTime <= 0f)
            {
                if (isStopped || !isActiveAndEnabled)
                {
                    m_Velocity = Vector3.zero;
                }
                return;
            }
            if (remainingDistance <= stoppingDistance)
            {
                Arrive();
                return;
            }
            Vector3 position = transform.position;
            // Here the agent moves at full speed from its first frame and stops dead, with no
            // acceleration, braking or avoidance of other agents; Unity's agent speeds up and
            // slows down by its acceleration setting.
            float budget = speed * deltaTime;
            while (budget > 0f && m_Corners != null)
            {
                Vector3 corner = m_Corners[m_NextCorner];
                float toCorner = Vector3.Distance(position, corner);
                if (toCorner > budget)
                {
                    position = Vector3.MoveTowards(position, corner, budget);
                    budget = 0f;
                }
                else
                {
                    position = corner;
                    budget -= toCorner;
                    if (m_NextCorner == m_Corners.Length - 1)
                    {
                        break;
                    }
                    m_NextCorner++;
                }
            }
            Vector3 moved = position - transform.position;
            m_Velocity = moved / deltaTime;
            transform.position = position;
            if (updateRotation)
            {
                Vector3 flat = new Vector3(moved.x, 0f, moved.z);
                if (flat.sqrMagnitude > 1e-8f)
                {
                    Quaternion look = Quaternion.LookRotation(flat);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, look, angularSpeed * deltaTime);
                }
            }
            if (remainingDistance <= stoppingDistance)
            {
                Arrive();
            }
        }

        private void Arrive()
        {
            m_Velocity = Vector3.zero;
            if ((transform.position - m_Destination).sqrMagnitude < 1e-6f)
            {
                // At the end point itself the path is done.
                m_Corners = null;
            }
        }
    }
}
