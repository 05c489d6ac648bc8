// Stand-in for the Unity engine (UnityEngine.Resources): not Unity's code. Loads from the Resources
// folder (UnityEngine.StandIn.Engine.ResourcesRoot: $UNITY_STANDIN_RESOURCES, else Resources/ beside
// the program), by path without extension, '/' separated, case-insensitive when no exact match:
//   - TextAsset: any file whose name without its last extension matches (.txt, .json, .bytes, …);
//   - GameObject (or a Component on it): <path>.prefab.json, the stand-in's prefab form (see
//     UnityEngine.StandIn.PrefabLoader), loaded once as a template outside the scenes;
//   - ScriptableObject: <path>.asset.json, {"type": "...", "fields": {...}};
//   - other types: a factory from UnityEngine.StandIn.Assets, else a blank placeholder.
// A missing TextAsset, GameObject or ScriptableObject is null, as in the engine. Loaded assets are
// kept, so a path loads to the same object each time.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class Resources
    {
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        internal static void ForgetCache()
        {
            lock (s_Cache)
            {
                s_Cache.Clear();
            }
            ResourceFiles.Forget();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            if (systemTypeInstance == null)
            {
                systemTypeInstance = typeof(Object);
            }
            path = path.Replace('\\', '/').Trim('/');
            string key = systemTypeInstance.FullName + "|" + path;
            lock (s_Cache)
            {
                Object cached;
                if (s_Cache.TryGetValue(key, out cached) && cached != null)
                {
                    return cached;
                }
            }
            Object asset = LoadUncached(path, systemTypeInstance);
            if (asset != null)
            {
                lock (s_Cache)
                {
                    s_Cache[key] = asset;
                }
            }
            return asset;
        }

        private static Object LoadUncached(string path, Type type)
        {
            bool wantsObject = type == typeof(Object);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || wantsObject || type.IsInterface)
            {
                string prefabFile = ResourceFiles.FindExact(path + ".prefab.json");
                if (prefabFile != null)
                {
                    GameObject template = PrefabLoader.LoadTemplate(path, prefabFile);
                    if (template == null)
                    {
                        return null;
                    }
                    if (type == typeof(GameObject) || wantsObject)
                    {
                        return template;
                    }
                    return template.GetComponent(type) as Object;
                }
                if (!wantsObject)
                {
                    return null;
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || wantsObject)
            {
                string assetFile = ResourceFiles.FindExact(path + ".asset.json");
                if (assetFile != null)
                {
                    ScriptableObject so = PrefabLoader.LoadScriptableObject(path, assetFile, type);
                    if (so != null || !wantsObject)
                    {
                        return so;
                    }
                }
                else if (!wantsObject)
                {
                    return null;
                }
            }
            string file = ResourceFiles.FindByStem(path);
            if (wantsObject && file != null)
            {
                type = TypeOfFile(file);
            }
            if (type == typeof(TextAsset))
            {
                if (file == null)
                {
                    return null;
                }
                TextAsset text = new TextAsset(File.ReadAllBytes(file));
                text.name = Path.GetFileName(path);
                return text;
            }
            AssetFactory factory = Assets.FactoryFor(type);
            if (factory != null)
            {
                Object made = factory(path, file);
                if (made != null)
                {
                    if (string.IsNullOrEmpty(made.name))
                    {
                        made.name = Path.GetFileName(path);
                    }
                    return made;
                }
            }
            // A typed load with no factory gets a blank placeholder in this stub, where Unity's
            // Resources.Load gives null for a missing asset. Only an untyped load gets null here.
            return wantsObject ? null : Assets.Placeholder(type, path);
        }

        /// <summary>What Resources.Load(path) without a type makes of a file: by its extension.</summary>
        private static Type TypeOfFile(string file)
        {
            string name;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".tga":
                case ".psd":
                case ".gif":
                case ".bmp":
                    name = "UnityEngine.Texture2D";
                    break;
                case ".wav":
                case ".ogg":
                case ".mp3":
                case ".aif":
                case ".aiff":
                    name = "UnityEngine.AudioClip";
                    break;
                case ".mixer":
                    name = "UnityEngine.Audio.AudioMixer";
                    break;
                default:
                    return typeof(TextAsset);
            }
            return TypeFinder.Find(name) ?? typeof(TextAsset);
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> found = new List<Object>();
            foreach (string resourcePath in ResourceFiles.ListFolder(path.Replace('\\', '/').Trim('/')))
            {
                Object asset = Load(resourcePath, systemTypeInstance);
                if (asset != null && !found.Contains(asset))
                {
                    found.Add(asset);
                }
            }
            return found.ToArray();
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            List<T> typed = new List<T>();
            foreach (Object o in all)
            {
                T t = o as T;
                if (t != null)
                {
                    typed.Add(t);
                }
            }
            return typed.ToArray();
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return LoadAsync(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            return new ResourceRequest(path, type);
        }

        /// <summary>
        /// Apart from rejecting GameObjects and Components, this stub frees nothing and leaves the
        /// asset in s_Cache. Unity unloads the asset, so a later Load reads it again.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload is GameObject || assetToUnload is Component)
            {
                throw new ArgumentException("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components / AssetBundles or GameManagers");
            }
        }

        /// <summary>
        /// Completes at once without unloading anything. Unity frees assets that nothing references
        /// before the operation completes.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            return GetBuiltinResource(typeof(T), path) as T;
        }

        public static Object GetBuiltinResource(Type type, string path)
        {
            AssetFactory factory = Assets.FactoryFor(type);
            Object made = factory != null ? factory("builtin:" + path, null) : null;
            return made ?? Assets.Placeholder(type, path);
        }
    }
}
