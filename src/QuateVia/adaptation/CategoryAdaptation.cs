/*
 * Builds multiple-choice trials from category lines. SetContent parses each pipe-separated line
 * into a category and queues every target category itemOccurs times, so SetupAdaptation has to
 * have read the counts first. Each trial draws a random queued category and shows its instruction
 * text and sounds. It mixes up to targetCount of that category's own items with up to
 * distractorCount items from the categories it names as distractors. The chosen queue index stays
 * in previousIndex across calls. TrialFinished removes that entry unless the trial was canceled,
 * so a canceled category is offered again and the queue length equals the trials left.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.adaptation
{
    public class CategoryAdaptation : AdaptationBase
    {
        /// <summary>
        /// Keys read by SetupAdaptation; each read passes the matching field's current value as the
        /// default.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(int))] itemOccurs, // how many times the target category appears in the content per round || appeared
            [Template(typeof(int))] targetCount, // number of correct options || @targetItemCount, correctOptionCount, zalnenorEffect, number_of_correct_options
            [Template(typeof(int))] distractorCount, // number of incorrect options || @distractorItemCount, numberOfIncorrectOptions, number_of_incorrect_options, wrongOptionCount
        }
        
        /// <summary>
        /// One parsed content line: targets holds this category's own items, and
        /// distractorCategories holds names of other categories whose items become wrong options.
        /// </summary>
        private class Category
        {
            public bool isTargetCategory;
            public string categoryName;

            public string instructionText;
            public string instructionSoundName;

            public List<TrialItem> targets = new List<TrialItem>();
            public List<string> distractorCategories = new List<string>();
        }
                
        /// <summary>
        /// Every parsed category, target or not, searched by name in GetCategory when distractors
        /// are collected.
        /// </summary>
        private List<Category> categories;
        
        /// <summary>
        /// Queue of remaining rounds, with one entry per occurrence: two target categories with
        /// itemOccurs 3 give six entries and six trials.
        /// </summary>
        private List<Category> targetCategories;

        // default values
        private int itemOccurs = 1;
        private int targetCount = 3;
        private int distractorCount = 6;

        /// <summary>
        /// Index into targetCategories of the category being shown; -1 means a new one is drawn on
        /// the next trial.
        /// </summary>
        private int previousIndex = -1;
        
        public override void SetupAdaptation()
        {
            // SetContent uses itemOccurs to fill the queue, so these reads must happen before
            // content is set.
            itemOccurs = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.itemOccurs, itemOccurs);
            targetCount = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.targetCount, targetCount);
            distractorCount = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.distractorCount, distractorCount);
        }

        public override void SetContent(IList<string> content)
        {
            categories = new List<Category>();
            targetCategories = new List<Category>();
            
            foreach (string line in content)
            {
                Category category = ParseCategory(line);
                categories.Add(category);
                if (category.isTargetCategory)
                {
                    for (int i = 0; i < itemOccurs; i++)
                    {
                        targetCategories.Add(category);
                    }
                }
            }
        }

        /// <summary>
        /// Expects at least five '|'-separated fields in this order: target flag, name, item list,
        /// instruction text with an optional [sound], and distractor category names. A line with
        /// fewer fields throws IndexOutOfRangeException.
        /// </summary>
        private Category ParseCategory(string line)
        {
            string[] lineSplit = line.Split('|');
            Category category = new Category();
            int lineSplitIndex = 0;

            string topField = lineSplit[lineSplitIndex++].Trim();
            // Only the exact trimmed value "1" marks a target category; any other value keeps the
            // category out of the trial queue, though other categories can still name it as a
            // distractor source.
            category.isTargetCategory = topField == "1";
            category.categoryName = lineSplit[lineSplitIndex++].Trim();
                
            topField = lineSplit[lineSplitIndex++].Trim();
            string[] topSplit = stringutils.StringParser.SplitString(topField);
            foreach (string t in topSplit)
            {
                // Each item uses the same string for both constructor arguments.
                TrialItem item = new TrialItem(t, t);
                category.targets.Add(item);
            }

            category.instructionText = lineSplit[lineSplitIndex++].Trim();
            // check for sound instruction in square brackets
            int soundIndex = category.instructionText.IndexOf('[');
            // For "Pick the fruit [fruit_snd]" the sound name becomes "fruit_snd" and the text
            // becomes "Pick the fruit"; a bracket at position 0 is not treated as a sound because
            // the test requires an index greater than zero.
            if (soundIndex > 0)
            {
                int endIndex = category.instructionText.IndexOf(']');
                category.instructionSoundName = category.instructionText.Substring(soundIndex + 1, endIndex - soundIndex - 1).Trim();
                category.instructionText = category.instructionText.Substring(0, soundIndex).Trim();
            }
            
            topField = lineSplit[lineSplitIndex++].Trim();
            category.distractorCategories = new List<string>(stringutils.StringParser.SplitString(topField));
                
            return category;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return targetCategories.Count;
        }

        /// <summary>
        /// Reuses previousIndex when it is set, so a category whose trial was canceled is rebuilt
        /// with a fresh random selection of items.
        /// </summary>
        public override Trial GetNextTrialInternal()
        {
            if (previousIndex < 0)
            {
                // Unity's integer Random.Range excludes the upper bound, so the drawn index is one
                // of the queue's positions.
                previousIndex = Random.Range(0, targetCategories.Count);
            }
            Category currentCategory = targetCategories[previousIndex];
            Trial t = new Trial();
            t.IsMultipleChoice = true;
            string soundFolder = levelSettings.trialSettings.soundFolder;
            
            if (currentCategory.instructionSoundName != null)
            {
                // The bracketed name may hold several sounds; each piece returned by SplitString
                // becomes its own sound instruction, in order.
                string[] instructionSplit = stringutils.StringParser.SplitString(currentCategory.instructionSoundName);
                foreach (string s in instructionSplit)
                {
                    string soundName = s;
                    // Names without a '/' get the level's sound folder in front, with a separator
                    // added only when the folder lacks a trailing one: folder "voice" and name
                    // "cat" give "voice/cat". A name already containing '/' is kept as is.
                    if (!string.IsNullOrEmpty(soundFolder) && !soundName.Contains('/'))
                    {
                        if (soundFolder.EndsWith("/"))
                        {
                            soundName = soundFolder + soundName;
                        }
                        else
                        {
                            soundName = soundFolder + '/' + soundName;   
                        }
                    }
                    sound.RandomSound instructionSound = new sound.RandomSound(new string[]{soundName});
                    t.AddSoundInstruction(instructionSound);
                }
            }
            t.TextInstruction = currentCategory.instructionText;

            List<TrialItem> trialItems = new List<TrialItem>();
            
            // Add target items
            // Shuffle target items first, select possible distractors second in case some distractors are also targets in another category
            List<TrialItem> targetItemOptions = new List<TrialItem>(currentCategory.targets);
            targetItemOptions.Shuffle();
            for (int i = 0; i < targetCount && i < targetItemOptions.Count; i++) // either targetCount, or maximum number of available targets
            {
                // The copies are marked as targets, so the category's stored items stay unchanged
                // for later rounds.
                TrialItem ti = targetItemOptions[i].Clone();
                ti.isTarget = true;
                trialItems.Add(ti);
            }

            // Add distractor items
            // Get all available distractors and randomize them, then select distractorCount first ones
            List<TrialItem> distractorOptions = GetDistractors(currentCategory);
            distractorOptions.Shuffle();
            for (int i = 0; i < distractorCount && i < distractorOptions.Count; i++) // either distractorCount, or maximum number of available distractors
            {
                // These items are already clones made by GetDistractors, so they go into the trial
                // directly.
                trialItems.Add(distractorOptions[i]);
            }
            
            // shuffle targets and distractors together
            trialItems.Shuffle();
            
            // pass trial items to Trial
            t.AddItems(trialItems);
            
            return t;
        }

        /// <summary>
        /// Clones every item of every named distractor category, in listed order; a name listed
        /// twice contributes its items twice.
        /// </summary>
        private List<TrialItem> GetDistractors(Category category)
        {
            List<TrialItem> distractors = new List<TrialItem>();
            foreach (string cat in category.distractorCategories)
            {
                Category distractorCategory = GetCategory(cat);
                for (int i = 0; i < distractorCategory.targets.Count; i++)
                {
                    // create a new instance of trial item so item properties can be changed independently of the category
                    TrialItem item = distractorCategory.targets[i].Clone();
                    item.isTarget = false;
                    distractors.Add(item);
                }
            }

            return distractors;
        }

        /// <summary>
        /// Linear search with exact, case-sensitive comparison: the first category with a matching
        /// name wins, and null is returned when none matches.
        /// </summary>
        private Category GetCategory(string catName)
        {
            for (int i = 0; i < categories.Count; i++)
            {
                if (categories[i].categoryName == catName)
                {
                    return categories[i];
                }
            }
            return null;
        }

        public override void TrialFinished(ingame.TrialResult trialResult, int answerClickedTimes)
        {
            // Remove the last category added if trial was not canceled
            if (trialResult != ingame.TrialResult.Canceled)
            {
                // Removing the drawn entry shrinks the queue that GetTrialsLeft reports, and the
                // reset to -1 forces a new random draw next time.
                targetCategories.RemoveAt(previousIndex);
                previousIndex = -1;
            }
        }
    }
}
