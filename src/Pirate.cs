/*
 * Shows the idle texture on the mesh, then loops a flipbook animation: after a wait from
 * RandRange.RandFloat(5, 10), it plays the animation textures forward and back twice, restores the
 * idle texture and clears the routine handle so FixedUpdate starts the next cycle.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class Pirate : MonoBehaviour
{
    public Texture2D idleTexture;
    public Texture2D[] animationTextures;

    private Coroutine animationRoutine;

    protected void Start()
    {
        SetTexture(idleTexture);
    }

    void SetTexture(Texture2D t)
    {
        GetComponent<Renderer>().material.mainTexture = t;
    }

    IEnumerator Animate()
    {
        yield return new WaitForSeconds(RandRange.RandFloat(5, 10));
        for (int i = 0; i < 2; i++)
        {
            // Stops one short of the last frame so the backward pass shows it only once, e.g. 3
            // textures play 0,1,2,1,0.
            for (int j = 0; j < animationTextures.Length - 1; j++)
            {
                SetTexture(animationTextures[j]);
                yield return new WaitForSeconds(0.15f);
            }
            for (int j = animationTextures.Length - 1; j >= 0; j--)
            {
                SetTexture(animationTextures[j]);
                yield return new WaitForSeconds(0.15f);
            }
        }
        SetTexture(idleTexture);
        // With the handle cleared, FixedUpdate starts a new cycle, so only one routine runs at a
        // time.
        animationRoutine = null;
    }

    protected void FixedUpdate()
    {
        if (animationRoutine == null)
        {
            animationRoutine = StartCoroutine(Animate());
        }
    }
}
