// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;

namespace UnityEngine.Networking
{
    /// <summary>Holds the body of a request.</summary>
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;

        internal UploadHandler()
        {
        }

        public byte[] data
        {
            get { return payload; }
        }

        public string contentType { get; set; }

        public virtual void Dispose()
        {
        }
    }
}
