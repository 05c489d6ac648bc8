// Stand-in for the Unity engine: not Unity's code. Coroutines, Invoke/InvokeRepeating and the
// asynchronous operations that the frame loop advances.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Scheduler
    {
        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Time;
            public float Rate;
            public bool Cancelled;
        }

        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();

        internal static void Reset()
        {
            foreach (Coroutine c in s_Coroutines)
            {
                c.m_Finished = true;
            }
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Operations.Clear();
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_Destroyed)
            {
                return null;
            }
            if (owner.m_GameObject != null && !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!", owner);
                return null;
            }
            Coroutine co = new Coroutine(owner, routine, methodName);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        internal static void Advance(Coroutine co)
        {
            co.m_Wait = Coroutine.WaitKind.None;
            while (!co.m_Finished)
            {
                if (co.m_Stack.Count == 0)
                {
                    Finish(co);
                    return;
                }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (co.m_Finished)
                {
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                co.m_WaitFrame = Time.frameCount;
                if (yielded == null)
                {
                    co.m_Wait = Coroutine.WaitKind.NextFrame;
                    return;
                }
                WaitForSeconds seconds = yielded as WaitForSeconds;
                if (seconds != null)
                {
                    co.m_Wait = Coroutine.WaitKind.Seconds;
                    co.m_WaitUntil = Time.TimeDouble + seconds.m_Seconds;
                    return;
                }
                if (yielded is WaitForEndOfFrame)
                {
                    co.m_Wait = Coroutine.WaitKind.EndOfFrame;
                    return;
                }
                if (yielded is WaitForFixedUpdate)
                {
                    co.m_Wait = Coroutine.WaitKind.FixedUpdate;
                    return;
                }
                Coroutine other = yielded as Coroutine;
                if (other != null)
                {
                    if (other.m_Finished)
                    {
                        continue;
                    }
                    co.m_Wait = Coroutine.WaitKind.Coroutine;
                    co.m_WaitFor = other;
                    other.m_Waiters.Add(co);
                    return;
                }
                AsyncOperation operation = yielded as AsyncOperation;
                if (operation != null)
                {
                    if (operation.isDone)
                    {
                        continue;
                    }
                    co.m_Wait = Coroutine.WaitKind.Operation;
                    co.m_WaitOperation = operation;
                    return;
                }
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = Coroutine.WaitKind.NextFrame;
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            if (co.m_Finished)
            {
                s_Coroutines.Remove(co);
                return;
            }
            co.m_Finished = true;
            co.m_Stack.Clear();
            s_Coroutines.Remove(co);
            Coroutine[] waiters = co.m_Waiters.ToArray();
            co.m_Waiters.Clear();
            foreach (Coroutine waiter in waiters)
            {
                if (!waiter.m_Finished && waiter.m_Wait == Coroutine.WaitKind.Coroutine && waiter.m_WaitFor == co)
                {
                    waiter.m_WaitFor = null;
                    Advance(waiter);
                }
            }
        }

        private static bool Ready(Coroutine co)
        {
            switch (co.m_Wait)
            {
                case Coroutine.WaitKind.NextFrame:
                    return Time.frameCount > co.m_WaitFrame;
                case Coroutine.WaitKind.Seconds:
                    return Time.frameCount > co.m_WaitFrame && Time.TimeDouble >= co.m_WaitUntil - 1e-6;
                case Coroutine.WaitKind.Operation:
                    return co.m_WaitOperation.isDone;
                default:
                    return false;
            }
        }

        /// <summary>The frame's coroutine step: those waiting a frame, for seconds or for an operation.</summary>
        internal static void ResumeCoroutines()
        {
            Resume(Coroutine.WaitKind.None);
        }

        internal static void ResumeEndOfFrame()
        {
            Resume(Coroutine.WaitKind.EndOfFrame);
        }

        internal static void ResumeFixedUpdate()
        {
            Resume(Coroutine.WaitKind.FixedUpdate);
        }

        private static void Resume(Coroutine.WaitKind kind)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Finished)
                {
                    continue;
                }
                bool ready = kind == Coroutine.WaitKind.None ? Ready(co) : co.m_Wait == kind;
                if (ready)
                {
                    Advance(co);
                }
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Owner == owner && co.m_Routine == routine)
                {
                    Stop(co);
                }
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_Owner == owner)
            {
                Stop(routine);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Owner == owner && co.m_MethodName == methodName)
                {
                    Stop(co);
                }
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Owner == owner)
                {
                    Stop(co);
                }
            }
        }

        /// <summary>A stopped coroutine ends; a coroutine waiting on it waits forever, as in the engine.</summary>
        private static void Stop(Coroutine co)
        {
            co.m_Finished = true;
            co.m_Stack.Clear();
            s_Coroutines.Remove(co);
        }

        internal static void Forget(MonoBehaviour owner)
        {
            StopAllCoroutines(owner);
            CancelInvoke(owner, null);
        }

        // ---- Invoke ----

        internal static void Invoke(MonoBehaviour owner, string method, float delay, float rate)
        {
            if (owner.m_Destroyed)
            {
                return;
            }
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.TimeDouble + delay, Rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in s_Invokes)
            {
                if (e.Owner == owner && (method == null || e.Method == method))
                {
                    e.Cancelled = true;
                }
            }
            s_Invokes.RemoveAll(e => e.Cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in s_Invokes)
            {
                if (!e.Cancelled && e.Owner == owner && (method == null || e.Method == method))
                {
                    return true;
                }
            }
            return false;
        }

        internal static void RunInvokes()
        {
            double now = Time.TimeDouble + 1e-6;
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.Cancelled || e.Time > now)
                {
                    continue;
                }
                if (e.Owner.m_Destroyed)
                {
                    e.Cancelled = true;
                    continue;
                }
                if (e.Rate > 0f)
                {
                    e.Time += e.Rate;
                    if (e.Time <= now)
                    {
                        e.Time = now + e.Rate;
                    }
                }
                else
                {
                    e.Cancelled = true;
                }
                if (!MessageMethods.CallByName(e.Owner, e.Method))
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.", e.Owner);
                }
            }
            s_Invokes.RemoveAll(e => e.Cancelled);
        }

        // ---- asynchronous operations ----

        internal static void Track(AsyncOperation operation)
        {
            if (!s_Operations.Contains(operation))
            {
                s_Operations.Add(operation);
            }
        }

        internal static void TickOperations()
        {
            foreach (AsyncOperation operation in s_Operations.ToArray())
            {
                try
                {
                    operation.Tick();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (operation.IsDoneNow())
                {
                    s_Operations.Remove(operation);
                    operation.Complete();
                }
            }
        }

        internal static bool HasPendingOperations
        {
            get { return s_Operations.Count > 0; }
        }
    }
}
