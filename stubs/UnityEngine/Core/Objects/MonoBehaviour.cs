// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): not Unity's code. The engine's messages
// (Awake, OnEnable, Start, Update, …) are found by name and sent by the stand-in's frame loop
// (UnityEngine.StandIn.Engine); coroutines and Invoke run there too.
using System;
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        public static void print(object message)
        {
            Debug.Log(message);
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            return Scheduler.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = MessageMethods.CallCoroutineMethod(this, methodName, value);
            if (routine == null)
            {
                return null;
            }
            return Scheduler.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Scheduler.StopCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Scheduler.StopCoroutine(this, routine);
        }

        public void StopCoroutine(string methodName)
        {
            Scheduler.StopCoroutine(this, methodName);
        }

        public void StopAllCoroutines()
        {
            Scheduler.StopAllCoroutines(this);
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time)
        {
            Scheduler.Invoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f)
            {
                // Unity throws a UnityException here; this stub throws an ArgumentException with
                // the same message, so a catch for one type will not see the other.
                throw new ArgumentException("Invoke repeat rate has to be larger than 0.00001F)");
            }
            Scheduler.Invoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Scheduler.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Scheduler.CancelInvoke(this, methodName);
        }

        public bool IsInvoking()
        {
            return Scheduler.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return Scheduler.IsInvoking(this, methodName);
        }
    }
}
