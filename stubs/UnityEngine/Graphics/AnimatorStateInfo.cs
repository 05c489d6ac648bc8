// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>A layer's current state, as Animator.GetCurrentAnimatorStateInfo gives it.</summary>
    public struct AnimatorStateInfo
    {
        private readonly int m_FullPathHash;
        private readonly int m_ShortNameHash;
        private readonly float m_NormalizedTime;
        private readonly float m_Length;
        private readonly float m_Speed;
        private readonly bool m_Loop;

        internal AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime, float length, float speed, bool loop)
        {
            m_FullPathHash = fullPathHash;
            m_ShortNameHash = shortNameHash;
            m_NormalizedTime = normalizedTime;
            m_Length = length;
            m_Speed = speed;
            m_Loop = loop;
        }

        /// <summary>True when the name is the state's short name or its full path ("Base Layer.Idle").</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_FullPathHash || hash == m_ShortNameHash;
        }

        public int fullPathHash
        {
            get { return m_FullPathHash; }
        }

        public int shortNameHash
        {
            get { return m_ShortNameHash; }
        }

        public int nameHash
        {
            get { return m_FullPathHash; }
        }

        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        public float length
        {
            get { return m_Length; }
        }

        public float speed
        {
            get { return m_Speed; }
        }

        public bool loop
        {
            get { return m_Loop; }
        }
    }
}
