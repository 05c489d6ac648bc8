// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
namespace UnityEngine.EventSystems
{
    /// <summary>One hit of a raycaster: the object hit and where it stands in drawing order.</summary>
    public struct RaycastResult
    {
        private GameObject m_GameObject;

        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector2 screenPosition;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }

        public bool isValid
        {
            get { return module != null && gameObject != null; }
        }

        public void Clear()
        {
            gameObject = null;
            module = null;
            distance = 0;
            index = 0;
            depth = 0;
            sortingLayer = 0;
            sortingOrder = 0;
            worldPosition = Vector3.zero;
            screenPosition = Vector2.zero;
        }

        public override string ToString()
        {
            if (!isValid)
            {
                return "";
            }
            // Unity's text also lists worldNormal, worldPosition, screenPosition, the module's
            // sort and render order priorities and sortingLayer; this one stops after depth and
            // sortingOrder.
            return "Name: " + gameObject.name + "\nmodule: " + module + "\ndistance: " + distance
                + "\nindex: " + index + "\ndepth: " + depth + "\nsortingOrder: " + sortingOrder;
        }
    }
}
