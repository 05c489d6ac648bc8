/*
 * Focuses the assigned input field each time this object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputFieldActivateOnEnable : MonoBehaviour {
	public InputField inputField;

	void OnEnable() {
		inputField.ActivateInputField(); 
	}
}
