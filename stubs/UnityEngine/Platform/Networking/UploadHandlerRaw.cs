// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine.Networking
{
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            payload = data;
        }
    }
}
