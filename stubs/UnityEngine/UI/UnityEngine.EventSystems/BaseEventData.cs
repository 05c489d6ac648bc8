// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
namespace UnityEngine.EventSystems
{
    /// <summary>The data that ExecuteEvents passes to a handler.</summary>
    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;
        private bool m_Used;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        /// <summary>True once a handler has called Use.</summary>
        public bool used
        {
            get { return m_Used; }
        }

        public virtual void Use()
        {
            m_Used = true;
        }

        public virtual void Reset()
        {
            m_Used = false;
        }

        /// <summary>The object selected in the event system (null without one).</summary>
        public GameObject selectedObject
        {
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set
            {
                if (m_EventSystem != null)
                {
                    m_EventSystem.SetSelectedGameObject(value, this);
                }
            }
        }
    }
}
