/*
 * Base for level summary screens: subclasses supply the summary coroutine, and PlayGenericFeedback
 * voices a mastered, passed or failed clip. It uses the trial game module's sound engine when one
 * is found, else the global one; feedbackSoundIsPlaying, cleared in the clip's completion
 * callback, makes later calls return early.
 */
using System.Collections;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame.levelsummary {
	public abstract class LevelSummaryBase : MonoBehaviour {
		protected const string LEVEL_MASTERED_SOUND = "levelmastered";
		protected const string LEVEL_PASSED_SOUND = "levelpassed";
		protected const string LEVEL_FAILED_SOUND = "levelfailed";
		protected const string LEVEL_SUMMARY_SOUND_FOLDER = "sound/levelsummary";


		protected bool feedbackSoundIsPlaying;

		public abstract IEnumerator ShowSummaryRoutine(GameLevel currentLevel, LevelResultStats resultStats);

		/// <summary>
		/// Passes a null level, so the routine runs on the result stats alone.
		/// </summary>
		protected void TestShowSummary(LevelResultStats resultStats) {
			StartCoroutine(ShowSummaryRoutine(null, resultStats));
		}
		protected virtual void PlayGenericFeedback(LevelResultStats resultStats, int stars, int maxStars, float delay = 0) {
			if (feedbackSoundIsPlaying)
				return;

			BaseSoundEngine engine = null;
			BaseTrialGame trialGame = GameModule.FindModule<BaseTrialGame>();
			if (trialGame != null) {
				engine = trialGame.trialSoundEngine;
			}
			else {
				engine = SoundEngine.Instance;
			}

			RandomSound feedbackSound = null;
			// Mastered needs a pass plus stars at or above maxStars: 3 of 3 plays mastered, 2 of 3
			// plays passed.
			if (resultStats.levelPassed && stars >= maxStars) {
				feedbackSound = ResourceList.Instance.GetRandomSound(LEVEL_SUMMARY_SOUND_FOLDER, LEVEL_MASTERED_SOUND);
			}
			else if (resultStats.levelPassed) {
				feedbackSound = ResourceList.Instance.GetRandomSound(LEVEL_SUMMARY_SOUND_FOLDER, LEVEL_PASSED_SOUND);
			}
			else {
				feedbackSound = ResourceList.Instance.GetRandomSound(LEVEL_SUMMARY_SOUND_FOLDER, LEVEL_FAILED_SOUND);
			}

			if (feedbackSound != null && engine != null) {
				engine.LoadAndQueueSound(feedbackSound, (s) => { feedbackSoundIsPlaying = false; }, null, delay, 2);
				feedbackSoundIsPlaying = true;
			}
		}
	}
}
