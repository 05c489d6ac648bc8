/*
 * Moves the selection with Tab and Shift+Tab through the down and up navigation links, clicking
 * InputField targets so they start editing. When no neighbour exists, it selects the first entry
 * of Selectable.allSelectables instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TabNavigation : MonoBehaviour  {

	EventSystem system;

	void Start() {
		system = EventSystem.current;
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Tab)) {
			if (system.currentSelectedGameObject != null && system.currentSelectedGameObject.GetComponent<Selectable>() != null) {
				Selectable next = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp() : system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

				if (next != null) {

					InputField inputfield = next.GetComponent<InputField>();

					if (inputfield != null) {
						inputfield.OnPointerClick(new PointerEventData(system));
					}

					system.SetSelectedGameObject(next.gameObject);
				}
				else {
					next = Selectable.allSelectables[0];
					system.SetSelectedGameObject(next.gameObject);
				}
			}
		}
	}
}
