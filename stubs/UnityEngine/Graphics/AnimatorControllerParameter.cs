// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>A parameter of an animator controller.</summary>
    public class AnimatorControllerParameter
    {
        private int m_NameHash = -1;

        public string name { get; set; } = string.Empty;

        public int nameHash
        {
            get { return m_NameHash != -1 ? m_NameHash : Animator.StringToHash(name); }
        }

        internal int NameHash
        {
            set { m_NameHash = value; }
        }

        public AnimatorControllerParameterType type { get; set; }
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }
}
