// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>Keeps the body in memory.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream buffer = new MemoryStream();
        private byte[] finished;

        public DownloadHandlerBuffer()
        {
        }

        protected override byte[] GetData()
        {
            lock (buffer)
            {
                return finished ?? buffer.ToArray();
            }
        }

        internal override void Receive(byte[] data, int length)
        {
            lock (buffer)
            {
                buffer.Write(data, 0, length);
            }
        }

        internal override void Complete()
        {
            lock (buffer)
            {
                finished = buffer.ToArray();
            }
            base.Complete();
        }
    }
}
