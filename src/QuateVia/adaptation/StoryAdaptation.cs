/*
 * Serves story trials from a queue of item groups, one group per trial, in the order the content
 * was parsed. SetContent replaces the queue, gives each image-less item a preset sound path built
 * from its group and position, and marks every other item as POSTVIEW. GetNextTrialInternal takes
 * the front group off the queue, so each group is served once.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;
using QuateVia.adaptation;

namespace QuateVia.adaptation {
	public class StoryAdaptation : AdaptationBase {

		private List<List<TrialItem>> groupedSets = new List<List<TrialItem>>();

		public StoryAdaptation() {
		}

		public override Trial GetNextTrialInternal() {
			if (groupedSets.Count == 0)
				return null;

			Trial trial = new Trial();
			IList<TrialItem> list = groupedSets[0];
			// Removing the front group makes the next call serve the following one; once the queue
			// is empty the method returns null.
			groupedSets.RemoveAt(0);
			trial.AddItems(list);
			return trial;
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true) {
			return 0;
		}

		public override void SetupAdaptation() {

		}

		public override IngameModule GetLevelModule() {
			return IngameModule.StoryGame;
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
		}

		public override void SetContent(IList<string> content) {
			groupedSets = ParseGroupedSets(content);
			int groupNumber = 0;
			foreach (IList<TrialItem> list in groupedSets) {
				int imgNumber = 0;
				foreach (TrialItem item in list) {
					if (item.Image == null) {//Is a sound
						// Group numbers start at 1 and item positions at 0, counting every item in
						// the group, so the third item of the second group gets "Lause2/2".
						string fileName = "Lause" + (groupNumber + 1) + "/" + imgNumber;

						item.presetSoundName = fileName;
						item.InitItemSound(true);
						if (!item.HasItemSound)
							Debug.LogError("Sound not found for " + item.name + " in path " + item.SoundFolder+"/"+fileName);
					} else {//Is an image or text
						item.itemType = ItemType.POSTVIEW;
					}
					imgNumber++;
				}
				groupNumber++;
			}
		}
	}
}
