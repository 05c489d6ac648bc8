// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    /// <summary>Writes the body to a file (made, with its folder, when the response starts).</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;
        private readonly bool append;
        private FileStream stream;

        public DownloadHandlerFile(string path)
            : this(path, false)
        {
        }

        public DownloadHandlerFile(string path, bool append)
        {
            this.path = path ?? throw new ArgumentNullException(nameof(path));
            this.append = append;
        }

        public bool removeFileOnAbort { get; set; }

        protected override byte[] GetData()
        {
            throw new NotSupportedException("Raw data access is not supported");
        }

        protected override string GetText()
        {
            throw new NotSupportedException("String access is not supported");
        }

        internal override void Begin(long contentLength, string mediaType)
        {
            base.Begin(contentLength, mediaType);
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }

        internal override void Receive(byte[] data, int length)
        {
            stream?.Write(data, 0, length);
        }

        internal override void Complete()
        {
            Close();
            base.Complete();
        }

        internal override void Fail()
        {
            Close();
            if (removeFileOnAbort && File.Exists(path))
            {
                File.Delete(path);
            }
            base.Fail();
        }

        public override void Dispose()
        {
            Close();
        }

        private void Close()
        {
            stream?.Dispose();
            stream = null;
        }
    }
}
