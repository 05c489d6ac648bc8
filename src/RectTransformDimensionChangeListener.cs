/*
 * Re-raises the rect-size-change callback as a C# event that other code can subscribe to.
 */
using UnityEngine.EventSystems;

public class RectTransformDimensionChangeListener : UIBehaviour {

	public event QuateVia.DefaultDelegate DimensionsChangeEvent;

	protected override void OnRectTransformDimensionsChange() {
		base.OnRectTransformDimensionsChange();
		if (DimensionsChangeEvent != null) {
			DimensionsChangeEvent();
		}
	}
}
