// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }
}
