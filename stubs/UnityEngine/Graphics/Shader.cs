// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader by name; Find always gives one (the same object for the same name).</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

        internal Shader()
        {
            name = "Standard";
        }

        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            lock (s_Shaders)
            {
                Shader shader;
                if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
                {
                    shader = new Shader();
                    shader.name = name;
                    s_Shaders[name] = shader;
                }
                return shader;
            }
        }

        /// <summary>A number for the property name: the same name gives the same number.</summary>
        public static int PropertyToID(string name)
        {
            if (name == null)
            {
                name = string.Empty;
            }
            lock (s_PropertyIds)
            {
                int id;
                if (!s_PropertyIds.TryGetValue(name, out id))
                {
                    id = s_PropertyIds.Count;
                    s_PropertyIds[name] = id;
                }
                return id;
            }
        }

        public int renderQueue
        {
            get { return 2000; }
        }
    }
}
