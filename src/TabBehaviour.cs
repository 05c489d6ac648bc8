/*
 * Lets Tab move the selection to the selectable below the current one, and Shift+Tab to the one
 * above, following the UI navigation links. At the end of the chain it wraps by walking in the
 * opposite direction as far as it goes. An InputField target also receives a synthetic click so
 * that it starts editing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class TabBehaviour : MonoBehaviour {

	EventSystem system;

	void Start() {
		system = EventSystem.current;
	}

	void Update() {
		if (system.currentSelectedGameObject == null || !Input.GetKeyDown(KeyCode.Tab)) {
			return;
		}

		Selectable selectable = system.currentSelectedGameObject.GetComponent<Selectable>();
		if (selectable == null) {
			return;
		}

		bool shiftPressed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		Selectable next = shiftPressed ? selectable.FindSelectableOnUp() : selectable.FindSelectableOnDown();

		if (next == null) {
			next = selectable;
			
			if (shiftPressed) {
				Selectable result;
				while ((result = next.FindSelectableOnDown()) != null) {
					next = result;
				}
			} else {
				Selectable result;
				while ((result = next.FindSelectableOnUp()) != null) {
					next = result;
				}
			}
		}

		InputField inputField = next.GetComponent<InputField>();
		if (inputField != null) {
			inputField.OnPointerClick(new PointerEventData(system));
		}

		system.SetSelectedGameObject(next.gameObject);
	}
}
