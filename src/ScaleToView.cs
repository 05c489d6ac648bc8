/*
 * Each physics step, this script stretches the object to cover the target camera's view at the
 * object's depth. For a mesh it sets localScale from the world span of the view over the mesh
 * bounds; for a BoxCollider2D it sets the collider size from the orthographic size. It does
 * nothing while no camera is set.
 */
using System;
using UnityEngine;


/// <summary>
/// Puntaiden koko skaalataan niin, että ne mahtuvat juuri ja juuri koko viewportin kokoon.
/// </summary>
public class ScaleToView : MonoBehaviour {

	private Mesh m_mesh;
	private BoxCollider2D m_collider2d;

	public enum ScaleTargetType
	{ 
		MESH,  //skaalataan puntaa
		COLLIDER2D  //skaalataan box collider
	}

	public Camera targetCamera;

	public ScaleTargetType targetType;

	void Awake()
	{
	}

	void FixedUpdate () {
		if (targetCamera != null) {
			// Uses the world z difference as the viewport depth.
			float z = transform.position.z - targetCamera.transform.position.z;
			// Viewport (0,0) is the bottom-left corner.
			Vector3 bottomLeft = targetCamera.ViewportToWorldPoint (new Vector3 (0, 0, z));
			Vector3 topRight = targetCamera.ViewportToWorldPoint (new Vector3 (1f, 1f, z));

			switch (targetType) {
			case ScaleTargetType.MESH:
				{
                        if(m_mesh == null)
                        {
                            // The shared mesh is fetched once and cached.
                            m_mesh = GetComponent<MeshFilter>().sharedMesh;
                        }
                        Bounds b = m_mesh.bounds;
                        // A view 10 units wide over a mesh 2 units wide gives scaleX 5; z is fixed
                        // at 1 and parent scale is not taken into account.
                        float scaleX = (topRight.x - bottomLeft.x) / (b.size.x);
                        float scaleY = (topRight.y - bottomLeft.y) / (b.size.y);
                        transform.localScale = new Vector3(scaleX, scaleY, 1);
                        break;
				}
			case ScaleTargetType.COLLIDER2D:
				{
                        if(m_collider2d == null)
                        {
                            m_collider2d = GetComponent<BoxCollider2D>();
                        }
                        if(targetCamera.orthographic == true)
                        {
                            // Orthographic size is half the view height, so a size of 5 at aspect
                            // 1.6 gives a 16×10 collider in the collider's local units.
                            m_collider2d.size = new Vector2(targetCamera.orthographicSize * 2 * targetCamera.aspect, targetCamera.orthographicSize * 2);
                        } else
                        {
                            // With a perspective camera only a warning is logged and the size is
                            // left as it is.
                            Debug.LogWarning("Not implemented...");
                        }
                        break;
				}
			default:
				throw new System.NotImplementedException ();
			}
		}
	}
}
