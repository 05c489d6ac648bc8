/*
 * At Start, turns off light probe and reflection probe sampling on every renderer under this
 * object, including the object itself and inactive children.
 */
using UnityEngine;
public class DisableLightProbes : MonoBehaviour
{
    void Start()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        if (renderers != null && renderers.Length > 0)
        {
	        foreach (var renderer in renderers)
	        {
	        	if (renderer != null)
	        	{
		            renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
		            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
	        	}
	        }
        }
    }
}
