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
        [NonSerialized] private List<Delegate> m_Calls;

        /// <summary>The runtime listeners (not copied by Instantiate, as in Unity).</summary>
        private List<Delegate> calls
        {
            get
            {
                if (m_Calls == null)
                {
                    m_Calls = new List<Delegate>();
                }
                return m_Calls;
            }
        }

        internal void AddCall(Delegate call)
        {
            if (call == null)
            {
                throw new ArgumentNullException("call");
            }
            calls.Add(call);
        }

        internal void RemoveCall(Delegate call)
        {
            if (call == null)
            {
                return;
            }
            calls.RemoveAll(c => c.Equals(call));
        }

        internal Delegate[] GetCalls()
        {
            return calls.ToArray();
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
            calls.Clear();
        }

        public override string ToString()
        {
            return base.ToString() + " " + GetType().FullName;
        }
    }
}
