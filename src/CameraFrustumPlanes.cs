/*
 * Builds the six bounding planes of a camera's view volume, with normals pointing inward, and
 * tests points against them. CalculateFrustumPlanes fills a caller-owned array and can also fill
 * the eight perspective corners; IsInsideFrustum accepts a point only when no plane gives a
 * negative distance.
 */
using UnityEngine;

public static class CameraFrustumPlanes {

	/// <summary>
	/// planes needs at least six slots, filled in place: 0-3 are top, bottom, right and left, and
	/// 4-5 are far and near.
	/// </summary>
	public static FrustumPoints CalculateFrustumPlanes(this Camera camera, ref Plane[] planes, bool calculateFrustumCorners = false)
	{
		var tr = camera.transform;
		var cameraPosition = tr.position;
		var cameraForward = tr.forward;
		var cameraRight = tr.right;
		var cameraUp = tr.up;
		
		var farDistance = camera.farClipPlane;
		var nearDistance = camera.nearClipPlane;
		
		var farPlaneCenter = cameraPosition + cameraForward * farDistance;
		var nearPlaneCenter = cameraPosition + cameraForward * nearDistance;
		
		// The corners stay at Vector3.zero unless calculateFrustumCorners is true and the camera
		// is perspective.
		var frustumPoints = new FrustumPoints();
		//Far plane
		planes[4] = new Plane(-cameraForward, farPlaneCenter);
		//Near plane
		planes[5] = new Plane(cameraForward, nearPlaneCenter);
		
		if (camera.orthographic)
		{
			// Orthografic mode
			
			var cameraRightWithSize = cameraRight * camera.aspect * camera.orthographicSize;
			// Orthographic side planes lie orthographicSize above and below the camera and aspect
			// times that to either side, parallel to forward.
			var cameraUpWithSize = cameraUp * camera.orthographicSize;
			//Top
			planes[0] = new Plane(-cameraUp, cameraPosition + cameraUpWithSize);
			//Bottom
			planes[1] = new Plane(cameraUp, cameraPosition - cameraUpWithSize);
			//Right
			planes[2] = new Plane(-cameraRight, cameraPosition + cameraRightWithSize);
			//Left
			planes[3] = new Plane(cameraRight, cameraPosition - cameraRightWithSize);
		}
		else
		{
			// Perspective mode
			
			var tanMod = Mathf.Tan(camera.fieldOfView * Mathf.PI / 360f);
			

			// tanMod is tan of half the vertical FOV (degrees times PI/360). For example, 60
			// degrees gives about 0.577, so at a far distance of 100 the half-height is about
			// 57.7, and at aspect 16/9 the half-width is about 102.6.
			var tanWithAspect = tanMod * camera.aspect;
			var straightForward = tanMod * camera.farClipPlane;
			var rightForward = farPlaneCenter + cameraRight * tanWithAspect * farDistance;
			var leftForward = farPlaneCenter - cameraRight * tanWithAspect * farDistance;
		   
			// Each side plane's normal is the cross product of its near-to-far edge with the up or
			// right axis, signed so that it faces inward.
			var straightBack = tanMod * nearDistance;
			var rightBack = nearPlaneCenter + camera.aspect * cameraRight * tanMod * nearDistance;
			var leftBack = nearPlaneCenter - camera.aspect * cameraRight * tanMod * nearDistance;
			//Top
			planes[0] = new Plane(Vector3.Cross((farPlaneCenter + cameraUp * straightForward) - (nearPlaneCenter + cameraUp * straightBack), -cameraRight).normalized, farPlaneCenter + cameraUp * straightForward);
			//Bottom
			planes[1] = new Plane(Vector3.Cross((farPlaneCenter - cameraUp * straightForward) - (nearPlaneCenter - cameraUp * straightBack), cameraRight).normalized, farPlaneCenter - cameraUp * straightForward);
			//Right
			planes[2] = new Plane(Vector3.Cross((rightForward)-(rightBack), cameraUp).normalized, rightForward);
			//Left
			planes[3] = new Plane(Vector3.Cross(leftForward-leftBack, -cameraUp).normalized, leftForward);
			
			if (calculateFrustumCorners)
			{
				frustumPoints.farRightTop = farPlaneCenter + cameraUp * tanMod * farDistance + cameraRight * tanMod * camera.aspect * farDistance;
				frustumPoints.farLeftTop = farPlaneCenter + cameraUp * tanMod * farDistance - cameraRight * tanMod * camera.aspect * farDistance;
				
				frustumPoints.farRightBottom = farPlaneCenter - cameraUp * tanMod * farDistance + cameraRight * tanMod * camera.aspect * farDistance;
				frustumPoints.farLeftBottom = farPlaneCenter - cameraUp * tanMod * farDistance - cameraRight * tanMod * camera.aspect * farDistance;
				
				frustumPoints.nearRightTop = nearPlaneCenter + cameraUp * tanMod * nearDistance + cameraRight * tanMod * camera.aspect * nearDistance;
				frustumPoints.nearLeftTop = nearPlaneCenter + cameraUp * tanMod * nearDistance - cameraRight * tanMod * camera.aspect * nearDistance;
				
				frustumPoints.nearRightBottom = nearPlaneCenter - cameraUp * tanMod * nearDistance + cameraRight * tanMod * camera.aspect * nearDistance;
				frustumPoints.nearLeftBottom = nearPlaneCenter - cameraUp * tanMod * nearDistance - cameraRight * tanMod * camera.aspect * nearDistance;
			}
		}
		
		return frustumPoints;		
	}
	
	public static bool IsInsideFrustum(this Camera camera, Vector3 point)
	{
		var planes = new Plane[6];

		CalculateFrustumPlanes(camera, ref planes);

		return IsInsideFrustum(point, planes);
	}

	public static bool IsInsideFrustum(Vector3 point, Plane[] planes)
	{
		bool result = true;
		for (int i = 0; i < planes.Length; i++)
		{
			var plane = planes[i];
			
			var distance = plane.GetDistanceToPoint(point);
			
			// A distance of 0 counts as inside, so points lying on a plane pass; the loop stops at
			// the first plane the point is behind.
			if (distance < 0)
			{
				result = false;
				break;
			}			
		}
			
		return result;		
	}

	public static bool IsPointVisibleInViewPort(this Camera camera, Vector3 point)
	{
		var vp = camera.WorldToViewportPoint(point);

		// The bounds are inclusive, and only the viewport x and y are tested.
		return vp.x >= 0.0f && vp.y >= 0.0f && vp.x <= 1.0f && vp.y <= 1.0f;
	}

	public struct FrustumPoints
	{
		public Vector3 farLeftTop;
		public Vector3 farRightTop;
		public Vector3 farLeftBottom;
		public Vector3 farRightBottom;
        public Vector3 nearLeftTop;
        public Vector3 nearRightTop;
        public Vector3 nearLeftBottom;
        public Vector3 nearRightBottom;
	}
}
