/*
 * Once MoveTextureUp is called, scrolls the material's texture offset vertically, easing y from 1
 * to 0 over the given time while x is kept.
 */
using UnityEngine;

public class ScriptBGBlocks : MonoBehaviour
{
    private Renderer _renderer;
    private bool moved;
    private float movementStarted = -10;
    private float movementDuration = 1f;

    void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }

    void Update()
    {
        if (moved)
            _renderer.material.mainTextureOffset = new Vector2(_renderer.material.mainTextureOffset.x, Mathf.SmoothStep(1f, 0f, (Time.time - movementStarted) / movementDuration));
    }

    public void MoveTextureUp(float time)
    {
        moved = true;
        movementStarted = Time.time;
        movementDuration = time;
    }
}
