/*
 * Every frame draws wireframe boxes with Debug.DrawLine: the object's own renderer bounds, if it
 * has a renderer, and then every box in the bounds list, each in the chosen color.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrawDebugBounds : MonoBehaviour
{
    public List<Bounds> bounds;
    public Color color = Color.cyan;

    private void Awake()
    {
        // Leaves the list non-null so the loop in Update can run when nothing was assigned.
        if (bounds == null)
        {
            bounds = new List<Bounds>();
        }
    }

    private void Update()
    {
        // The renderer is looked up each frame, so one added or removed at runtime is picked up.
        Renderer renderer = GetComponent<Renderer>();
        if (renderer != null)
        {
            // Sprite renderers use the chosen color; any other renderer kind is drawn in black.
            if (renderer is SpriteRenderer)
            {
                DebugDrawBounds(renderer.bounds, color);
            }
            else
            {
                DebugDrawBounds(GetComponent<Renderer>().bounds, Color.black);
            }
        }
        for (int i = 0; i < bounds.Count; i++)
        {
            DebugDrawBounds(bounds[i], color);
        }
    }

    /// <summary>
    /// Draws the 12 edges of the axis-aligned box: four around the +z face, four around the -z
    /// face, then four along z joining their corners. Lines drawn with no duration last one frame,
    /// so this must be called every frame to stay visible.
    /// </summary>
    public static void DebugDrawBounds(Bounds b, Color c)
    {
        Debug.DrawLine(b.center + new Vector3(-b.extents.x, b.extents.y, b.extents.z),
            b.center + new Vector3(b.extents.x, b.extents.y, b.extents.z), c);
        Debug.DrawLine(b.center + new Vector3(b.extents.x, b.extents.y, b.extents.z),
            b.center + new Vector3(b.extents.x, -b.extents.y, b.extents.z), c);
        Debug.DrawLine(b.center + new Vector3(b.extents.x, -b.extents.y, b.extents.z),
            b.center + new Vector3(-b.extents.x, -b.extents.y, b.extents.z), c);
        Debug.DrawLine(b.center + new Vector3(-b.extents.x, -b.extents.y, b.extents.z),
            b.center + new Vector3(-b.extents.x, b.extents.y, b.extents.z), c);
        // The next four lines trace the -z face in the same corner order as the +z face.
        Debug.DrawLine(b.center + new Vector3(-b.extents.x, b.extents.y, -b.extents.z),
            b.center + new Vector3(b.extents.x, b.extents.y, -b.extents.z), c);
        Debug.DrawLine(b.center + new Vector3(b.extents.x, b.extents.y, -b.extents.z),
            b.center + new Vector3(b.extents.x, -b.extents.y, -b.extents.z), c);
        Debug.DrawLine(b.center + new Vector3(b.extents.x, -b.extents.y, -b.extents.z),
            b.center + new Vector3(-b.extents.x, -b.extents.y, -b.extents.z), c);
        Debug.DrawLine(b.center + new Vector3(-b.extents.x, -b.extents.y, -b.extents.z),
            b.center + new Vector3(-b.extents.x, b.extents.y, -b.extents.z), c);
        // These four join matching corners of the two faces.
        Debug.DrawLine(b.center + new Vector3(-b.extents.x, b.extents.y, b.extents.z),
            b.center + new Vector3(-b.extents.x, b.extents.y, -b.extents.z), c);
        Debug.DrawLine(b.center + new Vector3(b.extents.x, b.extents.y, b.extents.z),
            b.center + new Vector3(b.extents.x, b.extents.y, -b.extents.z), c);
        Debug.DrawLine(b.center + new Vector3(b.extents.x, -b.extents.y, b.extents.z),
            b.center + new Vector3(b.extents.x, -b.extents.y, -b.extents.z), c);
        Debug.DrawLine(b.center + new Vector3(-b.extents.x, -b.extents.y, b.extents.z),
            b.center + new Vector3(-b.extents.x, -b.extents.y, -b.extents.z), c);
    }
}
