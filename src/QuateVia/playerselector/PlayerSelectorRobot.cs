/*
 * Drives the player-selection screen automatically. One second after being enabled, it waits for
 * PlayerSelector to finish loading. It then either scrolls to and selects the visible player whose
 * name equals the static selectPlayerName, or, if none matches, prunes old robot profiles and
 * presses the new-player button. robotRoutine tracks the running coroutine so OnEnable restarts it
 * and OnDisable stops it, and RunRobot clears it when it completes.
 */
using QuateVia.avatar;
using QuateVia.player;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace QuateVia.playerselector {

	
	public class PlayerSelectorRobot : Robot {

		public static string selectPlayerName;

		Coroutine robotRoutine;

		[SerializeField] PlayerSelector module;
		[SerializeField] NewPlayerButton newPlayerButton;

		/// <summary>
		/// Falls back to scene lookups when the references were not assigned in the inspector.
		/// </summary>
		public override void Awake() {
			base.Awake();
			if(module == null)
				module = GameModule.FindModule<PlayerSelector>();
			if(newPlayerButton == null)
				newPlayerButton = FindObjectOfType<NewPlayerButton>();
		}

		IEnumerator RunRobot(float delay = 0f) {

			if(delay > 0f)
				yield return new WaitForSeconds(delay);

			// Polls the static loading status once per frame, so nothing below runs against a
			// partially loaded list.
			while(PlayerSelector.loadingStatus != LoadingStatus.Loaded)
				yield return null;

			// See if any player matches selectPlayerName
			int playerIndex = -1;
			SelectablePlayer selectedPlayer = null;
			if(!string.IsNullOrEmpty(selectPlayerName)) {
				for(int i = 0; i < module.visibleSelectablePlayers.Count; i++) {
					var currPlayer = module.visibleSelectablePlayers[i];
					if(currPlayer.PlayerData.playerName == selectPlayerName) {
						playerIndex = i;
						selectedPlayer = currPlayer;
						break;
					}
				}
			}

			if(playerIndex < 0) {
				// Delete extra old test players
				if(module.visibleSelectablePlayers.Count > 50) {
					// Example: 60 profiles delete 10, while 52 profiles still delete 5 because of
					// the floor.
					int deleteCount = Math.Max(module.visibleSelectablePlayers.Count - 50, 5); // Always delete at least 5, to keep future runs from being slow
					Debug.LogWarning("Too many profiles created! Deleting old ones (" + deleteCount + ")");
					DeleteOldRobotProfiles(deleteCount);
				}

				newPlayerButton.OnClick();
			}
			else {
				// Selection waits until the scroll has stopped, plus one extra 0.1 s, so the
				// chosen entry is in place when PlayerSelected runs.
				module.autoScroll.ScrollToTarget(playerIndex);

				// Wait for the elastic to settle
				var wait = new WaitForSeconds(0.1f);
				while(!module.autoScroll.Stopped)
					yield return wait;
				yield return wait;

				module.PlayerSelected(selectedPlayer, false);
			}

			robotRoutine = null;
		}

		void DeleteOldRobotProfiles(int deleteCount) {
			var robotProfiles = new Dictionary<long, SelectablePlayer>();
			foreach(var player in module.visibleSelectablePlayers) {
				// The three alternatives, tried in order, accept names whose month and day are not
				// zero-padded: a month of 11 or 12 followed by a day, a one-digit month, or a
				// two-digit month and day.
				Regex robotPattern = new Regex(@"Robot_(?<year>\d{4})(?:(?:(?<month>1[12])(?<day>\d{1,2}))|(?:(?<month>\d)(?<day>\d{1,2}))|(?:(?<month>\d{2})(?<day>\d{2})))_(?<time>\d+)", RegexOptions.IgnoreCase);
				Match robotPatternMatch = robotPattern.Match(player.name);
				if(robotPatternMatch.Success) {
					long robotProfileDateTime;
					try {
						long yearPart = long.Parse(robotPatternMatch.Groups["year"].Value);
						long monthPart = long.Parse(robotPatternMatch.Groups["month"].Value);
						long dayPart = long.Parse(robotPatternMatch.Groups["day"].Value);
						long timePart = long.Parse(robotPatternMatch.Groups["time"].Value);
						// Packs the parts into one sortable number laid out as year, two-digit
						// month, two-digit day, then time in the low six digits. Ascending order
						// is therefore oldest first while time fits in six digits.
						robotProfileDateTime = yearPart * 100 * 100 * 1000000 + monthPart * 100 * 1000000 + dayPart * 1000000 + timePart;
					}
					catch(Exception ex) {
						Debug.LogError(string.Format("Failed to parse robot name: {0} - {1}", robotPatternMatch.Groups[0], ex));
						string debugString = "Groups:";
						for(int i = 0; i < robotPatternMatch.Groups.Count; i++)
							debugString += "\n- " + i + " - " + robotPatternMatch.Groups[i].Value;
						Debug.Log(debugString);
						continue;
					}
					// Two names that pack to the same value make Dictionary.Add throw.
					robotProfiles.Add(robotProfileDateTime, player);
				}
			}
			Debug.Log("Found " + robotProfiles.Count + " robot players for deleting.");
			var timesSorted = robotProfiles.Keys.OrderBy(x => x).ToList(); // Find lowest times (oldest), which should be the earliest
			// Deletes at most deleteCount profiles, and fewer if fewer robot names were found.
			for(int i=0; i < Mathf.Min(deleteCount, timesSorted.Count); i++) {
				var currPlayer = robotProfiles[timesSorted[i]];
				PlayerHandler.DeletePlayer(currPlayer.PlayerData);
			}
		}

		void OnDisable() {
			if(robotRoutine != null)
				StopCoroutine(robotRoutine);
			robotRoutine = null;
		}

		void OnEnable() {
			if(robotRoutine != null)
				StopCoroutine(robotRoutine);
			robotRoutine = StartCoroutine(RunRobot(1f));
		}
	}
}
