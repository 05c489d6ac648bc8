// Stand-in for the Unity engine (UnityEngine.ResourceRequest): not Unity's code. Resources.LoadAsync:
// the asset is loaded on the next frame.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        private readonly string m_Path;
        private readonly Type m_Type;
        private readonly int m_StartFrame;
        private Object m_Asset;
        private bool m_Loaded;

        internal ResourceRequest(string path, Type type)
        {
            m_Path = path;
            m_Type = type;
            m_StartFrame = Time.frameCount;
            Track();
        }

        public Object asset
        {
            get
            {
                if (!m_Loaded)
                {
                    Load();
                }
                return m_Asset;
            }
        }

        internal override void Tick()
        {
            if (Time.frameCount > m_StartFrame && !m_Loaded)
            {
                Load();
            }
        }

        private void Load()
        {
            m_Loaded = true;
            m_Asset = Resources.Load(m_Path, m_Type);
            m_IsDone = true;
        }
    }
}
