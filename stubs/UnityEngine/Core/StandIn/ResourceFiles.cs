// Stand-in for the Unity engine: not Unity's code. The files under the Resources folder, indexed
// by their path relative to it ('/' separated).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Keeps a sorted, '/'-separated list of every file under Engine.ResourcesRoot except .meta
    /// files, built on first use and rebuilt when the root changes or after Forget. Lookups scan it
    /// in ordinal order and return a full path, preferring an exact-case match and otherwise the
    /// first case-insensitive one. ListFolder strips .prefab.json, .asset.json or the last
    /// extension and yields each resulting name once.
    /// </summary>
    internal static class ResourceFiles
    {
        private static readonly object s_Lock = new object();
        private static string s_IndexedRoot;
        private static List<string> s_Relative;

        internal static void Forget()
        {
            lock (s_Lock)
            {
                s_IndexedRoot = null;
                s_Relative = null;
            }
        }

        private static List<string> Index()
        {
            string root = Engine.ResourcesRoot;
            lock (s_Lock)
            {
                if (s_Relative != null && s_IndexedRoot == root)
                {
                    return s_Relative;
                }
                List<string> files = new List<string>();
                if (Directory.Exists(root))
                {
                    foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                    {
                        if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        files.Add(Path.GetRelativePath(root, file).Replace('\\', '/'));
                    }
                }
                files.Sort(StringComparer.Ordinal);
                s_IndexedRoot = root;
                s_Relative = files;
                return files;
            }
        }

        private static string Full(string relative)
        {
            return Path.Combine(Engine.ResourcesRoot, relative);
        }

        /// <summary>The file with exactly that relative name (case-insensitive as a fallback).</summary>
        internal static string FindExact(string relative)
        {
            string fallback = null;
            foreach (string f in Index())
            {
                if (f == relative)
                {
                    return Full(f);
                }
                if (fallback == null && string.Equals(f, relative, StringComparison.OrdinalIgnoreCase))
                {
                    fallback = f;
                }
            }
            return fallback != null ? Full(fallback) : null;
        }

        /// <summary>A file whose name without its last extension is the path (not a .prefab.json or .asset.json).</summary>
        internal static string FindByStem(string path)
        {
            string fallback = null;
            foreach (string f in Index())
            {
                if (f.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".asset.json", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string stem = Stem(f);
                if (stem == path)
                {
                    return Full(f);
                }
                if (fallback == null && string.Equals(stem, path, StringComparison.OrdinalIgnoreCase))
                {
                    fallback = f;
                }
            }
            return fallback != null ? Full(fallback) : null;
        }

        private static string Stem(string relative)
        {
            int slash = relative.LastIndexOf('/');
            int dot = relative.LastIndexOf('.');
            return dot > slash + 0 && dot > 0 ? relative.Substring(0, dot) : relative;
        }

        /// <summary>The resource paths (without extension) directly in the folder.</summary>
        internal static IEnumerable<string> ListFolder(string folder)
        {
            string prefix = folder.Length == 0 ? string.Empty : folder + "/";
            HashSet<string> seen = new HashSet<string>();
            foreach (string f in Index())
            {
                if (!f.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || f.IndexOf('/', prefix.Length) >= 0)
                {
                    continue;
                }
                string stem = f;
                if (stem.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase))
                {
                    stem = stem.Substring(0, stem.Length - ".prefab.json".Length);
                }
                else if (stem.EndsWith(".asset.json", StringComparison.OrdinalIgnoreCase))
                {
                    stem = stem.Substring(0, stem.Length - ".asset.json".Length);
                }
                else
                {
                    stem = Stem(stem);
                }
                if (seen.Add(stem))
                {
                    yield return stem;
                }
            }
        }
    }
}
