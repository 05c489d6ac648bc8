// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1,
    }
}
