using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;
using QuateVia.ingame;
using QuateVia;
using QuateVia.adaptation.dimension;
using System.Xml.Linq;
using QuateVia.adaptation;


/**
  * Keeps track of the adaptation behaviour of a single dimension of a level
  */
public class SpelEttDimension
{
    private static Dictionary<string, ContentRegularityType> contentRegularityMap;
    private ContentRegularityType contentType;

    private bool isLetterDimension;
    private bool assumeLetterKnowledge;

    /**
      * The type of knowledge the dimension requires in order to generate
      * valid content. (Ex. Sound needs letters and words can be played
      * regardless if player knows anything)
      */
    protected RequirementType requirementType;
    protected SpelEttDistractorGenerator distractorGenerator;
    private int howManyTargetsForHard;
    private ContentData previousContent;
    private bool onlyHard, onlyEasy;

    /**
      * Name of this dimension
      */
    private string dimensionName;
    private int position; //! 0 is first, 1 is second, ...

    private TargetSelector targetSelector;

    /**
      * Target percentage of correct trials (ie. not including the ones that player
      * once answered incorrectly, but then selected correct)
      */
    private static int correctPercentageFromTrials = 10;
    private double targetCorrectPercentage = 0.75;
    private LinkedList<double> previousTrialAnswers
        = new LinkedList<double>();
    //! If after content has been seen this many times, player knows it for sure
    protected int correctLimit = 3;

    /**
      * The content of this dimension in the order they should be shown to the player
      */
    protected List<ContentData> difficultyAdjustedContent = new List<ContentData>();
    private MersenneTwister rand = new MersenneTwister();

    /**
      * @param position The position of this dimension in the level. 0 means that this dimension is
      *                 the first one to be used.
      * @param howManyTargetsForHard How many different targets should be make max a new distractor is shown more targets are shown
      * @param maxItems The maximum number of items the user can access in a single trial. This is
      *                 used to estimate how much alphabet a user must know to be able play the trials
      * @param name Name of this dimension
      * @param contents The actual content of this file in a file read file format
      * @param targetSelector The algorithm used to select the next target for trials and for selecting the distractors
      */
    public SpelEttDimension(int position, int maxItems, int howManyTargetsForHard,
                            int minDistractors, int forceDistractors,
                            string name, string contents, TargetSelector targetSelector,
                            bool onlyEasy, bool onlyHard, ContentRegularityType type)
    {
        this.position = position;
        dimensionName = name;
        this.howManyTargetsForHard = howManyTargetsForHard;
        this.onlyHard = onlyHard;
        this.onlyEasy = onlyEasy;
        this.targetSelector = targetSelector;
        this.contentType = type;

        //Reset the target percentage which might have been decreased.. (A bit hacky solution..)
        targetCorrectPercentage = 0.75;

        //Read the content from the file and calculate it's internal difficulty
        //(ie. some letters in alphabet are easier to acquire compared to other ones)
        readContent(contents);

        //Check if this dimension has words or only letters
        bool hasOnlyLetters = true;
        foreach (ContentData data in difficultyAdjustedContent)
        {
            // A single character without instances counts as a letter. A longer item without
            // instances, or any instance longer than one character, makes this a word dimension.
            if (data.content.Length != 1 && data.instances.Count == 0)
            {
                hasOnlyLetters = false;
                break;
            }
            if (data.instances.Count > 0)
            {
                foreach (string instance in data.instances)
                {
                    if (instance.Length > 1)
                    {
                        hasOnlyLetters = false;
                        break;
                    }
                }
            }
        }
        isLetterDimension = hasOnlyLetters;

        //What kind of distractors and knowledge this dimension requires
        if (hasOnlyLetters)
        {
            // maxItems counts the target as well, so maxItems - 1 gives the number of distractors.
            // Here 3 is the number of distractors that must be reached before an item counts as
            // known.
            distractorGenerator = new SpelEttLetterDistractorGenerator(maxItems - 1, 3, minDistractors, forceDistractors);
            requirementType = RequirementType.knowsNothing;
        }
        else
        {
            distractorGenerator = new SpelEttWordDistractorGenerator(maxItems - 1, 3, minDistractors, forceDistractors);
            requirementType = RequirementType.knowsCharacters;
        }
    }

