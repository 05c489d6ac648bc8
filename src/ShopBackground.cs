/*
 * Repeats a row of background segments horizontally so they appear endless as the background
 * camera moves. Start measures each segment, lays their centers end to end from x = 0 and totals
 * their widths. Whenever the camera has moved, each segment is placed in whichever copy of the row
 * lies nearest the camera.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopBackground : MonoBehaviour {

	private List<Bounds> m_segmentBounds;
	private float m_segmentWidthSum;

	[SerializeField] private List<Transform> m_backgroundSegments;
	public Camera backgroundCamera;

	// Use this for initialization
	void Start () {
		m_segmentWidthSum = 0;
		m_segmentBounds = new List<Bounds>(m_backgroundSegments.Count);

		for(int i=0; i < m_backgroundSegments.Count; i++)
		{
			// Each stored bound keeps the segment's size but is centered at its half width plus
			// the widths before it. For widths 4 and 6 the centers are 2 and 7, and the sum is 10.
			Bounds segmentBounds = m_backgroundSegments[i].gameObject.GetBounds (true, false);
			m_segmentBounds.Add(new Bounds(new Vector3(segmentBounds.extents.x + m_segmentWidthSum, 0, 0), segmentBounds.size));
			m_segmentWidthSum += segmentBounds.size.x;
		}
	}

	private Vector3 oldCameraPosition = Vector3.zero;
	void Update () {

		Vector3 cameraPosition = backgroundCamera.transform.position;

		// Skips repositioning when the camera moved less than 0.01 units, the square root of
		// 0.0001.
		if (Vector3.SqrMagnitude (cameraPosition - oldCameraPosition) > 0.0001f) {
			oldCameraPosition = cameraPosition;
			UpdateSegmentPositions ();
		}
	}

	private void UpdateSegmentPositions()
	{
		Vector3 cameraPosition = backgroundCamera.transform.position;

		// With sum 10 and camera x 23, (23 - 5) / 10 floors to 1, so each segment is tried at its
		// center plus 10 and plus 20. The segment centered at 2 can sit at 12 or 22 and goes to
		// 22, and the one centered at 7 goes to 27 rather than 17.
		int signedNumRepetitionsToLeft = Mathf.FloorToInt ((cameraPosition.x - m_segmentWidthSum * 0.5f) / m_segmentWidthSum);

		for (int i = 0; i < m_backgroundSegments.Count; i++) {
			float leftSegmentCenterX = m_segmentBounds [i].center.x + signedNumRepetitionsToLeft * m_segmentWidthSum;
			float rightSegmentCenterX = m_segmentBounds [i].center.x + (signedNumRepetitionsToLeft + 1) * m_segmentWidthSum;

			float repeatedCenterX = rightSegmentCenterX;
			// The left copy wins only when the right one is strictly farther, so ties go right.
			if (rightSegmentCenterX - cameraPosition.x > cameraPosition.x - leftSegmentCenterX)
				repeatedCenterX = leftSegmentCenterX;

			m_backgroundSegments [i].position = new Vector3 (repeatedCenterX, m_backgroundSegments [i].position.y, m_backgroundSegments [i].position.z);
		}
	}
}
