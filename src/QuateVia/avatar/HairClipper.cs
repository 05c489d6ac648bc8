using UnityEngine;

namespace QuateVia.avatar
{
	/// <summary>
	/// Keeps the avatar's hair inside a hat: the hair vertices that stand above the hat's clip mesh
	/// (the plane through it, facing its up axis), within its HairClipperArea areas when it has any,
	/// are moved down onto that plane. The hair's own mesh is kept to put back.
	/// </summary>
	public class HairClipper : MonoBehaviour
	{
		public bool clipped { get; private set; }

		private MeshFilter hairFilter;
		private SkinnedMeshRenderer hairSkin;
		private Mesh originalMesh;

		public void ClipMesh(Transform clipMesh, Transform target)
		{
			RestoreMesh();

			hairFilter = target.GetComponent<MeshFilter>();
			hairSkin = target.GetComponent<SkinnedMeshRenderer>();
			originalMesh = hairSkin != null ? hairSkin.sharedMesh : (hairFilter != null ? hairFilter.sharedMesh : null);
			if (originalMesh == null)
				return;

			Plane clipPlane = new Plane(clipMesh.up, clipMesh.position);
			HairClipperArea[] areas = clipMesh.GetComponentsInChildren<HairClipperArea>();

			Vector3[] vertices = originalMesh.vertices;
			for (int i = 0; i < vertices.Length; i++)
			{
				Vector3 worldPos = target.TransformPoint(vertices[i]);
				float dist = clipPlane.GetDistanceToPoint(worldPos);
				if (dist > 0 && InClipArea(areas, worldPos, dist, clipPlane))
				{
					vertices[i] = target.InverseTransformPoint(worldPos - clipPlane.normal * dist);
				}
			}

			Mesh clippedMesh = Instantiate(originalMesh);
			clippedMesh.vertices = vertices;
			SetMesh(clippedMesh);
			clipped = true;
		}

		/// <summary>
		/// Puts the hair's own mesh back (the hat came off).
		/// </summary>
		public void RestoreMesh()
		{
			if (clipped && originalMesh != null)
			{
				SetMesh(originalMesh);
			}
			clipped = false;
		}

		/// <summary>
		/// Forgets the hair (it came off, or the hat clips nothing), putting its mesh back if it is
		/// still there.
		/// </summary>
		public void ResetHair()
		{
			RestoreMesh();
			hairFilter = null;
			hairSkin = null;
			originalMesh = null;
		}

		private static bool InClipArea(HairClipperArea[] areas, Vector3 worldPos, float dist, Plane clipPlane)
		{
			if (areas.Length == 0)
				return true;
			foreach (HairClipperArea area in areas)
			{
				if (area.TestClipArea(worldPos, dist, clipPlane))
					return true;
			}
			return false;
		}

		private void SetMesh(Mesh mesh)
		{
			if (hairSkin != null)
				hairSkin.sharedMesh = mesh;
			else if (hairFilter != null)
				hairFilter.sharedMesh = mesh;
		}
	}
}
