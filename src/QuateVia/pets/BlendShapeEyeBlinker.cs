/*
 * Drives eye blinks through one blend shape index on several skinned meshes. OnEnable opens the
 * eyes and draws a random wait. LateUpdate counts that wait down and then flips between waiting
 * and blinking, setting the weight from blinkCurve during a blink. CloseEyes overrides all of
 * this, holding the weight at 100 until its time runs out.
 */
using System;
using UnityEngine;

namespace QuateVia.pets
{
	public class BlendShapeEyeBlinker : MonoBehaviour 
	{
		[SerializeField] private int blendShapeIndex = 0;
		[SerializeField] private SkinnedMeshRenderer[] skins;

		[SerializeField] private ScriptableCurve blinkCurve = null;

		[SerializeField] private float blinkIntervalMin = 0.5f;
		[SerializeField] private float blinkIntervalMax = 3f;
		[SerializeField] private float blinkDuration = 0.25f;

		private float timer = 0;
		private bool isBlinking = false;
		private float closedTimer = 0;

		/// <summary>
		/// A null skin, or a mesh with no blend shapes, disables the component, so LateUpdate does
		/// not run on that setup.
		/// </summary>
		private void Awake()
		{
			try{
				foreach(var skin in skins)
				{
					if(skin == null)
					{
						Debug.LogError("Null skinned mesh in " + gameObject.name + "!", gameObject);
						enabled = false;
					}
					else
					{
						if(skin.sharedMesh == null || skin.sharedMesh.blendShapeCount < 1)
						{
							Debug.LogError("Skinned mesh '" + skin.gameObject.name + "' does not have blend shapes!");
							enabled = false;
						}
					}
				}
			}catch(Exception e)
			{
				Debug.LogError("Error with blend shapes!");
				Debug.LogException(e);
				enabled = false;
			}
		}

		private void OnEnable()
		{
			timer = UnityEngine.Random.Range(blinkIntervalMin, blinkIntervalMax);
			isBlinking = false;
			SetBlendShapes(0);
		}

		private void SetBlendShapes(float value)
		{
			foreach(var skin in skins)
			{
				if(skin != null && skin.gameObject.activeInHierarchy)
				{
					skin.SetBlendShapeWeight(blendShapeIndex, value);
				}
			}
		}
		
		/// <summary>
		/// Holds the eyes shut for the given time; blinking goes on afterwards.
		/// </summary>
		public void CloseEyes(float duration)
		{
			closedTimer = duration;
		}

		private void LateUpdate()
		{
			if(closedTimer > 0)
			{
				closedTimer -= Time.deltaTime;
				SetBlendShapes(100f);
				return;
			}

			if(timer > 0)
			{
				timer -= Time.deltaTime;
				if(timer <= 0) // flip
				{
					isBlinking = !isBlinking;
					if(isBlinking)
					{
						timer = blinkDuration;
					}
					else
					{
						timer = UnityEngine.Random.Range(blinkIntervalMin, blinkIntervalMax);
					}
				}
			}
			
			if(isBlinking)
			{
				// t rises from 0 to 1 over the blink. With blinkDuration 0.25 and 0.1 s left, t =
				// 1 − 0.4 = 0.6, and the weight is curve(0.6) × 100.
				float t = 1f - Mathf.Clamp01(timer / blinkDuration);
				SetBlendShapes(blinkCurve.curve.Evaluate(t) * 100f);
			}
			else
			{
				SetBlendShapes(0f);
			}
		}
	}
}
