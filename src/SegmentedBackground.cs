using System;
using System.Collections.Generic;
using QuateVia;
using UnityEngine;

/// <summary>
/// Repeats a strip of background segments along X, moving each one to the copy nearest the camera.
/// </summary>
public class SegmentedBackground : MonoBehaviour
{
	private void Start()
	{
		this.m_segmentWidthSum = 0f;
		this.m_segmentBounds = new List<Bounds>(this.m_backgroundSegments.Count);
		for (int i = 0; i < this.m_backgroundSegments.Count; i++)
		{
			Bounds bounds = this.m_backgroundSegments[i].gameObject.GetBounds(true, false);
			// Lays the segments end to end from x = 0, each centre being its half-width plus the
			// widths before it. Widths 10 and 6 give centres 5 and 13 and a total of 16.
			this.m_segmentBounds.Add(new Bounds(new Vector3(bounds.extents.x + this.m_segmentWidthSum, 0f, 0f), bounds.size));
			this.m_segmentWidthSum += bounds.size.x;
		}
	}

	private void LateUpdate()
	{
		Vector3 position = this.backgroundCamera.transform.position;
		// Only movement beyond 0.01 units triggers repositioning. A camera starting at the origin
		// leaves the segments where they were authored until it moves.
		if ((position - this.oldCameraPosition).sqrMagnitude > 0.0001f)
		{
			this.oldCameraPosition = position;
			this.UpdateSegmentPositions();
		}
	}

	private void UpdateSegmentPositions()
	{
		Vector3 position = this.backgroundCamera.transform.position;
		// Strip index offset by half a strip. With total 16 and camera x 30: floor(22 / 16) = 1.
		int strip = Mathf.FloorToInt((position.x - this.m_segmentWidthSum * 0.5f) / this.m_segmentWidthSum);
		for (int i = 0; i < this.m_backgroundSegments.Count; i++)
		{
			float centerInStrip = this.m_segmentBounds[i].center.x + (float)strip * this.m_segmentWidthSum;
			float centerInNextStrip = this.m_segmentBounds[i].center.x + (float)(strip + 1) * this.m_segmentWidthSum;
			// Picks the copy in strip or strip + 1 whose centre is nearer the camera; ties go to
			// strip + 1. For centre 5 that gives 21 or 37, and 37 at x 30.
			float x = (centerInNextStrip - position.x > position.x - centerInStrip) ? centerInStrip : centerInNextStrip;
			this.m_backgroundSegments[i].position = new Vector3(x, this.m_backgroundSegments[i].position.y, this.m_backgroundSegments[i].position.z);
		}
	}

	/// <summary>
	/// The last segment of the strip, with the bounds worked out for it in Start.
	/// </summary>
	public Transform GetLastSegment(out Bounds segmentBounds)
	{
		int last = this.m_backgroundSegments.Count - 1;
		segmentBounds = this.m_segmentBounds[last];
		return this.m_backgroundSegments[last];
	}

	private List<Bounds> m_segmentBounds;

	private float m_segmentWidthSum;

	[SerializeField]
	private List<Transform> m_backgroundSegments;

	public Camera backgroundCamera;

	private Vector3 oldCameraPosition = Vector3.zero;
}
