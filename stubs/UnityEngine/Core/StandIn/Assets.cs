// Stand-in for the Unity engine: not Unity's code. The hook through which the other parts of the
// stand-in make assets for Resources.Load (not a Unity type):
//   Assets.RegisterFactory(typeof(Sprite), (resourcePath, file) => …)
// The factory gets the Resources path asked for and the file found under the Resources folder whose
// name without extension matches it (null if there is none); it returns the asset, or null. A
// factory registered for a base type serves the types derived from it. For a type with no factory,
// a missing asset that is neither a GameObject, a Component, a TextAsset nor a ScriptableObject
// comes back as a blank placeholder made with the type's parameterless constructor.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public delegate Object AssetFactory(string resourcePath, string file);

    public static class Assets
    {
        private static readonly Dictionary<Type, AssetFactory> s_Factories = new Dictionary<Type, AssetFactory>();

        public static void RegisterFactory(Type type, AssetFactory factory)
        {
            lock (s_Factories)
            {
                s_Factories[type] = factory;
            }
        }

        internal static AssetFactory FactoryFor(Type type)
        {
            lock (s_Factories)
            {
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    AssetFactory factory;
                    if (s_Factories.TryGetValue(t, out factory))
                    {
                        return factory;
                    }
                }
                return null;
            }
        }

        /// <summary>A blank object of the asked type (named after the path), or null when it can't be made.</summary>
        internal static Object Placeholder(Type type, string resourcePath)
        {
            if (type == null || type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)
                || type == typeof(GameObject) || type == typeof(TextAsset) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return null;
            }
            if (type.GetConstructor(Type.EmptyTypes) == null)
            {
                return null;
            }
            Object placeholder;
            try
            {
                placeholder = (Object)Activator.CreateInstance(type);
            }
            catch (Exception)
            {
                return null;
            }
            int slash = resourcePath.LastIndexOf('/');
            placeholder.name = slash >= 0 ? resourcePath.Substring(slash + 1) : resourcePath;
            return placeholder;
        }
    }
}
