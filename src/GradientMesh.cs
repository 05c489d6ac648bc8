/*
 * Builds a flat, vertex-colored strip from a Gradient, with one horizontal row of two vertices per
 * color key, ordered from top to bottom. It assigns the strip to the object's MeshFilter and turns
 * off the renderer's shadows. SetupGradient runs on enable or from the context menu and creates a
 * new Mesh each time, because it always passes null.
 */
using UnityEngine;

/// <summary>
/// Creates mesh object with gradient texture.
/// Requires a shader that can use vertex colors. NGUI shader needs
/// to modified so that it uses vertex color. (Same for Z-writing enabled version too).
/// (It uses vertex alpha already).
/// </summary>
public class GradientMesh : MonoBehaviour
{
	[Tooltip("Gradient colors, from top to bottom.")]
	public Gradient gradient;

	public float meshWidth = 1.0f, meshHeight = 1.0f;

	[Tooltip("Set if you want to use a custom material. (Shader needs to support vertex color!)")]
	public Material customMaterial;

	[Tooltip("If you use custom material you probably want to enable this.")]
	public bool generateUVs = false;

	public string meshName = "GradientPlane";

	protected void OnEnable()
	{
		SetupGradient();
	}

	[ContextMenu("Regenerate Mesh")]
	public void SetupGradient()
	{
		MeshFilter mf = gameObject.AddOrGetComponent<MeshFilter>();
		mf.sharedMesh = GenerateMesh(meshWidth * 0.5f, meshHeight * 0.5f, null);

		MeshRenderer mr = gameObject.AddOrGetComponent<MeshRenderer>();
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		mr.receiveShadows = false;

		if (customMaterial != null)
		{
			mr.material = customMaterial;
		} else {
			mr.material.shader = Shader.Find("Custom/Background (Vertex colored)");
		}
	}

	private Mesh GenerateMesh(float width, float height, Mesh mesh)
	{
		if (mesh == null) {
			mesh = new Mesh ();
		}
		mesh.name = meshName;

		GradientColorKey[] colorKeys = gradient.colorKeys;
		// Two vertices per key, but at least four, so a single key still yields one quad.
		int arraySize = Mathf.Max(4, colorKeys.Length * 2);

		bool zeroStart = false;
		bool oneStop = false;
		// When the first key starts after time 0 or the last ends before 1, an extra row with that
		// key's color is added, so the strip still reaches the top and bottom edges.
		if (colorKeys [0].time > 0.0f)
		{
			arraySize += 2;
			zeroStart = true;
		}
		if (colorKeys [colorKeys.Length - 1].time < 1.0f)
		{
			arraySize += 2;
			oneStop = true;
		}

		Vector3[] vertices = new Vector3 [arraySize];
		Color32[] colors = new Color32[arraySize];
		Vector2[] uvs = generateUVs ? new Vector2[arraySize] : null;

		int rowCount = (arraySize / 2);

		int gradientCounter = 0;
		for (int i = 0; i < rowCount; i++)
		{
			float curY = 0.0f;
			// Example with keys at 0.25 and 1 and height 0.5: this gives three rows. They sit at y
			// 0.5, 0.25 and -0.5, colored with key0, key0 and key1.
			if (i == 0)
			{
				curY = height;
			}
			else if (oneStop && i == (rowCount - 1))
			{
				curY = -height;
			}
			else
			{
				// Maps key time 0..1 linearly from +height down to -height.
				curY = height - colorKeys[gradientCounter].time * height * 2.0f;
			}

			vertices[i * 2] = new Vector3(-width, curY, 0);
			vertices[i * 2 + 1] = new Vector3(width, curY, 0);
			colors[i * 2] = colorKeys[gradientCounter].color;
			colors[i * 2 + 1] = colorKeys[gradientCounter].color;

			if (generateUVs)
			{
				// NOTE: realize this if this ever is used for textured vertex chagnes!!
				float curUVy = 1.0f - colorKeys[gradientCounter].time;
				// The first and last rows are pinned to V 1 and 0, so UVs span the whole mesh even
				// with extra edge rows.
				if (i == 0)
				{
					curUVy = 1.0f;
				}
				else if (i == (rowCount - 1))
				{
					curUVy = 0.0f;
				}
				uvs[i * 2] = new Vector2(0, curUVy);
				uvs[i * 2 + 1] = new Vector2(1, curUVy);
			}

			if (gradientCounter + 1 < colorKeys.Length)
			{
				// When an extra top row exists, the counter holds on row 0, so the first key
				// colors both the top edge and its own row.
				if (!zeroStart || i != 0)
				{
					gradientCounter++;
				}
			}
		}

		// Quads lie between neighbouring rows, so there is one fewer quad than rows. Each quad is
		// two triangles of three indices.
		rowCount--;
		int[] triangles = new int[rowCount * 2 * 3];
		int ti = 0;
		for (int i = 0; i < rowCount; i++)
		{
			triangles[ti++] = i * 2 + 0;
			triangles[ti++] = i * 2 + 1;
			triangles[ti++] = i * 2 + 2;
			triangles[ti++] = i * 2 + 1;
			triangles[ti++] = i * 2 + 3;
			triangles[ti++] = i * 2 + 2;
		}

		mesh.vertices = vertices;
		mesh.colors32 = colors;
		if (generateUVs)
		{
			mesh.uv = uvs;
		}
		mesh.triangles = triangles;
		mesh.RecalculateNormals();
		return mesh;
	}
}
