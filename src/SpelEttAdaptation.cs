/*
 * Builds spelling trials from several ordered dimensions listed in a dimensions file, and tracks
 * how well the player knows each one. SetupAdaptation must run first: it loads the dimensions and
 * the settings. After that, each trial goes through GetNextTrialInternal, then
 * PlayerSelectedAnswer (at least once), then TrialFinished. These calls share activeDimension,
 * previousTrial and the repeat counters, so the answer and finish calls update whichever dimension
 * produced the last trial. The next dimension is drawn at random, weighted by how much of each
 * earlier dimension is known. A failed trial can be replayed with fewer distractors before a new
 * one is drawn.
 */
using System;
using System.IO;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia;
using UnityEngine;

public class SpelEttAdaptation : AdaptationBase
{
    static bool DEBUG_OUTPUT = false;

	/// <summary>
	/// Keys that SetupAdaptation looks up through GetAdaptationParam, each tagged with the type its
	/// value is read as.
	/// </summary>
	public enum AdaptationParams {
		[Template(typeof(int))] forceRepeatsAfterFailure,
		[Template(typeof(int))] forceDistractors,
		[Template(typeof(bool))] highlightOnLastTry,
		[Template(typeof(bool))] readOnly,
		[Template(typeof(bool))] onlyEasy,
		[Template(typeof(bool))] onlyHard,
		[Template(typeof(bool))] exactTrialCount,
		[Template(typeof(string))] dimensions,
        [Template(typeof(int))] minDistractors,
        [Template(typeof(bool))] ignoreLetters,
        [Template(typeof(int))] partIndex
	};

    /// <summary>
    /// Set by every constructor call, so it holds the most recently created adaptation;
    /// getLastInstance(true) hands it out and clears it.
    /// </summary>
    private static SpelEttAdaptation lastInstance = null;

    public static SpelEttAdaptation getLastInstance(bool setToNull)
    {
        SpelEttAdaptation ret = lastInstance;
        if (setToNull)
            lastInstance = null;
        return ret;
    }

    public static SpelEttAdaptation getLastInstance()
    {
        return getLastInstance(false);
    }


    /// <summary>
    /// Ordered list in which index order matters: a dimension becomes eligible only once the one
    /// before it is known well enough.
    /// </summary>
    List<SpelEttDimension> dimensions;
    /// <summary>
    /// First letters-only dimension found during setup, or null when there is none; it gates both
    /// the letter requirement and the letter count.
    /// </summary>
    SpelEttDimension letterDimensionPtr = null;

    /// <summary>
    /// A single selector passed to every dimension, so they all share it.
    /// </summary>
    TargetSelector targetSelector = new TargetSelector();

    int activeDimension = 0;
    bool readOnly = false;
    
    bool exactTrialCount = false;
    /// <summary>
    /// How many replays of previousTrial have been served; it goes back to 0 once no replay is
    /// pending.
    /// </summary>
    int repeatPreviousTrialCount = 0;
    bool repeatPreviousTrial = false;
    /// <summary>
    /// Last freshly drawn trial, kept so it can be cloned for replays and its item count reported
    /// in TrialFinished.
    /// </summary>
    Trial previousTrial = null;
    int forceRepeatsAfterFailure = 0;
    bool highlightOnLastTry = false;

    int mistakesCount = 0;

    /// <summary>
    /// Regularity flags of the trial shown before the current one; getNextActiveDimension reads
    /// them to avoid two irregular words in a row.
    /// </summary>
    TrialContentInfo infoPrevious = new TrialContentInfo();
    TrialContentInfo infoCurrent = new TrialContentInfo();

    ContentRegularityType lastTrialType = ContentRegularityType.TYPE_REGULAR;

    /// <summary>
    /// Stays -1 until setup copies trialCount into it; TrialFinished only decrements it while
    /// positive, so 0 and negative values never change.
    /// </summary>
    int trialsLeft = -1;
    
    public SpelEttAdaptation()
    {
        lastInstance = this;
    }

    //returns the number of letters the player has shown to be able to identify
    public int getKnownLettersCount() {
        // -1 means no letter dimension exists, which getNextActiveDimension treats as "no letter
        // gate".
        if (letterDimensionPtr != null)
            return letterDimensionPtr.getKnownCount();
        return -1;
    }

