// Stand-in for the Unity engine: not Unity's code. One loaded scene: its name, build index and
// root objects in order.
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal sealed class SceneData
    {
        private static int s_NextHandle;

        internal static readonly Dictionary<int, SceneData> s_All = new Dictionary<int, SceneData>();

        internal readonly int HandleId;
        internal readonly string Name;
        internal readonly int BuildIndex;
        internal readonly List<Transform> Roots = new List<Transform>();
        internal bool IsLoaded = true;

        internal SceneData(string name, int buildIndex)
        {
            HandleId = ++s_NextHandle;
            Name = name;
            BuildIndex = buildIndex;
            s_All[HandleId] = this;
        }

        internal Scene Handle
        {
            get { return new Scene(HandleId); }
        }
    }
}
