// Stand-in for the Unity engine (UnityEngine.Coroutine): not Unity's code. The handle of a running
// coroutine; the stand-in keeps its stack of enumerators and what it waits for here.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            FixedUpdate,
            Coroutine,
            Operation
        }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal bool m_Finished;
        internal WaitKind m_Wait;
        internal int m_WaitFrame;
        internal double m_WaitUntil;
        internal Coroutine m_WaitFor;
        internal AsyncOperation m_WaitOperation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }
    }
}
