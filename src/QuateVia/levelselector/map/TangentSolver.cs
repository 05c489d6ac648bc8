/*
 * Computes per-vertex tangents and writes them to mesh.tangents, with w holding a handedness sign.
 * Solve adds each triangle's UV-derived tangent and bitangent to its three vertices, then
 * orthogonalizes each sum against the vertex normal. SolveSimple skips the triangles and projects
 * a fixed right vector onto each normal. Both read mesh.normals for every vertex, so normals must
 * already be set.
 */
using UnityEngine;

namespace QuateVia.levelselector.map {
	class TangentSolver {
		public static void Solve(Mesh mesh) {
			int triangleCount = mesh.triangles.Length / 3;
			int vertexCount = mesh.vertices.Length;

			// Initialize tangent and bi-tangent arrays.
			Vector3[] tangent = new Vector3[vertexCount];
			Vector3[] biTangent = new Vector3[vertexCount];
			Vector4[] tangents = new Vector4[vertexCount];

			// Loop through every triangle and add the tangents and bi-tangents.
			for (long i = 0; i < triangleCount * 3; i += 3) {
				long i1 = mesh.triangles[i];
				long i2 = mesh.triangles[i + 1];
				long i3 = mesh.triangles[i + 2];

				Vector3 v1 = mesh.vertices[i1];
				Vector3 v2 = mesh.vertices[i2];
				Vector3 v3 = mesh.vertices[i3];

				Vector2 w1 = mesh.uv[i1];
				Vector2 w2 = mesh.uv[i2];
				Vector2 w3 = mesh.uv[i3];

				float x1 = v2.x - v1.x;
				float x2 = v3.x - v1.x;
				float y1 = v2.y - v1.y;
				float y2 = v3.y - v1.y;
				float z1 = v2.z - v1.z;
				float z2 = v3.z - v1.z;

				float s1 = w2.x - w1.x;
				float s2 = w3.x - w1.x;
				float t1 = w2.y - w1.y;
				float t2 = w3.y - w1.y;

				// r is the inverse of the UV determinant. If a triangle's UVs are collinear, the
				// determinant is 0 and r becomes infinite.
				float r = 1.0f / (s1 * t2 - s2 * t1);

				Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
				Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

				// A vertex shared by several triangles sums all their directions. Normalizing
				// later keeps only the combined direction.
				tangent[i1] += sdir;
				tangent[i2] += sdir; 
				tangent[i3] += sdir;

				biTangent[i1] += tdir;
				biTangent[i2] += tdir; 
				biTangent[i3] += tdir;
			}

			// Loop through every vertex and orthogonalize the tangents against the normals.
			for (long i = 0; i < vertexCount; i++) {
				Vector3 normal = mesh.normals[i];
				Vector3 tng = tangent[i];

				Vector3 tangentDir = (tng - normal * Vector3.Dot(normal, tng)).normalized;
				tangents[i] = new Vector4(tangentDir.x, tangentDir.y, tangentDir.z);
				// w is -1 when the summed bitangent points against cross(normal, tangent), which
				// marks mirrored UVs.
				tangents[i].w = (Vector3.Dot(Vector3.Cross(normal, tng), biTangent[i]) < 0.0f) ? -1.0f : 1.0f;
			}

			mesh.tangents = tangents;
		}


		public static void SolveSimple(Mesh mesh) {
			int vertexCount = mesh.vertices.Length;

			// Initialize tangent array.
			Vector4[] tangents = new Vector4[vertexCount];

			// Loop through every vertex and orthogonalize a right-pointing tangent against the normal.
			for (long i = 0; i < vertexCount; i++) {
				Vector3 normal = mesh.normals[i];
				Vector3 tng = Vector3.right;

				Vector3 tangentDir = (tng - normal * Vector3.Dot(normal, tng)).normalized;
				tangents[i] = new Vector4(tangentDir.x, tangentDir.y, tangentDir.z);
				// Cross(normal, tng) is perpendicular to tng, so this dot is 0 and w is always 1.
				// For ScrollSegment's -forward normals, the tangent is (1,0,0).
				tangents[i].w = (Vector3.Dot(Vector3.Cross(normal, tng), tng) < 0.0f) ? -1.0f : 1.0f;
			}

			mesh.tangents = tangents;
		}
	}
}
