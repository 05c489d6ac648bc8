// Stand-in for the Unity engine (UnityEngine.SceneManagement.Scene): not Unity's code. A handle on
// a scene that the stand-in loaded; the default value is an invalid scene.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        private SceneData Data
        {
            get { return m_Handle == 0 ? null : Lifecycle.FindSceneAnyState(m_Handle); }
        }

        public int handle
        {
            get { return m_Handle; }
        }

        public string name
        {
            get { SceneData d = Data; return d != null ? d.Name : null; }
        }

        public string path
        {
            // The path is always built as Assets/Scenes/<name>.unity, whatever folder BuildScenes
            // holds, unlike Unity, which gives the scene's real asset path.
            get { SceneData d = Data; return d != null && d.BuildIndex >= 0 ? "Assets/Scenes/" + d.Name + ".unity" : (d != null ? string.Empty : null); }
        }

        public int buildIndex
        {
            get { SceneData d = Data; return d != null ? d.BuildIndex : -1; }
        }

        public bool isLoaded
        {
            get { SceneData d = Data; return d != null && d.IsLoaded; }
        }

        public bool IsValid()
        {
            return Data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            GetRootGameObjects(roots);
            return roots.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            SceneData d = Data;
            if (d == null)
            {
                return;
            }
            foreach (Transform t in d.Roots)
            {
                rootGameObjects.Add(t.gameObject);
            }
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle == rhs.m_Handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle != rhs.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }
}
