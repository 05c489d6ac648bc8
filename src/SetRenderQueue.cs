/// <summary>
/// At start, writes render queue values into the attached renderer's shared materials: the single
/// queue value goes to the main material, then each queues entry goes to the material at the same
/// index.
/// </summary>
[UnityEngine.AddComponentMenu("Effects/SetRenderQueue")]
[UnityEngine.RequireComponent(typeof(UnityEngine.Renderer))]
public class SetRenderQueue : UnityEngine.MonoBehaviour {
  public int[] queues;
  public int queue = 1;

  // Use this for initialization
  protected void Start() {
    UnityEngine.Renderer componentRenderer = this.GetComponent<UnityEngine.Renderer>();
    if (!componentRenderer || !componentRenderer.sharedMaterial || this.queues == null) {
      return;
    }

    componentRenderer.sharedMaterial.renderQueue = queue;
    // Unity's sharedMaterial is element 0 of sharedMaterials, so a non-empty queues array
    // overrides queue for that material.
    for (int i = 0; (i < this.queues.Length) && (i < componentRenderer.sharedMaterials.Length); i++) {
      componentRenderer.sharedMaterials[i].renderQueue = this.queues[i];
    }
  }
}
