/*
 * Sets the event system's pixel drag threshold from a physical distance in centimetres, both on
 * Start and whenever DragThresholdCM is assigned.
 */
using UnityEngine;
using Candlelight;
using UnityEngine.EventSystems;

public class PhysicalDragThreshold : MonoBehaviour{

	private const float inchToCm = 2.54f;

	[SerializeField]
	private EventSystem eventSystem;

	[SerializeField]
	[PropertyBackingField("DragThresholdCM", typeof(RangeAttribute), new object[]{ 0f, 2f })]
	private float _dragThresholdCM = .5f;
	public float DragThresholdCM{

		get{
			return _dragThresholdCM;
		}
		set{
			_dragThresholdCM = value;
			SetDragThreshold();
		}
	}

	private void SetDragThreshold(){
		if( eventSystem != null ){
			// Converts centimetres to pixels through dots per inch. For example, 0.5 cm at 254 DPI
			// gives 50 pixels, and the cast truncates any fraction.
			eventSystem.pixelDragThreshold = (int)(_dragThresholdCM*ScreenDPI.DPI/inchToCm);
		}
	}

	private void Start () {

		if( eventSystem == null ){
			eventSystem = this.GetComponent<EventSystem>();
		}

		SetDragThreshold();
	}
}
