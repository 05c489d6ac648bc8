/*
 * Bobs an object along axis around its start position by sin(time)×hoverDistance. A random start
 * phase keeps several copies out of step.
 */
using UnityEngine;

public class HoverPosition : MonoBehaviour 
{
	private Vector3 origPos;

	private float time;

	[SerializeField]
	private Vector3 axis = Vector3.up;

	[SerializeField]
	private float hoverDistance = 1f;

	[SerializeField]
	private float hoverSpeed = 1f;

	[SerializeField]
	private bool useLocalPosition = true;

	void Start()
	{
		this.origPos = useLocalPosition ? transform.localPosition : transform.position;
		this.time = Random.value*2*Mathf.PI;

		this.ApplyPos();
	}

	private void ApplyPos()
	{
		Vector3 newPosition = this.origPos + Mathf.Sin(this.time) * this.axis * this.hoverDistance;

		if ( this.useLocalPosition )
		{
			transform.localPosition = newPosition;
		}
		else
		{
			transform.position = newPosition;
		}
	}

	void Update()
	{
		// One full swing takes 2π/hoverSpeed seconds, about 6.3 seconds at speed 1.
		this.time += Time.deltaTime*this.hoverSpeed;
		this.ApplyPos();
	}
}
