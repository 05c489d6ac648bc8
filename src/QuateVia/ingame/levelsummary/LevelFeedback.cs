/*
 * Describes one candidate end-of-level message: an id, a sort importance, a repeat interval, and
 * text fragments with matching voice sounds. AddGenericGood appends a random praise phrase and
 * pairs it with the praise sound of the same index.
 */
using System.Collections.Generic;
using QuateVia.sound;
using UnityEngine;
using Localization;

namespace QuateVia.ingame.levelsummary {

	public class LevelFeedback {
		public enum LevelFeedbackID {
			LearnedLetter,
			LevelDone,
			NoRush,
			PracticeMakesPerfect,
			BetterThanLastTime,
			GoodSpeed,
			MoreSpeed,
			ErrorInWord,
			ReverseReading,
			LetterMistake,
			Duration
		}

		public enum LevelFeedbackImportance {
			Trivial,
			Normal,
			Critical
		}

		public LevelFeedbackID id;
		/// <summary>
		/// Number of most recently shown entries that must not contain this id before it can be
		/// selected again.
		/// </summary>
		internal int showInterval;
		public List<RandomSound> sounds = new List<RandomSound>();
		public List<string> texts = new List<string>();

		public LevelFeedbackImportance importance = LevelFeedbackImportance.Normal;

		public LevelFeedback(LevelFeedbackID id, int showInterval) {
			this.id = id;
			this.showInterval = showInterval;
		}

		internal void AddText(string text, RandomSound sound) {
			texts.Add(text);
			sounds.Add(sound);
		}

		internal void AddGenericGood() {
			var praiseTexts = Language.Get("feedback_genericGoodExclamation").Split('/');
			var index = UnityEngine.Random.Range(0, praiseTexts.Length);
			AddText(praiseTexts[index], ResourceList.Instance.GetRandomSound("sound/levelsummaryfeedback", "praise" + index));
		}
	}
}
