// Stand-in for the Unity engine: not Unity's code. Finds a type by its full or short name in the
// loaded assemblies (for GetComponent(string), CreateInstance(string) and prefab files).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class TypeFinder
    {
        private static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();

        internal static bool NameMatches(Type type, string name)
        {
            return type.Name == name || type.FullName == name;
        }

        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (s_Cache)
            {
                Type found;
                if (s_Cache.TryGetValue(name, out found))
                {
                    return found;
                }
                found = Search(name);
                s_Cache[name] = found;
                return found;
            }
        }

        private static Type Search(string name)
        {
            Type shortMatch = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name, false);
                if (t != null)
                {
                    return t;
                }
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && t.Name == name && typeof(Object).IsAssignableFrom(t))
                    {
                        if (shortMatch == null || t.Assembly == typeof(Object).Assembly)
                        {
                            shortMatch = t;
                        }
                    }
                }
            }
            return shortMatch;
        }
    }
}
