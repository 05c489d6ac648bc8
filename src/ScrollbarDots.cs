/*
 * When UpdateSelected is called, it turns the dot for the scrollbar's current step yellow and the
 * previously selected dot white.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollbarDots : MonoBehaviour {

	public RectTransform dotsTransform;
	private Image[] dotImages;
	private Image selectedDot;
	private Scrollbar scrollbar;

	void Awake () {
		scrollbar = GetComponent<Scrollbar>();
		dotImages = dotsTransform.GetComponentsInChildren<Image>();
	}

	public void UpdateSelected(){
		
		if( scrollbar == null || dotImages == null )
			return;

		// Maps the value to a step index. With 5 steps, a value of 0.5 gives index 2.
		int selectedDotIndex = Mathf.RoundToInt(scrollbar.value * (scrollbar.numberOfSteps-1));
		Image nextDot = dotImages[selectedDotIndex];

		if( selectedDot != null && nextDot != selectedDot) {
			selectedDot.color = Color.white;
		}

		selectedDot = nextDot;
		selectedDot.color = Color.yellow;
	}
}
