/*
 * Maps integer prefab IDs to Resources paths read from "id|path" text lines, then loads prefabs by
 * ID either synchronously or through a coroutine. Subclasses call Initialize with a Resources name
 * or a file, and Initialize hands the lines to Load to rebuild the dictionary. Every member except
 * Count needs that to have run, since only Count handles a missing map.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using UnityEngine;

namespace QuateVia.game
{
    public abstract class PrefabsMap
    {
        public Dictionary<int, string> prefabsMap { get; protected set; }
        
        public int Count {
            get {
                if (prefabsMap == null) return 0;
                
                return prefabsMap.Count;
            }
        }

        protected PrefabsMap()
        {
        }
        
        protected void Initialize(string resourceName)
        {
            TextAsset asset = Resources.Load<TextAsset>(resourceName);
            List<string> lines = null;
            // A missing asset still calls Load with null, which leaves an empty map.
            if (asset != null)
            {
                lines = FileOperations.ReadTextLinesList(asset.bytes, true);
                Resources.UnloadAsset(asset);
            }
            Load(lines);
        }
        
        public void Initialize(FileInfo file)
        {
            if (file.Exists)
            {
                string[] lines = FileOperations.ReadTextLines(file, true);
                Load(lines);
            }
            else {
                Debug.Log(file.FullName + " does not exist");
                prefabsMap = new Dictionary<int, string>();
            }
        }

        protected virtual void Load(IList<string> lines)
        {
            prefabsMap = new Dictionary<int, string>();
            
            if (lines == null || lines.Count <= 0) return;
            
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                // Field 0 is the ID and field 1 the path, so "12|Hats/Cap" maps 12 to "Hats/Cap".
                // A later line overwrites an earlier one with the same ID, and a line without "|"
                // or a numeric ID throws.
                string[] split = line.Split('|');
                int id = int.Parse(split[0]);
                string resourceName = split[1];
                prefabsMap[id] = resourceName;
            }
        }

        public virtual GameObject GetPrefab(int prefabID)
        {
            if (prefabsMap.ContainsKey(prefabID))
            {
                string resourceID = prefabsMap[prefabID];
                // If the mapped path has no resource, this returns null rather than throwing.
                return (GameObject)Resources.Load(resourceID);
            }
            else {
                throw new System.ArgumentException("Prefab ID " + prefabID + " not mapped");
            }
        }

        public delegate void GetPrefabAsyncCallback(GameObject prefab);
        
        public virtual void GetPrefabAsync(int prefabID, GetPrefabAsyncCallback callback)
        {
            if (prefabsMap.ContainsKey(prefabID))
            {
                string resourceID = prefabsMap[prefabID];
                ResourceRequest rs = Resources.LoadAsync(resourceID);
                // The callback runs only after the load finishes, never inside this call; an
                // unmapped ID throws at once.
                Loom.Current.StartCoroutine(WaitForAsyncLoad(rs, callback));
            }
            else
            {
                throw new System.ArgumentException("Prefab ID " + prefabID + " not mapped");
            }
        }
        
        private IEnumerator WaitForAsyncLoad(ResourceRequest request, GetPrefabAsyncCallback callback)
        {
            yield return request;
            callback((GameObject)request.asset);
        }
        
        public bool IDExists(int prefabID)
        {
            return prefabsMap.ContainsKey(prefabID);
        }

        public int FindResID(string resourcePath)
        {
            foreach (var id in prefabsMap.Keys)
            {
                string s = prefabsMap[id];

                if (s == resourcePath) return id;
            }

            // Paths must match exactly, and the first hit in dictionary order wins. A result of 0
            // means no match, the same value a mapping with ID 0 would give.
            return 0;
        }
    }
}
