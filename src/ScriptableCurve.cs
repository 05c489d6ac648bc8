/*
 * Wraps a single AnimationCurve in a ScriptableObject asset.
 */
using UnityEngine;

public class ScriptableCurve : ScriptableObject {

	public AnimationCurve curve;
	
}
