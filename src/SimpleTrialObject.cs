using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is a simple trial object that does not use any movement or colliders. 
/// On reset it restores its original scale and clears its text.
/// </summary>
public class SimpleTrialObject : TrialObject
{
	private Vector3 origScale;

	protected override void Awake()
	{
		base.Awake();
		// Captured once, before any pulse, as the scale every reset returns to.
		origScale = transform.localScale;
	}

	public override void ResetTrialObject()
	{
		// The pulse is stopped first so it cannot overwrite the restored scale.
		gameObject.StopPulseAnimation();
		gameObject.transform.localScale = origScale;
		gameObject.RemoveEventListeners();
		Item = null;

		if( text != null )
		{
			var col = text.color;
			// Alpha goes back to fully opaque in case the text was faded.
			col.a = 1;
			text.color = col;
			text.text = string.Empty;
		}

		base.ResetTrialObject();
	}
}