    /// <summary>
    /// Returns the counter as it is, whatever the flag says.
    /// </summary>
    public override int GetTrialsLeft(bool includePracticeTrials = true)
    {
        return trialsLeft;
    }
    
	// chose next active dimension depending on what the player already knows. 
	// if player knows less letters than LETTERS_KNOWN_REQ, active dimension will be the first one that is still learning.
	// if player knows more than first dimension is learned and then protagonist will choose randomly between dimensions that are not learned (see below).
	// since it is much possible that new words will introduce new letters, the new dimensions are not chosen so often until the player knows percentage of current dimension.
    static double LETTERS_KNOWN_REQ = 0.1;
    static double NORMAL_KNOWN_REQ = 0.33;
    /// <summary>
    /// Worked example with three dimensions, a letter dimension at index 0, and known fractions
    /// [0.5, 0.4, 0.2]. Index 0 weighs 1.4. Index 1 weighs (0.5-0.1)*2 = 0.8. Index 2 weighs
    /// 0.4*0.5*2 = 0.4. Normalised, that gives roughly [0.54, 0.31, 0.15].
    /// </summary>
    int getNextActiveDimension() {

        if (dimensions.Count < 2 )
            return 0;

        int knownLettersCount = getKnownLettersCount();


        // A count of -1 (no letter dimension) skips this early return.
        if (knownLettersCount < 5 && knownLettersCount != -1) // if <5, in collaboration with teacher assume that player only needs more training on letters
            return 0;

        var probs = new float[dimensions.Count];
        var percKnowns = new float[dimensions.Count];

        for (var i = 0; i < percKnowns.Length; ++i)
        {
            percKnowns[i] = dimensions[i].getPercentageKnown();
        }

        for (var i = 0; i < probs.Length; ++i)
        {
            // When a letter dimension exists, index 1 unlocks once 10% of index 0 is known; every
            // other index needs 33% of the one before it.
            var knownRequirement = (i == 1 && letterDimensionPtr != null)  ?  LETTERS_KNOWN_REQ : NORMAL_KNOWN_REQ;

            if (i > 0 && percKnowns[i-1] < knownRequirement)
                probs[i] = 0;
            else if (percKnowns[i] >= 0.99f)
                probs[i] = 0.1f;
            else if (i == 1 && letterDimensionPtr != null)
            {
                var percentageLettersKnown = letterDimensionPtr.getPercentageKnown();
                probs[i] = Mathf.Max(0, (percentageLettersKnown - 0.1f) * 2f);
            }
            else if (i>0)
            {
                float prev = percKnowns[i - 1];
                // Index 2 and higher are weighted by the two preceding fractions; index 1 without
                // a letter dimension uses its predecessor times 1.5.
                probs[i] = prev * (i > 1 ? percKnowns[i - 2] * 2f : 1.5f);
            }
            else
                probs[i] = 1.4f;
        }

        // infoPrevious describes the last freshly drawn trial, so an irregular dimension is
        // skipped right after a trial whose words contained the matching letters in regular form.
        if (infoPrevious.hasRegularÄEItems || infoPrevious.hasRegularÅOItems)
        { // do not show consecutive words with irregular features on the same dimension
            for (int i = 0; i < dimensions.Count; i++)
            {
                SpelEttDimension dimension = dimensions[i];
                ContentRegularityType dimensionType = dimension.getContentType();
                if ((infoPrevious.hasRegularÄEItems && dimensionType == ContentRegularityType.TYPE_IRREGULAR_Ä_E)
                 || (infoPrevious.hasRegularÅOItems && dimensionType == ContentRegularityType.TYPE_IRREGULAR_Å_O))
                {
                    probs[i] = 0.0f;
                }
            }
        }

        var probSum = 0f;
        for (var i = 0; i < probs.Length; ++i) { probSum += probs[i]; }
        // If every weight is zero, the weights stay zero, no interval matches, and index 0 is
        // returned.
        if (probSum > 0f)
        {
            for (var i = 0; i < probs.Length; ++i) { probs[i] /= probSum; }
        }
        
        var idx = 0;
        var rnd = UnityEngine.Random.Range(0f, 1f);
        var pSum = 0f;
        // Roulette selection: each index owns the interval [pSum, pSum+probs[i]). A draw that
        // falls in no interval, such as exactly 1, keeps idx at 0.
        for (var i = 0; i < probs.Length; ++i) { if (rnd >= pSum && rnd < pSum + probs[i]) { idx = i; break; } pSum += probs[i]; }
        return idx;
    }

