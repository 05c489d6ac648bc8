/*
 * Chooses the targets for adaptive learning trials in one content dimension, based on the player's
 * recent results and per-item knowledge. Content text is parsed into ContentData groups, which are
 * cached in a static dictionary by content name so that instances with the same name share one
 * list. GetNextTrial turns the recent correct percentage into a choice of content, then a target
 * instance, then distractors from the DistractorGenerator, and it records which content was used.
 * TrialFinished must follow each trial: it appends a score to the rolling window that the next
 * GetNextTrial reads, and it reports that content to the distractor generator. Whether an item is
 * known is decided by comparing PlayerKnowledge values with the static ItemKnowledgeLimit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using QuateVia.adaptation.dimension;
using QuateVia;
using QuateVia.ingame;
using QuateVia.sound;
using QuateVia.player;
using UnityEngine;
using System.Linq;

namespace QuateVia.adaptation.generaldimension {

	/*
	 * This is a new version of the adaptation system
	 */

	public class GeneralDimension {

		/// <summary>
		/// Size of the rolling answer window; both percentage methods drop the oldest entries until
		/// at most this many remain.
		/// </summary>
		private const int correctPercentageTrialsCount = 10;
		public const float DEFAULT_ITEM_KNOWLEDGE_LIMIT = 3;

		static float _itemKnowledgeLimit = DEFAULT_ITEM_KNOWLEDGE_LIMIT;

		/// <summary>
		/// The setter falls back to the default for zero or negative input, so the threshold stays
		/// positive; for example, setting 0 or -2 yields 3.
		/// </summary>
		public static float ItemKnowledgeLimit {
			get => _itemKnowledgeLimit;
			set {
				if (value <= 0) _itemKnowledgeLimit = DEFAULT_ITEM_KNOWLEDGE_LIMIT;
				else _itemKnowledgeLimit = value;
			}
		}

		/// <summary>
		/// Only KnowsCharacter reads this, to decide which letters of an item the player must
		/// already know; when it is null, no letter is required.
		/// </summary>
		private Contents letterContents; 

        private readonly RequirementType requirementType;
		private readonly ContentType contentType;
		private readonly DistractorGenerator distractorGenerator;
		/// <summary>
		/// Upper bound on how many unlearned contents are gathered as candidates in getContentNew
		/// and getLetterContent.
		/// </summary>
		private readonly int targetsForHard;
		private readonly TargetSelector targetSelector;

		/// <summary>
		/// Set only by GetNextTrial and read by TrialFinished, so a trial must be produced before
		/// its result is recorded.
		/// </summary>
		private ContentData previousContent;

		/// <summary>
		/// When true, getContentNew and getContentOld never switch to easy, known-content mode;
		/// getLetterContent does not read it.
		/// </summary>
		private readonly bool onlyHard;

		public readonly string dimensionName;

		/// <summary>
		/// If the recent correct percentage falls below this, the selection methods switch to
		/// content the player already knows.
		/// </summary>
		protected float targetCorrectPercentageContents = 0.75f;
		/// <summary>
		/// Fraction of a content's instances that must be known for it to count as learned, e.g. 3
		/// of 4 instances gives 0.75.
		/// </summary>
		protected float easyContentKnownPercentage = 0.75f;
        
		/// <summary>
		/// Static, so every dimension built with the same content name reuses one parsed list
		/// instead of parsing again.
		/// </summary>
		internal static Dictionary<string, List<ContentData>> difficultyAdjustedContents = new Dictionary<string, List<ContentData>> ();
		public static float target_correct_percentage_items = 0.75f;

		/// <summary>
		/// When a content name was given, this is the same list object that is stored in the shared
		/// cache.
		/// </summary>
		internal List<ContentData> difficultyAdjustedContent;

		/// <summary>
		/// One score per finished trial, between 0 and 1, oldest first; zero marks a trial that was
		/// not correct on the first try.
		/// </summary>
		private readonly LinkedList<float> previousTrialAnswers = new LinkedList<float>();
		private readonly System.Random rand = new MersenneTwister();

		/// <summary>
		/// This constructor does not fill difficultyAdjustedContent, so it must be assigned before
		/// trials or state are requested.
		/// </summary>
		public GeneralDimension(ContentType type, string dimensionName, RequirementType requirementType, Contents letterContents,
			DistractorGenerator distractorGenerator, int numTargetsForHard, bool onlyHard, TargetSelector targetSelector) {
			this.contentType = type;
			this.dimensionName = dimensionName;
			this.requirementType = requirementType;
			this.distractorGenerator = distractorGenerator;
			this.targetsForHard = numTargetsForHard;
			this.onlyHard = onlyHard;
			this.targetSelector = targetSelector;
			this.letterContents = letterContents;
		}

		public GeneralDimension(ContentType type, string contentData, string contentName, string dimensionName, RequirementType requirementType, Contents letterContents,
			DistractorGenerator distractorGenerator, int howManyTargetsForHard, bool onlyHard, TargetSelector targetSelector)
			: this (type, dimensionName, requirementType, letterContents, distractorGenerator,
				howManyTargetsForHard, onlyHard, targetSelector) {
			// Null or empty content text is rejected before parsing.
			if (string.IsNullOrEmpty (contentData))
				throw new ArgumentException ("Invalid dimension contents");

			ReadContents (contentData, contentName);
		}

		/// <summary>
		/// Each non-blank line that does not start with # becomes one content, e.g. "a b c | x y"
		/// gives instances a, b, c and distractors x, y, and is named after the content type plus a
		/// running number.
		/// </summary>
		private void ReadContents (string contentData, string contentName) {
			using (StringReader sr = new StringReader (contentData)) {
				if (contentName != null && difficultyAdjustedContents.ContainsKey (contentName))
					difficultyAdjustedContent = difficultyAdjustedContents [contentName];
				else
					difficultyAdjustedContent = new List<ContentData> ();
					
				// A non-empty cached list is reused as is, which skips both parsing and the debug
				// sound check.
				if (difficultyAdjustedContent.Count > 0)
					return;

				string line = null;
				// Incremented only for accepted lines, so names stay consecutive even when blank
				// or comment lines appear between them.
				int index = 1;
				while ((line = sr.ReadLine ()) != null) {
					line = line.Trim ();
					if (line.Length > 0 && !line.StartsWith ("#")) {
						ContentData data = new ContentData ();
						data.content = contentType.ToString () + "_" + (index);

						if (line.Contains ("|")) {
							// Only the segments before and after the first '|' are used; any later
							// segments are dropped.
							string[] sep = line.Split ('|');
							line = sep [0];
							string distractors = sep [1];

							// distractors
							// go through all spaces
							distractors = Regex.Replace (distractors, "\\s+", " ").Trim ();
							string[] vals = distractors.Split (' ');
							data.distractors = new List<string> (vals.Length);

							foreach (string distractor in vals) {
								data.distractors.Add(distractor);
							}
						}
						// Collapsing whitespace first keeps the split from producing empty tokens
						// between repeated spaces.
						line = Regex.Replace (line, "\\s+", " ").Trim ();
						string[] contentVals = line.Split(' ');

						// go through all spaces
						index++;
						for (int i = 0; i < contentVals.Length; i++) {
							data.instances.Add (contentVals [i]);
						}
                        
						difficultyAdjustedContent.Add (data);
					}
				}
			}
			// The sound check runs only in debug builds.
			if (Game.IsDebugBuild) {
				CheckForMissingSounds(difficultyAdjustedContent);
			}
            

			// Without a content name the list is not cached, so each new instance parses its text
			// again.
			if (contentName != null)
				difficultyAdjustedContents [contentName] = difficultyAdjustedContent;
		}

		/// <summary>
		/// Logs every instance that has no sound; a content with no instances is checked under its
		/// own name. When something is missing, it also logs a line made of the content name
		/// followed by the instances that do have sounds.
		/// </summary>
		internal static void CheckForMissingSounds(List<ContentData> difficultyAdjustedContent) {
			foreach (ContentData data in difficultyAdjustedContent) {
				List<string> knownInstances = new List<string>(); //List if problem is present
				bool containsErrors = false;
				if (data.instances.Count > 0) {
					for (int i = 0; i < data.instances.Count; i++) {
						string instance = data.instances [i];
						RandomSound sound = TrialItem.FindItemSound (instance);
						if (sound == null) {
							UnityEngine.Debug.Log (instance + " is missing sound.");
							containsErrors = true;
						} else {
							knownInstances.Add (instance);
						}
					}
				} else {
					RandomSound sound = TrialItem.FindItemSound (data.content);
					if (sound == null) {
						UnityEngine.Debug.Log (data.content + " is missing sound.");
					}
				}

				if (containsErrors) {
					StringBuilder sb = new StringBuilder ();
					sb.Append ("Here's a replacement for you:");
					sb.Append (data.content);
					for(int i = 0; i < knownInstances.Count; i++) {
						sb.Append (" ");
						sb.Append (knownInstances [i]);
					}
					UnityEngine.Debug.Log (sb);
				}
			}
		}

		/// <summary>
		/// Returns null when no content or no usable target is found. Otherwise it counts the
		/// target as shown once, builds a trial with the target first, and then adds the
		/// distractors.
		/// </summary>
		public Trial GetNextTrial() {
			ContentData targetContent = null;
			string target = null;

			float percentage = GetCorrectPercentage ();

			targetContent = getContent (percentage);
			if (targetContent == null)
				return null;

			target = getTarget (targetContent, percentage);
            
			if (target == null)
				return null;
            
			// The shown count goes up as soon as the target is picked, even though the trial has
			// not been answered yet.
			PlayerKnowledge.IncreaseShownCount (target, 1);
            
			Trial trial = new Trial ();
            
			TrialItem itemToFind = new TrialItem(target, target, string.Empty);
			itemToFind.isTarget = true;

			trial.AddItem (itemToFind);
            
			trial.AddItems(distractorGenerator.GetDistractors(difficultyAdjustedContent, itemToFind, targetContent, percentage));

			// Kept so that TrialFinished can tell the distractor generator which content this
			// trial came from.
			previousContent = targetContent;

			return trial;
		}

		/// <summary>
		/// Returns a target from the targetcontent, using the specified percentage to find a target that matches what's required
		/// </summary>
		/// <param name="targetContent">Contains the possible targets to select</param>
		/// <param name="percentage">The correct percentage</param>
		/// <returns>Null if no target could be chosen</returns>
		private string getTarget(ContentData targetContent, float percentage) {
			if (targetContent == null)
				return null;
            
			// A content with no instances is its own single target.
			if (targetContent.instances.Count == 0)
				return targetContent.content;
            
			List<string> totalTargets = new List<string> ();
			List<string> rightDountShown = new List<string> ();
            
			// True when recent performance is below the target. The match below then keeps
			// instances the player already knows, and otherwise keeps unknown ones; e.g. 0.6
			// against 0.75 selects known instances.
			bool targetUnknown = percentage < target_correct_percentage_items;

			for (int i = 0; i < targetContent.instances.Count; i++) {
                
				string instance = targetContent.instances [i];

				// if instance needs chars, make sure player knows
				if (requirementType == RequirementType.knowsCharacters
					&& PlayerHandler.CurrentPlayer.progress.GetDimensionOn(ContentType.Letters) 
					&& !KnowsCharacter(instance))
					continue;

				if (targetUnknown == isKnown(instance))
					rightDountShown.Add(instance);

				totalTargets.Add(instance);
			}
            
			// Every instance was filtered out, so GetNextTrial will return null.
			if (totalTargets.Count <= 0)
				return null;
            
			// If no instance matches the wanted knowledge state, any eligible instance may be
			// chosen.
			if (rightDountShown.Count <= 0)
				rightDountShown = totalTargets;
            
			return this.targetSelector.GetTarget<string>(rightDountShown, rand);
		}

		/// <summary>
		/// Selects the content for the next trial based on the recent correct percentage of the player.
		/// </summary>
		/// <param name="recentCorrectPercentage">Percentage of recent correct answers</param>
		/// <returns>Null if no item found that matches requirements</returns>
		private ContentData getContent(float recentCorrectPercentage) {
			if (contentType == ContentType.Letters)
				return getLetterContent(recentCorrectPercentage);
			else
				return getContentNew(recentCorrectPercentage);
		}

		/// <summary>
		/// Easy mode gathers every content that counts as learned, and normal mode gathers every
		/// askable content that is not learned. With no candidates, it returns the most known or
		/// the least known content, taking the first one on ties.
		/// </summary>
		private ContentData getContentOld(float recentCorrectPercentage) {
		    bool isRecentlyIncorrect = (recentCorrectPercentage < targetCorrectPercentageContents && !onlyHard);

		    List<int> matchingIndices = new List<int>();

		    float mostKnown = float.MinValue;
		    ContentData mostKnownContent = null;
		    float leastKnown = float.MaxValue;
		    ContentData leastKnownContent = null;
		
		    // find the knowledge
            
		    for (int i = 0; i < difficultyAdjustedContent.Count; i++) {
			    ContentData data = difficultyAdjustedContent [i];
			    float percentageKnown = getContentPercentageKnown (data);
			    bool contentIsKnown = percentageKnown >= easyContentKnownPercentage;

			    if (percentageKnown > mostKnown) {
				    mostKnown = percentageKnown;
				    mostKnownContent = data;
			    }

			    if (percentageKnown < leastKnown) {
				    leastKnown = percentageKnown;
				    leastKnownContent = data;
			    }

			    if (isRecentlyIncorrect && contentIsKnown)
				    matchingIndices.Add(i);
			    else if (!isRecentlyIncorrect && !contentIsKnown && CanAsk(data))
				    matchingIndices.Add(i);
		    }
		
		    if (matchingIndices.Count <= 0) {
			    if (isRecentlyIncorrect)
				    return mostKnownContent;
			    else
				    return leastKnownContent;
		    }

		    int target = targetSelector.GetTarget<int>(matchingIndices, rand);
		    return difficultyAdjustedContent[target];
 	    }

		/// <summary>
		/// Scans contents in list order. Easy mode gathers all learned contents. Normal mode
		/// gathers the first targetsForHard askable unlearned contents and remembers the highest
		/// learned index; e.g. with a cap of 3 and contents 0 and 1 learned, the candidates are 2,
		/// 3 and 4.
		/// </summary>
		private ContentData getContentNew(float recentCorrectPercentage) {
			var isRecentlyIncorrect = (recentCorrectPercentage < targetCorrectPercentageContents && !onlyHard);
			var matchingIndices = new List<int>();
			var allUnlearnedContentAvailable = false;
			// to add a content (block) that is learned when all available contents are learned
			var latestLearnedContentIndex = 0;
			var latestAllowedDimensionIndex = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(contentType);

			for (int i = 0; i < difficultyAdjustedContent.Count; i++) {
				// A negative limit means no cap; a limit of N restricts the choice to the first N
				// contents.
				if (latestAllowedDimensionIndex >= 0 && i >= latestAllowedDimensionIndex) break;

				ContentData data = difficultyAdjustedContent[i];
				float percentageKnown = getContentPercentageKnown(data);
				// content is considered learned when known is higher 75%
				bool contentIsKnown = percentageKnown >= easyContentKnownPercentage;

				if (isRecentlyIncorrect) {
					// if content is learned, it is added to the list 
					if (contentIsKnown) matchingIndices.Add(i);
				}
				// user next question
				else {
					// content is added as next question based on dimesion names order
					if (!CanAsk(data))
						allUnlearnedContentAvailable = true;
					else if (contentIsKnown) {
						if (i > latestLearnedContentIndex)
							latestLearnedContentIndex = i;
					}
					// if content is not known
					else {
						// it is added if the count is less than targetsForHard
						matchingIndices.Add(i);
						// Stopping early keeps the choice among the earliest unlearned contents in
						// list order.
						if (matchingIndices.Count >= targetsForHard) break;
					}
				}
			}

			// Fallbacks: easy mode takes the first content. If some content could not be asked, it
			// takes the highest learned index, which is 0 if nothing was learned. Otherwise it
			// picks a random content.
			if (matchingIndices.Count <= 0) {
				if (isRecentlyIncorrect) return difficultyAdjustedContent[0];
				else if (allUnlearnedContentAvailable) return difficultyAdjustedContent[latestLearnedContentIndex];
				else return difficultyAdjustedContent[rand.Next(difficultyAdjustedContent.Count)];
			}

			int target = targetSelector.GetTarget(matchingIndices, rand);
			return difficultyAdjustedContent[target];
		}

		/// <summary>
		/// For letters, a content counts as known only when every instance is known. The rule for
		/// recent performance does not look at onlyHard, so easy mode can occur here even for
		/// dimensions that are only hard.
		/// </summary>
		private ContentData getLetterContent(float percentage) {
			var isRecentlyIncorrect = percentage < targetCorrectPercentageContents;
			var matchingContent = new List<ContentData>();
			var matchingIndices = new List<int> ();

			var latestAllowedDimensionIndex = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(contentType);

			//--find the latest known
			for (int i = 0; i < difficultyAdjustedContent.Count; i++) {
				if (latestAllowedDimensionIndex >= 0 && i >= latestAllowedDimensionIndex) break;

				ContentData contentData = difficultyAdjustedContent[i];

				if (isRecentlyIncorrect) {
					if (IsKnown(contentData)) {
						matchingContent.Add(contentData);
						matchingIndices.Add(i);
					}
				} else {
					if (!IsKnown(contentData)) {
						matchingContent.Add(contentData);
						matchingIndices.Add(i);
						if (matchingContent.Count >= targetsForHard) break;//number of characters we select between
					}
				}
			}
			if (matchingContent.Count <= 0) {
				if (isRecentlyIncorrect)
					return difficultyAdjustedContent [0];
				return difficultyAdjustedContent [rand.Next (difficultyAdjustedContent.Count)];
			}

			int target = 0;

			// The least-shown known content, taking the first one on ties, gets two extra entries;
			// e.g. candidates 0, 2 and 5 with content 2 least shown become 0, 2, 5, 2, 2.
			if (isRecentlyIncorrect) {
				ContentData leastShownContent = matchingContent[0];
				int leastShown = getShownCount(leastShownContent);
				for (int i = 0; i < matchingContent.Count; i++) {
					int shown = getShownCount (matchingContent [i]);
					if (shown < leastShown) {
						leastShown = shown;
						leastShownContent = matchingContent [i];
					}
				}
				// increase target selection weight 
				for (int i = 0; i < 2; i++)
					matchingIndices.Add (difficultyAdjustedContent.IndexOf(leastShownContent));
				target = targetSelector.GetTarget (matchingIndices, rand);
			} else {
				//ok, also add the character left/right
				if (matchingContent.Count > 1)
				    matchingIndices.Add (matchingIndices [1]);

				//increase weights
				if (matchingContent.Count > 0) {
					matchingIndices.Add (matchingIndices[0]);
					matchingIndices.Add (matchingIndices[0]);
				}

				// Candidates a, b, c have become a, b, c, b, a, a, so the earliest unlearned
				// content has three entries and the next one has two.
				target = targetSelector.GetTarget (matchingIndices, rand);
			}
			return difficultyAdjustedContent[target];
		}

		/// <summary>
		/// Return correct percent of trials weighed by their certainty (if correct not on two trials in a row)
		/// </summary>
		/// <returns></returns>
		public float GetCorrectPercentageWeighed() {
			if (previousTrialAnswers.Count <= 0)
				return 0f;

			// Trimming here changes the shared window, not just this calculation.
			while (previousTrialAnswers.Count > correctPercentageTrialsCount) {
				previousTrialAnswers.RemoveFirst();
			}

			float sum = 0f;
			foreach (float f in previousTrialAnswers)
				sum += f;

			float percentage = sum / previousTrialAnswers.Count;

			// if we do not meet the full number of trials, start the percentages at 0.75 or above
			if (previousTrialAnswers.Count < correctPercentageTrialsCount) {
				float valueAdd = 0.75f + ((0.25f * previousTrialAnswers.Count) / correctPercentageTrialsCount);
				percentage *= valueAdd;
			}
            
			return percentage;
		}

		/// <summary>
		/// Gives the current percentage of correct answers
		/// 
		/// Partial credit for times when the player cannot get some hard character
		/// Level 3: 50%
		/// Level 4: 66%
		/// Level 5: 75%
		/// Level 6: 80%
		/// Level 7: 83%
		/// </summary>
		/// <returns></returns>
		public float GetCorrectPercentage() {
			// An empty window gives 0, which is below the 0.75 threshold, so a fresh or cleared
			// dimension starts in easy mode unless onlyHard is set.
			if (previousTrialAnswers.Count <= 0)
				return 0f;

			while (previousTrialAnswers.Count > correctPercentageTrialsCount)
				previousTrialAnswers.RemoveFirst();

			float sum = 0f;
			// Any positive score counts as a full correct answer, so the partial credit from
			// TrialFinished has no effect here.
			foreach (float f in previousTrialAnswers) {
				if (f > 0f)
					sum++;
			}

			float percentage = sum / previousTrialAnswers.Count;

			// not enough trials to determine percentage correctly
			if (previousTrialAnswers.Count < 5)
				percentage = Math.Min (percentage, 0.75f);

			return percentage;
		}
        
		/// <summary>
		/// Get number of times the given content has been shown
		/// </summary>
		/// <param name="contentData"></param>
		/// <returns></returns>
		private int getShownCount(ContentData contentData) {
			// Sums the shown counts of all instances; a content with no instances gives 0.
			int shown = 0;
			foreach (string s in contentData.instances)
				shown += PlayerKnowledge.GetShownCount(s);

			return shown;
		}

		public void TrialFinished(TrialResult trialResult, bool recordResult, int itemsCount, int repeatCount) {
			// A first-try success scores 0.5 + 0.5 × (itemsCount − 2) / (maxItems − 2). For
			// example, with 4 maximum distractors (5 items), 3 items score about 0.67 and 5 items
			// score 1.0. When there are at most 2 items, it scores 0.5.
			if (trialResult == TrialResult.CorrectOnFirst) {
                // need to consider wrong trial count
                // need to consider correct correct percentage in general
                // first answer to a target 1 or 2 targets only counts as half answer
                int maxDistractors = distractorGenerator.GetMaxDistractors () + 1;

                float halfPoint = 0.5f;
                float recordValue = halfPoint;

                if (maxDistractors > 2)
                    recordValue = halfPoint + (1f - halfPoint) * ((itemsCount-2f) / (maxDistractors-2f));
                previousTrialAnswers.AddLast(recordValue);
			} else {
                // Every other result is stored as 0.
                previousTrialAnswers.AddLast(0);
			}

			// Only the first attempt of a trial is reported to the distractor generator, and only
			// when recording is requested.
			if (recordResult && repeatCount == 0) {
				distractorGenerator.TrialFinished (this.previousContent.content, trialResult);
			}
		}

		public void PlayerSelectedSomething(string answer, float knowledgeChange)
		{
			PlayerKnowledge.ChangeKnowledge (answer, knowledgeChange);
		}
        
		/// <summary>
		/// Each letter in the item that belongs to the letter contents must be known. Non-letters
		/// and letters outside those contents are ignored, so an item with no such letters passes.
		/// </summary>
		protected bool KnowsCharacter(string item) {
			for (int i = 0; i < item.Length; i++) {
				if (!Char.IsLetter(item[i]))
					continue;
				string c = item[i].ToString();
				if ((letterContents != null) && (letterContents.ContainsItem(c))) {
					if (!isKnown(c))
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// knowsNothing always allows asking. knowsCharacters allows it when the letters dimension
		/// is off or when at least one instance has all its letters known. Any other requirement
		/// type returns false.
		/// </summary>
		protected bool CanAsk(ContentData contentData) {
			if (requirementType == RequirementType.knowsNothing) {
				return true;
			} else if (requirementType == RequirementType.knowsCharacters) {
				if (!PlayerHandler.CurrentPlayer.progress.GetDimensionOn(ContentType.Letters))
					return true;
				
				foreach (string i in contentData.instances) {
					if (KnowsCharacter(i))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Stricter than the easyContentKnownPercentage rule: every instance must be known. A
		/// content without instances is judged by its own knowledge value.
		/// </summary>
		public static bool IsKnown(ContentData data) {
			if (data.instances.Count <= 0) {
				return PlayerKnowledge.GetItemKnowledge(data.content) >= ItemKnowledgeLimit;
			} else {
				for (int i = 0; i < data.instances.Count; i++) {
					if (!isKnown(data.instances [i])) {
						return false;
					}
				}
				return true;
			}
		} 

		/// <summary>
		/// Known means a knowledge value at or above the limit; with the default limit, 3 counts as
		/// known and 2.9 does not.
		/// </summary>
		public static bool isKnown(string item) {
			return PlayerKnowledge.GetItemKnowledge (item) >= ItemKnowledgeLimit;
		}

		public int getKnownCount(ContentData data) {
			int matchingCount = 0;
			foreach (string s in data.instances) {
				if (isKnown(s)) {
					matchingCount++;
				}
			}
			return matchingCount;
		}

		/// <summary>
		/// Returns 0 and logs an error for a content with no instances. Otherwise it returns the
		/// known instances divided by the total instances.
		/// </summary>
		public float getContentPercentageKnown(ContentData data) {
			if (data.instances.Count <= 0) {
				Debug.LogError ("No instances for content " + data.content);
				return 0f;
			} else {
				int totalKnown = 0;
				for (int i = 0; i < data.instances.Count; i++) {
					string instance = data.instances [i];
					if (isKnown (instance)) {
						totalKnown++;
					}
				}
				return ((float)totalKnown) / data.instances.Count;
			}
		}

		/// <summary>
		/// Calculate the percentage that the content of this dimension has been learned
		/// </summary>
		/// <returns></returns>
		public float GetPercentageKnown() {
			// Weights by instance, so a content with many instances counts for more, and a content
			// without instances counts as one item. An empty content list gives 0/0, which is NaN
			// for float division.
			int total = 0;
			int totalknown = 0;
			foreach (ContentData data in difficultyAdjustedContent) {
				if (data.instances.Count <= 0) {
					if (IsKnown (data))
						totalknown++;
					total++;
				} else {
					totalknown += getKnownCount (data);
					total += data.instances.Count;
				}
			}
			return ((float)totalknown) / total;
		}

		/// <summary>
		/// After this, GetCorrectPercentage returns 0 until new trials are recorded.
		/// </summary>
		public void clearPreviousTrialKnowledge() {
			previousTrialAnswers.Clear();
		}
        
		public string GetName() {
			return dimensionName;
		}

		/// <summary>
		/// Builds real trials to preview up to three distinct targets in at most 50 tries. Each try
		/// raises shown counts and replaces previousContent, as a normal trial does.
		/// </summary>
		public string previewNextHardItem(int count) {
			List<string> targets = new List<string> ();
			for (int i = 0; i < 50 && targets.Count < 3; i++) {
				Trial t = GetNextTrial ();
				if (t == null)
					return null;
				
				string s = t.firstTarget.RichText;
				bool contains = false;
				foreach (string text in targets) {
					if (text.Equals (s)) {
						contains = true;
						break;
					}
				}
				if (!contains)
					targets.Add (s);
			}

			if (targets.Count == 0)
				return null;
			
			StringBuilder sb = new StringBuilder ();
			foreach (string s in targets) {
				if (sb.Length > 0)
					sb.Append (", ");
				sb.Append (s);
			}
			return sb.ToString ();
		}

		/// <summary>
		/// The output format is the percentage of known contents, the known content names, '|', the
		/// unknown content names, and then instance lists for dimensions that are not letters.
		/// </summary>
		public string PrintState() {
			StringBuilder sb = new StringBuilder();

			List<ContentData> knownItems = new List<ContentData>();
			List<ContentData> notKnownItems = new List<ContentData>();

			List<string> knownInstances = new List<string>();
			List<string> notKnownInstances = new List<string>();
			for (int i = 0; i < difficultyAdjustedContent.Count; i++) {
				ContentData data = difficultyAdjustedContent[i];
				if (IsKnown (data)) {
					knownItems.Add(data);
				} else {
					notKnownItems.Add (data);
				}
				if (getType () != ContentType.Letters && data.instances.Count > 0) {
					for (int j = 0; j < data.instances.Count; j++) {
						string instance = data.instances [j];
						if (isKnown (instance)) {
							knownInstances.Add (instance);
						} else {
							notKnownInstances.Add (instance);
						}
					}
				}
			}
			try {
				sb.Append ((int)(((float)knownItems.Count / (float)(knownItems.Count + notKnownItems.Count))*100d) + "% ");
			} catch (Exception) {
			}
			for (int i = 0; i < knownItems.Count; i++) {
				if (i >= 1)
					sb.Append (",");
				sb.Append (knownItems [i].content);
			}
			sb.Append ("|");
			for (int i = 0; i < notKnownItems.Count; i++) {
				if (i >= 1)
					sb.Append (",");
				sb.Append (notKnownItems [i].content);
			}

			if (getType () != ContentType.Letters) {
				sb.Append ("\nKnown items:");
				for (int i = 0; i < knownInstances.Count; i++) {
					sb.Append (knownInstances [i]);
					sb.Append (", ");
				}
				sb.Append ("\nUnknown items:");
				for (int i = 0; i < notKnownInstances.Count; i++) {
					sb.Append (notKnownInstances [i]);
					sb.Append (", ");
				}
			}

			return sb.ToString();
		}

		public ContentType getType() {
			return contentType;
		}

		/// <summary>
		/// Matches the item against content names and instances without regard to case.
		/// </summary>
		public bool ContainsItem(string item) {
			foreach (ContentData data in difficultyAdjustedContent) {
				if (data.content.EqualsIgnoreCase(item))
						return true;
				if (data.instances != null) {
					foreach (string s in data.instances) {
						if (item.EqualsIgnoreCase(s))
							return true;
					}
				}
			}
			return false;
		}

	    /// <summary>
	    /// Reads the shared cache by name; a name that was never parsed and stored makes the
	    /// dictionary indexer throw KeyNotFoundException.
	    /// </summary>
	    public static List<ContentData> getContent(string contentName) {
	        return difficultyAdjustedContents[contentName];
		}

		/// <summary>
		/// Returns the highest index whose content is fully known, or -1 if none is known; earlier
		/// contents do not need to be known.
		/// </summary>
		public int GetLatestKnownDimensionIndex() {
			var latestLearnedContentIndex = -1;

			for (int i = 0; i < difficultyAdjustedContent.Count; i++) {
				var data = difficultyAdjustedContent[i];
				if(IsKnown(data)) latestLearnedContentIndex = i;
			}

			return latestLearnedContentIndex;
		}
	}
}
