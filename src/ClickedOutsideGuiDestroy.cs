/*
 * Destroys its own GameObject when the left mouse button is released while the pointer is outside
 * this UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickedOutsideGuiDestroy : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	#region Methods

		/// <summary>
		/// Starts false, so a release before any pointer enter event destroys the object.
		/// </summary>
		private bool mouseOn;

		private void Start () {
		}
	
		private void Update () {
			if (!mouseOn && Input.GetMouseButtonUp(0)) {
				Destroy(gameObject);
            }
		}

		public void OnPointerEnter(PointerEventData eventData) {
			mouseOn = true;
		}

		public void OnPointerExit(PointerEventData eventData) {
			mouseOn = false;
		}

	#endregion
}
