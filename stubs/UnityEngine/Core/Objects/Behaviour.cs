// Stand-in for the Unity engine (UnityEngine.Behaviour): not Unity's code. Setting enabled sends
// OnEnable/OnDisable when the GameObject is active in the hierarchy.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                Lifecycle.OnBehaviourEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }

        internal override bool IsEnabledForMessages
        {
            get { return m_Enabled; }
        }

        internal void SetEnabledSilently(bool value)
        {
            m_Enabled = value;
        }
    }
}
