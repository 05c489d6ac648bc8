using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps copies of prefabs for reuse: Spawn takes a pooled copy (or makes one) and Recycle puts it
/// back, inactive, under the pool's object. The pool lives in the scene, so a scene change clears
/// it with the objects it holds.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    static ObjectPool instance;

    /// <summary>
    /// Inactive copies ready for Spawn, per prefab.
    /// </summary>
    Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>();

    /// <summary>
    /// Copies now in use, with the prefab each was made from.
    /// </summary>
    Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>();

    public static ObjectPool Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("ObjectPool").AddComponent<ObjectPool>();
            }

            return instance;
        }
    }

    public static bool HasInstance
    {
        get
        {
            return instance != null;
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public static void CreatePool<T>(T prefab, int initialPoolSize) where T : Component
    {
        CreatePool(prefab.gameObject, initialPoolSize);
    }

    /// <summary>
    /// Makes the pool of a prefab with initialPoolSize inactive copies. A pool that exists already
    /// is left as it is.
    /// </summary>
    public static void CreatePool(GameObject prefab, int initialPoolSize)
    {
        if (prefab == null || Instance.pooledObjects.ContainsKey(prefab))
        {
            return;
        }

        List<GameObject> list = new List<GameObject>();
        Instance.pooledObjects.Add(prefab, list);

        for (int i = 0; i < initialPoolSize; i++)
        {
            GameObject obj = Instantiate(prefab);
            obj.SetActive(false);
            obj.transform.SetParent(Instance.transform, false);
            list.Add(obj);
        }
    }

    public static T Spawn<T>(T prefab) where T : Component
    {
        return Spawn(prefab, null, prefab.transform.localPosition, prefab.transform.localRotation);
    }

    public static T Spawn<T>(T prefab, Transform parent) where T : Component
    {
        return Spawn(prefab, parent, prefab.transform.localPosition, prefab.transform.localRotation);
    }

    public static T Spawn<T>(T prefab, Transform parent, Vector3 position) where T : Component
    {
        return Spawn(prefab, parent, position, prefab.transform.localRotation);
    }

    public static T Spawn<T>(T prefab, Transform parent, Vector3 position, Quaternion rotation) where T : Component
    {
        return Spawn(prefab.gameObject, parent, position, rotation).GetComponent<T>();
    }

    public static GameObject Spawn(GameObject prefab)
    {
        return Spawn(prefab, null, prefab.transform.localPosition, prefab.transform.localRotation);
    }

    public static GameObject Spawn(GameObject prefab, Transform parent)
    {
        return Spawn(prefab, parent, prefab.transform.localPosition, prefab.transform.localRotation);
    }

    public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position)
    {
        return Spawn(prefab, parent, position, prefab.transform.localRotation);
    }

    /// <summary>
    /// Takes a pooled copy of the prefab, or makes a new one when the pool is empty, and places it
    /// under parent at the local position and rotation. A prefab without a pool gets one.
    /// </summary>
    public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
    {
        CreatePool(prefab, 0);
        List<GameObject> list = Instance.pooledObjects[prefab];

        GameObject obj = null;
        // Copies destroyed with their parent while in the pool are dropped here.
        while (obj == null && list.Count > 0)
        {
            obj = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }
        if (obj == null)
        {
            obj = Instantiate(prefab);
        }

        obj.transform.SetParent(parent, false);
        obj.transform.localPosition = position;
        obj.transform.localRotation = rotation;
        obj.SetActive(true);
        Instance.spawnedObjects[obj] = prefab;
        return obj;
    }

    public static void Recycle<T>(T obj) where T : Component
    {
        Recycle(obj.gameObject);
    }

    /// <summary>
    /// Puts a spawned copy back into its pool. An object that the pool did not spawn is destroyed.
    /// </summary>
    public static void Recycle(GameObject obj)
    {
        GameObject prefab;
        if (instance != null && instance.spawnedObjects.TryGetValue(obj, out prefab))
        {
            instance.spawnedObjects.Remove(obj);
            instance.pooledObjects[prefab].Add(obj);
            obj.SetActive(false);
            obj.transform.SetParent(instance.transform, false);
        }
        else
        {
            Destroy(obj);
        }
    }

    public static void RecycleAll<T>(T prefab) where T : Component
    {
        RecycleAll(prefab.gameObject);
    }

    /// <summary>
    /// Puts every spawned copy of the prefab back into its pool.
    /// </summary>
    public static void RecycleAll(GameObject prefab)
    {
        foreach (GameObject obj in GetSpawned(prefab))
        {
            Recycle(obj);
        }
    }

    /// <summary>
    /// The copies of the prefab now in use.
    /// </summary>
    public static List<GameObject> GetSpawned(GameObject prefab)
    {
        List<GameObject> list = new List<GameObject>();
        if (instance == null)
        {
            return list;
        }

        foreach (KeyValuePair<GameObject, GameObject> pair in instance.spawnedObjects)
        {
            if (pair.Value == prefab && pair.Key != null)
            {
                list.Add(pair.Key);
            }
        }
        return list;
    }
}
