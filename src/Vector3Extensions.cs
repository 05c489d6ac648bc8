using UnityEngine;

/// <summary>
/// Vector3 calls in the form that the games use: position.WithX(x) gives a copy with one
/// component replaced.
/// </summary>
public static class Vector3Extensions
{
    public static Vector3 WithX(this Vector3 v, float x)
    {
        return new Vector3(x, v.y, v.z);
    }

    public static Vector3 WithY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    public static Vector3 WithXY(this Vector3 v, float x, float y)
    {
        return new Vector3(x, y, v.z);
    }
}
