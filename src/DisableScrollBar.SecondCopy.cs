/*
 * Hides the scrollbar object at Start when its handle fills the track (size 1), meaning there is
 * nothing to scroll.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableScrollBar : MonoBehaviour {

    public Scrollbar scrollBar;

	// Use this for initialization
    void Awake() {
        if (scrollBar == null) {
            // Falls back to a Scrollbar on this same object when none was assigned.
            scrollBar = GetComponent<Scrollbar>();
        }
    }

	void Start () {
        CheckScrollBarVisibility();
	}

    void CheckScrollBarVisibility() {
        scrollBar.gameObject.SetActive(scrollBar.size < 1.0f);
    }
}
