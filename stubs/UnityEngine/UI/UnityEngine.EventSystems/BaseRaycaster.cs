// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// A raycaster finds the objects under a screen point. Enabled raycasters register themselves;
    /// EventSystem.RaycastAll asks each of them.
    /// </summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        private static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        internal static List<BaseRaycaster> raycasters
        {
            get { return s_Raycasters; }
        }

        /// <summary>Appends the hits at eventData.position to resultAppendList.</summary>
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        /// <summary>The camera that the screen point is read through (null for an overlay canvas).</summary>
        public abstract Camera eventCamera { get; }

        /// <summary>Orders the raycasters' hits: higher comes first.</summary>
        public virtual int sortOrderPriority
        {
            get { return int.MinValue; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Raycasters.Contains(this))
            {
                s_Raycasters.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }

        public override string ToString()
        {
            return "Name: " + gameObject + "\neventCamera: " + eventCamera + "\nsortOrderPriority: "
                + sortOrderPriority;
        }
    }
}