    public override Trial GetNextTrialInternal()
    {
        // Replay path after a failure. It serves a clone of the last trial that keeps every target
        // plus only the first non-target item, so the retry is easier.
        if (repeatPreviousTrial)
        {
            repeatPreviousTrial = false;
            repeatPreviousTrialCount++;
            Trial tmpTrial = previousTrial.Clone();
            tmpTrial.tryCount = repeatPreviousTrialCount;
            // With forceRepeatsAfterFailure = 1, the first replay has a count of 1, so it is
            // already the last try. It is then marked as practice and shows the correct answer
            // highlighted.
            if (highlightOnLastTry && repeatPreviousTrialCount == forceRepeatsAfterFailure)
            {
                tmpTrial.practiceTrial = true;
                tmpTrial.SetHighlightCorrect(true);
            }

            List<TrialItem> list = tmpTrial.Items;

            List<TrialItem> filteredItems = new List<TrialItem>();
            filteredItems.AddRange(tmpTrial.GetTargets());

            foreach (TrialItem ti in list)
            {
                if (!ti.isTarget)
                {
                    filteredItems.Add(ti);
                    break;
                }
            }

            filteredItems.Shuffle();

            list.Clear();
            list.AddRange(filteredItems);
            
            return tmpTrial;
        }

        // Replays skip this shift, so the regularity history only advances on freshly drawn
        // trials.
        infoPrevious.set(infoCurrent);

        activeDimension = getNextActiveDimension();
        if (activeDimension == -1)
            return null;

        previousTrial = dimensions[activeDimension].getNextTrial(lastTrialType);
        // If the chosen dimension has no trial left, lower indices are tried in turn; null is
        // returned only when dimension 0 is empty as well.
        while (previousTrial == null && activeDimension > 0)
        {
            activeDimension--;
            previousTrial = dimensions[activeDimension].getNextTrial(lastTrialType);
        }
        if (previousTrial == null)
            return null;

        getTrialInfo(previousTrial, infoCurrent);
        // Passed to the next getNextTrial call, so each dimension can see what kind of content was
        // served last.
        lastTrialType = dimensions[activeDimension].getContentType();
        previousTrial.firstTarget.InitItemSound(true);
        previousTrial.Items.Shuffle();
        previousTrial.ItemCase = GetItemCase();
        //clone trial because we return it and don't want to change assets in dimensions

        if (DEBUG_OUTPUT)
        {
            Debug.Log("SpelEttAdaptation gives " + previousTrial + " (known " + dimensions[activeDimension].getPercentageKnown() + "%)");
            Debug.Log("trial target: " + previousTrial.firstTarget.RichText);
        }

        return previousTrial.Clone();
    }

    void getTrialInfo(Trial trial, TrialContentInfo info)
    {
        // Flags are reset first because the same info object is reused for every trial.
        info.hasRegularÄEItems = false;
        info.hasRegularÅOItems = false;
        List<TrialItem> trialItems = trial.Items;
        foreach (TrialItem trialItem in trialItems){
            string word = trialItem.RichText.ToLowerInvariant();
            ContentRegularityType wordType = SpelEttDimension.classifyWordType(word);
            // A word counts as regular Ä/E content when it contains ä or e and classifyWordType
            // does not class it as TYPE_IRREGULAR_Ä_E; Å/O content works the same way.
            if (wordType != ContentRegularityType.TYPE_IRREGULAR_Ä_E && (word.Contains("ä") || word.Contains("e"))){
                info.hasRegularÄEItems = true;
            }
            if (wordType != ContentRegularityType.TYPE_IRREGULAR_Å_O && (word.Contains("å") || word.Contains("o"))){
                info.hasRegularÅOItems = true;
            }
            // Once both flags are set, checking more items cannot change the result.
            if (info.hasRegularÄEItems && info.hasRegularÅOItems) {
                break;
            }
        }        
    }

