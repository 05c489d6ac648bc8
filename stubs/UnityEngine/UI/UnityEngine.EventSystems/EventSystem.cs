// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Holds the selection and sends pointer input to the UI. The first enabled EventSystem is
    /// current. Each frame (Update) the current one reads the mouse from Input (left button) and,
    /// as Unity's standalone input module does, raycasts through the enabled raycasters and sends
    /// enter/exit, down/up/click, begin-drag/drag/end-drag/drop and scroll through ExecuteEvents.
    /// </summary>
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private int m_DragThreshold = 10;

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;
        private PointerInput m_PointerInput;

        protected EventSystem()
        {
        }

        /// <summary>The EventSystem that processes input: the first enabled one.</summary>
        public static EventSystem current
        {
            get { return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; }
            set
            {
                int index = m_EventSystems.IndexOf(value);
                if (index >= 0)
                {
                    m_EventSystems.RemoveAt(index);
                    m_EventSystems.Insert(0, value);
                }
            }
        }

        /// <summary>How far, in pixels, the pointer moves before a press becomes a drag.</summary>
        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        /// <summary>True while SetSelectedGameObject is sending its deselect and select events.</summary>
        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null)
                {
                    m_DummyData = new BaseEventData(this);
                }
                return m_DummyData;
            }
        }

        /// <summary>
        /// Makes the object the selection: the old selection gets OnDeselect and the new one
        /// OnSelect. Refused (with an error) while a selection is under way.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }

        /// <summary>
        /// The hits of every enabled raycaster at the pointer's position, best first: raycasters
        /// by sortOrderPriority, then sortingLayer, sortingOrder, depth
        /// (higher first), distance (nearer first) and the order they were found.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster module in BaseRaycaster.raycasters.ToArray())
            {
                if (module == null || !module.IsActive())
                {
                    continue;
                }
                module.Raycast(eventData, raycastResults);
            }
            raycastResults.Sort(RaycastComparer);
        }

        private static int RaycastComparer(RaycastResult lhs, RaycastResult rhs)
        {
            if (lhs.module != rhs.module)
            {
                if (lhs.module != null && rhs.module != null)
                {
                    if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                    {
                        return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
                    }
                }
            }
            if (lhs.sortingLayer != rhs.sortingLayer)
            {
                return rhs.sortingLayer.CompareTo(lhs.sortingLayer);
            }
            if (lhs.sortingOrder != rhs.sortingOrder)
            {
                return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            }
            if (lhs.depth != rhs.depth)
            {
                return rhs.depth.CompareTo(lhs.depth);
            }
            if (lhs.distance != rhs.distance)
            {
                return lhs.distance.CompareTo(rhs.distance);
            }
            return lhs.index.CompareTo(rhs.index);
        }

        /// <summary>Whether the mouse pointer (Input.mousePosition) is over an object that a raycaster hits.</summary>
        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(-1);
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            var data = new PointerEventData(this);
            data.pointerId = pointerId;
            data.position = Input.mousePosition;
            var results = new List<RaycastResult>();
            RaycastAll(data, results);
            foreach (RaycastResult result in results)
            {
                if (result.gameObject != null)
                {
                    return true;
                }
            }
            return false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!m_EventSystems.Contains(this))
            {
                m_EventSystems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            if (m_PointerInput != null)
            {
                m_PointerInput.Release();
            }
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && m_CurrentSelected == null)
            {
                SetSelectedGameObject(m_FirstSelected);
            }
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            if (m_PointerInput == null)
            {
                m_PointerInput = new PointerInput(this);
            }
            m_PointerInput.Process();
        }

        public override string ToString()
        {
            return "Selected:" + currentSelectedGameObject;
        }
    }
}
