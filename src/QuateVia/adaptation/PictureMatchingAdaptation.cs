/*
 * Runs picture matching: each trial shows every item, with one randomly chosen as the target,
 * until every item has been answered correctly on the first try a configured number of times.
 * Items are parsed one per line, and each line's word, image path and sound path come from the
 * level's folder settings. The word is cased according to the player's letter case. correctCounts
 * holds first-try successes per item name; GetNextTrialInternal leaves finished items out as
 * targets, and GetTrialsLeft sums what each item still needs. ParseItemList uses the letter case
 * saved by SetupAdaptation, so that case applies only when SetupAdaptation runs before SetContent.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.ingame;
using QuateVia.player;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.adaptation
{
    public class PictureMatchingAdaptation : AdaptationBase
    {
        #region Parameters used from level_settings.xml
        public enum AdaptationParams {
            [Template(typeof(int))]
            correctPerItemNeeded
        }
        #endregion Parameters used from level_settings.xml

        private TrialItem target;
        protected List<TrialItem> items = new List<TrialItem>();
        /// <summary>
        /// Counts are keyed by item name, so items that share a name also share one count.
        /// </summary>
        protected Dictionary<string, int> correctCounts = new Dictionary<string, int>();
        protected int correctPerItemNeeded = 3;
        private ItemCase trialItemCase;

        /// <summary>
        /// targetSelector picks each trial's target from the unfinished items, using rand as its
        /// random source.
        /// </summary>
        private TargetSelector targetSelector = new TargetSelector();
        private System.Random rand = new MersenneTwister();

        public PictureMatchingAdaptation() { }

        public override Trial GetNextTrialInternal()
        {
            var possible = new List<TrialItem>(items);
            // Walking backwards lets RemoveAt drop items without shifting the indices still to be
            // visited.
            for (int i = possible.Count - 1; i >= 0; i--)
            {
                var it = possible[i];
                if (correctCounts[it.name] >= correctPerItemNeeded)
                {
                    possible.RemoveAt(i);
                }
            }

            // Once every item has reached the needed count, no further trial is made.
            if (possible.Count <= 0)
            {
                //We have run out.
                return null;
            }

            var t = new Trial();
            // target keeps the chosen clone, so TrialFinished can credit its name.
            target = targetSelector.GetTarget(possible, rand).Clone();
            target.InitItemSound();
            target.isTarget = true;

            t.AddItem(target);
            // Every other item is added by name, including finished ones, so the trial always
            // shows the whole set.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].name.Equals(target.name))
                {
                    continue;
                }
                t.AddItem(items[i].Clone());
            }

            CollectionExtensions.Shuffle(t.Items);
            return t;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // The correct answers each item still needs, summed over all items.
            int left = 0;
            // For example, with 3 needed and counts of 3, 1 and 0, the result is 0 + 2 + 3 = 5.
            foreach (var item in items)
                left += Math.Max(0, correctPerItemNeeded - correctCounts[item.name]);
            return left;
        }

        public override void SetContent(IList<String> content)
        {
            // New content resets all progress.
            correctCounts.Clear();
            items.Clear();
            if (content != null)
            {
                // Null content leaves items empty, so the first trial request returns null.
                items = ParseItemList(content) as List<TrialItem>;
            }
            foreach (var item in items)
            {
                correctCounts[item.name] = 0;
            }
        }

        public override void SetupAdaptation()
        {
            correctPerItemNeeded = this.levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.correctPerItemNeeded, this.correctPerItemNeeded);
            this.trialItemCase = PlayerHandler.CurrentPlayer.progress.GetLetterCase();
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // Only a first-try correct answer counts. Counts can exceed the needed value, which
            // GetTrialsLeft absorbs with Math.Max.
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                correctCounts[target.name]++;
            }
        }

        /// <summary>
        /// Lines that parse to null, such as comment lines and blank lines, are dropped.
        /// </summary>
        protected internal override IList<TrialItem> ParseItemList(IList<string> content)
        {
            if (content == null)
                return null;

            var items = new List<TrialItem>(content.Count);

            var itemCase = this.trialItemCase;

            for (var i = 0; i < content.Count; i++)
            {
                TrialItem item = ParsePictureMatchingItem(content[i], itemCase, levelSettings.trialSettings.soundFolder);
                if (item != null)
                    items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Parses one Picturematching item from a file.
        /// </summary>
        /// <param name="s">one line of text from a file. The word comes first, either quoted or followed by a space or a tab.</param>
        /// <param name="itemCase">upper / lower case</param>
        /// <param name="soundFolder"></param>
        /// <returns>A TrialItem object representing a Picturematching item</returns>
        private TrialItem ParsePictureMatchingItem(string s, ItemCase itemCase, string soundFolder)
        {
            s = s.Trim();

            // Lines starting with ';' or '//', and empty lines, are skipped.
            if (s.StartsWith(";") || s.StartsWith("//") || s.Length == 0)
                return null;

            int startIndex = 0;
            int endIndex = -1;
            // A quoted word runs from after the opening quote to the next quote. If there is no
            // closing quote, it runs to the end of the line.
            if (s.StartsWith("\""))
            {
                startIndex = 1;
                endIndex = s.IndexOf('"', 1);
            }
            else
            {
                // Find a space or a tab as a separator after the word
                endIndex = s.IndexOf(' ');
                int tab = s.IndexOf('\t');
                // The earlier of the first space and the first tab ends the word. For example,
                // "cat\tpic 1" gives "cat".
                if (tab >= 0 && (tab < endIndex || endIndex < 0))
                    endIndex = tab;
            }

            // With no separator, the whole line is the word.
            if (endIndex < 0)
                endIndex = s.Length;
            string word = s.Substring(startIndex, endIndex - startIndex);

            // Any other case leaves the word as written.
            switch (itemCase)
            {
                case ItemCase.LowerCase:
                    word = word.ToLower();
                    break;
                case ItemCase.UpperCase:
                    word = word.ToUpper();
                    break;
            }

            var itemtype = QuateVia.ingame.PictureMatchingGame.MatchingItemType.TextAndImage;
            // The module setting can override the default of showing both text and image.
            itemtype = this.levelSettings.moduleSettings.GetModuleParam(QuateVia.ingame.PictureMatchingGame.ModuleParams.ItemType, itemtype);

            var imageFolder = GetFolder(levelSettings.trialSettings.imageFolder);
            // The folder is taken from the level settings again, and a plain "sound/" folder,
            // matched case-insensitively, gets a picturematching subfolder.
            soundFolder = GetFolder(levelSettings.trialSettings.soundFolder);
            if (soundFolder.EqualsIgnoreCase("sound/"))
                soundFolder += "picturematching/";

            string image = null;
            // Text-only items get no image; every other type gets the image folder plus the word.
            switch (itemtype)
            {
                case QuateVia.ingame.PictureMatchingGame.MatchingItemType.Text:
                    image = null;
                    break;
                case QuateVia.ingame.PictureMatchingGame.MatchingItemType.TextAndImage:
                default:
                    image = imageFolder + word;
                    break;
            }

            // For example, the word "cat" with folder "sound/" gives "sound/picturematching/cat".
            var sound = soundFolder + word;

            var item = new TrialItem(word, word, image);
            item.SoundFolder = soundFolder;
            item.presetSoundName = sound;
            
            return item;
        }

        /// <summary>
        /// Appends a trailing slash when missing, so folder and file name can be joined directly.
        /// </summary>
        private static string GetFolder(string folder)
        {
            if (!folder.EndsWith("/"))
                folder = folder + "/";
            return folder;
        }
    }
}
