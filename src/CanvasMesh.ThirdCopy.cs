using UnityEngine;

/// <summary>
/// Runs in edit mode too, so the mesh shows without entering play.
/// </summary>
[ExecuteInEditMode]
public class CanvasMesh : MonoBehaviour
{
    public CanvasRenderer CanvasRenderer;
    public Material Material;
    public Mesh mesh;

    void Awake()
    {
        CanvasRenderer.SetMaterial(Material, null);
        CanvasRenderer.SetMesh(mesh);
    }

    // Start is called before the first frame update
    void Start()
    {
        CanvasRenderer.SetMesh(mesh);
    }
}
