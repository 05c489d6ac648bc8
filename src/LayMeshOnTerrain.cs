/*
 * Drapes a mesh over terrain by raycasting each vertex down onto the terrain layer and rewriting
 * the mesh in local space whenever the transform changes. Awake caches the untouched vertices, so
 * each pass starts from the original shape and not from positions already projected.
 */
using UnityEngine;

public class LayMeshOnTerrain : MonoBehaviour {
	public float offset;
	public LayerMask terrainLayer = default;
	Vector3[] originalVertices;

	void Awake() {
		MeshFilter filter = GetComponent<MeshFilter>();
		Mesh mesh = filter.mesh;
		originalVertices = mesh.vertices;
	}

	void OnEnable () {
		Lay ();
	}

	public void Update() {
		Lay ();
	}

    /// <summary>
    /// Runs from OnEnable and every Update but does work only when hasChanged is set. Clearing the
    /// flag first makes later frames skip until the transform moves again. An identity transform
    /// leaves the mesh as it is.
    /// </summary>
    public void Lay()
    {
        if (transform.hasChanged)
        {
            transform.hasChanged = false;

            Matrix4x4 localToWorld = transform.localToWorldMatrix;
            Matrix4x4 worldToLocal = transform.worldToLocalMatrix;
            if (!localToWorld.isIdentity)
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter.mesh;

                Vector3[] vertices = (Vector3[])originalVertices.Clone();

                for (int i = 0; i < vertices.Length; i++)
                {
                    Vector3 v = localToWorld.MultiplyPoint3x4(vertices[i]);
                    RaycastHit hitInfo;
                    // The ray starts 5 units above the vertex and reaches 30 units down. A vertex
                    // with no hit keeps its original local position.
                    if (Physics.Raycast(v + Vector3.up * 5, Vector3.down, out hitInfo, 30f, terrainLayer))
                    {
                        v = hitInfo.point;
                        v = worldToLocal.MultiplyPoint3x4(v) + new Vector3(0,offset,0);
                        vertices[i] = v;
                    }
                }

                mesh.vertices = vertices;
            }
        }
    }
}
