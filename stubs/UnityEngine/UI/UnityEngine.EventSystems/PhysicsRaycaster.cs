// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Raycasts the 3D colliders through the camera on its object: the nearest hit.</summary>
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
            Ray ray = cam.ScreenPointToRay(eventData.position);
            float maxDistance = cam.farClipPlane - cam.nearClipPlane;
            RaycastHit hit;
            // Only the nearest hit is added, unmasked; Unity's PhysicsRaycaster adds every hit on
            // the ray, filtered by its event mask and the camera's culling mask.
            if (!Physics.Raycast(ray, out hit, maxDistance))
            {
                return;
            }
            var result = new RaycastResult
            {
                gameObject = hit.collider.gameObject,
                module = this,
                distance = hit.distance,
                worldPosition = hit.point,
                screenPosition = eventData.position,
                index = resultAppendList.Count,
                sortingLayer = 0,
                sortingOrder = 0
            };
            resultAppendList.Add(result);
        }
    }
}