    /**
      * Loads a table which contains information on how all words are regular
      * or irregular
      */ 
    public static void LoadIrregularMaps()
    {
        contentRegularityMap = new Dictionary<string, ContentRegularityType>();

        // The loop reads files 1 and 2, and each file number is cast to the ContentRegularityType
        // of that value. A file that fails to load is logged and skipped, so the other file is
        // still read.
        for (int i = 1; i < 3; i++)
        {
            try
            {
                string fullPath = "levels/irregular" + i + ".txt";

                string contents = ResourceList.Instance.GetText(fullPath);

                TextReader reader = new StringReader(contents);
                using (reader)
                {
                    var type = (ContentRegularityType)i;

                    string line;
                    int howMany = 0;
                    while ((line = reader.ReadLine()) != null)
                    {
                        line = line.Trim();
                        line = stripDashes(line);

                        if (line.Length == 0)
                            continue;

                        // Keys are lowercased and have no dashes, which matches the lookup in
                        // classifyWordType. A word found in both files keeps the type of file 2.
                        contentRegularityMap[line.ToLowerInvariant()] = type;
                        howMany++;
                    }
                }
            }
            catch (System.Exception)
            {
                Debug.LogError("Unable to load irregular words!");
                continue;
            }
        }
    }

    private static string stripDashes(string word)
    {
        return word.Replace("-", string.Empty);
    }

    public static ContentRegularityType classifyWordType(string word)
    {
        word = stripDashes(word.ToLowerInvariant());

        // This throws if LoadIrregularMaps has not been called first. Words missing from the map
        // count as regular.
        if (contentRegularityMap.ContainsKey(word))
            return contentRegularityMap[word];

        return ContentRegularityType.TYPE_REGULAR;
    }

    /**
      * The dimension designer can assume the player knows some letters
      * before playing this dimension content. For example, the sound task
      * would be quite boring in a new unknown alphabet world..
      */
    public void setAssumeLetterKnowledge(bool letterKnowledge)
    {
        assumeLetterKnowledge = letterKnowledge;
    }

