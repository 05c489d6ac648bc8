// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>A change of a sphere's visibility in a CullingGroup.</summary>
    public struct CullingGroupEvent
    {
        private readonly int m_Index;
        private readonly bool m_WasVisible;
        private readonly bool m_IsVisible;

        internal CullingGroupEvent(int index, bool wasVisible, bool isVisible)
        {
            m_Index = index;
            m_WasVisible = wasVisible;
            m_IsVisible = isVisible;
        }

        public int index
        {
            get { return m_Index; }
        }

        public bool isVisible
        {
            get { return m_IsVisible; }
        }

        public bool hasBecomeVisible
        {
            get { return m_IsVisible && !m_WasVisible; }
        }

        public bool hasBecomeInvisible
        {
            get { return !m_IsVisible && m_WasVisible; }
        }
    }
}
