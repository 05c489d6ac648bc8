/*
 * Keeps and enforces a per-player allowance of extra activity time. While enabled, the component
 * loads the remaining seconds from the player's progress, counts them down each frame and writes
 * them back on disable. The static QueryRestriction decides from the progress overview whether
 * access is blocked, and HandleRestriction shows a notice and returns that result.
 */
using QuateVia;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;
using Debug = UnityEngine.Debug;
using game = QuateVia.game;
using player = QuateVia.player;
using Localization;

public class RestrictedModule2 : MonoBehaviour
{
	private float timeRemaining;

	void OnEnable()
	{
		if (game.GameSettings.generalSettings.limitExtraActivitySecondsPerLevel <= 0 || player.PlayerHandler.CurrentPlayer == null) {
			enabled = false;
			return;
		}

		timeRemaining = player.PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.extraActivityTimeRemaining, 0f);
	}


	void OnDisable()
	{
		if (Game.Exited)
			return;

		if (player.PlayerHandler.CurrentPlayer != null)
			player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.extraActivityTimeRemaining, timeRemaining,
			                                                       DataChangeImportance.DoesNotTriggerSaveToServer);
	}

	void Update()
	{
		// Counts down to zero or just below it and is never refilled here.
		if (timeRemaining > 0)
			timeRemaining -= Time.deltaTime;
	}

	/// <summary>
	/// Blocks only when the limit setting is positive, total play is over 20 minutes, more than 35%
	/// of it was spent outside levels, and no stored time remains; e.g. 2000 s played with 1000 s
	/// in levels gives idle 0.5. The setting's value acts only as an on or off switch here.
	/// </summary>
	internal static bool QueryRestriction() {
		if (player.PlayerHandler.CurrentPlayer == null || player.PlayerHandler.CurrentPlayer.progressOverview == null) {
			return false;
		}

		if (game.GameSettings.generalSettings.limitExtraActivitySecondsPerLevel > 0) {
			var totalLevelTime = player.PlayerHandler.CurrentPlayer.progressOverview.totalLevelTime*0.001f; // ms to s
			var totalPlayTime = player.PlayerHandler.CurrentPlayer.progressOverview.totalPlayTime*0.001f;

			// has played > 20 mins and idle ratio > 35 %...
			if (totalPlayTime > 60*20) {
				var idleRatio = 1 - (totalLevelTime/totalPlayTime);
				if (idleRatio > 0.35f) {

					var timeRemaining = player.PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.extraActivityTimeRemaining, 0f);
					if (timeRemaining <= 0f) {
						return true;
					}
				}
			}

		}

		return false;
	}

	internal static bool HandleRestriction()
	{
		// Prefers the PlaySomeLevelsFirst prefab and falls back to a message dialog if it cannot
		// be loaded; true tells the caller access was refused.
		if (QueryRestriction()) {

			var manualPrefab = Resources.Load<GameObject>("GUI/PlaySomeLevelsFirst");

			if (manualPrefab == null) {
				MenuManager.Instance.ShowMessageDialog(null, Language.Get("needToPlayLevelBeforeAccess", "GraphoUnity"));
			} else {
				Instantiate(manualPrefab);
			}

			return true;
		}

		return false;
	}


}
