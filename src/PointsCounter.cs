/*
 * Animates a score panel that slides in, counts up toward a new score with a ticking sound, and
 * then slides out and deactivates itself. Increase adds points to the player's stored score,
 * stores the new score, and activates the panel. Update then moves the displayed value toward the
 * target. scoreRead makes sure the stored score is read only once, so Start does not overwrite the
 * old value that the count starts from.
 */
using QuateVia.player;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PointsCounter : MonoBehaviour {
	public static PointsCounter counter = null;
	public AudioClip sound;

	public TextMeshProUGUI text;

	private float visibleValue = 0f;
	private int visibleValueLastInt = 0;
	private int visibleValueTarget = 0;
	private int valueBeforeLastIncrease = 0;
	private bool scoreRead = false;

	private RectTransform rect;
	private float yValueWhenVisible;
	private float velocity;
	private float timer;

	private Vector2 textVelocity;
	private PlayingSound playingSound;

	private void Start() {
		if (!scoreRead) {
			visibleValue = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.score, 0);
			visibleValueTarget = (int) visibleValue;
			scoreRead = true;
		}

		rect = GetComponent<RectTransform>();
		yValueWhenVisible = rect.anchoredPosition.y;
		// The panel starts hidden at the mirrored Y position and slides to yValueWhenVisible while
		// it is showing.
		rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -yValueWhenVisible);
	}

	private void Update() {
		// While the display lags the target by more than 2, the timer is held at 1 second. The
		// panel stays visible until one second after the count has nearly caught up.
		if (visibleValue < visibleValueTarget - 2) {
			timer = 1f;
		}

		timer -= Time.deltaTime;

		float targetY;
		if (timer > 0) {
			targetY = yValueWhenVisible;
		} else {
			targetY = -yValueWhenVisible;
		}

		float yDelta = rect.anchoredPosition.y - targetY;
		float vecMagn = yDelta * yDelta;

		if (vecMagn > 1f) {
			rect.anchoredPosition = Vector2.SmoothDamp(rect.anchoredPosition, new Vector2(0, targetY), ref textVelocity, 0.1f, 1000, Time.unscaledDeltaTime);
		}

		// The count advances only when the panel is within about 31.6 units of its target Y,
		// because the squared distance must be under 1000. After hiding, the panel deactivates
		// once it is within 10 units.
		if (vecMagn < 1000) {
			if (visibleValue < visibleValueTarget - 0.1f) {
				visibleValue = Mathf.SmoothDamp(visibleValue, visibleValueTarget, ref velocity, 1f);

				int displayedValue = Mathf.CeilToInt(visibleValue);
				text.text = displayedValue.ToString();

				if (visibleValueLastInt != displayedValue) {
					if (playingSound == null || playingSound.isPlaying == false) {
						visibleValueLastInt = displayedValue;
						
						// Pitch rises from 0.9 to 1.0 with progress through the current increase.
						// For example, with 100 before, a target of 200 and 150 shown, the pitch
						// is 0.95. A new tick starts only after the previous one has finished.
						playingSound = SoundEngine.Instance.Play(sound, 1f, 0.9f + ((visibleValue - valueBeforeLastIncrease) / (visibleValueTarget - valueBeforeLastIncrease)) * 0.1f);
					}
				}
			}
			else {
				visibleValue = visibleValueTarget;
				text.text = Mathf.CeilToInt(visibleValue).ToString();
			}
		
			if (timer <= 0f && vecMagn < 100) {
				gameObject.SetActive(false);
			}
		}
	}

	public static void Increase(int count) {
		if (QuateVia.game.GameSettings.adventureMapSettings.collectPoints == false) {
			return;
		}

		if (counter == null) {
			// Searches for the counter including inactive objects, so a hidden panel can still be
			// found.
			counter = GameObjectExtensions.FindObjectOfType<PointsCounter>(true);
		}

		if (counter != null) {
			counter.IncreaseInternal(count);
		}
	}
	public void IncreaseA(int count) {
		IncreaseInternal(count);
	}
	private void IncreaseInternal(int count) {
		gameObject.SetActive(true);
		
		int score = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.score, 0);
		if (!scoreRead) {
			visibleValue = score;
			visibleValueTarget = score;
			scoreRead = true;
		}
		score += count;

		// Remembers where this increase starts so the pitch can be scaled by progress. velocity is
		// reset so the counting restarts smoothly.
		valueBeforeLastIncrease = visibleValueTarget;
		visibleValueTarget = score;
		velocity = 0f;

		PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.score, score);
	}
}
