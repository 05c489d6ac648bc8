using UnityEngine;

/// <summary>
/// Pulses the object's scale around the scale it had when enabled, while enabled; disabling it puts
/// that scale back.
/// </summary>
[DisallowMultipleComponent]
public class PulseAnimation : MonoBehaviour
{
	private void OnEnable()
	{
		this._transform = base.transform;
		this.originalScale = this._transform.localScale;
		this.timer = 0f;
	}

	private void OnDisable()
	{
		this.timer = 0f;
		this._transform.localScale = this.originalScale;
	}

	private void Update()
	{
		// PingPong runs 0 to 1 and back, so the scale swings between the original and
		// (1 + scaleMax) times it. With animSpeed 2 a full out-and-back takes 1 s.
		this.timer += Time.deltaTime;
		float pulse = 1f + Mathf.PingPong(this.timer * this.animSpeed, 1f) * this.scaleMax;
		this._transform.localScale = this.originalScale * pulse;
	}

	public float animSpeed = 2f;

	public float scaleMax = 0.1f;

	private Vector3 originalScale;

	private Transform _transform;

	private float timer;
}
