/*
 * Gives a renderer a material picked at random from randomMaterials, on each enable when
 * randomizeOnEnable is set, or on demand.
 */
using UnityEngine;

public class RandomMaterial : MonoBehaviour
{
    [SerializeField]
    private Renderer targetRenderer;

    [SerializeField]
    private Material[] randomMaterials;

    [SerializeField]
    private bool randomizeOnEnable = true;

    void OnEnable()
    {
        if (randomizeOnEnable)
        {
            this.SelectRandomMaterial();
        }
    }

    public void SelectRandomMaterial()
    {
        // The integer Range excludes its upper bound, so any index from 0 to Length−1 can be
        // picked.
        if( targetRenderer != null )
            targetRenderer.sharedMaterial = randomMaterials[ Random.Range(0, randomMaterials.Length) ];
    }
}
