/*
 * Turns off shadows on the first Light found on this object or its active children.
 */
using UnityEngine;

public class DisableRuntimeShadows : MonoBehaviour
{
    void Awake()
    {
        Light light = GetComponentInChildren<Light>();
        if (light != null)
        {
            light.shadows = LightShadows.None;
        }
    }
}
