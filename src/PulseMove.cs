/*
 * Moves the object back and forth between its local position at enable time and that position plus
 * moveMax. PingPong maps time times animSpeed onto 0 to 1 and back, so at speed 4 a full cycle
 * takes half a second. Synced objects use global time and stay in phase; others use a timer that
 * restarts on enable.
 */
using QuateVia;
using UnityEngine;

[DisallowMultipleComponent]
public class PulseMove : MonoBehaviour
{
	private void OnDisable()
	{
		if (!Game.Exited)
		{
			this.timer = 0f;
			this._transform.localPosition = this.originalPosition;
		}
	}

	private void OnEnable()
	{
		this._transform = base.transform;
		// The start position is captured on every enable, so moving the object while disabled
		// shifts its base.
		this.originalPosition = this._transform.localPosition;
		this.timer = 0f;
	}

	private void Update()
	{
		if (this.synced)
		{
			Vector3 syncedOffset = Mathf.PingPong(Time.time * this.animSpeed, 1f) * this.moveMax;
			this._transform.localPosition = this.originalPosition + syncedOffset;
			return;
		}
		this.timer += Time.deltaTime;
		Vector3 offset = Mathf.PingPong(this.timer * this.animSpeed, 1f) * this.moveMax;
		this._transform.localPosition = this.originalPosition + offset;
	}

	public float animSpeed = 4f;

	private Vector3 originalPosition;

	public Vector3 moveMax;

	private Transform _transform;

	private float timer;

	public bool synced;
}
