/*
 * Builds a mixed batch of letter and easy-word levels that shifts toward easy words as more
 * letters on the letter screen become known. FindNextPlayLevels takes both streams through
 * CopyStream and HandleRestriction and always includes one shuffled letter level. It draws the
 * rest by weighted sampling without replacement. The batch then goes through the generic module
 * chooser and is shuffled again before it is returned.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.levelselector;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelchooser
{
    /// <summary>
    /// Implementation of a level chooser made for spel ett
    /// </summary>
    internal class SpelEttLevelChooser : LevelChooser
    {
        private string easyWordStreamName;
        private string letterStreamName;

        public SpelEttLevelChooser(string letterStream, string easyWordStream) { letterStreamName = letterStream; easyWordStreamName = easyWordStream; }

        public static bool ForceAutomaticReadingLevel { get; set; }

        public bool CanRead(ContentType content)
        {
            throw new NotImplementedException();
        }

        public bool CanSkipLevelsAfterTries()
        {
            return true;
        }

        public virtual List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            GameLevels levels = GameLevels.Instance;
            GameLevelStream letterStream = HandleRestriction(levels.CopyStream(letterStreamName, true), restrictToLevels);
            GameLevelStream easyWordsStream = HandleRestriction(levels.CopyStream(easyWordStreamName, true), restrictToLevels);
            if (letterStream != null) { letterStream.streamLevels.Shuffle(); }
            if (easyWordsStream != null) { easyWordsStream.streamLevels.Shuffle(); }

            List<GameLevel> newLevels = new List<GameLevel>(preferredCount);

            float easyWordProb = 0f;
            if (easyWordsStream.streamLevels.Count > 0)
            {
                // A letter counts as known at knowledge 4 or more in either case. A known ratio of
                // 0.5 or less gives probability 0, 0.75 gives 0.5, and all letters known gives 1.
                int ratioCount = 0;
                string[] keys = GameSettings.generalSettings.letterScreenLetters;
                foreach (string letter in keys)
                {
                    float knowledge = Mathf.Max(PlayerKnowledge.GetItemKnowledge(letter.ToLowerInvariant()), PlayerKnowledge.GetItemKnowledge(letter.ToUpperInvariant()));
                    if (knowledge >= 4f)
                    {
                        ratioCount += 1;
                    }
                }
                float ratio = (float)ratioCount / keys.Length;
                easyWordProb = Math.Max(0, (ratio - 0.5f) * 2);
            }


            // The first shuffled letter level is always included, if any remain.
            if (letterStream.streamLevels.Count > 0)
            {
                newLevels.Add(letterStream.streamLevels[0]);
                letterStream.streamLevels.RemoveAt(0);
            }

            // At most 100 draws are made, so the loop also ends when both streams run dry or weigh
            // zero in total; the batch may then be shorter than preferredCount.
            for (int i = 0; newLevels.Count < preferredCount && i < 100; i++)
            {
                GameLevelStream stream = letterStream;
                float value = UnityEngine.Random.Range(0f, 1f);
                if (value < easyWordProb)
                {
                    stream = easyWordsStream;
                }

                // a bit clumsy
                float probabilitySum = 0f;
                // Weights come from each level's levelProbabilityMultiplier.
                for (int j = 0; j < stream.streamLevels.Count; j++)
                {
                    float prob = stream.streamLevels[j].levelProbabilityMultiplier;
                    probabilitySum += prob;

                }
                float sample = UnityEngine.Random.Range(0f, probabilitySum);
                float counter = 0f;
                // Picks the level whose running weight first exceeds the sample. With weights 1
                // and 3 the sum is 4, and a sample of 2.5 picks the second level. Removing the
                // pick keeps it from being drawn twice.
                for (int j = 0; j < stream.streamLevels.Count; j++)
                {
                    float prob = stream.streamLevels[j].levelProbabilityMultiplier;
                    counter += prob;
                    if (sample < counter)
                    {
                        newLevels.Add(stream.streamLevels[j]);
                        stream.streamLevels.RemoveAt(j);
                        break;

                    }
                }
            }

            genericModuleChooser.ChooseGenericModules(newLevels);

            // Shuffling keeps the guaranteed letter level from always coming first.
            newLevels.Shuffle();
            return newLevels;

        }

        /// <summary>
        /// Removes in place every level whose full name does not exactly match an entry of
        /// restrictToLevels; null leaves the stream unchanged.
        /// </summary>
        private GameLevelStream HandleRestriction(GameLevelStream gameLevelStream, string[] restrictToLevels)
        {
            // Keep only the levels listed in restrictToLevels
            if (restrictToLevels != null)
            {
                for (int i = 0; i < gameLevelStream.streamLevels.Count; i++)
                {
                    bool isRestricted = false;
                    for (int j = 0; j < restrictToLevels.Length; j++)
                    {
                        if (restrictToLevels[j] == gameLevelStream.streamLevels[i].FullName)
                        {
                            isRestricted = true;
                            break;
                        }
                    }
                    if (!isRestricted)
                    {
                        gameLevelStream.streamLevels.RemoveAt(i);
                        // Stepping i back compensates for RemoveAt shifting the next level into
                        // slot i.
                        i--;
                    }
                }
            }
            return gameLevelStream;
        }
    }
}
