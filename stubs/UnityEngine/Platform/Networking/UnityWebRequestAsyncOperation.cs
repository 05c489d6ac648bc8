// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The operation of a sent request. isDone follows the request's own flag (set by its worker
    /// thread), so it can be polled from any thread; the frame loop tracks the operation and raises
    /// completed on the main thread in the first frame after the request is done.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            Track();
        }

        public UnityWebRequest webRequest { get; internal set; }

        internal override bool IsDoneNow()
        {
            return webRequest.isDone;
        }

        internal override void Tick()
        {
            m_Progress = Math.Max(0f, webRequest.downloadProgress);
        }
    }
}
