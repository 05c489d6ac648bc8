using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ObjectPool calls in the form that pooled objects use: prefab.Spawn(parent), block.Recycle(),
/// ObjectPoolExtensions.GetSpawned(prefab).
/// </summary>
public static class ObjectPoolExtensions
{
    public static T Spawn<T>(this T prefab, Transform parent) where T : Component
    {
        return ObjectPool.Spawn(prefab, parent);
    }

    public static void Recycle<T>(this T obj) where T : Component
    {
        ObjectPool.Recycle(obj);
    }

    public static List<GameObject> GetSpawned(GameObject prefab)
    {
        return ObjectPool.GetSpawned(prefab);
    }
}
