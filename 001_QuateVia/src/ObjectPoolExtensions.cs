using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ObjectPool calls in the form that pooled objects use: block.Recycle(),
/// ObjectPoolExtensions.GetSpawned(prefab).
/// </summary>
public static class ObjectPoolExtensions
{
    public static void Recycle<T>(this T obj) where T : Component
    {
        ObjectPool.Recycle(obj);
    }

    public static List<GameObject> GetSpawned(GameObject prefab)
    {
        return ObjectPool.GetSpawned(prefab);
    }
}
