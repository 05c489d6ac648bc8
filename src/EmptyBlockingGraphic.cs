/*
 * Graphic with an empty mesh, so it draws nothing but still has a rect for raycasts.
 */
using UnityEngine.UI;

[UnityEngine.AddComponentMenu("UI/Empty Blocker Graphic")]
public class EmptyBlockingGraphic : Graphic {
	protected override void OnPopulateMesh (VertexHelper vh) {
		vh.Clear ();
	}
}
