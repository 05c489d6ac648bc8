// Stand-in for the Unity engine (UnityEngine.Events): not Unity's code.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in GetCalls(typeof(UnityAction)))
            {
                ((UnityAction)call)();
            }
        }
    }
}
