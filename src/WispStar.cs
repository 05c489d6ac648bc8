/*
 * Animates a small star that hovers around its parent's origin, pulsing in scale and spinning.
 * Start randomizes the radius, the per-axis angular speeds, the starting phases and the spin
 * direction, so neighboring stars drift out of step. Update then sets an absolute local position
 * each frame.
 */
using UnityEngine;

public class WispStar : MonoBehaviour {

    public float hoverMinDistance = 0.05f;
    public float hoverMaxDistance = 0.2f;
    public float hoverMaxSpeed = 5f;

    private float hoverDistance;

    private float hoverSpeedX;
    private float hoverSpeedY;

    private float hoverCounterX;
    private float hoverCounterY;

    private float scaleCounter;

	public float rotationSpeed = 10f;

	private Transform _transform;

    // Use this for initialization
	void Start () {

		_transform = transform;

		hoverDistance = UnityEngine.Random.Range(hoverMinDistance, hoverMaxDistance);

		hoverSpeedX = UnityEngine.Random.Range(-hoverMaxSpeed, hoverMaxSpeed);
		hoverSpeedY = UnityEngine.Random.Range(-hoverMaxSpeed, hoverMaxSpeed);

		hoverCounterX = UnityEngine.Random.value;
		hoverCounterY = UnityEngine.Random.value;

		scaleCounter= UnityEngine.Random.value;

		if (UnityEngine.Random.value < 0.5f) rotationSpeed = -rotationSpeed;

		_transform.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.value * 360f);
	}
	
	// Update is called once per frame
	void Update () {

		// X and Y advance at independent random speeds, so the path wanders instead of repeating a
		// fixed loop.
		float offsetX = hoverDistance * Mathf.Cos(hoverCounterX);
		float offsetY = hoverDistance * Mathf.Sin(hoverCounterY);

		hoverCounterX += Time.deltaTime * hoverSpeedX;
		hoverCounterY += Time.deltaTime * hoverSpeedY;

        // Scale swings between 0.75 and 1.25, completing one cycle about every 0.84 s.
        float scale = 1f + 0.25f * Mathf.Sin(scaleCounter += Time.deltaTime * 7.5f);

		_transform.localPosition = new Vector3(offsetX, offsetY, 0f);
		_transform.localScale = new Vector3(scale, scale, scale);
		_transform.Rotate(0f, 0f, rotationSpeed * Time.deltaTime);
	}
}
