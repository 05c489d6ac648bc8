/*
 * Swaps a mesh item's material on hover. On Start it registers itself as the clickable component
 * and listens for mouse enter and exit. While enabled, it applies the highlight material on enter
 * and the base material on exit.
 */
using UnityEngine;
using QuateVia.game;

public class MeshItemHighlighter : ItemHighlighter {
	public Material baseMaterial;
	public Material highlightMaterial;

	private bool m_enabled;

	private void Start() {
		EventDispatcher.RegisterClickableItemComponent(this.gameObject, this);
		this.gameObject.AddEventListener<MouseEnterEvent>(this.HandleMouseEnter);
		this.gameObject.AddEventListener<MouseExitEvent>(this.HandleMouseExit);
	}

	private void OnEnable() {
		this.m_enabled = true;
	}
	private void OnDisable() {
		this.m_enabled = false;
	}

	private void HandleMouseEnter(MouseEvent e) {
		var item = e.sender;
		if (this.m_enabled)
			item.GetComponent<MeshRenderer>().material = item.GetComponent<MeshItemHighlighter>().highlightMaterial;
	}

	private void HandleMouseExit(MouseEvent e) {
		var item = e.sender;
		if (this.m_enabled)
			item.GetComponent<MeshRenderer>().material = item.GetComponent<MeshItemHighlighter>().baseMaterial;
	}
}
