using UnityEngine;
using UnityEngine.UI;

public class DPISimulator : MonoBehaviour
{
	private static DPISimulator instance;
	
	/// <summary>
	/// Use this to force a certain DPI, useful for testing. Only affects Editor. (Value of zero has no effect)
	/// </summary>
	[Tooltip("Use this to force a certain DPI, useful for testing. Only affects Editor. (Value of zero has no effect)")]
	public float forceTestingDPI;

	private float prevDPI;

	public static DPISimulator Instance
	{
		get
		{
			return instance;
		}
	}
	
	/// <summary>
	/// The component removes itself as soon as it wakes, so Instance is always null and forced DPI
	/// never applies.
	/// </summary>
	void Awake ()
	{
		Destroy(this);
		instance = null;
	}

	/// <summary>
	/// Any change to the forced DPI makes every GraphoResolution recompute its scale.
	/// </summary>
	void LateUpdate()
	{
		if (Mathf.Abs(forceTestingDPI - prevDPI) > Mathf.Epsilon)
		{
			var foundResolutions = FindObjectsOfType<GraphoResolution>();
			for (int i = 0; i < foundResolutions.Length; i++)
			{
				foundResolutions[i].ForceScaleUpdate();
			}

			prevDPI = forceTestingDPI;
		}
	}
}
