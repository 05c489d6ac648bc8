using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Add this component to a game object to create and display a dynamic Mesh on a Canvas.
/// </summary>

[ExecuteInEditMode]
public class CanvasMesh : MonoBehaviour
{
    public CanvasRenderer CanvasRenderer;
    public Material Material;
    public Mesh mesh;

    private void Awake()
    {
        // Material is assigned only in play mode; in edit mode only Start's SetMesh runs, so the
        // material is not set there.
        if (Application.isPlaying)
        {
            CanvasRenderer.SetMaterial(Material, null);
            CanvasRenderer.SetMesh(mesh);
        }
    }

    void Start()
    {
        // Runs in edit mode too, because of ExecuteInEditMode.
        CanvasRenderer.SetMesh(mesh);
    }
}