    public override void TrialFinished(QuateVia.ingame.TrialResult trialResult, int answerClickedTimes)
    {
        if (!selectionLogicIsWorking)
            Debug.LogError("playerSelectedAnswer must be called at least once before trialFinished.");

        // readOnly turns off knowledge updates in the dimension; the item count and the replay
        // count are passed along so it can weigh the result.
        dimensions[activeDimension].trialFinished(trialResult, !readOnly, previousTrial.Items.Count, repeatPreviousTrialCount);

        if (!trialResult.Equals(QuateVia.ingame.TrialResult.CorrectOnFirst))
        {
            mistakesCount++;

            // Example with a limit of 1: a first failure schedules a replay. If that replay fails
            // too, 1 < 1 is false, so no further replay is scheduled and the counter resets below.
            if (repeatPreviousTrialCount < forceRepeatsAfterFailure)
                repeatPreviousTrial = true;

            // Failures use up a trial only when exactTrialCount is set; otherwise the player keeps
            // playing until enough trials are answered correctly on the first try.
            if (exactTrialCount && trialsLeft > 0)
                trialsLeft--;
        }
        else if (trialsLeft > 0)
            trialsLeft--;

        // repeatPreviousTrial was cleared when the replay was served, so the counter survives only
        // when this call scheduled another replay.
        if (!repeatPreviousTrial)
            repeatPreviousTrialCount = 0;
    }

    public override void PlayerSelectedAnswer(string selectedItem, bool correct, float reliabilityMultiplier, List<string> correctAnswersVisible, List<string> wrongAnswersVisible, float reactionTime)
    {
        // Answers on replays get zero reliability, so they do not move the knowledge estimate.
        if (repeatPreviousTrialCount > 0)
            reliabilityMultiplier = 0;

        selectionLogicIsWorking = true;

        float knowledgeChange = calculateKnowledgeChange(correct, reliabilityMultiplier, correctAnswersVisible.Count, wrongAnswersVisible.Count);

        dimensions[activeDimension].playerSelectedSomething(selectedItem, !readOnly, knowledgeChange);
    }

    public static float calculateKnowledgeChange(bool correct, float reliabilityMultiplier, int correctAnswersVisible, int wrongAnswersVisible) {
        float knowledgeChange = 0;
        if (correct) {
            // Fewer visible targets make a correct pick worth more. Example: 1 target and 3
            // distractors give a rate of 0.25, so the change is 0.1/0.29*3 ≈ 1.03. With no
            // distractors the rate reaches 0.99 or more and the change is 0.
            float targetRate = (float)correctAnswersVisible / (float)(correctAnswersVisible + wrongAnswersVisible);

            if (targetRate < 0.99f)
            {
                knowledgeChange = reliabilityMultiplier * (0.1f / (targetRate + 0.04f)) * 3f;
            }
        }
        else {
            // Errors cost more when fewer distractors are visible. Example: 1 target and 3
            // distractors give a rate of 0.75, so the change is -1/0.75*3 = -4.
            float distractorRate = (float)wrongAnswersVisible / (float)(correctAnswersVisible + wrongAnswersVisible);

            knowledgeChange = -reliabilityMultiplier * (1f / distractorRate) * 3f;
        }
        return knowledgeChange;
    }

    public override void SetupAdaptation()
    {
        // The irregular-word maps are loaded before any dimension is built.
        SpelEttDimension.LoadIrregularMaps();

		forceRepeatsAfterFailure = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.forceRepeatsAfterFailure, 1);

