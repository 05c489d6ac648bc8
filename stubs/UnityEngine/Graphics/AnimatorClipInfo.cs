// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>A clip that a layer's state plays, with its weight.</summary>
    public struct AnimatorClipInfo
    {
        private readonly AnimationClip m_Clip;
        private readonly float m_Weight;

        internal AnimatorClipInfo(AnimationClip clip, float weight)
        {
            m_Clip = clip;
            m_Weight = weight;
        }

        public AnimationClip clip
        {
            get { return m_Clip; }
        }

        public float weight
        {
            get { return m_Weight; }
        }
    }
}
