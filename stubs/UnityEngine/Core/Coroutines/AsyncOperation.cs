// Stand-in for the Unity engine (UnityEngine.AsyncOperation): not Unity's code. An operation that
// the frame loop advances (Tick) until it is done; a coroutine that yields it waits for isDone.
// For the other parts of the stand-in: derive, override Tick and/or IsDoneNow, call Track() to have
// the frame loop tick it, or call Complete() from the main thread when the work is done.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;
        private bool m_CompletedRaised;
        internal bool m_IsDone;
        internal float m_Progress;

        public AsyncOperation()
        {
        }

        public bool isDone
        {
            get { return IsDoneNow(); }
        }

        public float progress
        {
            get { return IsDoneNow() ? 1f : m_Progress; }
        }

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_CompletedRaised)
                {
                    value(this);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove
            {
                m_Completed -= value;
            }
        }

        internal virtual bool IsDoneNow()
        {
            return m_IsDone;
        }

        /// <summary>Called once a frame by the frame loop while the operation is tracked and not done.</summary>
        internal virtual void Tick()
        {
        }

        internal void Track()
        {
            Scheduler.Track(this);
        }

        /// <summary>Marks the operation done and raises completed (once).</summary>
        internal void Complete()
        {
            m_IsDone = true;
            m_Progress = 1f;
            if (m_CompletedRaised)
            {
                return;
            }
            m_CompletedRaised = true;
            Action<AsyncOperation> handler = m_Completed;
            m_Completed = null;
            if (handler != null)
            {
                try
                {
                    handler(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
