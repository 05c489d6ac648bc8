// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine.Playables
{
    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2,
    }
}
