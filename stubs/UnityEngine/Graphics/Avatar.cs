// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>A humanoid or generic rig description; the stand-in holds none.</summary>
    public class Avatar : Object
    {
        internal Avatar()
        {
        }

    }
}
