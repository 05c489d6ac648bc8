/*
 * Applies a chosen sorting layer and order to the first Renderer found on this object or its
 * children. It does this on enable, which also runs in edit mode, and again whenever either
 * property is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SortingLayerOverride : MonoBehaviour {
	[SerializeField]
	[Candlelight.PropertyBackingField("Layer")]
	private SortingLayer sortingLayer;

	[SerializeField]
	[Candlelight.PropertyBackingField("Order")]
	private int sortingOrder;

	void OnEnable() {
		UpdateLayer();
	}

	public SortingLayer Layer {
		get { return sortingLayer; }
		set { sortingLayer = value; UpdateLayer(); }
	}

	public int Order {
		get { return sortingOrder; }
		set { sortingOrder = value; UpdateLayer(); }
	}

	void UpdateLayer() {
		Renderer renderer = GetComponentInChildren<Renderer>();
		if (renderer != null) {
			// The enum member's name is passed as the layer name, so each name must equal a
			// sorting layer defined in the project.
			renderer.sortingLayerName = sortingLayer.ToString();
			renderer.sortingOrder = sortingOrder;
		}
	}

	public enum SortingLayer {
		Default,
		Items,
		Background,
		GUI,
		Top,
		Effects,
		Decorators,
		Card,
	}
}
