using UnityEngine;

namespace QuateVia.ingame.balloongame
{
	public class BalloonLine : MonoBehaviour 
	{
		private SpriteLineRenderer _lineRenderer;
		private Transform targetTransform;

		private void Start () 
		{
			_lineRenderer = GetComponent<SpriteLineRenderer>();
			// Pins the sprite line's end point to CharacterRopeHanger each frame. Running in
			// LateUpdate means it tracks that object's final position for the frame.
			targetTransform = GameObject.Find("CharacterRopeHanger").transform;
		}

		private void LateUpdate()
		{
			_lineRenderer.endPoint = targetTransform.position;
		}
	}
}
