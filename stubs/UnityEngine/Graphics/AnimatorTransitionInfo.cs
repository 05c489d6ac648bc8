// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>A transition between states; the stand-in runs none, so all values are zero.</summary>
    public struct AnimatorTransitionInfo
    {
        public int fullPathHash
        {
            get { return 0; }
        }

        public int nameHash
        {
            get { return 0; }
        }

        public int userNameHash
        {
            get { return 0; }
        }

        public float normalizedTime
        {
            get { return 0f; }
        }

        public float duration
        {
            get { return 0f; }
        }

        public bool anyState
        {
            get { return false; }
        }
    }
}
