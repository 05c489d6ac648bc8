using UnityEngine;
using UnityEngine.Rendering;

namespace QuateVia.avatar
{
	public class HairClipperArea : MonoBehaviour
	{
		public float areaRadiusX = 1;
		public float areaRadiusY = 1;

		/// <summary>
		/// True when the point, projected onto the clip plane, lies inside the scaled rectangle
		/// spanned by the two radii around this transform.
		/// </summary>
		public bool TestClipArea(Vector3 worldPos, float dist, Plane clipPlane)
		{
			Vector3 rootToPlane = Vector3.ProjectOnPlane(worldPos, clipPlane.normal); //The test point has to be projected on the plane
			Vector3 dist2 = rootToPlane - (clipPlane.normal * clipPlane.distance) - transform.position; //Distance to clip limit ("plane") -> point

			Vector3 scale = transform.lossyScale;
			// Radii scale with the object's world scale, e.g. radius 1 at scale 2 reaches 2 units.
			Vector3 xRadiusAxis = transform.right * areaRadiusX * scale.x;
			Vector3 yRadiusAxis = transform.up * areaRadiusY * scale.y;

			Vector3 xProj = Vector3.Project(dist2, xRadiusAxis);
			Vector3 yProj = Vector3.Project(dist2, yRadiusAxis);

			//Test if projected point length is larger than hair distance
			//This has to be run for both directions of the plane-coordinate system.
			bool result = xProj.sqrMagnitude <= xRadiusAxis.sqrMagnitude && yProj.sqrMagnitude <= yRadiusAxis.sqrMagnitude;
			return result;
		}
	}
}
