/*
 * At Start, hides the scrollbar when its size is 1 or more, meaning there is nothing to scroll;
 * this is checked only once.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableScrollBar : MonoBehaviour {

	public Scrollbar scrollBar;

	void Awake() {
		if (scrollBar == null) {
			scrollBar = GetComponent<Scrollbar>();
		}
	}

	void Start() {
		CheckScrollBarVisibility();
	}

	private void CheckScrollBarVisibility() {
		scrollBar.gameObject.SetActive(scrollBar.size < 1);
	}
}
