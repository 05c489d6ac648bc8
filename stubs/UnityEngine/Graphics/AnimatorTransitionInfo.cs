// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>A transition between states; the stand-in runs none, so its values are zero.</summary>
    public struct AnimatorTransitionInfo
    {
        public float normalizedTime
        {
            get { return 0f; }
        }
    }
}
