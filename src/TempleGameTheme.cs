/*
 * Asset holding temple materials and an ambient colour; its methods put the wall material on given
 * renderers and the atlas material on a tile.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "TempleGame/Theme")]
public class TempleGameTheme : ScriptableObject {
	public Material tileAtlasMaterial;
	public Material roomWallMaterial;
	public Color ambientLightColor = Color.black;

	public void ApplyWallTheme(MeshRenderer[] wallRenderers) {
		foreach(MeshRenderer r in wallRenderers) {
			r.sharedMaterial = roomWallMaterial;
		}
	}

	public void ApplyTheme(TempleTile tile) {
		// Only the first MeshRenderer found changes, and a tile without one is left unchanged.
		MeshRenderer mr = tile.GetComponentInChildren<MeshRenderer>();
		if(mr != null) {
			mr.sharedMaterial = tileAtlasMaterial;
		}
	}
}
