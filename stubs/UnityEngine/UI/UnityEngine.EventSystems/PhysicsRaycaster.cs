// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Raycasts the 3D colliders through the camera on its object (no hits until the stand-in has Physics.Raycast).</summary>
    [AddComponentMenu("Event/Physics Raycaster")]
    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
        private Camera m_EventCamera;

        protected PhysicsRaycaster()
        {
        }

        public override Camera eventCamera
        {
            get
            {
                if (m_EventCamera == null)
                {
                    m_EventCamera = GetComponent<Camera>();
                }
                return m_EventCamera != null ? m_EventCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera cam = eventCamera;
            if (cam == null)
            {
                return;
            }
            // The 3D physics queries (Physics.Raycast) are not in the stand-in yet: no hits.
        }
    }
}
