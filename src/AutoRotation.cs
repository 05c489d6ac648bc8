/*
 * Spins the object each frame at autoRotationSpeed degrees per second, using unscaled time so a
 * zero time scale doesn't stop it.
 */
using UnityEngine;

public class AutoRotation : MonoBehaviour
{
	public Vector3 autoRotationSpeed;
	public bool rotateLocal;

	private void Update()
	{
		if ( rotateLocal )
		{
			transform.Rotate( autoRotationSpeed * Time.unscaledDeltaTime, Space.Self );
		}
		else
		{
			transform.Rotate( autoRotationSpeed * Time.unscaledDeltaTime );
		}
	}
}
