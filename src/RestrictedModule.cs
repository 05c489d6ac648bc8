/*
 * Limits time spent in an extra activity: while enabled, a stopwatch that stops during pauses
 * measures play time, added to the player's stored extra-activity seconds. Close to the configured
 * limit a canvas with a clock fill and a localized countdown appears, and at the limit the
 * component disables itself and fires closeEvent. OnDisable writes the measured milliseconds into
 * the player's session times.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Diagnostics;
using QuateVia;
using QuateVia.game;
using UnityEngine.Events;
using QuateVia.player;
using Debug = UnityEngine.Debug;
using QuateVia.levels;
using game = QuateVia.game;
using player = QuateVia.player;
using Localization;

public class RestrictedModule : MonoBehaviour
{

	public GameObject canvasObj;
	public Image clock;
	public TextMeshProUGUI text;

	/// <summary>
	/// Seconds; enabled stretches no longer than this are not recorded, and Update shows nothing
	/// until module time passes it.
	/// </summary>
	float initialLimit = 0.5f;
	/// <summary>
	/// Length in seconds of the warning window before the limit.
	/// </summary>
	float countDownLimit = 30;

	Stopwatch stopWatch = new Stopwatch();

	float startExtraTimeSeconds;
	float totalExtraSeconds;

	public UnityEvent closeEvent;

	void OnEnable()
	{
		// Setting enabled to false here runs OnDisable at once; the stopwatch was never started,
		// so nothing is recorded.
		if (game.GameSettings.researchSettings.limitExtraActivitySeconds <= 0 || player.PlayerHandler.CurrentPlayer == null) {
			Debug.Log(string.Format("No extra activity limit ({0}) or current player is null ({1}) - ignoring module restrictions",
			                        game.GameSettings.researchSettings.limitExtraActivitySeconds, player.PlayerHandler.CurrentPlayer));
			enabled = false;
			return;
		}

		if (game.GameSettings.dimensionSettings.IsActive) {
			// multi-grapho: always enabled
		} else {
			if (player.PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage(GameLevels.Instance) >= 1f) {
				// no restrictions for ppl who have passed all the levels
				Debug.Log("All levels passed - ignoring module restrictions");
				enabled = false;
				return;
			}
		}

		if (game.GameSettings.researchSettings.limitExtraActivitySeconds <= (countDownLimit - 30)) {
			countDownLimit = Mathf.Max(0, game.GameSettings.researchSettings.limitExtraActivitySeconds - 30);
		}

		// Time from earlier sessions; Update adds the stopwatch time on top of it.
		startExtraTimeSeconds = player.PlayerHandler.CurrentPlayerSessionTimes.extraActivityTimeSeconds;

		stopWatch.Start();


		Game.Instance.PauseEvent += PauseListener;
	}

	void PauseListener(bool value, PauseCause cause)
	{
		if (value)
		{
			// paused
			stopWatch.Stop();
		}
		else
		{
			stopWatch.Start();
		}
	}

	void OnDisable()
	{
		if (Game.Exited)
		{
			return;
		}

		Game.Instance.PauseEvent -= PauseListener;

		stopWatch.Stop();
		Debug.Log("OnDisable elapsed MS " + stopWatch.ElapsedMilliseconds);
		if (stopWatch.Elapsed.TotalSeconds > initialLimit)
		{
			player.PlayerHandler.CurrentPlayerSessionTimes.IncreaseExtraActivityTime((long)stopWatch.Elapsed.TotalMilliseconds);
		}
		stopWatch.Reset();
	}

	void Update()
	{
		if (ModuleTime.instance.elapsedModuleTime.Seconds > initialLimit)
		{
			totalExtraSeconds = startExtraTimeSeconds + (float)stopWatch.Elapsed.TotalSeconds;

			// Example: limit 300 and countDownLimit 30 start the warning once the total passes 270
			// s; at 285 s timeLeft is 15 and the clock fill is 1 - 15/30 = 0.5.
			bool isWarning = totalExtraSeconds > (game.GameSettings.researchSettings.limitExtraActivitySeconds - countDownLimit);
			if (isWarning)
			{
				if (!canvasObj.activeSelf)
				{
					canvasObj.SetActive(true);
				}

				float timeLeft = game.GameSettings.researchSettings.limitExtraActivitySeconds - totalExtraSeconds;

				float speed = 1 - timeLeft / (countDownLimit);
				clock.fillAmount = speed;
				text.text = string.Format(Language.Get("closing_in"), (int)(timeLeft));

				if (totalExtraSeconds >= game.GameSettings.researchSettings.limitExtraActivitySeconds)
				{
					// Disabling before invoking closeEvent runs OnDisable first, so the elapsed
					// time is stored before the close handlers run.
					enabled = false;
					closeEvent.Invoke();
				}

			}

		}
	}

}
