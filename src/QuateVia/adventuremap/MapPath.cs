/*
 * Describes one connection on the adventure map as a cubic Bezier curve between two map nodes,
 * saved by node IDs and path type. The endpoints come from the `from` and `to` node transforms,
 * and the two control points are stored in each end node's local space. Every geometry method
 * rebuilds the four curve points from those transforms and evaluates them through the static
 * Bezier helpers. `ComputePathPointEvenly` adds an arc-length table, cached in an array the caller
 * owns, to space samples by distance. The class also sets the path's line colour and its NavMesh
 * area.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
	[Serializable]
	public class MapPath : IEquatable<MapPath>
	{
		/// <summary>
		/// Area indices written to `navMeshModifier.area`; `IsNavMeshWalkable` compares the area
		/// against `PATH_AREA_WALKABLE`.
		/// </summary>
		public const int PATH_AREA_WALKABLE = 4;
		public const int PATH_AREA_NOT_WALKABLE = 3;

		public static readonly Color OPEN_PATH_COLOR = new Color(0f, 0f, 0f, 0.5f);
		/// <summary>
		/// The cast converts 0–255 byte components to 0–1 floats, so an alpha of 200 becomes about
		/// 0.78.
		/// </summary>
		public static readonly Color CLOSED_PATH_COLOR = (Color)(new Color32(88, 32, 32, 200));

		/// <summary>
		/// `fromID`, `toID` and `type` are the path's identity for `Equals` and `GetHashCode`; the
		/// node references are resolved separately.
		/// </summary>
		public int fromID;
		/// <summary>
		/// This is a point in the from-node's local space, converted to world space with
		/// `TransformPoint` before evaluation.
		/// </summary>
		public Vector3 controlPointFrom;

		public int toID;
		public Vector3 controlPointTo;

		public MapPathType type;

		public NavMeshModifier navMeshModifier;
		public LineRenderer pathLineRenderer;

		/// <summary>
		/// Is this node part of the main route. Typically all paths on the main route are the only
		/// paths travelled always when starting from the first node and moving around. In contrast,
		/// paths that are NOT on the main route are typically those between the same nodes as on the
		/// main route.
		/// </summary>
		private bool isMainRoute = false;
        /// <summary>
        /// This field is not serialized, so it must be assigned again after loading before any
        /// method that reads node transforms is called.
        /// </summary>
        [NonSerialized]
		private MapNode _from;
		public MapNode from
        {
            get
            {
                return _from;
            }
            set
            {
                _from = value;
            }
        }

        [NonSerialized]
        private MapNode _to;
		public MapNode to
        {
            get
            {
                return _to;
            }
            set
            {
                _to = value;
            }
        }
        
		public void SetRuntimePathColor(Color col)
		{
			if (pathLineRenderer != null)
			{
				pathLineRenderer.startColor = pathLineRenderer.endColor = col;
			}
		}

		public void SetToStraightLine()
		{
			Vector3 straightDirection = (to.transform.position - from.transform.position);
			// Example: nodes at (0,0,0) and (8,0,0) give offsets (2,0,0) and (-2,0,0); with
			// unrotated, unscaled nodes the handles sit at x=2 and x=6, on the segment.
			controlPointFrom = straightDirection * 0.25f;
			controlPointTo = -straightDirection * 0.25f;
		}

		internal void SetIsMainRoute(bool value)
		{
			this.isMainRoute = value;
		}

		internal bool IsMainRoute()
		{
			return this.isMainRoute;
		}

		public void SetNavMeshWalkable()
		{
			if (navMeshModifier != null)
			{
				// A NavMeshModifier applies its area value only while `overrideArea` is set, so
				// both fields are written.
				navMeshModifier.overrideArea = true;
				navMeshModifier.area = PATH_AREA_WALKABLE;
			}
		}

        /// <summary>
        /// Returns whether the navmesh marking is set up.
        /// </summary>
		public bool IsNavMeshWalkable()
		{
			if (navMeshModifier != null)
			{
				return navMeshModifier.overrideArea && navMeshModifier.area == PATH_AREA_WALKABLE;
			}
			else
			{
				return false;
			}
		}

		public float ApproximateLength()
		{
			Vector3 p0 = from.transform.position;
			Vector3 p1 = from.transform.TransformPoint(controlPointFrom);
			Vector3 p2 = to.transform.TransformPoint(controlPointTo);
			Vector3 p3 = to.transform.position;

			Vector3 prevPos = p0;
			float T = 0f;
			float length = 0f;
			// Sums the chord lengths of steps of 1/128; T grows before each sample, and
			// `GetBezierPoint` clamps t, so a final step past 1 lands on the end point.
			while(T <= 1f)
			{
				T += 1f/128f;
				Vector3 pos = GetBezierPoint(p0,p1,p2,p3,T);
				length += (pos - prevPos).magnitude;
				prevPos = pos;
			}

			return length;
		}

		public Vector3 ComputePathPointEvenly(float T, ref float[] lengthsLookup, float curveLength, out float realT,
			int subdivisions = 256)
		{
			Vector3 p0 = from.transform.position;
			Vector3 p1 = from.transform.TransformPoint(controlPointFrom);
			Vector3 p2 = to.transform.TransformPoint(controlPointTo);
			Vector3 p3 = to.transform.position;

			// The table is rebuilt only when the array is null or the wrong size; when the caller
			// reuses it through ref, the `curveLength` it passes must belong to that table.
			if(lengthsLookup == null || lengthsLookup.Length != subdivisions)
			{
				lengthsLookup = new float[subdivisions];
				Vector3 prevPos = p0;
				float length = 0f;

				float stepDist = 1f/(float)subdivisions;

				for(int i=1;i<subdivisions;++i)
				{
					float relT = stepDist * (float)i;
					Vector3 pos = GetBezierPoint(p0,p1,p2,p3,relT);
					Vector3 diff = (pos - prevPos);
					float mag = diff.magnitude;
					length += mag;
					// Entry i holds the cumulative length up to t = i/subdivisions; entry 0 stays
					// 0.
					lengthsLookup[i] = length;
					prevPos = pos;
				}

				curveLength = length;
			}

			// ok, try to pick the closest lengthsLookup..
			float realLength = T * curveLength;

			// binary search..
			int left = 0;
			int right = lengthsLookup.Length-1;
			int middle = 0;
			float resT = T;

			// The binary search narrows toward the first entry that is not less than the target
			// length; the step back afterwards keeps `middle` at or below the target.
			while(left < right)
			{
				middle = left + (right-left)/2;
				if(lengthsLookup[middle] < realLength)
				{
					left = middle + 1;
				}
				else
				{
					right = middle - 1;
				}
			}
			if(lengthsLookup[middle] > realLength) --middle;

			float posLength = lengthsLookup[middle];
			// Example with 256 subdivisions and `middle` 100: when no entry matches within 0.001,
			// resT is the midpoint of 100/256 and 101/256, about 0.3926.
			if(Mathf.Abs(posLength-realLength) < 0.001f)
			{
				// about the same..
				resT = (float)middle/(float)lengthsLookup.Length;
			}
			else
			{
				float lower = (float)middle/(float)lengthsLookup.Length;
				float upper = (float)(middle+1)/(float)lengthsLookup.Length;

				resT = (lower+upper)*0.5f;
			}

			// Reports the parameter actually used, so the caller can evaluate the direction at the
			// same spot.
			realT = resT;
			return GetBezierPoint(p0,p1,p2,p3,resT);
		}

		public Vector3 GetPathPoint(float t)
		{
			Vector3 p0 = from.transform.position;
			Vector3 p1 = from.transform.TransformPoint(controlPointFrom);
			Vector3 p2 = to.transform.TransformPoint(controlPointTo);
			Vector3 p3 = to.transform.position;

			return GetBezierPoint(p0,p1,p2,p3,t);
		}

		public Vector3 GetPathDirection(float t)
		{
			Vector3 p0 = from.transform.position;
			Vector3 p1 = from.transform.TransformPoint(controlPointFrom);
			Vector3 p2 = to.transform.TransformPoint(controlPointTo);
			Vector3 p3 = to.transform.position;

			return GetBezierDirection(p0,p1,p2,p3,t);
		}

		public void GetPathPointAndDirection(float t, out Vector3 point, out Vector3 dir)
		{
			Vector3 p0 = from.transform.position;
			Vector3 p1 = from.transform.TransformPoint(controlPointFrom);
			Vector3 p2 = to.transform.TransformPoint(controlPointTo);
			Vector3 p3 = to.transform.position;

			point = GetBezierPoint(p0,p1,p2,p3,t);
			dir = GetBezierDirection(p0,p1,p2,p3,t);
		}

		public static Vector3 GetBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			// Clamping means a t outside 0..1 returns an endpoint instead of extrapolating.
			t = Mathf.Clamp01(t);
			float oneMinusT = 1f - t;
			float oneMinusTSqr = oneMinusT * oneMinusT;
			float oneMinusTCube = oneMinusTSqr * oneMinusT;
			float tSqr = t * t;
			float tCube = tSqr * t;
			return oneMinusTCube * p0 +
			3f * oneMinusTSqr * t * p1 +
			3f * oneMinusT * tSqr * p2 +
				tCube * p3;
		}

		public static Vector3 GetBezierDirection(Vector3 p0, Vector3 p1,
			Vector3 p2, Vector3 p3, float t)
		{
			t = Mathf.Clamp01(t);
			float oneMinusT = 1f - t;
			float oneMinusTSqr = oneMinusT * oneMinusT;
			float tSqr = t * t;
			// This is the curve's derivative and is not normalized; if p1 equals p0, the result at
			// t=0 is a zero vector.
			float x = 3f * oneMinusTSqr * (p1.x - p0.x) + 2f*3f * oneMinusT * t * (p2.x - p1.x) + 3f * tSqr * (p3.x - p2.x);
			float y = 3f * oneMinusTSqr * (p1.y - p0.y) + 2f*3f * oneMinusT * t * (p2.y - p1.y) + 3f * tSqr * (p3.y - p2.y);
			float z = 3f * oneMinusTSqr * (p1.z - p0.z) + 2f*3f * oneMinusT * t * (p2.z - p1.z) + 3f * tSqr * (p3.z - p2.z);
			return new Vector3(x,y,z);
		}

		public override string ToString ()
		{
			return string.Format ("MapPath: ({2}) {0}({3}) -> {1}({4})", 
				from != null ? from.name : "?",
			    to != null ? to.name : "?",
			    type,
			    fromID, toID);
		}

		public override int GetHashCode()
		{
			// The hash combines the same fields as `Equals`, so equal paths hash alike; overflow
			// wraps in the default unchecked context.
			int hash = 23;
			hash = hash * 37 + fromID.GetHashCode();
			hash = hash * 37 + toID.GetHashCode();
			hash = hash * 37 + type.GetHashCode();
			return hash;
		}

		public override bool Equals(object obj)
		{
			return obj is MapPath && Equals((MapPath)obj);
		}

		public bool Equals(MapPath other)
		{
			if(other == null)
			{
				return false;
			}

			// Direction matters: a path from 1 to 2 is not equal to a path from 2 to 1, nor to a
			// path between the same nodes with a different type.
			return other.fromID == fromID && other.toID == toID && other.type == type;
		}
	}
}