    /**
      * Reads this dimensions content to the difficultyAdjustedContent list.
      */
    private void readContent(string contents)
    {
        try
        {
            using (StringReader reader = new StringReader(contents))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (line.Length == 0 || line.StartsWith(";"))
                    {
                        continue;
                    }

                    ContentData data = new ContentData();

                    //Support also CSV format
                    string[] splits = line.Replace(",", " ").Split(' ');
                    data.content = stripDashes(splits[0]);

                    //Only add those to the non-dependent list which don't use
                    //dependent word markings (ie. #M csharp and #M mark)
                    if (!line.StartsWith("#M"))
                        difficultyAdjustedContent.Add(data);

                    //Does the content have some possible instances of the main content
                    //separated by whitespace
                    if (splits.Length > 1)
                    {
                        if (line.StartsWith("#M"))
                        {
                            for (int i = 1; i < splits.Length; i++)
                            {
                                if (splits[i].Trim().Length == 0)
                                    continue;

                                data.instances.Add(stripDashes(splits[i]));
                            }
                        }
                        else
                        {
                            for (int i = 1; i < splits.Length; i++)
                            {
                                if (splits[i].Trim().Length == 0)
                                    continue;

                                ContentData instance = new ContentData();
                                instance.content = stripDashes(splits[i].Trim());
                                difficultyAdjustedContent.Add(instance);
                            }
                        }
                    }

                    if (line.StartsWith("#M"))
                        difficultyAdjustedContent.Add(data);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
    }

    public bool hasOnlyLetters() { return isLetterDimension; }

    /**
      * @param lastTrialType The regularity type of the content of
      *                      the last trial, used to prevent doubling regularity types
      *
      * @return The next task in this dimension. Returns null if there is no decent content to play (eg. does not have proper
      *                                            level of alphabet knowledge to playn any content in this dimension).
      */
    public Trial getNextTrial(ContentRegularityType lastTrialType)
    {
        ContentData targetData = null;
        string target = null;

        double percent = getCorrectPercentage();

        // Each attempt can pick a target that shares letters with the last irregular type. After
        // 100 attempts the last target is used anyway.
        bool allow = false;
        int counter = 0;
        while (!allow && counter++ < 100)
        {
            if (onlyEasy || (percent < targetCorrectPercentage && !onlyHard))
            {
                targetData = getEasyTarget();
                target = getTarget(targetData);

                if (target == null)
                {
                    // Only the first dimension falls back to an unknown target when nothing is
                    // known yet. A later dimension returns null, so the level can move on to
                    // another dimension.
                    if (position == 0)
                    {
                        targetData = getHardTarget();
                        target = getTarget(targetData);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else
            {
                targetData = getHardTarget();
                target = getTarget(targetData);

                if (target != null)
                {
                    // Picking an unknown target resets its shown count before the count is
                    // increased below.
                    PlayerKnowledge.ResetShownCount(targetData.content);
                }

                if (target == null)
                {
                    targetData = getEasyTarget();
                    target = getTarget(targetData);
                }
            }

            if (target == null)
                return null;

            allow = true;

            string tmp = target.ToLowerInvariant();

            //Prevent consequent irregular word regularity types
            if (lastTrialType == ContentRegularityType.TYPE_IRREGULAR_Ä_E &&
                    (tmp.Contains("ä") || tmp.Contains("e")))
                allow = false;
            else if (lastTrialType == ContentRegularityType.TYPE_IRREGULAR_Å_O &&
                     (tmp.Contains("å") || tmp.Contains("o")))
                allow = false;
        }

        // targetData is not null here, because a null target has already returned null above.
        PlayerKnowledge.IncreaseShownCount(targetData.content, 1);

        Trial trial = new Trial();
        TrialItem item = new TrialItem(target, target, string.Empty);
        item.isTarget = true;
        trial.AddItem(item);

        List<TrialItem> distractors = distractorGenerator.getDistractors(difficultyAdjustedContent, item, targetData);
        // Only word dimensions with at least three items get up to two of their last distractors
        // replaced by other items of this dimension.
        if (!isLetterDimension && difficultyAdjustedContent.Count >= 3)
        {
            string[] wrongTargets = new string[2];

            int i = 0;
            int howMany = Math.Min(2, distractors.Count);

            //Take into account that all instances of the target are removed later
            if (targetData.instances.Count > 0)
                howMany = Math.Max(0, howMany - Math.Min(distractors.Count, targetData.instances.Count - 1));

            //Clear old distractors so all actual wrong targets are added
            for (int j = 0; j < howMany; j++)
            {
                if (distractors.Count > 0)
                    distractors.RemoveAt(distractors.Count - 1);
            }

            //Generate at most 2 random targets (ie. "wrong" answers which are still part of this dimension)
            for (i = 0; i < howMany; i++)
            {
                wrongTargets[i] = pickUniqueDistractor(target, distractors, wrongTargets, i, null);
            }

            for (int j = 0; j < howMany; j++)
            {
                var wrongTarget = new TrialItem(wrongTargets[j], wrongTargets[j], string.Empty);
                distractors.Add(wrongTarget);
            }
        }

        //Remove distractors (eg. already added ones) that could fit the content type requirement
        int howManyNeeded = distractors.Count;
        string[] badLetters = null;

        // An irregular dimension drops distractors that hold the confusable letters unless the
        // word itself is listed as the same irregular type.
        if (contentType != ContentRegularityType.TYPE_REGULAR)
        {
            if (contentType == ContentRegularityType.TYPE_IRREGULAR_Ä_E)
                removeUnwantedDistractors(distractors, ContentRegularityType.TYPE_IRREGULAR_Ä_E, true, "ä", "e");
            else if (contentType == ContentRegularityType.TYPE_IRREGULAR_Å_O)
                removeUnwantedDistractors(distractors, ContentRegularityType.TYPE_IRREGULAR_Å_O, true, "å", "o");
        }
        else if (contentType == ContentRegularityType.TYPE_REGULAR && lastTrialType != ContentRegularityType.TYPE_REGULAR)
        {
            if (lastTrialType == ContentRegularityType.TYPE_IRREGULAR_Ä_E)
            {
                badLetters = new string[2] { "ä", "e" };
                removeUnwantedDistractors(distractors, ContentRegularityType.TYPE_REGULAR, false, "ä", "e");
            }
            else
            {
                badLetters = new string[2] { "å", "o" };
                removeUnwantedDistractors(distractors, ContentRegularityType.TYPE_REGULAR, false, "å", "o");
            }
        }

        // This is zero or more, because the filters only remove items.
        int howManyMissing = howManyNeeded - distractors.Count;

        //Add distractors based on letter regularity
        for (int i = 0; i < howManyMissing; i++)
        {
            string wrongTarget = pickUniqueDistractor(target, distractors, badLetters);
            var wrongItem = new TrialItem(wrongTarget, wrongTarget, string.Empty);
            distractors.Add(wrongItem);
        }


        trial.AddItems(distractors);
        previousContent = targetData;
        return trial;
    }

    private void removeUnwantedDistractors(List<TrialItem> distractors,
                ContentRegularityType type, bool filterByType, string bad1, string bad2)
    {
        for (int i = distractors.Count - 1; i >= 0; i--)
        {
            TrialItem distractor = distractors[i];
            string r = distractor.RichText.ToLowerInvariant();

            if (filterByType && classifyWordType(r) == type)
                continue;

            if (r.Contains(bad1) || r.Contains(bad2))
                distractors.RemoveAt(i);
        }
    }

    /**
      * Picks a content from content list which is not the target and does not already
      * exist in the distractors list
      */
    private string pickUniqueDistractor(string target, List<TrialItem> distractors, string[] dists, int i, string[] badLetters)
    {
        bool invalid = true;

        int countLock = 0;
        string wrongTarget = string.Empty;

        // Only the first 10 items without instances are candidates. Since known items are sorted
        // to the front, these are mostly known items.
        int cutOffIndex = 10;
        List<ContentData> potentialCandidates = new List<ContentData>();
        for (int j = 0; j < difficultyAdjustedContent.Count; ++j)
        {
            ContentData current = difficultyAdjustedContent[j];
            //skip indented items. those are sub-options of items already included in list
            if (current.instances.Count > 0)
                continue;

            potentialCandidates.Add(current);

            if (potentialCandidates.Count >= cutOffIndex)
                break;
        }

        // After 100 tries the last pick is returned even if it breaks a rule, so the result can
        // repeat the target or an existing distractor.
        while (invalid && countLock < 100)
        {
            countLock++;
            // If no item lacks instances, the list is empty and this index fails.
            wrongTarget = potentialCandidates[RandRange.RandInt(0, potentialCandidates.Count)].content;

            if (wrongTarget.EqualsIgnoreCase(target))
                continue;

            if (dists != null)
            {
                bool contains = false;
                for (int j = 0; j < i; j++)
                {
                    if (wrongTarget.EqualsIgnoreCase(dists[j]))
                    {
                        contains = true;
                        break;
                    }
                }
                if (contains) continue;
            }

            bool found = false;
            for (int j = 0; j < distractors.Count; j++)
            {
                if (wrongTarget.EqualsIgnoreCase(distractors[j].RichText))
                {
                    found = true;
                    break;
                }
            }

            if (found)
                continue;

            if (badLetters != null)
            {
                bool containsBad = false;
                for (int j = 0; j < badLetters.Length; j++)
                {
                    if (wrongTarget.Contains(badLetters[j]))
                    {
                        containsBad = true;
                        break;
                    }
                }

                if (containsBad)
                    continue;
            }

            invalid = false;
        }

        return wrongTarget;
    }

    private string pickUniqueDistractor(string target, List<TrialItem> distractors, string[] badLetters)
    {
        return pickUniqueDistractor(target, distractors, null, 0, badLetters);
    }

    private void printAdjustedContentData(bool shownCount)
    {
    }

    /**
      * Returns value in range [0, 1] representing how many
      * percent of last N trials had correct answer without even
      * selecting the incorrect targets
      */
    public double getCorrectPercentage()
    {
        // Only the last 10 answers are kept.
        while (previousTrialAnswers.Count > correctPercentageFromTrials)
            previousTrialAnswers.RemoveFirst();

        double sum = 0;
        foreach (double c in previousTrialAnswers)
        {
            // Any correct-on-first answer counts as a whole hit. For example, 6 hits among 10
            // answers give 0.6.
            if (c > 0.0)
                sum++;
        }

        // With no answers yet this is 0/0, which gives NaN. Every comparison with NaN is false, so
        // getNextTrial then takes the hard path.
        return sum / (double)previousTrialAnswers.Count;
    }

    /**
      * Returns a target to be used in trial which should be a target not yet known to the user
      * (ie is isKnown(target)==false)
      */
    private ContentData getHardTarget()
    {
        //May return null if didn't succeed (eg. this dimension requires knowing some characters when this one does not which has no words/characters)
        List<int> possibleTargets = new List<int>();
        for (int i = 0; i < difficultyAdjustedContent.Count; i++)
        {
            if (!isKnown(difficultyAdjustedContent[i].content)
                && canAsk(difficultyAdjustedContent[i]))
                {
                possibleTargets.Add(i);

                //Limit the number of candidates to be maximum of what given number can be used
                if (possibleTargets.Count >= howManyTargetsForHard)
                    break;
            }
        }

        if (possibleTargets.Count == 0)
            return null;

        //Fix for extremely hard dimensions (ie. otherwise only 1 sound and the first item might always be the same)
        if (hasOnlyLetters())
        {
            // In letter dimensions the first candidate is listed three times, which gives it more
            // weight in the draw.
            possibleTargets.Add(possibleTargets[0]);
            possibleTargets.Add(possibleTargets[0]);
        }

        int targetIndex = targetSelector.GetTarget(possibleTargets, this.rand);
        return difficultyAdjustedContent[targetIndex];
    }

    /**
      * Returns a target to be used in trial which should be a target already known to the user
      * (ie is isKnown(target)==true)
      */
    private ContentData getEasyTarget()
    {
        List<int> knownTargets = new List<int>();
        for (int i = 0; i < difficultyAdjustedContent.Count; i++)
        {
            if (isKnown(difficultyAdjustedContent[i].content))
            {
                knownTargets.Add(i);
            }
        }

        if (knownTargets.Count > 0)
        {
            int minShowTimesSoFar = PlayerKnowledge.GetShownCount(difficultyAdjustedContent[knownTargets[0]].content);
            for (int i = 0; i < knownTargets.Count; i++)
            {
                int shownCountTmp = PlayerKnowledge.GetShownCount(difficultyAdjustedContent[knownTargets[i]].content);
                if (shownCountTmp < minShowTimesSoFar)
                {
                    minShowTimesSoFar = shownCountTmp;
                }
            }
            List<int> leastShownCounts = new List<int>();
            for (int i = 0; i < knownTargets.Count; i++)
            {
                int shownCountTmp = PlayerKnowledge.GetShownCount(difficultyAdjustedContent[knownTargets[i]].content);
                if (shownCountTmp == minShowTimesSoFar)
                {
                    leastShownCounts.Add(knownTargets[i]);
                }
            }
            // Each least-shown known item is added two more times, so it gets three entries in the
            // draw instead of one.
            foreach (int item in leastShownCounts)
            {
                for (int i = 0; i < 2; i++)
                {
                    knownTargets.Add(item);
                }
            }

            int targetIndex = targetSelector.GetTarget(knownTargets, this.rand);

            return difficultyAdjustedContent[targetIndex];
        }

        return null;
    }

    /**
      * Return one arbitary instance of targetData that player knows how to read
      */
    private string getTarget(ContentData targetData)
    {
        if (targetData == null)
            return null;

        if (targetData.instances.Count == 0)
            return targetData.content;

        List<string> assumedLetters = new List<string>();

        foreach (string instance in targetData.instances)
        {
            // In word dimensions, instances that use unknown letters are skipped unless letter
            // knowledge is assumed.
            if (requirementType.Equals(RequirementType.knowsCharacters)
                    && !assumeLetterKnowledge && !knowsAlphabet(instance))
                continue;

            assumedLetters.Add(instance);
        }

        if (assumedLetters.Count == 0)
            return null;

        return targetSelector.GetTarget(assumedLetters, this.rand);
    }

    /**
      * Called once trial has been resolved to inform the dimension data
      */
    public void trialFinished(TrialResult trialResult, bool recordResult, int itemsCount, int repeatCount)
    {
        if (trialResult.Equals(TrialResult.CorrectOnFirst))
            previousTrialAnswers.AddLast(1.0 - 1.0 / (double)itemsCount); //Add partial score only if correct option was found before anything else
        else //Incorrect by default or selected an incorrect target at some point
            previousTrialAnswers.AddLast(0.0);

        if (recordResult)
        {
            if (!trialResult.Equals(TrialResult.CorrectOnFirst))
            {
                PlayerKnowledge.ResetItemKnowledge(previousContent.content);
            }

            // Only the first attempt of a trial changes the distractor count. Repeats do not.
            if (repeatCount == 0)
            {
                distractorGenerator.trialFinished(previousContent.content, trialResult);
            }
        }
    }

    public void playerSelectedSomething(string answer, bool recordResult, float knowledgeChange)
    {
        if (!recordResult)
            return;

        PlayerKnowledge.ChangeKnowledge(previousContent.content, knowledgeChange);

        // This is a stable split: known items come first and unknown items after, each group
        // keeping its order. The hard target, easy target and distractor picks all rely on this
        // order.
        List<ContentData> sortedList = new List<ContentData>();
        foreach (ContentData data in difficultyAdjustedContent)
        {
            if (isKnown(data.content))
            {
                sortedList.Add(data);
            }
        }
        foreach (ContentData data in difficultyAdjustedContent)
        {
            if (!isKnown(data.content))
            {
                sortedList.Add(data);
            }

        }

        difficultyAdjustedContent = sortedList;
    }

    /**
      * Checks if all letters of given content are known
      * by the user
      */
    protected bool knowsAlphabet(string content)
    {
        for (int i = 0; i < content.Length; i++)
        {
            // Characters that are not letters, such as spaces or punctuation, never block a word.
            if (!char.IsLetter(content[i]))
                continue;

            if (!isKnown(content[i].ToString()))
                return false;
        }
        return true;
    }

    /**
      * Returns true if given content can be asked to the player
      */
    protected bool canAsk(ContentData contentData)
    {
        if (requirementType.Equals(RequirementType.knowsNothing))
            return true;

        bool allow = false;
        if (requirementType.Equals(RequirementType.knowsCharacters))
        {
            //Do we assume that all letters are already known
            if (assumeLetterKnowledge)
                allow = true;
            else if (contentData.instances.Count > 0)
            {
                foreach (string instance in contentData.instances)
                {
                    if (knowsAlphabet(instance))
                    {
                        allow = true;
                        break;
                    }
                }
            }
            else if (knowsAlphabet(contentData.content))
                allow = true;
        }

        if (!allow)
            return false;


        return true;
    }

    public List<ContentData> getDifficultyAdjustedContent()
    {
        return difficultyAdjustedContent;
    }

    /**
      * Checks if given content is fully acquired
      */
    protected bool isKnown(string content)
    {
        //Minimum is that all distractors are known before playing this target
        if (PlayerKnowledge.GetDistractorsCount(content) >= distractorGenerator.getMaxDistractorsToKnow()
                && PlayerKnowledge.GetItemKnowledge(content) >= correctLimit)
            return true;

        return false;
    }

    /**
      * Returns the number of contents in difficultyAdjustedContent that
      * player has already acquired
      */
    public int getKnownCount()
    {
        int count = 0;
        foreach (ContentData data in difficultyAdjustedContent)
        {
            if (isKnown(data.content))
            {
                count++;
            }
        }
        return count;
    }

    /**
      * Returns a value in range [0.0, 1.0] which indicates what
      * percentage of this dimension has been learned
      *
      */
    public float getPercentageKnown()
    {
        // With no content this is 0/0, which gives NaN.
        return (float)getKnownCount() / (float)difficultyAdjustedContent.Count;
    }

    /**
      * Clears the last X trial history from the adaptation calculations
      */
    public void clearPreviousTrialKnowledge()
    {
        previousTrialAnswers.Clear();
    }

    public string getName()
    {
        return dimensionName;
    }

    public ContentRegularityType getContentType()
    {
        return contentType;
    }
}

/**
  * Keeps track of the done distractors
  */
public class SpelEttLetterDistractorGenerator : SpelEttDistractorGenerator
{
    private int maxDistractors;
    private int maxDistractorToKnow;
    private int minDistractors;
    private int forceDistractors;

    public SpelEttLetterDistractorGenerator(int maxNumberOfDistractors, int maxDistractorToKnow,
                    int minDistractors, int forceDistractors)
    {
        this.forceDistractors = forceDistractors;

        // A non-negative forceDistractors fixes the minimum, the maximum and the known-threshold
        // to that single value.
        if (forceDistractors >= 0)
        {
            minDistractors = forceDistractors;
            maxNumberOfDistractors = forceDistractors;
            maxDistractorToKnow = forceDistractors;
        }

        this.minDistractors = minDistractors;
        this.maxDistractors = maxNumberOfDistractors;

        // Swapped bounds are logged and then exchanged, so min is never above max.
        if (this.minDistractors > maxDistractors)
        {
            Debug.LogError("WARNING: Min distractors (" + this.minDistractors + ") is larger than max (" + maxDistractors + ")!");

            int tmp = this.minDistractors;
            this.minDistractors = maxDistractors;
            maxDistractors = tmp;
        }

        this.maxDistractorToKnow = maxDistractorToKnow;
    }

    /**
      * From how many distractors the player must know before this
      * target is acquired
      */
    public int getMaxDistractorsToKnow()
    {
        return maxDistractorToKnow;
    }

    public int getMaxDistractors()
    {
        return maxDistractors;
    }

    public int getMinDistractors()
    {
        return minDistractors;
    }

    /**
      * Generates distractors to be used with a given trial from given adjusted content dimension
      *
      * @param target The target using which the trial is being constructed
      * @param adjustedContentDimension A list of contents of difficulty adjusted order
      * @param content The content data of the target
      * @return Returns the TrialItems to use as distractors in the given target
      */
    public List<TrialItem> getDistractors(List<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
    {
        List<TrialItem> ret = new List<TrialItem>();

        int distractorsCountForCurrentTarget = PlayerKnowledge.GetDistractorsCount(content.content);
        // The stored count is clamped to the range min to max.
        distractorsCountForCurrentTarget = Mathf.Min(getMaxDistractors(), Mathf.Max(getMinDistractors(), distractorsCountForCurrentTarget));

        if (forceDistractors >= 0)
        {
            distractorsCountForCurrentTarget = forceDistractors;
            if (forceDistractors == 0)
            {
                return ret;
            }
        }

        // The count is kept at one or more and saved, so the stored value never falls behind what
        // is shown.
        if (distractorsCountForCurrentTarget < 1)
        {
            distractorsCountForCurrentTarget = 1;
            PlayerKnowledge.SetDistractorsCount(content.content, 1);
        }
        else if (distractorsCountForCurrentTarget > PlayerKnowledge.GetDistractorsCount(content.content))
        {
            PlayerKnowledge.SetDistractorsCount(content.content, distractorsCountForCurrentTarget);
        }

        if (content.instances.Count > 0)
        {
            // Other instances of the target are used as distractors first. They count against the
            // total, and the method returns as soon as the total is reached.
            int addedHypenceDistractors = 0;
            foreach (string instance in content.instances)
            {
                if (instance.EqualsIgnoreCase(target.RichText))
                    continue;
                TrialItem distractor = new TrialItem(instance, instance, string.Empty);
                ret.Add(distractor);
                addedHypenceDistractors++;

                if (ret.Count >= distractorsCountForCurrentTarget)
                {
                    return ret;
                }
            }
            distractorsCountForCurrentTarget -= addedHypenceDistractors;
            if (distractorsCountForCurrentTarget < 0)
            {
                distractorsCountForCurrentTarget = 0;
            }
        }

        if (distractorsCountForCurrentTarget > 0)
        {

            int where = 0;
            // If the target is not found, the distance is measured from index 0.
            for (int i = 0; i < adjustedContentDimension.Count; i++)
            {
                if (adjustedContentDimension[i].content.EqualsIgnoreCase(target.RichText))
                {
                    where = i;
                    break;
                }
            }

            //Use only a couple of the letters most after target selected to act as distractors
            List<int> useThese = new List<int>();
            for (int i = 0; i < adjustedContentDimension.Count; i++)
            {
                if (adjustedContentDimension[i].instances.Count > 0)
                {
                    continue;
                }

                bool containsAlready = false;
                foreach (TrialItem item in ret)
                {
                    if (item.RichText.EqualsIgnoreCase(adjustedContentDimension[i].content))
                    {
                        containsAlready = true;
                        break;
                    }
                }
                if (containsAlready)
                {
                    continue;
                }

                int distance = Mathf.Abs(i - where);
                int howMany = 0;

                // Items closer to the target in the sorted order get more weight: 4 entries at
                // distance 1, 2 at distance 2 and 1 beyond that. For example, with the target at
                // index 5, index 4 gets 4 entries and index 8 gets 1.
                if (distance == 0) continue;
                if (distance == 1) howMany += 4;
                else if (distance == 2) howMany += 2;
                else howMany += 1;

                for (int j = 0; j < howMany; j++)
                {
                    useThese.Add(i);
                }
            }

            for (int i = 0; i < distractorsCountForCurrentTarget; i++)
            {
                // Each chosen item is removed from the pool, so no item is used twice. If the pool
                // runs out before enough are chosen, fewer distractors are returned.
                if (useThese.Count == 0)
                    break;
                int chosen = useThese[RandRange.RandInt(0, useThese.Count)];
                string distractorString = adjustedContentDimension[chosen].content;

                TrialItem distractor = new TrialItem(distractorString, distractorString, string.Empty);
                ret.Add(distractor);
                
                //Remove all instances of the chosen distractor making another distractor to be chosen less likely
                for (int j = 0; j < useThese.Count; j++)
                {
                    if (useThese[j].Equals(chosen))
                    {
                        useThese.RemoveAt(j);
                        j--;
                    }
                }

            }
        }

        return ret;
    }

    public void trialFinished(string target, TrialResult trialResult)
    {
        int distractorsCountForCurrentTarget = PlayerKnowledge.GetDistractorsCount(target);
        distractorsCountForCurrentTarget = Mathf.Max(getMinDistractors(), distractorsCountForCurrentTarget);

        if (distractorsCountForCurrentTarget < 1)
        {
            distractorsCountForCurrentTarget = 1;
        }

        // A first-try hit adds one distractor up to the maximum. Any other result removes one, but
        // never below one.
        if (trialResult == TrialResult.CorrectOnFirst)
        {
            if (distractorsCountForCurrentTarget < getMaxDistractors())
            {
                PlayerKnowledge.IncreaseDistractorsCount(target, 1);
            }
        }
        else
        {
            if (distractorsCountForCurrentTarget > 1)
            {
                PlayerKnowledge.IncreaseDistractorsCount(target, -1);
            }
        }
    }
}
