/*
 * Leaves fading footprint sprites at per-step offsets around the object. A generator on a player
 * avatar moves itself to the model instance, while others create their own pool holder. FootStep
 * takes a sprite from a reusable pool and places it. Update fades active sprites and deactivates
 * them once they are transparent, which makes them free for reuse.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.avatar;

public class StepGenerator : MonoBehaviour {
	private GameObject stepPoolObject;
	public Sprite stepSprite;
	public Vector3[] stepOffsets;
	private List<SpriteRenderer> stepPool = new List<SpriteRenderer>(6);
	public Vector2 stepScale = Vector2.one;
	public Color stepInitialColor = Color.black;
	public float fadingSpeed = 0.1f;

	void Start () {
		PlayerAvatar playerAvatar = GetComponent<PlayerAvatar>();
		if (playerAvatar != null) {
			// Case current player avatar
			StepGenerator stepGeneratorInstance = playerAvatar.ModelInstance.AddComponent<StepGenerator>();
			stepGeneratorInstance.Apply(this);
			Destroy(this);
		} else {
			// Case non-player avatar
			stepPoolObject = new GameObject(this.name+" - Step Pool");
		}
	}

	/// <summary>
	/// Shares the same pool list by reference; fadingSpeed is not copied, so the new component
	/// keeps its own value.
	/// </summary>
	public void Apply (StepGenerator other) {
		stepPool = other.stepPool;
		stepPoolObject = other.stepPoolObject;
		stepScale = other.stepScale;
		stepSprite = other.stepSprite;
		stepOffsets = other.stepOffsets;
		stepInitialColor = other.stepInitialColor;
	}

	private SpriteRenderer Create () {
		SpriteRenderer step = null;
		// Reuses the first inactive sprite, so a new object is made only when every pooled step is
		// still fading.
		for (int i = 0; i < stepPool.Count; i++) {
			SpriteRenderer currentStep = stepPool[i];
			if (!currentStep.gameObject.activeSelf) {
				step = currentStep;
				break;
			}
		}
		
		if (step == null) {
			step = new GameObject ("Step").AddComponent<SpriteRenderer> ();
			step.transform.parent = stepPoolObject.transform;
			step.sprite = stepSprite;
			stepPool.Add(step);
		}
		step.gameObject.SetActive(true);
		step.color = stepInitialColor; 
		// Vector2 has no z, so the z scale reuses stepScale.x; all axes follow the object's world
		// scale.
		step.transform.localScale = new Vector3(stepScale.x * transform.lossyScale.x, stepScale.y * transform.lossyScale.y, stepScale.x * transform.lossyScale.z);
		return step;
	}

	private void UpdateFading () {
		for (int i = 0; i < stepPool.Count; i++) {
			SpriteRenderer step = stepPool[i];
			if (step.gameObject.activeSelf) {
				Color currentColor = step.color;
				if (currentColor.a > 0) {
					// Alpha falls at fadingSpeed per second, so from 1 at 0.1 a step lasts 10
					// seconds and is deactivated on the frame after it reaches 0.
					step.color = new Color (currentColor.r, currentColor.g, currentColor.b, Mathf.Max(0, currentColor.a - Time.deltaTime * fadingSpeed));
				} else {
					step.gameObject.SetActive(false);
				}
			}
		}
	}

	void Update () {
		UpdateFading();
	}

	public void FootStep (int stepId) {
		// Ids with no matching offset are ignored.
		if (stepId < stepOffsets.Length) {
			SpriteRenderer step = Create();
			Quaternion lookRotation = Quaternion.LookRotation(Vector3.up, new Vector3(transform.forward.x, 0f, transform.forward.z));
			// Odd ids point the sprite's forward axis up and even ids point it down, giving
			// alternate orientations for successive steps.
			if (stepId%2 != 0) {
				step.transform.rotation = lookRotation;
			} else {
				step.transform.rotation = Quaternion.LookRotation(Vector3.down, new Vector3(transform.forward.x, 0f, transform.forward.z));
			}
			
			Vector3 posOffset = stepOffsets[stepId];
			// The offset is scaled per axis by world scale, then turned by the odd-id rotation for
			// every step, so (0.1,0,0) on a 2× model lands 0.2 to the side.
			step.transform.position = transform.position + lookRotation * new Vector3(transform.lossyScale.x * posOffset.x, transform.lossyScale.y * posOffset.y, transform.lossyScale.z * posOffset.z);
		}
	}


}
