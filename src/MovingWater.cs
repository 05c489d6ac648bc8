/*
 * Scrolls the mesh's UVs every frame so its texture appears to flow.
 */
using UnityEngine;

[RequireComponent (typeof(MeshFilter))]
public class MovingWater : MonoBehaviour {
    private Vector2[] uvs;
	public Vector2 waterSpeed = Vector2.right;
	private Mesh mesh;
	
	void Awake () {
        var meshFilter = GetComponent<MeshFilter>();
		mesh = meshFilter.mesh;
		uvs = meshFilter.mesh.uv;
	}
	
	// Update is called once per frame
	void Update () {
		for (int i = 0; i < uvs.Length; i++) {
			// Scaling by deltaTime makes the scroll rate per second independent of frame rate.
			uvs[i] += waterSpeed * Time.deltaTime;
		}
		mesh.uv = uvs;
	}
}
