// Stand-in for the Unity engine: not Unity's code. Finds the engine's messages (Awake, Start,
// Update, OnDestroy, …) and the targets of SendMessage/Invoke by name, public or not, in the
// object's class and its base classes, and calls them; an exception in a message is logged, as
// the engine does, and does not stop the caller.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Finds methods by name through reflection, from the object's class up to but not including
    /// UnityEngine.Object, and caches the result per type and name under a lock. It calls them for
    /// engine messages, SendMessage, Invoke, animation events and string-named coroutines. When a
    /// value is sent, Pick prefers a one-parameter overload, otherwise a parameterless one, and a
    /// null sent to a value-type parameter becomes that type's default. An exception thrown inside
    /// the called method is logged rather than propagated. An IEnumerator that Call gets back from
    /// a MonoBehaviour goes to Scheduler.StartCoroutine.
    /// </summary>
    internal static class MessageMethods
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

        /// <summary>The methods of that name, the most derived class first.</summary>
        internal static MethodInfo[] Lookup(Type type, string name)
        {
            lock (s_Cache)
            {
                MethodInfo[] found;
                if (s_Cache.TryGetValue((type, name), out found))
                {
                    return found;
                }
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition)
                        {
                            list.Add(m);
                        }
                    }
                }
                found = list.ToArray();
                s_Cache[(type, name)] = found;
                return found;
            }
        }

        internal static bool Has(object target, string name)
        {
            return Lookup(target.GetType(), name).Length > 0;
        }

        /// <summary>The method to call with no argument or with one.</summary>
        private static MethodInfo Pick(Type type, string name, bool withArgument, out bool passArgument)
        {
            MethodInfo noArg = null;
            MethodInfo oneArg = null;
            foreach (MethodInfo m in Lookup(type, name))
            {
                int n = m.GetParameters().Length;
                if (n == 0 && noArg == null)
                {
                    noArg = m;
                }
                else if (n == 1 && oneArg == null)
                {
                    oneArg = m;
                }
            }
            if (withArgument && oneArg != null)
            {
                passArgument = true;
                return oneArg;
            }
            passArgument = false;
            if (noArg != null)
            {
                return noArg;
            }
            if (oneArg != null)
            {
                passArgument = true;
                return oneArg;
            }
            return null;
        }

        /// <summary>Sends an engine message; true if the object has it. Start may be a coroutine.</summary>
        internal static bool Send(object target, string name)
        {
            return Send(target, name, null, false);
        }

        internal static bool Send(object target, string name, object argument, bool withArgument)
        {
            bool passArgument;
            MethodInfo m = Pick(target.GetType(), name, withArgument, out passArgument);
            if (m == null)
            {
                return false;
            }
            Call(target, m, passArgument ? new[] { Convert(argument, m.GetParameters()[0].ParameterType) } : null);
            return true;
        }

        private static object Convert(object argument, Type parameterType)
        {
            if (argument == null && parameterType.IsValueType)
            {
                return Activator.CreateInstance(parameterType);
            }
            return argument;
        }

        private static void Call(object target, MethodInfo m, object[] args)
        {
            object result;
            try
            {
                result = m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return;
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e, target as Object);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour behaviour = target as MonoBehaviour;
            if (routine != null && behaviour != null)
            {
                Scheduler.StartCoroutine(behaviour, routine, m.Name);
            }
        }

        /// <summary>SendMessage on one GameObject: every MonoBehaviour that has the method.</summary>
        internal static bool SendToObject(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour))
                {
                    continue;
                }
                if (Send(c, name, value, value != null))
                {
                    received = true;
                }
            }
            return received;
        }

        /// <summary>
        /// An animation event: the method of its name on each MonoBehaviour of the object, given the
        /// event's int or float parameter, the event itself, or nothing.
        /// </summary>
        internal static void SendAnimationEvent(GameObject go, AnimationEvent e)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour))
                {
                    continue;
                }
                MethodInfo[] found = Lookup(c.GetType(), e.functionName);
                if (found.Length == 0)
                {
                    continue;
                }
                ParameterInfo[] parameters = found[0].GetParameters();
                Type type = parameters.Length == 1 ? parameters[0].ParameterType : null;
                // A string parameter gets the AnimationEvent itself here, which Invoke rejects
                // with an ArgumentException that Call logs; Unity passes the event's
                // stringParameter instead.
                object argument = type == typeof(int) ? e.intParameter : type == typeof(float) ? e.floatParameter : (object)e;
                Call(c, found[0], type != null ? new[] { argument } : null);
            }
        }

        internal static void CheckReceiver(GameObject go, string name, bool received, SendMessageOptions options)
        {
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!", go);
            }
        }

        /// <summary>Invoke/InvokeRepeating: a method with no parameters.</summary>
        internal static bool CallByName(MonoBehaviour target, string name)
        {
            foreach (MethodInfo m in Lookup(target.GetType(), name))
            {
                if (m.GetParameters().Length == 0)
                {
                    Call(target, m, null);
                    return true;
                }
            }
            return false;
        }

        /// <summary>StartCoroutine(string): the method's IEnumerator, or null (logged) if there is none.</summary>
        internal static IEnumerator CallCoroutineMethod(MonoBehaviour target, string name, object value)
        {
            bool passArgument;
            MethodInfo m = Pick(target.GetType(), name, value != null, out passArgument);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + name + "' couldn't be started!", target);
                return null;
            }
            try
            {
                return (IEnumerator)m.Invoke(target, passArgument ? new[] { Convert(value, m.GetParameters()[0].ParameterType) } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }
    }
}
