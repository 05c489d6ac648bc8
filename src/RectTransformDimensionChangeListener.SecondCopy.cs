/*
 * Raises DimensionsChangeEvent whenever Unity reports that this RectTransform's dimensions
 * changed, after running the base handling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuateVia;

public class RectTransformDimensionChangeListener : UIBehaviour {

	public event DefaultDelegate DimensionsChangeEvent;

	protected override void OnRectTransformDimensionsChange(){

		base.OnRectTransformDimensionsChange();

		if( DimensionsChangeEvent != null ){
			DimensionsChangeEvent();
		}
	}
}
