/*
 * Serves one grouped item set per trial and builds item sounds whose difficulty moves through
 * three phases: whole words, syllables joined by pauses, then single characters joined by pauses.
 * SetupAdaptation restores the phase progress from the current player's saved settings,
 * TrialFinished advances it, and EndAdaptation writes it back. With skipAdaptation set, all three
 * steps are bypassed and PrepareSound loads each sound directly by its name. SetContent must run
 * before GetNextTrialInternal or GetTrialsLeft, since groupedSets is only assigned there.
 */
using System;
using System.Collections.Generic;

using QuateVia.ingame;
using QuateVia.ingame.soundassembly;
using QuateVia.player;
using QuateVia.sound;

using UnityEngine;

using Object = UnityEngine.Object;

namespace QuateVia.adaptation
{
	/// <summary>
	/// Sound Assembly Adaptation.
	/// </summary>
	public class SoundAssemblyAdaptation : AdaptationBase
	{
		public enum AdaptationParams
		{
			[Template(typeof(bool))]
			fixedOrder,
			[Template(typeof(int))]
			itemOccurs,
			[Template(typeof(bool))]
			skipAdaptation
		}

		public enum AdaptationPhase
		{
			WholeWords,
			Syllables,
			Phonemes
		}

		/// <summary>
		/// Syllable boundary marker inside sound names.
		/// </summary>
		private static readonly char[] SEPARATOR = new[] { '-' };

		private List<List<TrialItem>> groupedSets;

		/// <summary>
		/// One generator is shared by target selection and every shuffle in this class.
		/// </summary>
		private System.Random rand = new MersenneTwister();

		private TargetSelector targetSelector = new TargetSelector();

		private SoundAssemblyProgress progress = new SoundAssemblyProgress();

		/// <summary>
		/// Also used as the pause increment in both the syllable and phoneme phases.
		/// </summary>
		public const int SYLLABLE_MIN_PAUSE_MS = 100;
		public const int PHONEME_MIN_PAUSE_MS = 50;
		public const int MAX_PAUSE_MS = 1000;

		bool skipAdaptation;

		public SoundAssemblyAdaptation()
		{
		}

		public override Trial GetNextTrialInternal()
		{
			// Each trial consumes one set from the front, so the set count is the number of trials
			// left.
			if (groupedSets.Count <= 0)
			{
				return null;
			}
			Trial trial = new Trial();
			trial.ItemCase = GetItemCase();

			// Pick items for the trial
			List<TrialItem> items = groupedSets[0];
			groupedSets.RemoveAt(0);

			// Select target for the trial
			TrialItem target = targetSelector.GetTarget(items, rand);

			// Shuffle items order
			items.Shuffle(rand);
			for (int i = 0; i < items.Count; i++)
			{
				// Reference comparison, so only the selected instance is marked even if names
				// repeat.
				items[i].isTarget = items[i] == target;
			}

			trial.trialName = target.name;
			trial.AddItems(items);

			return trial;
		}

        internal AudioClip PrepareSound(string soundName)
        {
			if (this.skipAdaptation)
			{
				var rs = TrialItem.FindItemSound(soundName, levelSettings.trialSettings.soundFolder);
				return BaseSoundEngine.LoadClip(rs);
			}

			string lookupOrder = soundName;
			string wholeWord = soundName;
			// A name like "ab|a-b" splits into lookup "ab" and whole word "a-b". A '|' at index 0
			// is not treated as a delimiter.
			int delimiter = soundName.IndexOf('|');
			if (delimiter > 0)
			{
				lookupOrder = soundName.Substring(0, delimiter);
				wholeWord = soundName.Substring(delimiter + 1);
			}
			else
			{
				// remove hyphens (-) if they exist
				lookupOrder = soundName.Replace("-", string.Empty);
				wholeWord = soundName;
			}

			AudioClip clip = null;

			switch (progress.currentPhase)
			{
				case AdaptationPhase.WholeWords:
					RandomSound rs = TrialItem.FindItemSound(lookupOrder, levelSettings.trialSettings.soundFolder);
					clip = BaseSoundEngine.LoadClip(rs);
					break;

				case AdaptationPhase.Syllables:
					// "ta-lo" becomes ["ta", "lo"]; empty entries from doubled hyphens are
					// dropped.
					clip = LoadClips(wholeWord.Split(SEPARATOR, System.StringSplitOptions.RemoveEmptyEntries), progress.pauseMilliseconds);
					break;

				case AdaptationPhase.Phonemes:
					// Every character becomes its own sound, so "ta-lo" plays t, a, l, o with
					// pauses between them.
					char[] chars = wholeWord.Replace("-", string.Empty).ToCharArray();
					string[] parts = new string[chars.Length];
					for (int i = 0; i < chars.Length; i++)
					{
						parts[i] = chars[i].ToString();
					}
					clip = LoadClips(parts, progress.pauseMilliseconds);
					break;
			}

			return clip;
		}

