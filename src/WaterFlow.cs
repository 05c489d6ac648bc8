/*
 * Scrolls a renderer's main texture offset at a constant speed per axis, recomputed from total
 * elapsed time every frame.
 */
using UnityEngine;

public class WaterFlow : MonoBehaviour
{
    public float m_SpeedU = 0.1f;
    public float m_SpeedV = -0.1f;

    private void Update()
    {
        float u = Time.time*m_SpeedU;
        float v = Time.time*m_SpeedV;
        if (GetComponent<Renderer>())
        {
            GetComponent<Renderer>().material.mainTextureOffset = new Vector2(u,v);
        }

    }
}
