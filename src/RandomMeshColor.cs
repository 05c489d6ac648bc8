/*
 * Colours a mesh by writing one colour into every vertex colour. On Start the colour comes from
 * RandomItemColors, either in turn or at random.
 */
using UnityEngine;
using QuateVia.ingame;

public class RandomMeshColor : MonoBehaviour {
	[SerializeField]
	private bool sequentialColors;

	private Color32 _color32;

	public Color32 color32 {
		get { return _color32; }
		set {
			// Setting the same colour again skips rebuilding the vertex colour array.
			if (value.Equals(_color32))
				return;
			this._color32 = value;
			this.SetMeshColor();
		}
	}

	private void SetMeshColor() {
		var meshFilter = GetComponent<MeshFilter>();
		var mesh = meshFilter.mesh;
		var colors = new Color32[mesh.vertexCount];
		for (var i = 0; i < mesh.vertexCount; i++)
			colors[i] = this._color32;
		mesh.colors32 = colors;
	}

	private void Start() {
        this.color32 = (Color32)(sequentialColors ? 
          RandomItemColors.GetNextNiceColor() : RandomItemColors.GetNiceRandomColor());
	}
}
