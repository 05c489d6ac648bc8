// Stand-in for the Unity engine (UnityEngine.Component): not Unity's code. A component belongs to
// one GameObject; its lookups go through the GameObject.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_GameObject;

        /// <summary>Awake was sent (or, for a component that has none, the object was activated once).</summary>
        internal bool m_Awoken;

        /// <summary>OnEnable was sent and OnDisable not yet.</summary>
        internal bool m_EnabledSent;

        /// <summary>Start was sent.</summary>
        internal bool m_Started;

        public Component()
        {
            // A component made by AddComponent knows its GameObject already in its constructor.
            m_GameObject = Lifecycle.s_ConstructingOwner;
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject != null ? m_GameObject.transform : null; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public override string name
        {
            get { return m_GameObject != null ? m_GameObject.name : base.name; }
            set
            {
                if (m_GameObject != null)
                {
                    m_GameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.CompareTag(tag);
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(string type)
        {
            return m_GameObject.GetComponent(type);
        }

        public Component GetComponentInChildren(Type t)
        {
            return m_GameObject.GetComponentInChildren(t);
        }

        public Component GetComponentInChildren(Type t, bool includeInactive)
        {
            return m_GameObject.GetComponentInChildren(t, includeInactive);
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInParent(Type t)
        {
            return m_GameObject.GetComponentInParent(t);
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>();
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentInParent<T>(includeInactive);
        }

        public Component[] GetComponents(Type type)
        {
            return m_GameObject.GetComponents(type);
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public void GetComponents(Type type, List<Component> results)
        {
            m_GameObject.GetComponents(type, results);
        }

        public void GetComponents<T>(List<T> results)
        {
            m_GameObject.GetComponents(results);
        }

        public Component[] GetComponentsInChildren(Type t)
        {
            return m_GameObject.GetComponentsInChildren(t);
        }

        public Component[] GetComponentsInChildren(Type t, bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren(t, includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            m_GameObject.GetComponentsInChildren(results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            m_GameObject.GetComponentsInChildren(includeInactive, result);
        }

        public void SendMessage(string methodName)
        {
            m_GameObject.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            m_GameObject.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            m_GameObject.SendMessage(methodName, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            m_GameObject.SendMessage(methodName, value, options);
        }

        public void SendMessageUpwards(string methodName)
        {
            m_GameObject.SendMessageUpwards(methodName);
        }

        public void SendMessageUpwards(string methodName, object value)
        {
            m_GameObject.SendMessageUpwards(methodName, value);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            m_GameObject.SendMessageUpwards(methodName, options);
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            m_GameObject.SendMessageUpwards(methodName, value, options);
        }

        /// <summary>Whether the frame loop should send this component its messages now.</summary>
        internal virtual bool IsEnabledForMessages
        {
            get { return true; }
        }
    }
}
