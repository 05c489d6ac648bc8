// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Spheres checked against a camera's view. IsVisible answers from the target camera's
    /// projection of each sphere at the time it is asked; onStateChanged is held but not raised,
    /// since no culling pass runs.
    /// </summary>
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        private BoundingSphere[] m_Spheres = new BoundingSphere[0];
        private int m_Count;
        private bool m_Disposed;

        public Camera targetCamera { get; set; }

        public StateChanged onStateChanged { get; set; }

        public bool enabled { get; set; } = true;

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            m_Spheres = array ?? new BoundingSphere[0];
            m_Count = m_Spheres.Length;
        }

        public void SetBoundingSphereCount(int count)
        {
            if (count < 0 || count > m_Spheres.Length)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            m_Count = count;
        }

        /// <summary>True when the sphere is in front of the target camera and overlaps its view.</summary>
        public bool IsVisible(int index)
        {
            if (m_Disposed || index < 0 || index >= m_Count || targetCamera == null)
            {
                return false;
            }
            BoundingSphere sphere = m_Spheres[index];
            Camera camera = targetCamera;
            Vector3 viewport = camera.WorldToViewportPoint(sphere.position);
            if (viewport.z < camera.nearClipPlane - sphere.radius || viewport.z > camera.farClipPlane + sphere.radius)
            {
                return false;
            }
            Vector3 edge = camera.WorldToViewportPoint(sphere.position + camera.transform.up * sphere.radius);
            float margin = Mathf.Abs(edge.y - viewport.y);
            if (viewport.z <= 0f)
            {
                // The centre is behind the camera but the sphere reaches in front of it.
                return true;
            }
            return viewport.x >= -margin && viewport.x <= 1f + margin && viewport.y >= -margin && viewport.y <= 1f + margin;
        }

        public void Dispose()
        {
            m_Disposed = true;
            onStateChanged = null;
            targetCamera = null;
        }
    }
}
