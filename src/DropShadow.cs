/*
 * Keeps a sprite shadow horizontally under a target and fades its alpha as the vertical gap grows,
 * with the gap clamped at fadeDistance.
 */
using UnityEngine;

public class DropShadow : MonoBehaviour 
{
	public Transform target;
	public float fadeAmount = 0.4f;
	public float fadeDistance = 1f;
	
	SpriteRenderer _renderer;
	Color color;

	// Use this for initialization
	void Start () 
	{
		_renderer =  GetComponent<SpriteRenderer>() as SpriteRenderer;
		color = _renderer.color;
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 targetPosition = target.position;
		Vector3 currentPosition = transform.position;
		this.transform.position = new Vector3(targetPosition.x, currentPosition.y, currentPosition.z);

		float actualDistance = Mathf.Abs(targetPosition.y - currentPosition.y);
		// With starting alpha 1, gap 2, fadeDistance 1 and fadeAmount 0.4, alpha becomes 1 - 1*0.4
		// = 0.6.
		float actualFade = color.a - Mathf.Clamp(actualDistance, 0f, fadeDistance) * fadeAmount;
		_renderer.color = new Color(color.r, color.g, color.b, actualFade);
	}
}