		public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
		{
			if (this.skipAdaptation)
			{
				return;
			}
			// A wrong answer breaks the streak; results that are neither Wrong nor CorrectOnFirst
			// leave all counters unchanged.
			if (trialResult == TrialResult.Wrong)
			{
				// No advance to next phase.
				progress.correctAnswersInRow = 0;
			}
			else if (trialResult == TrialResult.CorrectOnFirst)
			{
				progress.correctAnswersInRow++;
				progress.correctAnswersInPhase++;

				bool goNext = false;
				int correctAnswers = progress.correctAnswersInRow;
				var phase = progress.currentPhase;

				// Outside the whole-word phase, every 3 correct answers in a row add 100 ms, up to
				// 1000, and restart the streak. The phoneme phase goes 50, 150, and so on to 950,
				// then caps at 1000.
				if (progress.pauseMilliseconds < MAX_PAUSE_MS)
				{
					if (phase != AdaptationPhase.WholeWords && correctAnswers >= 3)
					{
						progress.pauseMilliseconds = Mathf.Min(MAX_PAUSE_MS, progress.pauseMilliseconds + SYLLABLE_MIN_PAUSE_MS);
						progress.correctAnswersInRow = 0;
					}
				}

				// Check for advance to next phase
				if (phase == AdaptationPhase.WholeWords && correctAnswers >= 5)
				{
					goNext = true;
				}
				else if (phase == AdaptationPhase.Syllables && progress.pauseMilliseconds >= MAX_PAUSE_MS && correctAnswers >= 5)
				{
					goNext = true;
				}

				if (goNext)
				{
					AdaptationPhase prev = progress.currentPhase;
					switch (progress.currentPhase)
					{
						case AdaptationPhase.WholeWords:
							progress.currentPhase = AdaptationPhase.Syllables;
							progress.pauseMilliseconds = SYLLABLE_MIN_PAUSE_MS;
							break;
						case AdaptationPhase.Syllables:
							progress.currentPhase = AdaptationPhase.Phonemes;
							progress.pauseMilliseconds = PHONEME_MIN_PAUSE_MS;
							break;
					}
					Debug.Log("<color=lime>Advance phase from " + prev + " to " + progress.currentPhase);

					progress.correctAnswersInPhase = 0;
					progress.correctAnswersInRow = 0;
				}
			}

			progress.PrintState();
		}

		public override int GetTrialsLeft(bool includePracticeTrials = true)
		{
			return this.groupedSets.Count;
		}

		public override void SetupAdaptation()
		{
			this.skipAdaptation = level.adaptationSettings.GetAdaptationParam(AdaptationParams.skipAdaptation, false);
			if (skipAdaptation)
			{
				return;
			}
			byte[] phaseState = null;
			// The stored value is null when nothing has been saved, and deserializing null keeps
			// the default progress.
			phaseState = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.SoundAssemblyProgress, phaseState);
			progress.DeserializeFromBytes(phaseState);

			progress.PrintState();
		}

		public override void EndAdaptation(QuateVia.Protobuf.Logging.ProtoMiniLog log, LevelResult result)
		{
			if (this.skipAdaptation)
			{
				return;
			}
			progress.PrintState();
			// Stores the serialized progress with DoesNotTriggerSaveToServer, so this write alone
			// does not trigger a server save.
			PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.SoundAssemblyProgress, progress.SerializeToBytes(), DataChangeImportance.DoesNotTriggerSaveToServer);
		}

		public override void SetContent(IList<string> content)
		{
			groupedSets = ParseGroupedSets(content);
			int occurs = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.itemOccurs, 1);
			if (occurs > 1)
			{
				// Repetitions reuse the same inner lists, so one set object can appear several
				// times and is reshuffled in place each time it is served; 4 sets with itemOccurs
				// 3 give 12 entries.
				var clone = new List<List<TrialItem>>(groupedSets);
				for (int i = 1; i < occurs; i++)
				{
					groupedSets.AddRange(clone);
				}
			}
			bool fixedOrder = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder, false);
			if (!fixedOrder)
			{
				groupedSets.Shuffle(rand);
			}

			foreach (var groupedSet in groupedSets)
            {
				foreach (var item in groupedSet)
                {
					// Clears rich text on every item, including items shared between repeated
					// sets.
					item.RichText = null;
                }
            }
		}

		private AudioClip LoadClips(string[] soundParts, int pauseInMilliseconds)
		{
			var clips = new AudioClip[soundParts.Length];
			for (int i = 0; i < soundParts.Length; i++)
			{
				RandomSound rs = TrialItem.FindItemSound(soundParts[i], levelSettings.trialSettings.soundFolder);
				clips[i] = BaseSoundEngine.LoadClip(rs);
				if (clips[i] != null)
				{
					clips[i].name = soundParts[i];
				}
			}
			// The pause is passed in seconds; each loaded clip is renamed to its part string
			// first.
			return AssembleAudioClip.AssembleAudioClipFromParts(clips, pauseInMilliseconds / 1000f);
		}
	}
}
