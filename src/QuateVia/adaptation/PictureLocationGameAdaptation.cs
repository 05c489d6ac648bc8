/*
 * Builds picture-location trials: each trial names one item and gives a text hint saying which
 * background to place it on. SetContent loads the item and background description files, and
 * CreateTrials then picks the backgrounds and one item per trial. GetNextTrialInternal chooses a
 * background other than the one the item is on, preferring an empty one. It writes either an easy
 * hint or a category hint line with the item name filled in, sometimes adding a distractor
 * sentence. A per-player progressIndex sets the trial count, whether easy hints appear and how
 * often distractors are added, and EndAdaptation moves it up or down from the level's time and
 * accuracy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.ingame;
using QuateVia.sound;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.adaptation
{
    public class PictureLocationGameAdaptation : AdaptationBase
    {
        /// <summary>
        /// This is the trial being handed out. GetNextTrialInternal sets it, and Addhint adds the
        /// hint text and the target background to it.
        /// </summary>
        private Trial trial;

        /// <summary>
        /// The value is kept in the current player's progress settings under
        /// PictureLocationGameIndex, with 0 when it is unset.
        /// </summary>
        public float progressIndex
        {
            get
            {
                return QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.PictureLocationGameIndex, 0f);
            }
            set
            {
                QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.PictureLocationGameIndex, value);
                Debug.Log("Progress at "+value);
            }
        }

        public LocationItem CurrentItem;
        public LocationBackground CurrentBack;
        /// <summary>
        /// start holds the START background, which supplies the intro texts. distractors holds the
        /// DISTRACTORS background. Neither is placed in the backgrounds list.
        /// </summary>
        private LocationBackground start, distractors;
        /// <summary>
        /// This stays -1 until SetupAdaptation sets it, and TrialFinished counts it down.
        /// </summary>
        private int trialsLeft = -1;

        /// <summary>
        /// Categories are keyed by their full CATEGORY_ line text, the same string stored in each
        /// item's category field.
        /// </summary>
        Dictionary<string, LocationItemCategory> categories = new Dictionary<string, LocationItemCategory>();

        List<LocationBackground> backgrounds = new List<LocationBackground>();
        List<LocationItem> availableItems = new List<LocationItem>();
        /// <summary>
        /// usedItems and usedBackgrounds are created in CreateTrials and stay null until it runs.
        /// </summary>
        List<LocationItem> usedItems;
        List<LocationBackground> usedBackgrounds;
        List<Trial> trials = new List<Trial>();
        /// <summary>
        /// This is the index of the next prepared trial to hand out.
        /// </summary>
        int trialIndex = 0;

        /// <summary>
        /// One background parsed from a backgrounds file. Its hint lines carry a CATEGORY_
        /// placeholder, and its easy hints carry the word OBJECT as a placeholder.
        /// </summary>
        public class LocationBackground
        {
            public string name;
            public List<string> preDistractors = new List<string>();
            public List<string> postDistractors = new List<string>();
            public List<string> hintLines = new List<string>();
            /// <summary>
            /// The LocationItem.CurrentlyOnBackground setter keeps this field in step.
            /// </summary>
            public LocationItem itemOnSlot;
            internal List<string> pictures = new List<string>();
            internal List<string> easyhints = new List<string>();

            internal bool usedUp;

            public LocationBackground(string name)
            {
                this.name = name;
            }
        }

        public class LocationItem
        {
            public string name;
            public string category;
            LocationBackground currentlyOnBackground;
            public LocationBackground CurrentlyOnBackground
            {
                get
                {
                    return currentlyOnBackground;
                }
                // The setter frees the slot of the previous background and then claims the new
                // one, so an item occupies at most one background at a time.
                set
                {
                    if (currentlyOnBackground != null)
                    {
                        currentlyOnBackground.itemOnSlot = null;
                    }
                    currentlyOnBackground = value;
                    currentlyOnBackground.itemOnSlot = this;
                }
            }
            /// <summary>
            /// This is set by a DONT_ALLOW_EASY line in the items file and makes the item always
            /// get a category hint.
            /// </summary>
            internal bool dontAllowEasy;
            public List<string> distractors = new List<string>();
            internal List<string> pictures = new List<string>();

            public LocationItem(string name)
            {
                this.name = name;
            }

        }

        class LocationItemCategory
        {
            internal List<LocationItem> items = new List<LocationItem>();

            public LocationItemCategory(string name)
            {
            }
        }

        public override Trial GetNextTrialInternal()
        {
            // Returns null once every trial made by CreateTrials has been handed out.
            if (trialIndex >= trials.Count)
            {
                return null;
            }
            trial = trials[trialIndex];
            trialIndex++;
            // firstTarget is the item CreateTrials added, and its name is matched back to the
            // LocationItem it came from.
            string firstTargetName = trial.firstTarget.name;
            CurrentItem = null;
            foreach (var i in availableItems)
            {
                if (i.name == firstTargetName)
                {
                    CurrentItem = i;
                    break;
                }
            }
            // After the shuffle, the loop skips used-up backgrounds and the item's own background.
            // It stops at the first empty one; if none is empty, it keeps the last eligible one in
            // shuffled order.
            usedBackgrounds.Shuffle();
            LocationBackground possibleBack = null;
            foreach (var back in usedBackgrounds)
            {
                if (back.usedUp)
                {
                    continue;
                }
                if (back.name == CurrentItem.CurrentlyOnBackground.name)
                {
                    continue;
                }
                possibleBack = back;
                if (back.itemOnSlot == null)
                {
                    break;
                }
            }

            if (possibleBack != null)
            {
                // Easy hints are used while progress is at most 1, unless the item forbids them.
                if (progressIndex <= 1 && !CurrentItem.dontAllowEasy)
                {
                    possibleBack.easyhints.Shuffle();
                    // After the shuffle, easyhints[0] is a random easy line. OBJECT in it is
                    // replaced by the item name, capitalized when it starts a sentence.
                    var s = CapitalizeItemName(CurrentItem, possibleBack.easyhints[0], "OBJECT");
                    var actual = possibleBack.easyhints[0].Replace("OBJECT", s);
                    CurrentBack = possibleBack;
                    return Addhint(possibleBack, actual);
                }
                else
                {
                    // After shuffling, the loop takes the first hint line whose category matches
                    // the item's category.
                    possibleBack.hintLines.Shuffle();

                    for (int i = 0; i < possibleBack.hintLines.Count; i++)
                    {
                        var line = possibleBack.hintLines[i];
                        // The category token starts at CATEGORY_ and ends at the first character
                        // that is not a letter or digit. The scan begins one character past the
                        // underscore. For example, "Put CATEGORY_CUP on the table." gives
                        // "CATEGORY_CUP".
                        var catStart = line.IndexOf("CATEGORY_");
                        var catEnd = catStart + 10;
                        for (int j = catEnd; j < line.Length; j++)
                        {
                            if (!char.IsLetterOrDigit(line[j]))
                            {
                                catEnd = j;
                                break;
                            }
                        }
                        var catname = line.Substring(catStart, catEnd - catStart);
                        // Lines for other categories are skipped. If no line matches, control
                        // falls through to the error log and null is returned.
                        if (CurrentItem.category != catname)
                        {
                            continue;
                        }

                        var itemname = CapitalizeItemName(CurrentItem, line, catname);
                        var actual = line.Replace(catname, itemname);

                        // The first letter is raised in case the line begins with the placeholder.
                        actual = char.ToUpperInvariant(actual[0]) + actual.Substring(1);

                        // Despite the name, this counts every sentence end, meaning '.', '!' and
                        // '?'. "Put the cup on the table." counts 1, so a distractor may be added;
                        // a two-sentence hint gets none.
                        int questionMarks = 0;
                        foreach (var c in actual)
                        {
                            if (c == '.' || c == '!' || c == '?')
                            {
                                questionMarks++;
                            }
                        }

                        if (questionMarks <= 1)
                        {
                            actual = AddDistractor(CurrentItem, possibleBack, actual);
                        }

                        CurrentBack = possibleBack;
                        return Addhint(possibleBack, actual);
                    }

                }
            }
            // Reached when no background is eligible, or when no hint line matches the item's
            // category.
            Debug.LogError("Couldn't find a suitable place to locate " + firstTargetName);
            return null;
        }

        /// <summary>
        /// Inserts rich-text space tags when there is no player or progress, or when syllable marks
        /// are on; otherwise the text is returned unchanged.
        /// </summary>
        public static string HandleTextSpacingForHyphenation(string text, bool widerSpaces = true)
        {
            // Add some space around hyphen to avoid unwanted hyphenation.

            if (QuateVia.player.PlayerHandler.CurrentPlayer == null ||
                QuateVia.player.PlayerHandler.CurrentPlayer.progress == null ||
                QuateVia.player.PlayerHandler.CurrentPlayer.progress.SyllableMarksOn())
            {
                // A negative space on each side pulls the syllable dot toward its neighbours.
                text = text.Replace("·", "<space=-0.1em>·<space=-0.1em>");

                if (widerSpaces)
                    text = text.Replace(" ", "<space=1em> ");
            }

            return text;
        }

        /// <summary>
        /// Checks the character two places before the placeholder, which is the one before the
        /// separating space. For "Done. CATEGORY_CUP goes here" that character is '.', so the name
        /// is capitalized. Placeholders near the start of the line are left to the caller.
        /// </summary>
        private static string CapitalizeItemName(LocationItem item, string hintline, string category_)
        {
            var itemname = item.name;
            var index = hintline.IndexOf(category_) - 1;
            if (index > 2)
            {
                char c = hintline[index - 1];
                if (c == '.' || c == '!' || c == '?')
                {
                    itemname = char.ToUpperInvariant(itemname[0]) + itemname.Substring(1);
                }
            }
            return itemname;
        }

        /// <summary>
        /// Upper-cases the hint when the player uses upper case, applies spacing, and adds the
        /// chosen background as the target item of the shared trial.
        /// </summary>
        private Trial Addhint(LocationBackground possibleBack, string hint)
        {
            if (QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase().Equals(ItemCase.UpperCase))
                hint = hint.ToUpperInvariant();
        
            trial.TextInstruction = HandleTextSpacingForHyphenation(hint);
            // The item is built from the background name, with no image.
            TrialItem hintImage = new TrialItem(possibleBack.name, possibleBack.name, null);
            hintImage.isTarget = true;
            trial.AddItem(hintImage);
            return trial;
        }

        /// <summary>
        /// Returns the intro text from the START background: its first hint line when progress is
        /// 0, otherwise a random later line.
        /// </summary>
        internal string GetIntroText()
        {
            string x;
            if (progressIndex == 0)
            {
                x = HandleTextSpacingForHyphenation(start.hintLines[0]);
            }
            else
            {
                // The int overload of Random.Range excludes its upper bound, so the index runs
                // from 1 to Count - 1.
                x = HandleTextSpacingForHyphenation(start.hintLines[UnityEngine.Random.Range(1, start.hintLines.Count)]);
            }

            if (QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase().Equals(ItemCase.UpperCase))
                x = x.ToUpperInvariant();

            return x;
        }

        private string AddDistractor(LocationItem item, LocationBackground possibleBack, string hint)
        {
            var flatteningStart = 6f;
            var flatteningEnd = 22f;
            // This is a linear ramp over progress: 6 gives 0, 14 gives 0.5 and 22 gives 1. Below 6
            // it is negative, so no distractor is added; above 22 one always is.
            var incorrectPercentage = (progressIndex - flatteningStart) / (flatteningEnd - flatteningStart);
            if (UnityEngine.Random.Range(0f, 1f) < incorrectPercentage)
            {
                // Half the time the distractor comes from the background and half the time from
                // the item. Each then goes after or before the hint with equal chance, and an
                // empty list leaves the hint unchanged.
                bool useBackground = UnityEngine.Random.Range(0, 2) == 0;
                if (useBackground)
                {
                    if (UnityEngine.Random.Range(0, 2) == 0)
                    {
                        if (possibleBack.postDistractors.Count > 0)
                        {
                            hint += " " + possibleBack.postDistractors[UnityEngine.Random.Range(0, possibleBack.postDistractors.Count)];
                        }
                    }
                    else
                    {
                        if (possibleBack.preDistractors.Count > 0)
                        {
                            hint = possibleBack.preDistractors[UnityEngine.Random.Range(0, possibleBack.preDistractors.Count)] + " " + hint;
                        }
                    }
                }
                else
                {
                    if (item.distractors.Count > 0)
                    {
                        if (UnityEngine.Random.Range(0, 2) == 0)
                        {
                            hint += " " + item.distractors[UnityEngine.Random.Range(0, item.distractors.Count)];
                        }
                        else
                        {
                            hint = item.distractors[UnityEngine.Random.Range(0, item.distractors.Count)] + " " + hint;
                        }
                    }
                }
            }
            // Spacing is left to Addhint, which runs the spacing pass on the whole hint.
            return hint;
        }

        /// <summary>
        /// Returns the backgrounds chosen by CreateTrials, which is null before SetContent runs.
        /// </summary>
        internal List<LocationBackground> GetBackgrounds()
        {
            return usedBackgrounds;
        }

        /// <summary>
        /// Returns the items given trials by CreateTrials, which is null before SetContent runs.
        /// </summary>
        internal List<LocationItem> GetLocationItems()
        {
            return usedItems;
        }


        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return trialsLeft;
        }


        public override void SetupAdaptation()
        {
            // Without a selected player, progress starts at a random whole value from 0 to 24.
            if (!QuateVia.player.PlayerHandler.IsPlayerSelected)
            {
                //If it's demo mode, start from somewhere random, for now.
                progressIndex = UnityEngine.Random.Range(0, 25);
            }

            int maxAllowedLevelTrials = 10;
            // For example, progress 0 gives 2 trials and progress 5 gives 2 + 2 = 4. Progress 16
            // or more reaches the cap of 10.
            trialsLeft = Mathf.Min(maxAllowedLevelTrials, 2 + (int)(progressIndex / 2));

        }

        /// <summary>
        /// Progress moves only on a passed level, and the first pass always raises 0 to 1.
        /// </summary>
        public override void EndAdaptation(ProtoMiniLog log, LevelResult result)
        {
            if (result == LevelResult.Passed)
            {
                if (progressIndex == 0)
                {
                    progressIndex = 1;
                }
                else
                {
                    float totalTime = log.GetTotalTrialTime();
                    float correctedPercnetage = 0;
                    if (log.trials.Count > 0)
                    {
                        // This is the fraction of logged trials counted correct; it stays 0 when
                        // nothing was logged.
                        correctedPercnetage = (float)log.GetCorrectTrialCount() / log.trials.Count;
                    }
                    // With a desired content time of 100, finishing under 80 with more than 75%
                    // correct raises progress. Over 140, or under 30% correct, lowers it. Anything
                    // else leaves it unchanged.
                    if (totalTime < levelSettings.passSettings.desiredContentTime * 0.8f
                         && correctedPercnetage > 0.75f
                        )
                    {
                        //Player won quickly
                        progressIndex++;
                    }
                    else if (totalTime > levelSettings.passSettings.desiredContentTime * 1.4f
                        || correctedPercnetage < 0.3f
                        )
                    {
                        //Tough level, lower the difficulty a bit.
                        progressIndex--;
                    }
                }
            }
        }



        /// <summary>
        /// Counts down once per non-canceled trial and never goes below 0.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
                return;

            if (trialsLeft > 0)
            {
                trialsLeft--;
            }
        }

        /// <summary>
        /// Content lines take the form key=value. The first pass loads every items file before the
        /// second loads any backgrounds file, whatever their order in content.
        /// </summary>
        public override void SetContent(IList<String> contentIn)
        {
            for (int i = 0; i < contentIn.Count; i++)
            {
                string[] tmp = contentIn[i].Split('=');
                if (tmp[0].Equals("items"))
                {
                    LoadItems(tmp[1]);
                }

            }
            for (int i = 0; i < contentIn.Count; i++)
            {
                string[] tmp = contentIn[i].Split('=');
                if (tmp[0].Equals("backgrounds"))
                {
                    LoadBackgrounds(tmp[1]);
                }

            }
            // CreateTrials runs only after both passes, so it sees every loaded item and
            // background.
            CreateTrials();
        }

        /// <summary>
        /// Returns the first background in list order that has hint lines and is not yet used, and
        /// records it as used. Otherwise it shuffles and returns any background without hint lines,
        /// unrecorded, or null if there is none.
        /// </summary>
        internal LocationBackground getRandomBackground()
        {
            foreach (var b in backgrounds)
            {
                if (b.hintLines.Count > 0 && !usedBackgrounds.Contains(b))
                {
                    usedBackgrounds.Add(b);
                    return b;
                }
            }
            backgrounds.Shuffle();
            foreach (var b in backgrounds)
            {
                if (b.hintLines.Count == 0)
                {
                    return b;
                }
            }
            Debug.LogError("Out of backgrounds");
            return null;
        }

        private void CreateTrials()
        {
            backgrounds.Shuffle();
            availableItems.Shuffle();
            usedItems = new List<LocationItem>();
            usedBackgrounds = new List<LocationBackground>();
            int backgroundIndex = 0;
            // For example, 4 trials give (int)6.0 + 1 = 7 backgrounds, capped at 15. With
            // trialsLeft still at its initial -1, (int)(-1.5) + 1 is 0, and the loop below makes
            // no trials.
            var backgroundMax = Mathf.Min((15), ((int)(trialsLeft * 1.5f) + 1));
            for (int i = 0; i < backgroundMax; i++)
            {
                LocationBackground b = null;
                // Each pass resumes after the last background taken and skips those without hint
                // lines. Once the list runs out, nothing more is added.
                for (int j = backgroundIndex; j < backgrounds.Count; j++)
                {
                    b = backgrounds[j];
                    if (b.hintLines.Count <= 0)
                    {
                        continue;
                    }
                    backgroundIndex = j + 1;
                    usedBackgrounds.Add(b);
                    break;
                }
            }

            // Makes one trial for each of the first trialsLeft items in shuffled order, each with
            // only the item itself as its target.
            for (int i = 0; i < trialsLeft; i++)
            {
                usedItems.Add(availableItems[i]);
                Trial t = new Trial();
                TrialItem targetImage = new TrialItem(availableItems[i].name, availableItems[i].name, null);
                targetImage.isTarget = true;
                t.AddItem(targetImage);
                trials.Add(t);
            }
        }

        /// <summary>
        /// Reads an items file line by line, where '#' lines and blank lines are skipped. A
        /// CATEGORY_ line opens a category and a "-name" line adds an item to it. DONT_ALLOW_EASY,
        /// P: and D: lines apply to the most recent item.
        /// </summary>
        private void LoadItems(string filename)
        {
            LocationItem i = null;
            LocationItemCategory c = null;
            string catname = null;
            string items = QuateVia.ResourceList.Instance.GetText(filename);
            using (StringReader reader = new StringReader(items))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string s = line.Trim();
                    if (s.Length == 0 || s.StartsWith("#"))
                    {
                        continue;
                    }

                    if (!QuateVia.player.PlayerHandler.CurrentPlayer.progress.SyllableMarksOn())
                    {
                        // With syllable marks off, the syllable dots are removed before parsing.
                        s = s.Replace("·", string.Empty);
                    }

                    if (s.StartsWith("CATEGORY_"))
                    {
                        c = new LocationItemCategory(s);
                        catname = s;
                        // A repeated category name replaces the dictionary entry, but items
                        // already read stay in availableItems.
                        categories[s] = c;
                    }
                    else if (s.StartsWith("DONT_ALLOW_EASY"))
                    {
                        i.dontAllowEasy = true;
                    }
                    else if (s.StartsWith("-"))
                    {
                        i = new LocationItem(s.Substring(1));
                        c.items.Add(i);
                        availableItems.Add(i);
                        i.category = catname;
                    }
                    else if (s.StartsWith("P:"))
                    {
                        i.pictures.Add(s.Substring(2).Trim());
                    }
                    else if (s.StartsWith("D:"))
                    {
                        i.distractors.Add(s.Substring(2).Trim());
                    }
                }

            }
        }

        /// <summary>
        /// Reads a backgrounds file in which a "-name" line starts a background, and the START and
        /// DISTRACTORS names are kept apart. DPre:, DPost:, Easy: and P: lines fill the matching
        /// lists of the current background.
        /// </summary>
        private void LoadBackgrounds(string filename)
        {
            LocationBackground b = null;
            string backgrounds = QuateVia.ResourceList.Instance.GetText(filename);
            using (StringReader reader = new StringReader(backgrounds))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string s = line.Trim();
                    if (s.Length == 0 || s.StartsWith("#"))
                    {
                        continue;
                    }

                    if (!QuateVia.player.PlayerHandler.CurrentPlayer.progress.SyllableMarksOn())
                    {
                        s = s.Replace("·", string.Empty);
                    }

                    if (s.StartsWith("-"))
                    {
                        if (b != null)
                        {
                            // Each background is checked when the next one starts, and the last
                            // one is checked after the loop.
                            VerifyContainsAllCategories(b);
                        }
                        var name = s.Substring(1);
                        b = new LocationBackground(name);
                        if ((name) == "START"){
                            start = b;
                        } else if ((name) == "DISTRACTORS"){
                            distractors = b;
                        } else {
                            this.backgrounds.Add(b);
                        }
                    }
                    else if (s.StartsWith("DPre:"))
                    {
                        b.preDistractors.Add(s.Substring("DPre:".Length).Trim());
                    }
                    else if (s.StartsWith("DPost:"))
                    {
                        b.postDistractors.Add(s.Substring("DPost:".Length).Trim());
                    }
                    else if (s.StartsWith("Easy:"))
                    {
                        b.easyhints.Add(s.Substring("Easy:".Length).Trim());
                    }
                    else if (s.StartsWith("P:"))
                    {
                        b.pictures.Add(s.Substring(2).Trim());
                    }
                    else
                    {
                        // Any line without a known prefix is a category hint line of the current
                        // background.
                        b.hintLines.Add(s);
                    }
                }
            }
            VerifyContainsAllCategories(b);
        }

        private void VerifyContainsAllCategories(LocationBackground current)
        {
        }

        /// <summary>
        /// Reports that per-trial difficulty is not supported by this adaptation.
        /// </summary>
        public override bool IsTrialDifficultySupported()
        {
            return false;
        }
    }
}