		highlightOnLastTry = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.highlightOnLastTry, false);

		readOnly = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.readOnly, false);

		exactTrialCount = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.exactTrialCount, false);

        int minDistractors = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.minDistractors, 1);
        int forceDistractors = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.forceDistractors, -1);

        int HowMuchTargets = levelSettings.adaptationSettings.maxItems;

        bool ignoreLetters = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.ignoreLetters, false);

        bool onlyEasy = false;
        bool onlyHard = false;

        // Path of a text resource whose lines have the form name|file[|hardTargets[|type]], parsed
        // by loadDimensions.
        string dimensionListString = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.dimensions, "levels/dimensions.txt");

        onlyEasy = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.onlyEasy, false);
        onlyHard = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.onlyHard, false);

        List<DimensionInfo> dimensionFiles = new List<DimensionInfo>();
        dimensions = new List<SpelEttDimension>();
        loadDimensions(ResourceList.Instance.GetText(dimensionListString), dimensionFiles);

        // This check counts file entries before letters-only dimensions are filtered out. On
        // failure, dimensions stays empty and trialsLeft stays -1.
        if (dimensionFiles.Count < 2)
        {
            Debug.LogError("SpelEttAdaptation must have at least two dimensions specified!");
            return;
        }

        int i = 0;
        foreach (DimensionInfo di in dimensionFiles)
        {
            // i is only advanced for dimensions that are kept, so the indices stay contiguous even
            // when letters-only dimensions are skipped.
            SpelEttDimension dim = new SpelEttDimension(i, HowMuchTargets, di.howManyTargetsForHard, minDistractors, forceDistractors, di.name, ResourceList.Instance.GetText(di.file), targetSelector, onlyEasy, onlyHard, di.type);
            if (ignoreLetters && dim.hasOnlyLetters())
                continue;
            dimensions.Add(dim);
            i++;
        }

        letterDimensionPtr = null;
        foreach (SpelEttDimension dimension in dimensions)
        {
            if (dimension.hasOnlyLetters())
            {
                letterDimensionPtr = dimension;
                break;
            }
        }
        // Without a letter dimension, every dimension is told to assume that letters are already
        // known.
        if (letterDimensionPtr == null)
        {
            foreach (SpelEttDimension dimension in dimensions)
            {
                dimension.setAssumeLetterKnowledge(true);
            }
        }

        trialsLeft = levelSettings.adaptationSettings.trialCount;

    }

    private void loadDimensions(string dimensionsFileContents, List<DimensionInfo> dimensionFiles)
    {
        try
        {

            using (var strReader = new StringReader(dimensionsFileContents))
            {
                int i = 0;
                string line = null;

                while ((line = strReader.ReadLine()) != null)
                {
                    // Blank lines and lines without a '|' are skipped; the remaining fields are
                    // trimmed.
                    line = line.Trim();
                    if (line.Length == 0)
                        continue;
                    var lineParts = line.Split('|');
                    if (lineParts.Length > 1)
                    {
                        string dimensionName = lineParts[0].Trim();
                        string dimensionFile = lineParts[1].Trim();
                        int howManyTargetsForHard = 3;
                        ContentRegularityType type = ContentRegularityType.TYPE_REGULAR;
                        if (lineParts.Length > 2)
                        {
                            // A missing third field keeps 3 targets for hard trials, and 3 is also
                            // the fallback passed to GetInt.
                            howManyTargetsForHard = QuateVia.stringutils.StringParser.GetInt(lineParts[2].Trim(), 3);
                            if (lineParts.Length > 3) {
                                // The type field is upper-cased and compared with the enum names;
                                // any other text leaves the dimension regular.
                                string typeString = lineParts[3].ToUpperInvariant().Trim();
                                if (typeString == ContentRegularityType.TYPE_IRREGULAR_Ä_E.ToString())
                                {
                                    type = ContentRegularityType.TYPE_IRREGULAR_Ä_E;
                                }
                                else if (typeString == ContentRegularityType.TYPE_IRREGULAR_Å_O.ToString())
                                {
                                    type = ContentRegularityType.TYPE_IRREGULAR_Å_O;
                                }
                            }
                        }
                        dimensionFiles.Add(new DimensionInfo(dimensionFile, dimensionName, howManyTargetsForHard, type));
                        i++;
                    }
                }

            }

        }
        catch (Exception)
        {
            // Entries parsed before the exception stay in dimensionFiles, so setup continues with
            // only part of the list.
            Debug.LogError("Unable to load dimensions!");
        }
    }

    public override void SetContent(IList<string> content)
    {
        
    }

    /// <summary>
    /// One parsed line of the dimensions file; SetupAdaptation turns each one into a
    /// SpelEttDimension.
    /// </summary>
    class DimensionInfo
    {
        public string file, name;
        public int howManyTargetsForHard;
        public ContentRegularityType type;
        public DimensionInfo(string file, string name, int hardTargets, ContentRegularityType type)
        {
            this.file = file;
            this.name = name;
            this.howManyTargetsForHard = hardTargets;
            this.type = type;
        }
    }

}
