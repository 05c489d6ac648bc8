/*
 * At Start, stops every renderer on this object and its children, inactive ones included, from
 * casting shadows. Shadow receiving is left unchanged.
 */
using UnityEngine;

public class DisableShadowCasting : MonoBehaviour
{
    private Renderer[] renderers;

    void Start()
    {
        renderers = this.GetComponentsInChildren<Renderer>(true);
        if (renderers != null && renderers.Length > 0)
        {
            foreach (Renderer renderer in renderers)
            {
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }
    }
}
