using System;
using UnityEngine;

namespace QuateVia.avatar
{
	public class EyeFollower : MonoBehaviour
	{
		private const float MIN_BLINK_INTERVAL = 1f;
		public const float MAX_BLINK_INTERVAL = 10f;

		//Usually the camera
		public Transform lookAt;
		
		public float eyeMoveRadius;
		public Vector3 lookAtPosition = Vector3.zero;

		public GameObject leftEye;
		public GameObject rightEye;
		public GameObject head;
		public GameObject headModel;

		private SkinnedMeshRenderer skin;

		private float eyeBlinkTime;
		private float eyesClosedFactor;

		private Renderer headRenderer;
		private Renderer leftEyeRenderer;
		private Renderer rightEyeRenderer;

		public void Start()
		{
			skin = headModel.GetComponent<SkinnedMeshRenderer>();
			// First blink falls between 1 and 10 seconds after start.
			eyeBlinkTime = UnityEngine.Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);
			headRenderer = headModel.GetComponent<Renderer>();

			if (leftEye != null)
			{
				leftEyeRenderer = leftEye.GetComponent<Renderer>();
			}
			if (rightEye != null)
			{
				rightEyeRenderer = rightEye.GetComponent<Renderer>();
			}
		}

		/// <summary>
		/// Delays blinking for an unknown amount.
		/// </summary>
		/// <param name="time">Current game time</param>
		public void DontBlinkNow(float time)
		{
			// The eyes are also reopened at once so a blink in progress isn't frozen shut.
			eyeBlinkTime = UnityEngine.Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);
			RemoveBlink();
		}

		public void OnDisable()
		{
			// Skipped on shutdown, when the renderers may already be destroyed.
			if (!Game.Exited)
			{
				RemoveBlink();
			}
		}

		private void RemoveBlink()
		{
			if (skin)
			{
				skin.SetBlendShapeWeight(0, 0f);
			}
			if (leftEyeRenderer != null)
			{
				leftEyeRenderer.enabled = true;
			}
			if (rightEyeRenderer != null)
			{
				rightEyeRenderer.enabled = true;
			}
		}

		public void Update()
		{
			//Only look super close when we're on screen
			if (!headRenderer.isVisible)
			{
				return;
			}


			// At 60 per second, closing from 0 to 1 takes about 1/60 s, so a blink looks nearly
			// instant.
			float blinkFactor = 60f;

			//Blinking!
			//The blinking goes like this (a 'blinkTest' here is the time counter going below 0)
			//Wait for next blink-opportuinity. 
			//If the next test was successful, start closing eyes.
			//If eyes are closed, open them again on next test.
			eyeBlinkTime -= Time.deltaTime;
			if (eyeBlinkTime <= 0f)
			{
				eyesClosedFactor += Time.deltaTime * blinkFactor;

				// Eyes stay closed about 0.2 seconds past the blink time before a new interval
				// starts.
				if (eyeBlinkTime <= -0.2f) //close eyes for this long before re-opening them
				{
					eyeBlinkTime = UnityEngine.Random.Range(MIN_BLINK_INTERVAL, MAX_BLINK_INTERVAL);
				}
			}
			else
			{
				eyesClosedFactor -= Time.deltaTime * blinkFactor;
			}
			//NOTE: Since we only have one blink shape in the head skin and maybe eyelids as well,
			//we need to turn the eye renderers off as long as the eyes are closed, but turn them back on while they're open.
			bool eyesOpen = eyesClosedFactor < 0.1f; //don't use 0 as it could be 0.001f or such
			// Both eye renderers are required here; a missing eye throws.
			leftEyeRenderer.enabled = rightEyeRenderer.enabled = eyesOpen;

			// The clamp comes after the open test so the factor can't drift far beyond 0 or 1
			// between frames.
			eyesClosedFactor = Math.Min(1, Math.Max(0, eyesClosedFactor)); //loosely corresponds to "Math.Clamp(0,1)"
			skin.SetBlendShapeWeight(0, eyesClosedFactor * 100);


			Vector3 pos = head.transform.position;
			// Head-local direction from the target to the head; it is negated below to point the
			// eyes at the target.
			Vector3 dir = head.transform.InverseTransformDirection(pos - (lookAt ? lookAt.position : lookAtPosition)); //camera is a better point to look towards

			Vector3 eyeTarget = -dir;
			if (eyeTarget.sqrMagnitude > eyeMoveRadius * eyeMoveRadius)
			{
				// Limits eye travel to eyeMoveRadius; e.g. radius 0.1 scales a 0.5 offset down to
				// 0.1.
				eyeTarget = eyeTarget.normalized * eyeMoveRadius;
			}
			// Depth is dropped so the eyes only slide across the face.
			eyeTarget.z = 0;

			//twin eyes
			Transform tmp = rightEye.transform;

			Vector3 pos2 = Vector3.SmoothDamp(leftEye.transform.localPosition, eyeTarget, ref eyeVelocity, Time.deltaTime);
			leftEye.transform.localPosition = pos2;
			// Both eyes share one position so they never look in different directions.
			tmp.localPosition = pos2;
		}

		private Vector3 eyeVelocity;
	}
}
