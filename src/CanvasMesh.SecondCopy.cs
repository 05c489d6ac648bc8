/*
 * Pushes the assigned material and mesh into a CanvasRenderer at Awake, then sets the mesh again
 * at Start.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CanvasMesh : MonoBehaviour {

    public CanvasRenderer CanvasRenderer;
    public Material Material;
    public Mesh mesh;

    void Awake ()
    {
        CanvasRenderer.SetMaterial(Material, null);
        CanvasRenderer.SetMesh(mesh);
    }

    void Start()
    {
        CanvasRenderer.SetMesh(mesh);
    }
}
