/*
 * Spins the object about its own Y axis at 20 degrees per second, independent of frame rate.
 */
using TMPro;
using UnityEngine;

public class rotatecamera : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		base.transform.Rotate(0f, 20f * Time.deltaTime, 0f);
	}
}
