/*
 * Builds and serves trials for one level from up to three content types, letters, syllables and
 * words, each held as a Contents object keyed by ContentType. SetupAdaptation reads the level's
 * adaptation parameters and the player's enabled dimensions. It then loads or reuses the Contents
 * objects and caches them per player in a static dictionary, so later levels pick up the same
 * objects. SetContent is an alternative that builds the contents from an inline list of lines.
 * GetNextTrialInternal picks a type by weighted random choice in GetSuitableContents, falls back
 * to lower types when none yields a trial, and keeps the trial so TrialFinished can schedule
 * repeats. PlayerSelectedAnswer and TrialFinished route results to the contents under
 * activeContentsType, so they must follow a trial returned by GetNextTrialInternal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using LetterSequence = QuateVia.adaptation.generaldimension.LetterContents;
using QuateVia.adaptation.dimension;
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;
using Protobuf = QuateVia.Protobuf;
using SerializeField = UnityEngine.SerializeField;

namespace QuateVia.adaptation.generaldimension{
/// <summary>
/// Dimension based adaptation that introduces a whole set of dimensions: letters, syllables and words.
/// </summary>
public class GeneralDimensionAdaptation : AdaptationBase, IDimensionAdaptation {

    #region Enum AdaptationParams
    /// <summary>
    /// Each member is a key looked up in the level's adaptation settings; the type in its Template
    /// attribute matches the type argument SetupAdaptation passes to GetAdaptationParam for it.
    /// </summary>
    public enum AdaptationParams {
        [Template(typeof(bool))]
        readOnly,
        [Template(typeof(ContentType))]
        onlyContentsType,
        [Template(typeof(string))]
        letterContentsFile,
        /// <summary>
        /// A positive value is passed to the distractor generators; in GeneralDistractorGenerator
        /// it replaces both the stored per-item count and the maximum.
        /// </summary>
        [Template(typeof(int))] // 0 == automatic
        forceDistractors,
        [Template(typeof(bool))]
        ignoreWeighedPerformance,
        // step repeating: if failing immediately, repeat this number of times
        [Template(typeof(int))]
        forceRepeatsAfterFailure,
        [Template(typeof(bool))]
        exactTrialCount,
        [Template(typeof(bool))]
        highlightOnLastTry,
    }
    #endregion

    /// <summary>
    /// Keyed by player ID and static, so it outlives this instance; SetupAdaptation stores the
    /// currentContents dictionary object itself here, and later reads hand back that same object.
    /// </summary>
    private static Dictionary<long, Dictionary<ContentType, Contents>> playerContents
        = new Dictionary<long, Dictionary<ContentType, Contents>>(); // dimension contents saved between levels

    /// <summary>
    /// Resource paths read through ResourceList.Instance.GetText; an empty or missing text switches
    /// the matching content type off.
    /// </summary>
    public const string DEFAULT_LETTER_CONTENTS_FILE = "levels/letter_contents";
    public const string DEFAULT_SYLLABLE_CONTENTS_FILE = "levels/syllable_contents";
    public const string DEFAULT_WORD_CONTENTS_FILE = "levels/word_contents";

    /// <summary>
    /// Counts down in TrialFinished; GetNextTrialInternal returns null once it reaches 0, and it is
    /// int.MaxValue when the level's trialCount is not positive.
    /// </summary>
    private int trialsLeft;
    /// <summary>
    /// Used as the repeated trial's tryCount, to zero the reliability of answers on repeats, and
    /// reset to 0 once no repeat is pending.
    /// </summary>
    private int repeatPreviousTrialCount = 0; // how many times previous trial has been repeated already
    /// <summary>
    /// Set by TrialFinished and consumed by the next GetNextTrialInternal call, which then serves a
    /// clone of previousTrial instead of a new trial.
    /// </summary>
    private bool repeatPreviousTrial;
    /// <summary>
    /// Kept unreturned; callers only get clones, so every repeat starts from this trial, and
    /// TrialFinished reads its item count.
    /// </summary>
    private Trial previousTrial;
    private int forceRepeatsAfterFailure;
    private bool highlightOnLastTry; // last try is highlighted if true

    /// <summary>
    /// The type of the last new trial after fallback; repeats leave it unchanged, so results of a
    /// repeat still go to the same contents.
    /// </summary>
    private ContentType activeContentsType;
	/// <summary>
	/// Undefined means the type is picked by the weights in GetSuitableContents; any other value
	/// forces that type.
	/// </summary>
	private ContentType onlyContentsType;

    private bool exactTrialCount; // if true, number of repeat trials match unique trial count

    /// <summary>
    /// May be the same object stored in playerContents, so entries written here also land in the
    /// per-player cache.
    /// </summary>
    private Dictionary<ContentType, Contents> currentContents = new Dictionary<ContentType, Contents>();
    /// <summary>
    /// Whether each type is enabled; GetSuitableContents and the fallback in GetNextTrialInternal
    /// only test for the key, while ContainsContent also needs the value to be true.
    /// </summary>
    private Dictionary<ContentType, bool> activeContents = new Dictionary<ContentType, bool>();

    private bool readOnly;

    /// <summary>
    /// True when the level names its own letter file; the per-player cache is then neither read nor
    /// written.
    /// </summary>
    private bool customContents = false;

    private bool ignoreWeighedPerformance = false;

	/// <summary>
	/// One selector shared by every dimension built by this adaptation.
	/// </summary>
	private TargetSelector targetSelector = new TargetSelector();

    /// <summary>
    /// Set up the adaptation with default values.
    /// </summary>
    public GeneralDimensionAdaptation() : base() {

    }

    public override void SetupAdaptation() {
		// Default item count, also used when the level sets a value of zero or less.
		int maxItems = 6;
		// Read LeveSettings.
		var levelSettingsL = levelSettings;
		if (levelSettingsL != null) {
			maxItems = levelSettingsL.adaptationSettings.maxItems;
		}

        int distractors = 0;

		if (maxItems <= 0) {
			maxItems = 6;
		}

        string letterContentsFile = null;
        customContents = false;
		// Each parameter keeps its current field value as the fallback, so unset keys leave
		// earlier values in place.
		if (levelSettingsL.adaptationSettings.HasAdaptationParams) {
            readOnly = levelSettingsL.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.readOnly, readOnly);
            distractors = levelSettingsL.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.forceDistractors, distractors);

			// Undefined lets GetSuitableContents weigh the types; any other value makes it return
			// that type every time.
			onlyContentsType = levelSettingsL.adaptationSettings.GetAdaptationParam<ContentType>(AdaptationParams.onlyContentsType, ContentType.Undefined);

			letterContentsFile = levelSettingsL.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.letterContentsFile, null);
			// Any non-null file name, even an unreadable one, switches to custom contents.
			if (letterContentsFile != null) {
				customContents = true;
			}

            ignoreWeighedPerformance = levelSettingsL.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.ignoreWeighedPerformance, ignoreWeighedPerformance);
            forceRepeatsAfterFailure = levelSettingsL.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.forceRepeatsAfterFailure, forceRepeatsAfterFailure);
            exactTrialCount = levelSettingsL.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.exactTrialCount, exactTrialCount);

            highlightOnLastTry = levelSettingsL.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.highlightOnLastTry, highlightOnLastTry);
		}

        // Enabled flags come from the current player's progress, one per type.
        activeContents[ContentType.Letters] = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetDimensionOn(ContentType.Letters);
        activeContents[ContentType.Syllables] = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetDimensionOn(ContentType.Syllables);
        activeContents[ContentType.Words] = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetDimensionOn(ContentType.Words);

        if (activeContents.Count <= 0) {
            activeContents[ContentType.Letters] = true;
            activeContents[ContentType.Syllables] = true;
            activeContents[ContentType.Words] = true;
        }

        long playerID = QuateVia.player.PlayerHandler.CurrentPlayer.playerID;
        // Reusing cached contents means only types still missing from the dictionary are loaded
        // below.
        if (!customContents && playerContents.ContainsKey(playerID)) {
            currentContents = playerContents[playerID];
        }

        // Read from player progress with -1 when the setting is absent, and stored on the static
        // GeneralDimension, so it applies to every dimension.
        GeneralDimension.ItemKnowledgeLimit = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.adaptationItemKnowledgeLimit, -1);


		// Init new contents.
		if (customContents) {
			// Custom letters overwrite any letter entry already in currentContents, whether or not
			// letters are enabled.
			string textAsset = ResourceList.Instance.GetText(letterContentsFile);
			LetterSequence letters = new LetterSequence(textAsset, letterContentsFile, maxItems, distractors, targetSelector);
			currentContents[ContentType.Letters] = letters;
        } else if (activeContents.ContainsKey(ContentType.Letters) && activeContents[ContentType.Letters] && !currentContents.ContainsKey(ContentType.Letters)) {
            // Default letters load only when letters are enabled and not already present from the
            // cache.
            letterContentsFile = DEFAULT_LETTER_CONTENTS_FILE;
            string textAsset = ResourceList.Instance.GetText(letterContentsFile);
            if (string.IsNullOrEmpty(textAsset)) {
                UnityEngine.Debug.Log("No letter contents file found");
                activeContents[ContentType.Letters] = false;
            } else {
                LetterSequence letters = new LetterSequence(textAsset, letterContentsFile, maxItems, distractors, targetSelector);
                currentContents[ContentType.Letters] = letters;
            }
        }

        // word syllables
        if (activeContents.ContainsKey(ContentType.Syllables) && activeContents[ContentType.Syllables] && !currentContents.ContainsKey(ContentType.Syllables)) {
            // Syllables load only when enabled and absent; the constructor takes the letter
            // contents from the dictionary, so letters must already be present.
            string path = DEFAULT_SYLLABLE_CONTENTS_FILE;
            string textAsset = ResourceList.Instance.GetText(path);
            if (string.IsNullOrEmpty(textAsset)) {
                UnityEngine.Debug.Log("No word syllable file found");
                activeContents[ContentType.Syllables] = false;
            } else {
                // Shares the letter contents object with the syllable contents.
                SyllableContents contents =
                     new SyllableContents(textAsset, path, currentContents[ContentType.Letters], targetSelector);
                currentContents[ContentType.Syllables] = contents;
            }
        }

        // words
        if (activeContents.ContainsKey(ContentType.Words) && activeContents[ContentType.Words] && !currentContents.ContainsKey(ContentType.Words)) {
            // Words follow the same rule as syllables and also take the letter contents.
            string path = DEFAULT_WORD_CONTENTS_FILE;
            string textAsset = ResourceList.Instance.GetText(path);
            if (string.IsNullOrEmpty(textAsset)) {
                UnityEngine.Debug.Log("No word contents file found");
                activeContents[ContentType.Words] = false;
            } else {
                // Shares the letter contents object with the word contents.
                WordContents contents =
                     new WordContents(textAsset, path, currentContents[ContentType.Letters], targetSelector);
                currentContents[ContentType.Words] = contents;
            }
        }
        // Only the first setup for a player caches the dictionary; later setups reuse that same
        // object.
        if (!customContents && !playerContents.ContainsKey(playerID)) {
            playerContents[playerID] = currentContents;
        }

		if (levelSettings != null) {
			trialsLeft = levelSettings.adaptationSettings.trialCount;
		}
        // A trial count of zero or less means the level has no trial limit.
        if (trialsLeft <= 0) {

            trialsLeft = int.MaxValue;
        }
    }

    /// <summary>
    /// The list holds section headers, the ContentType names Letters, Syllables and Words, each
    /// followed by its data lines. For example, ["Letters","a b","Words","cat"] gives letter data
    /// "a b\n"; the Syllables header is absent, so the letter section ends at the Words header, and
    /// the words get "cat\n". Sections must come in that order for these ranges to hold their
    /// lines. A null or empty list changes nothing.
    /// </summary>
    public override void SetContent(IList<string> content) {
        if (content == null || content.Count <= 0)
            return;

        int distractors = 0;

        customContents = false;

        // All types are switched off first, so only types with a section end up enabled; existing
        // entries in currentContents are not removed.
        activeContents[ContentType.Letters] = false;
        activeContents[ContentType.Syllables] = false;
        activeContents[ContentType.Words] = false;


        if (levelSettings != null && levelSettings.adaptationSettings.HasAdaptationParams)
            distractors = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.forceDistractors, distractors);
        GeneralDimension.ItemKnowledgeLimit = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<int>(ProgressID.adaptationItemKnowledgeLimit, -1);

        if (content.Contains(ContentType.Letters.ToString())) {
            int lettersIndex = content.IndexOf(ContentType.Letters.ToString());
            int syllablesIndex = content.IndexOf(ContentType.Syllables.ToString());
            // The letter section ends at the Syllables header, else at the Words header, else at
            // the end of the list.
            if (syllablesIndex < 0) {
                syllablesIndex = content.IndexOf(ContentType.Words.ToString());
            }

            if (syllablesIndex < 0) {
                syllablesIndex = content.Count;
            }

            if (lettersIndex >= 0) {
                StringBuilder lettersData = new StringBuilder();
                for (int i = lettersIndex + 1; i < syllablesIndex; i++) {
                    string line = content[i];
                    lettersData.Append(line);
                    lettersData.Append("\n");
                }

                // Passes 5 to LetterDistractorGenerator, where the file-based LetterContents
                // constructor passes maxItems - 1 (also 5 for the default 6 items).
                LetterDimension letterDimension = new LetterDimension(ContentType.Letters, "Letters", lettersData.ToString(), null, RequirementType.knowsNothing, new LetterDistractorGenerator(5, distractors), 3, false, targetSelector);
                LetterContents letters = new LetterContents(letterDimension);

                activeContents[ContentType.Letters] = true;
                currentContents[ContentType.Letters] = letters;
            }
        }

        if (content.Contains(ContentType.Syllables.ToString())) {
            int syllablesIndex = content.IndexOf(ContentType.Syllables.ToString());
            int wordsIndex = content.IndexOf(ContentType.Words.ToString());

            // The syllable section runs to the Words header or to the end of the list.
            if (wordsIndex < 0) {
                wordsIndex = content.Count;
            }

            if (syllablesIndex >= 0) {
                StringBuilder syllablesData = new StringBuilder();
                for (int i = syllablesIndex + 1; i < wordsIndex; i++) {
                    string line = content[i];
                    syllablesData.Append(line);
                    syllablesData.Append("\n");
                }

                // Passing 0 to GeneralDistractorGenerator forces no count, so each item's stored
                // distractor count applies, capped at 4.
                GeneralDimension dimension = new GeneralDimension(ContentType.Syllables, syllablesData.ToString(), null, "Syllables", QuateVia.game.GameSettings.dimensionSettings.generalDimensionContentRequirement, null, new GeneralDistractorGenerator(0), 4, false, targetSelector);
                SyllableContents syllables = new SyllableContents(dimension);

                activeContents[ContentType.Syllables] = true;
                currentContents[ContentType.Syllables] = syllables;
            }
        }

        if (content.Contains(ContentType.Words.ToString())) {
            int wordsIndex = content.IndexOf(ContentType.Words.ToString());
            // The word section always runs to the end of the list.
            int endIndex = content.Count;
            if (wordsIndex >= 0) {
                StringBuilder wordsData = new StringBuilder();
                for (int i = wordsIndex + 1; i < endIndex; i++) {
                    string line = content[i];
                    wordsData.Append(line);
                    wordsData.Append("\n");
                }

                GeneralDimension dimension = new GeneralDimension(ContentType.Words, wordsData.ToString(), null, "Words", QuateVia.game.GameSettings.dimensionSettings.generalDimensionContentRequirement, null, new GeneralDistractorGenerator(0), 4, false, targetSelector);
                WordContents words = new WordContents(dimension);

                activeContents[ContentType.Words] = true;
                currentContents[ContentType.Words] = words;
            }
        }
    }

    /// <summary>
    /// Ignores includePracticeTrials and returns int.MaxValue when the level sets no limit.
    /// </summary>
    public override int GetTrialsLeft(bool includePracticeTrials = true) {
        return trialsLeft;
    }

    public override Trial GetNextTrialInternal() {
        // Only exactly 0 stops trials; the count is never decremented past it here.
        if (trialsLeft == 0) {
            if (QuateVia.Game.IsDebugBuild) {
                UnityEngine.Debug.Log("No trials left");
            }
            return null;
        }

        // A pending repeat serves a reshuffled clone of the stored trial and skips type selection.
        // With forceRepeatsAfterFailure 2 and highlightOnLastTry set, the first repeat has
        // tryCount 1. The second has tryCount 2 and is marked as a practice trial with the correct
        // item highlighted.
        if (repeatPreviousTrial) {
            repeatPreviousTrial = false;
            repeatPreviousTrialCount++;
            Trial trialL = previousTrial.Clone();
            trialL.Items.Shuffle();
            trialL.tryCount = repeatPreviousTrialCount;
            if (highlightOnLastTry && repeatPreviousTrialCount == forceRepeatsAfterFailure) {
                trialL.practiceTrial = true;
                trialL.SetHighlightCorrect(true);
            }
            return trialL;
        }

		// Undefined can only come from onlyContentsType, since the weighted branch always picks
		// one of the three types.
		activeContentsType = this.GetSuitableContents();
		if (activeContentsType == ContentType.Undefined) {
			return null;
		}
		previousTrial = null;

		// Try to get trial of suitable content with fallback types.
		if (activeContents.ContainsKey(activeContentsType) && currentContents.ContainsKey(activeContentsType))
			previousTrial = currentContents[activeContentsType].GetNextTrial();
        // Steps down through lower ContentType values until a present type yields a trial or
        // Undefined is reached; Undefined is never a key, so the loop ends with previousTrial
        // null.
        while (previousTrial == null && activeContentsType > ContentType.Undefined) {
			activeContentsType = (ContentType)(activeContentsType - 1);
            if (activeContents.ContainsKey(activeContentsType) && currentContents.ContainsKey(activeContentsType))
				previousTrial = currentContents[activeContentsType].GetNextTrial();
        }

        if (previousTrial == null) {
            return null;
        }

        previousTrial.firstTarget.InitItemSound(true);

        // The stored trial is shuffled and set up once here; repeats reshuffle their clones.
        previousTrial.Items.Shuffle();
        previousTrial.ItemCase = GetItemCase();

        previousTrial.contentType = activeContentsType;
        previousTrial.SetTrialFont(levelSettings.itemSettings.font);

        // The caller gets a clone, so changes it makes never reach previousTrial.
        return previousTrial.Clone();
    }

	/// <summary>
	/// Returns Letters outright while letter knowledge is low or the dimension settings require it.
	/// Otherwise it gives each present type a weight, normalises the weights to sum 1 and draws a
	/// uniform random value to choose.
	/// </summary>
	private ContentType GetSuitableContents() {
		if (onlyContentsType != ContentType.Undefined) {
			return onlyContentsType;
		}

		float letterTrialWeight = 0.0f;
		float syllableTrialWeight = 0.0f;
		float wordTrialWeight = 0.0f;

		float letterKnowledgeWeight = 0.0f;
		float syllableKnowledgeWeight = 0.0f;
		float wordKnowledgeWeight = 0.0f;

		float letterWeight = 0.0f;
		float syllableWeight = 0.0f;
		float wordWeight = 0.0f;

        LetterContents letterContents = null;

        // Indexes from the dimension settings; a letter index of 0 or more, or a syllable index of
        // exactly 0, forces letters below, and a syllable index of 0 or more shuts words out.
        int letterContentsIndex = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(ContentType.Letters);
        int syllableContentsIndex = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(ContentType.Syllables);
        int wordContentsIndex = QuateVia.game.GameSettings.dimensionSettings.GetLatestAllowedDimension(ContentType.Words);

        if (activeContents.ContainsKey(ContentType.Letters) && currentContents.ContainsKey(ContentType.Letters)) {
			letterContents = (LetterContents)currentContents[ContentType.Letters];

            letterKnowledgeWeight = letterContents.GetPercentageKnown();

            // Letters are chosen without drawing while the share of letters known is below
            // generalDimensionLettersOnlyLimit or the indexes above require it.
            if (letterKnowledgeWeight < QuateVia.game.GameSettings.dimensionSettings.generalDimensionLettersOnlyLimit || letterContentsIndex >= 0 || syllableContentsIndex == 0) {
                return ContentType.Letters;
			}
            // With ignoreWeighedPerformance set, the knowledge share stands in for the weighed
            // correct percentage.
            letterTrialWeight = ignoreWeighedPerformance ? letterKnowledgeWeight : letterContents.GetCorrectPercentageWeighed();

            // Not all known: weight is 0.33 plus 0.67 scaled down by knowledge times performance.
            // For example, knowledge 0.8 and trial weight 0.9 give a product of 0.72, so 0.33 +
            // 0.67 - 0.72 * 0.67 = 0.5176.
            if (letterKnowledgeWeight < 1f) {
                letterWeight = 0.33f; // This should be low enough to be 1/3 even when everything is known

				const float weight = 1.0f - 0.33f;

                float letterKnowledgeTrialProduct = letterKnowledgeWeight * letterTrialWeight;
                letterWeight += weight - letterKnowledgeTrialProduct * weight;
            } else {
				// 5% chance for letters when all known.
                float letterChance = 0.05f;
                // All known: 0.05 plus the rest of the weight scaled by 1 minus performance. For
                // example, trial weight 0.9 gives 0.05 + (0.95 - 0.855) = 0.145.
                float syllableAndWordTotal = 1.0f - letterChance;

                letterWeight = letterChance + (syllableAndWordTotal - syllableAndWordTotal * letterTrialWeight);
            }
		}

		if (activeContents.ContainsKey(ContentType.Syllables) && currentContents.ContainsKey(ContentType.Syllables)) {
			SyllableContents syllableContents = (SyllableContents)currentContents[ContentType.Syllables];

            syllableKnowledgeWeight = syllableContents.GetPercentageKnown();

			syllableTrialWeight = ignoreWeighedPerformance ? syllableKnowledgeWeight : syllableContents.GetCorrectPercentageWeighed();
			// Use 1.0f if contents are undefined.
			syllableWeight = 1.0f - letterWeight;
            var performanceRequirement = 0.7f;
            // Below 0.7 performance, syllables keep the whole remainder, which leaves words a
            // weight of 0. Otherwise, with letterWeight 0.145, knowledge 0.5 and trial weight 0.8,
            // syllables get 0.05 * 0.855 + 0.95 * (0.855 - 0.4 * 0.855), about 0.530.
            if (syllableWeight > 0.0f && syllableTrialWeight >= performanceRequirement) {
                float syllableKnowledgeTrialProduct = syllableKnowledgeWeight * syllableTrialWeight;

                float syllableChance = 0.05f;
                float syllableAndWordTotal = syllableWeight;
                syllableWeight = syllableChance * syllableWeight; // This should be low enough to be 1/3 even when everything is known
                syllableWeight += (1.0f - syllableChance) * (syllableAndWordTotal - syllableKnowledgeTrialProduct * syllableAndWordTotal);

                const float syllableMax = 1.0f / 3.0f;
                // The 1/3 cap applies only once syllable performance reaches 0.9.
                if (syllableWeight > syllableMax && syllableTrialWeight >= 0.9) {
                    syllableWeight = Mathf.Min(syllableWeight, syllableMax);
                }

				// Fix short syllable sequences lacking words.
                if (syllableKnowledgeWeight <= 0.99 && syllableWeight < syllableAndWordTotal) {
					var configSetting = QuateVia.game.GameSettings.dimensionSettings.minSyllableContentsChance;
					var configWeight = Mathf.Max(syllableWeight, configSetting);

                    syllableWeight = Mathf.Min(configWeight, syllableAndWordTotal);
				}
            }
        }

        // Words take whatever is left after letters and syllables, and only while the syllable
        // index is negative and the word index is not 0.
        if (syllableContentsIndex < 0 && wordContentsIndex != 0 && activeContents.ContainsKey(ContentType.Words) && currentContents.ContainsKey(ContentType.Words)) {
			wordWeight = 1.0f - letterWeight - syllableWeight;
		}

		// Scales the three weights to sum to 1. For example, 0.145, 0.530 and 0.325 stay nearly
		// the same, and a draw of 0.6 lands above 0.145 and below 0.675, so Syllables is returned.
		float sum = letterWeight + syllableWeight + wordWeight;
		letterWeight /= sum;
		syllableWeight /= sum;
		wordWeight /= sum;

		sum = letterWeight + syllableWeight + wordWeight;
		float random = UnityEngine.Random.value * sum;
		if (random <= letterWeight) {
			return ContentType.Letters;
		} else if (random <= letterWeight + syllableWeight) {
			return ContentType.Syllables;
		} else {
			return ContentType.Words;
		}
	}

    /// <summary>
    /// A cancel records nothing, resets the repeat count to 0 and schedules the same trial again.
    /// </summary>
    public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
        if (trialResult == TrialResult.Canceled) {
            repeatPreviousTrialCount = 0;
            repeatPreviousTrial = true;
            return;
        }

        if (trialResult != TrialResult.Skipped && trialResult != TrialResult.Canceled && !selectionLogicIsWorking) {
            UnityEngine.Debug.LogWarning("PlayerSelectedAnswer must be called at least once before trialFinished.");
        }
        // Passes the stored trial's item count and how many times it has been repeated so far.
        currentContents[activeContentsType].TrialFinished(trialResult, previousTrial.Items.Count, repeatPreviousTrialCount);

        // With forceRepeatsAfterFailure 2, a failure at repeat count 0 or 1 schedules a repeat,
        // and a failure at count 2 uses up one trial. With 0 repeats allowed and exactTrialCount
        // off, a failed trial does not reduce trialsLeft. A CorrectOnFirst result reduces it at
        // any repeat count.
        if (trialResult != TrialResult.CorrectOnFirst) {
            if (repeatPreviousTrialCount < forceRepeatsAfterFailure) {
                repeatPreviousTrial = true;
            } else {
                // count one repeat with exactTrialCount
                if (exactTrialCount || (forceRepeatsAfterFailure > 0 && repeatPreviousTrialCount >= forceRepeatsAfterFailure)) {
                    trialsLeft--;
                }
            }
        } else {
            trialsLeft--;
        }

        // Once no repeat is pending, the next new trial starts at repeat count 0.
        if (!repeatPreviousTrial) {
            repeatPreviousTrialCount = 0;
        }
    }

    public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime) {
        // Answers on a repeated trial pass a reliability of 0 both to the base class and to the
        // knowledge-change calculation.
        if (repeatPreviousTrialCount > 0) {
            reliabilityMultiplier = 0;
        }

        selectionLogicIsWorking = true;
        base.PlayerSelectedAnswer(selectedItem, correct, reliabilityMultiplier, correctAnswersVisible, wrongAnswersVisible, reactionTime);

        float knowledgeChange = AdaptationBase.CalculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count);

        if (!readOnly) {
            // Knowledge is only updated when exactly one correct item and at least one wrong item
            // were visible, and never in read-only mode.
            if (correctAnswersVisible.Count == 1 && wrongAnswersVisible.Count > 0) {
                currentContents[activeContentsType].PlayerSelectedSomething(selectedItem, knowledgeChange, correctAnswersVisible, wrongAnswersVisible);
            }
        }
    }

    /// <summary>
    /// One entry per Contents object, keyed by its runtime class name.
    /// </summary>
    public override Dictionary<string, string> PrintState() {
        Dictionary<string, string> state = new Dictionary<string, string>();
        foreach (Contents contents in currentContents.Values) {
            string contentsState = contents.PrintState();
            state[contents.GetType().ToString()] = contentsState;
        }
        return state;
    }

    public Dictionary<ContentType, Boolean> GetIncludedDimensions() {
        // Returns the field itself, so callers see and can change later updates.
        return activeContents;
    }

    public bool ContainsContent(ContentType content, string item) {
        // An enabled type is assumed to have an entry in currentContents; otherwise the indexer
        // below throws.
        if (activeContents == null || !activeContents.ContainsKey(content) || !activeContents[content]) {
            return false;
        }

        return currentContents[content].ContainsItem(item);
    }

    public float GetPercentageKnown(ContentType contentType) {
        if (contentType == ContentType.Undefined || !currentContents.ContainsKey(contentType)) {
            return 0f;
        }

        return currentContents[contentType].GetPercentageKnown();
    }

    public string GetDimensionName(ContentType contentType) {
        if (contentType == ContentType.Undefined || !currentContents.ContainsKey(contentType)) {
            return null;
        }

        return currentContents[contentType].GetName();
    }

    /// <summary>
    /// Writes one knowledge value per ContentType value, as a truncated percentage, e.g. 0.876
    /// becomes 87; types without contents stay 0. It then lets the dimension settings apply their
    /// triggers to this adaptation.
    /// </summary>
    public override void EndAdaptation(Protobuf.Logging.ProtoMiniLog log, LevelResult result) {
        if (readOnly) {  // Don't record these results if we are in read only mode.
            return;
        }

        short[] dimensionKnowledges = new short[Enum.GetValues(typeof(ContentType)).Length];
        foreach (Contents contents in currentContents.Values) {
            int index = (int)contents.GetContentType();
            float knowledge = contents.GetPercentageKnown();
            short dimensionValue = (short)(knowledge * 100f);
            dimensionKnowledges[index] = dimensionValue;
        }
        QuateVia.player.PlayerHandler.CurrentPlayer.analysisData.AddDimensionAdaptationState(default(DateTime), QuateVia.player.PlayerHandler.CurrentPlayer.analysisData.TotalGameTimeMS, dimensionKnowledges);

        QuateVia.game.GameSettings.dimensionSettings.ApplyTriggers(this);
    }

    public int GetReachedDimension(ContentType contentType) {
        if (!currentContents.ContainsKey(contentType)) {
            // -1 means no contents were loaded for that type.
            return -1;
        }

        Contents content = this.currentContents[contentType];
        return content.GetReachedDimensionIndex();
    }
}
}
