// Stand-in for the Unity engine (UnityEngine.Events): not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// The list of runtime listeners that every UnityEvent holds. Listeners run in the order they
    /// were added; Invoke runs the listeners present when it starts. Persistent (inspector) listeners
    /// come from scenes and prefabs, which the stand-in does not load, so there are none.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Calls = new List<Delegate>();

        internal void AddCall(Delegate call)
        {
            if (call == null)
            {
                throw new ArgumentNullException("call");
            }
            m_Calls.Add(call);
        }

        internal void RemoveCall(Delegate call)
        {
            if (call == null)
            {
                return;
            }
            m_Calls.RemoveAll(c => c.Equals(call));
        }

        internal Delegate[] GetCalls()
        {
            return m_Calls.ToArray();
        }

        public int GetPersistentEventCount()
        {
            return 0;
        }

        public string GetPersistentMethodName(int index)
        {
            return string.Empty;
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        public override string ToString()
        {
            return base.ToString() + " " + GetType().FullName;
        }
    }
}
