/*
 * Lets keyboard keys press a button. Each frame, any listed key pressed down invokes the button's
 * onClick, unless an EventDispatcher on the object reports that it is not clickable. Awake enables
 * the component only for three questionnaire game IDs.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestionnaireButtonKeyInput : MonoBehaviour {
	private EventDispatcher eventDispatcher;
	private Button button;
	public KeyCode[] keys;

	void Awake () {
		QuateVia.GameID gameID = QuateVia.LaunchConfig.Instance.gameID;

		// Disable key input for study games
		if (gameID >= QuateVia.GameID.Questionnaire
			&& gameID <= QuateVia.GameID.QuestionnaireFacesOrientation)
		{
			enabled = (gameID == QuateVia.GameID.Questionnaire
					|| gameID == QuateVia.GameID.QuestionnaireFaces
					|| gameID == QuateVia.GameID.QuestionnaireFacesOrientation);
		}
		else
		{
			enabled = false;
		}
	}

	// Use this for initialization
	void Start () {
		button = GetComponent<Button>();
		eventDispatcher = GetComponent<EventDispatcher>();
	}
	
	// Update is called once per frame
	void Update () {
		for (int i=0; i<keys.Length; ++i) {
			if (Input.GetKeyDown(keys[i])) {
				// An object with no dispatcher counts as clickable.
				if (eventDispatcher == null || eventDispatcher.IsClickable()) {
					button.onClick.Invoke();
				}
			}
		}
	}
}
