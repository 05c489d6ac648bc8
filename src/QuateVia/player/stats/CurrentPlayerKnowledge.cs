/*
 * When player data processing ends, gathers the lowercase and uppercase letter performance
 * collected by the base processor into one PlayerKnowledge object and hands it to the player.
 */
using System.Collections.Generic;
using QuateVia.player.alerts;

namespace QuateVia.player.stats {
	public class CurrentPlayerKnowledge : LetterMistakeAlertProcessor {

		public CurrentPlayerKnowledge(string[] letters) : base(letters) { }

		public override void OnPlayerDataProcessEnd(Player player) {
			PlayerKnowledge playerKnowledge = new PlayerKnowledge();
			playerKnowledge.FeedPerformance(this.letterPerfLowerCase, this.letterPerfUpperCase);
			player.SetCurrentPlayerKnowledge(playerKnowledge);
		}

		public class PlayerKnowledge {

			Dictionary<string, global::LearnedLettersScreen.LetterPerformance> letterPerf;

			public PlayerKnowledge() {
			}

			/// <summary>
			/// Merges both case tables into a fresh dictionary; letterPerf stays unset until this
			/// runs, so GetPerformance depends on it.
			/// </summary>
			internal void FeedPerformance(Dictionary<string, global::LearnedLettersScreen.LetterPerformance> letterPerfLowerCase, Dictionary<string, global::LearnedLettersScreen.LetterPerformance> letterPerfUpperCase) {
				this.letterPerf = new Dictionary<string, global::LearnedLettersScreen.LetterPerformance>();
				this.letterPerf.AddRange(letterPerfLowerCase);
				this.letterPerf.AddRange(letterPerfUpperCase);
			}

			internal global::LearnedLettersScreen.LetterPerformance GetPerformance(string letter) {
				global::LearnedLettersScreen.LetterPerformance letterPerformance;
				// A letter missing from the merged table yields a new default LetterPerformance
				// rather than null.
				if (this.letterPerf.TryGetValue(letter, out letterPerformance)) {
					return letterPerformance;
				} else {
					// default to nothing
					return new global::LearnedLettersScreen.LetterPerformance();
				}
			}

		}

	}
}
