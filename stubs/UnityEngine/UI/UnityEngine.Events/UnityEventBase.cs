// Stand-in for the Unity engine (UnityEngine.Events): not Unity's code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// The listeners that every UnityEvent holds. Invoke runs the persistent (inspector) listeners
    /// first, then the runtime ones in the order they were added; it runs the listeners present when
    /// it starts. Persistent listeners come from the stand-in's prefab files (PrefabLoader, "calls"):
    /// a void instance method (public or not) of an object or component, by name, taking no argument
    /// or, when dynamic, the event's own arguments, or a fixed string, bool, int, float or object argument; one whose target
    /// is destroyed or lacks the method is skipped. Instantiate copies them with their targets (pointed at the copies inside the copied
    /// hierarchy); RemoveAllListeners leaves them, as in Unity.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        private sealed class PersistentCall
        {
            public Object target;
            public string methodName;
            public bool dynamic;
            public object argument;
        }

        private const BindingFlags MethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        [NonSerialized] private List<Delegate> m_Calls;
        private List<PersistentCall> m_PersistentCalls;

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

        /// <summary>
        /// The listeners to run now: the persistent ones as UnityAction (no argument) or as
        /// listenerType (dynamic), then the runtime ones.
        /// </summary>
        internal Delegate[] GetCalls(Type listenerType)
        {
            List<Delegate> all = new List<Delegate>();
            if (m_PersistentCalls != null)
            {
                foreach (PersistentCall p in m_PersistentCalls)
                {
                    MethodInfo method = p.target != null ? FindMethod(p, listenerType.GetMethod("Invoke")) : null;
                    if (method != null && p.argument != null)
                    {
                        all.Add((Delegate)typeof(UnityEventBase).GetMethod("Bind", BindingFlags.Static | BindingFlags.NonPublic)
                            .MakeGenericMethod(p.argument.GetType()).Invoke(null, new[] { p.target, method, p.argument }));
                    }
                    else if (method != null)
                    {
                        all.Add(Delegate.CreateDelegate(p.dynamic ? listenerType : typeof(UnityAction), p.target, method));
                    }
                }
            }
            all.AddRange(calls);
            return all.ToArray();
        }

        private static UnityAction Bind<T>(Object target, MethodInfo method, T argument)
        {
            Action<T> call = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), target, method);
            return () => call(argument);
        }

        /// <summary>Adds a persistent listener (prefab files); false if the target lacks such a method.</summary>
        internal bool AddPersistentCall(Object target, string methodName, bool dynamic, object argument = null)
        {
            if (m_PersistentCalls == null)
            {
                m_PersistentCalls = new List<PersistentCall>();
            }
            PersistentCall p = new PersistentCall { target = target, methodName = methodName, dynamic = dynamic, argument = argument };
            m_PersistentCalls.Add(p);
            return target != null && FindMethod(p, GetType().GetMethod("Invoke")) != null;
        }

        /// <summary>The listener's method: no parameters, (dynamic) those of the event's Invoke, or the argument's.</summary>
        private static MethodInfo FindMethod(PersistentCall p, MethodInfo invoke)
        {
            Type[] parameters = p.dynamic ? Array.ConvertAll(invoke.GetParameters(), i => i.ParameterType)
                : p.argument != null ? new[] { p.argument.GetType() } : Type.EmptyTypes;
            for (Type t = p.target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(p.methodName, MethodFlags, null, parameters, null);
                if (method != null && method.ReturnType == typeof(void))
                {
                    return method;
                }
            }
            return null;
        }

        public int GetPersistentEventCount()
        {
            return m_PersistentCalls != null ? m_PersistentCalls.Count : 0;
        }

        public string GetPersistentMethodName(int index)
        {
            if (m_PersistentCalls == null)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return m_PersistentCalls[index].methodName;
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
