using UnityEngine;

namespace QuateVia.levelselector.map {
	[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
	public class ScrollSegment : MonoBehaviour {
		public Material leftEndMaterial;
		public Material centerMaterial;
		
		private readonly static Vector3[] normals = {
				-Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward
			};
		/// <summary>
		/// Each segment has its own meshes, sized for it, and destroys them with itself.
		/// </summary>
		private Mesh fullSegmentMesh = null;
		private Mesh partialSegmentMesh = null;

		public enum SegmentType { LeftEnd, Center };

		private SegmentType m_type;
		private float m_width;
		private float m_height;

		private MeshFilter m_meshFilter = null;

		public SegmentType Type {
			get {
				return m_type;
			}
			set {
				m_type = value;
				Material newMaterial = null;
				switch (m_type) {
					case SegmentType.Center:
						newMaterial = centerMaterial;
						break;
					case SegmentType.LeftEnd:
						newMaterial = leftEndMaterial;
						break;
				}

				GetComponent<Renderer>().material = newMaterial;

				UpdateMesh();
			}
		}

		public float Width {
			get {
				return m_width;
			}
			set {
				if (m_width != value) {
					m_width = value;

					UpdateMesh();
				}
			}
		}

		public float Height {
			get {
				return m_height;
			}
			set {
				if (m_height != value) {
					m_height = value;

					UpdateMesh();
				}
			}
		}

		/// <summary>
		/// Sets both values with one mesh update, unlike the two setters.
		/// </summary>
		public void SetSize(float w, float h) {
			m_height = h;
			m_width = w;

			UpdateMesh();
		}

		/// <summary>
		/// Returns width over height of the material's main texture; for example 512 by 256 gives
		/// 2.
		/// </summary>
		public float GetTextureAspect(SegmentType type = SegmentType.Center) {
			Texture matTexture = null;
			if (type == SegmentType.Center) {
				matTexture = centerMaterial.mainTexture;
			} else if (type == SegmentType.LeftEnd) {
				matTexture = leftEndMaterial.mainTexture;
			} else {
				return 1;
			}
			return ((float)matTexture.width / matTexture.height);
		}

		private void Awake() {
			m_meshFilter = GetComponent<MeshFilter>();
			Type = SegmentType.Center; // Set mesh and material.

			// Solve horizontal sorting issues by setting equal queue ids.
			centerMaterial.renderQueue = leftEndMaterial.renderQueue = 2500;
		}

		private void OnDestroy() {
			Destroy(fullSegmentMesh);
			Destroy(partialSegmentMesh);
		}
		
		private void UpdateMesh() {
			// To avoid stretching, use partial clones of the normal meshes.
			bool isFullWidth =
				Type == SegmentType.LeftEnd
				|| System.Math.Abs(GetTextureAspect() - (Width / Height)) < 0.01f;

			// Find right mesh to use.
			if (isFullWidth) {
				if (fullSegmentMesh == null) {
					// Returns null when width or height is zero, so the filter gets no mesh and
					// creation is retried on the next update.
					fullSegmentMesh = CreatePaperMesh(Width, Height);
				}
				m_meshFilter.sharedMesh = fullSegmentMesh;
			} else {
				if (partialSegmentMesh == null) {
					partialSegmentMesh = CreatePaperMesh(Width, Height);
				}
				UpdatePaperMeshSize(partialSegmentMesh, Width, Height);
				m_meshFilter.sharedMesh = partialSegmentMesh;
			}
		}

		private void UpdatePaperMeshSize(Mesh target, float width, float height) {
			if (target == null)
				return;

			float halfHeight = height * 0.5f;
			// The fraction of texture shown; a 1 by 1 quad on a 2:1 texture gives 0.5, showing the
			// left half unstretched.
			float uvWidth = ((width / height) / GetTextureAspect());	// Partial width of the texture in mesh.

			Vector3[] vertices = target.vertices;

			// Bottom left vertex.
			vertices[0] = new Vector3(0.0f, -halfHeight);
			// Bottom right vertex.
			vertices[1] = new Vector3(width, -halfHeight);
			// Top right vertex.
			vertices[2] = new Vector3(width, halfHeight);
			// Top left vertex.
			vertices[3] = new Vector3(0.0f, halfHeight);

			// Reads back and then writes the arrays, so vertices and uv must already hold four
			// entries.
			Vector2[] uv = target.uv;
			// Bottom left
			uv[0] = new Vector3(0, 0);
			// Bottom right
			uv[1] = new Vector3(uvWidth, 0);
			// Top right
			uv[2] = new Vector3(uvWidth, 1);
			// Top left
			uv[3] = new Vector3(0, 1);
			
			target.vertices = vertices;
			target.uv = uv;
			target.normals = normals;

			target.RecalculateBounds();
			// Normals are set above, and this reads them for its tangents.
			TangentSolver.SolveSimple(target);
		}

		private Mesh CreatePaperMesh(float width, float height) {
			if (width == 0 || height == 0)
				return null;

			Mesh mesh = new Mesh();
			mesh.name = "Paper Mesh";

			// Arrays must exist before UpdatePaperMeshSize indexes into them.
			mesh.Clear();

			// Create a pair of triangles for a plane with an internal UV mapping.
			mesh.vertices = new Vector3[4];
			mesh.uv = new Vector2[4];
			UpdatePaperMeshSize(mesh, width, height);
						
			// Wound so the quad faces toward negative z, matching the stored normals.
			mesh.triangles = new int[] {
				2, 1, 0,
				3, 2, 0
			};

			// Replaces the normals set by UpdatePaperMeshSize with ones derived from the
			// triangles.
			mesh.RecalculateNormals();

			return mesh;
		}
	}
}
