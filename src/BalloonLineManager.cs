/*
 * Sets up Vectrosity to draw on the main camera's canvas in world space, then hands out two-point
 * lines five units wide. Each line shares this component's material and the Default layer.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31.GoKitLite;
using Vectrosity;

public class BalloonLineManager : MonoBehaviour {
	[SerializeField] private Material material;
	private int layer;

	void Start() {
		VectorLine.SetCanvasCamera(Camera.main);
		VectorLine.canvas.renderMode = RenderMode.WorldSpace;
		this.layer = LayerMask.NameToLayer("Default");
		VectorManager.useDraw3D = false;
	}

	internal VectorLine GetLine(GameObject parent) {
		var name = "BalloonLine";
		var points = new List<Vector3>();
		points.Add(Vector3.zero);
		points.Add(Vector3.zero);
		// Both points start at the origin, so the line stays invisible until a caller moves them.
		return new VectorLine(name, points, 5f) {
			material = this.material, layer = this.layer
		};
	}
}
