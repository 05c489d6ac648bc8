/*
 * Builds a batch of reading-game levels for one player from four level streams: letters, words,
 * fluency and auditory duration. The choice is weighted by how many letters the player knows, the
 * highest word adaptation index and the reading level setting. FindNextPlayLevels filters and
 * shuffles the streams and computes the word-level probability. It first gives the auditory
 * duration path a random chance to fill the whole batch. Only when that adds nothing are letter,
 * word and fluency levels drawn by weighted lottery. When the game collects progress, the batch is
 * then topped up with a progress-capable level and, in automatic mode, a fluency-type level.
 */
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using System;
using System.Collections.Generic;
using QuateVia.adaptation;
using Localization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuateVia.levelchooser
{
    class EkapeliAlkuLevelChooser : LevelChooser
    {
        private string wordStreamName;
        private string letterStreamName;
        private string fluencyStreamName;
        private string auditoryDurationStreamName;

        /// <summary>
        /// Stream names are resolved through GameLevels.Instance on every FindNextPlayLevels call.
        /// The parameter order is letter stream before word stream, unlike the field order.
        /// </summary>
        public EkapeliAlkuLevelChooser(string letterStream, string wordStream, string fluencyStreamName, string auditoryDurationStreamName)
        {
            this.letterStreamName = letterStream;
            this.wordStreamName = wordStream;
            this.fluencyStreamName = fluencyStreamName;
            this.auditoryDurationStreamName = auditoryDurationStreamName;
        }


        /// <summary>
        /// Static, so it applies to every instance. When true, FindNextPlayLevels treats the
        /// setting as Automatic whatever the player chose, while CanRead still reads the player's
        /// own setting.
        /// </summary>
        public static bool ForceAutomaticReadingLevel { get; set; }

        public virtual List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            var levels = GameLevels.Instance;

            // Each stream is narrowed to restrictToLevels before shuffling, so a restricted call
            // can only draw the named levels.
            var letterStream = HandleRestriction(levels.CopyStream(letterStreamName, true), restrictToLevels);
            var wordStream = HandleRestriction(levels.CopyStream(wordStreamName, true), restrictToLevels);
            var fluencyStream = HandleRestriction(levels.CopyStream(fluencyStreamName, true), restrictToLevels);
            var auditoryDurationStream = HandleRestriction(levels.CopyStream(auditoryDurationStreamName, true), restrictToLevels);

            var readingLevelSetting = ForceAutomaticReadingLevel ? ReadingLevelSetting.Automatic : player.PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting();
            
            // Shuffling turns every later "take the first level" into a random pick: the opening
            // word and letter levels in GiveRegularLevels and the auditory duration levels taken
            // from the front.
            if (letterStream != null)
            {
                letterStream.streamLevels.Shuffle();
            }
            if (wordStream != null)
            {
                wordStream.streamLevels.Shuffle();
            }
            if (fluencyStream != null)
            {
                fluencyStream.streamLevels.Shuffle();
            }
            if (auditoryDurationStream != null)
            {
                auditoryDurationStream.streamLevels.Shuffle();
            }

            var availableLevels = new List<GameLevel>(preferredCount);

            float probabilityOfWordLevel = 0;

            if (wordStream.streamLevels.Count > 0)
            {
                // Adjust the main stream levels based on the content
                float letterPercentage = GetLetterPercentage();
                // Word levels start once over half the letters are known and scale linearly to
                // certainty. With 15 of 20 letters known, (0.75 - 0.5) * 2 = 0.5; at 10 or fewer
                // known the result is 0.
                probabilityOfWordLevel = Math.Max(0, (letterPercentage - 0.5f) * 2);
            }
            int bestWordIndex = GetBestWordLevelIndex();

            // Explicit settings override the knowledge-based value. Words always prefers word over
            // letter levels, and Fluency makes that choice a coin flip.
            if (readingLevelSetting == ReadingLevelSetting.Words)
            {
                probabilityOfWordLevel = 1;
            }

            if (readingLevelSetting == ReadingLevelSetting.Fluency)
            {
                probabilityOfWordLevel = 0.5f;
            }

            // The auditory duration path either fills the list or leaves it empty. A non-empty
            // result is returned at once, so such a batch gets no regular levels and no progress
            // top-ups.
            GiveAuditoryDurationLevels(preferredCount, genericModuleChooser, auditoryDurationStream, readingLevelSetting, availableLevels, probabilityOfWordLevel, bestWordIndex);

            if (availableLevels.Count > 0)
            {
                return availableLevels;
            }

            GiveRegularLevels(preferredCount, letterStream, wordStream, fluencyStream, readingLevelSetting, availableLevels, probabilityOfWordLevel, bestWordIndex);

            // Failures while ensuring progress are only logged, so the batch built so far is still
            // returned.
            if (game.GameSettings.adventureMapSettings.collectProgress)
            {
                try
                {
                    MakeSureWeCanGetProgress(levels, readingLevelSetting, availableLevels);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            return availableLevels;
        }

        /// <summary>
        /// Starts from a tenth of the word-level probability. For settings other than
        /// AuditoryDuration, it scales that by recent mistakes, raises it by the doubleLetter alert
        /// and caps it by word progress. A single Random.value roll then decides whether the whole
        /// batch becomes auditory duration levels.
        /// </summary>
        private static void GiveAuditoryDurationLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, GameLevelStream durationStream,
            ReadingLevelSetting readingLevelSetting, List<GameLevel> availableLevels, float wordLevelLikelyHood, int bestWordIndex)
        {
            // AuditoryDuration forces certainty, while Letters and Undefined disable the path.
            // Other settings keep 0.1 times the word probability, e.g. 0.05 for a word probability
            // of 0.5.
            float auditoryDurationLevelLikelyHood = wordLevelLikelyHood * 0.1f;
            if (readingLevelSetting == ReadingLevelSetting.AuditoryDuration)
            {
                auditoryDurationLevelLikelyHood = 1;
            }
            else if (readingLevelSetting == ReadingLevelSetting.Letters || readingLevelSetting == ReadingLevelSetting.Undefined )
            {
                auditoryDurationLevelLikelyHood = 0;
            }

            //Adjust chance according to need to practice wrong answers
            if (auditoryDurationLevelLikelyHood > 0)
            {
                //Scale probability by the share of wrong answers
                if (readingLevelSetting != ReadingLevelSetting.AuditoryDuration)
                {
                    List<bool> answerHistory = AuditoryDurationAdaptation.GetAnswerHistory();
                    // More than five answers are needed. The wrong share times ten scales the
                    // chance, capped at 0.5. With a base of 0.1 and 30% wrong: 0.1 * 3 = 0.3. With
                    // 80% wrong it would be 0.8, capped to 0.5.
                    if (answerHistory.Count > 5)
                    {
                        float wrongPercentage = 1 - AuditoryDurationAdaptation.GetHistoricCorrectPercentage(answerHistory);
                        float adjustAmount = wrongPercentage * 10f;
                        auditoryDurationLevelLikelyHood = Mathf.Min(0.50f, auditoryDurationLevelLikelyHood * adjustAmount);
                        if (Game.IsDebugBuild)
                            Debug.Log(" - Wrong percentage: " + wrongPercentage + " for " + answerHistory.Count + " samples -> " + auditoryDurationLevelLikelyHood);
                    }
                }

                //Up probability if alert level is up
                player.alerts.Alert alert = PlayerHandler.CurrentPlayer.Alerts.GetAlert("doubleLetter");
                if (alert != null)
                {
                    // The alert level, cast to byte, sets a floor of 0.01 per level, e.g. level 40
                    // gives at least 0.4 before the word-index cap below.
                    auditoryDurationLevelLikelyHood = Mathf.Max((byte)alert.AlertLevel * 0.01f, auditoryDurationLevelLikelyHood);
                }

                if (readingLevelSetting != ReadingLevelSetting.AuditoryDuration)
                {
                    // Requires word index above 30: the cap grows 0.0125 per index, so index 34
                    // allows 0.05 and index 70 allows 0.5. At 30 or below the cap is zero or
                    // negative, so the roll never passes.
                    auditoryDurationLevelLikelyHood = Mathf.Min((bestWordIndex - 30) * (0.05f / 4), auditoryDurationLevelLikelyHood);
                }

                if (Random.value < auditoryDurationLevelLikelyHood)
                {
                    if (Game.IsDebugBuild)
                        Debug.Log(" - FORCE AUDITORY DURATION level, likelyhood was " + auditoryDurationLevelLikelyHood);
                    
                    // Takes levels from the front of the shuffled stream, no more than
                    // preferredCount or the stream's size. A generic module is chosen for each
                    // level before it is added.
                    for (int i = 0; i < Mathf.Min(preferredCount, durationStream.streamLevels.Count); i++)
                    {
                        var level = durationStream.streamLevels[i];

                        genericModuleChooser.ChooseGenericModule(level, null);
                        availableLevels.Add(level);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Adds up to two forced opening levels, then draws weighted random levels until
        /// preferredCount is reached or 100 passes have run. Each picked level is removed from its
        /// stream, so a batch never repeats a level from the same stream.
        /// </summary>
        private static void GiveRegularLevels(int preferredCount, GameLevelStream letterStream, GameLevelStream wordStream, GameLevelStream fluencyStream, ReadingLevelSetting readingLevelSetting, List<GameLevel> availableLevels, float wordLevelLikelyHood,
            int bestWordIndex)
        {
            // Fluency becomes possible past word index 250 and grows 0.002 per index: 300 gives
            // 0.1, 550 gives 0.6 and 750 reaches 1.0.
            float fluencyLikelyHood = Math.Max(0, (bestWordIndex - 250) * 0.002f);

            if (readingLevelSetting == ReadingLevelSetting.Fluency)
            {
                fluencyLikelyHood = 1;
            }

            // When fluency is possible, the batch opens with one word level if any remain.
            if (fluencyLikelyHood > 0 && wordStream.streamLevels.Count > 0)
            {
                // Always add one word, if some threshold is reached
                availableLevels.Add(wordStream.streamLevels[0]);
                wordStream.streamLevels.RemoveAt(0);
            }

            // A letter level, if any remain, is included until fluency reaches 0.6, which means
            // index 550 or the Fluency setting.
            if (fluencyLikelyHood < 0.6f && letterStream.streamLevels.Count > 0)
            {
                // Both openers are added before the loop checks the count, so with preferredCount
                // 1 the batch can already hold two levels.
                availableLevels.Add(letterStream.streamLevels[0]);
                letterStream.streamLevels.RemoveAt(0);
            }

            // The pass cap keeps the loop finite when the chosen stream is empty or its weights
            // sum to zero, since such a pass adds nothing.
            for (int safetyCount = 0; availableLevels.Count < preferredCount && safetyCount < 100; safetyCount++)
            {
                GameLevelStream stream = letterStream;
                // Letters are the default. Words replace them with probability
                // wordLevelLikelyHood, and fluency then overrides either choice with probability
                // fluencyLikelyHood.
                if (Random.Range(0, 1f) < wordLevelLikelyHood)
                {
                    stream = wordStream;
                }

                if (Random.Range(0, 1f) < fluencyLikelyHood)
                {
                    // Each fluency pick cuts the chance to 40%, e.g. 1.0, 0.4, 0.16, so even the
                    // Fluency setting mixes in word and letter levels.
                    stream = fluencyStream;
                    fluencyLikelyHood = fluencyLikelyHood * 0.4f; // just to prevent spamming multiple titles in row

                }

                // Roulette selection: a level wins with chance proportional to its
                // levelProbabilityMultiplier. With weights 1 and 3 and a roll of 2.5, the running
                // total goes 1 then 4, so the second level is taken.
                float sum = 0;

                for (int i = 0; i < stream.streamLevels.Count; i++)
                {
                    float probability = stream.streamLevels[i].levelProbabilityMultiplier;
                    sum += probability;
                }

                float randomValue = Random.Range(0, sum);

                float current = 0;

                for (int i = 0; i < stream.streamLevels.Count; i++)
                {
                    float probability = stream.streamLevels[i].levelProbabilityMultiplier;
                    current += probability;

                    if (randomValue < current)
                    {
                        availableLevels.Add(stream.streamLevels[i]);
                        stream.streamLevels.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Null arguments throw, and the caller catches and logs them. Otherwise the batch first
        /// gets a progress-capable level if it has none, then a fluency level if automatic mode
        /// calls for one.
        /// </summary>
        private static void MakeSureWeCanGetProgress(GameLevels gameLevels, ReadingLevelSetting readingLevelSetting, List<GameLevel> availableLevels)
        {
            if (gameLevels == null)
            {
                throw new Exception("Gamelevels null");
            }

            if (availableLevels == null)
            {
                throw new Exception("availableLevels null");
            }

            AddProgressLevelIfRequired(gameLevels, readingLevelSetting, availableLevels);

            MakeSureWeHaveEnoughFluencyLevels(gameLevels, readingLevelSetting, availableLevels);
        }

        /// <summary>
        /// Acts only when no level in the batch can report progress. It scans every level and
        /// collects those that can. It finds the progress type nearest the desired one: 2 for
        /// Fluency, 1 for Words, 0 otherwise. A random level of that type is then appended.
        /// </summary>
        private static void AddProgressLevelIfRequired(GameLevels gameLevels, ReadingLevelSetting readingLevelSetting, List<GameLevel> availableLevels)
        {
            bool hasProgressLevel = false;

            foreach (var currentLevel in availableLevels)
            {
                if (ProgressFeedback.CanGetProgress(currentLevel))
                {
                    hasProgressLevel = true;
                    break;
                }
            }

            if (!hasProgressLevel)
            {
                List<GameLevel> allLevels = new List<GameLevel>();
                List<GameLevel> progressLevels = new List<GameLevel>();

                gameLevels.GetLevelList(allLevels);

                int desiredType = 0;

                if (readingLevelSetting == ReadingLevelSetting.Fluency)
                {
                    desiredType = 2;
                }

                if (readingLevelSetting == ReadingLevelSetting.Words)
                {
                    desiredType = 1;
                }

                int closestType = -1;
                int closestDistance = int.MaxValue;

                foreach (var currentLevel in allLevels)
                {
                    if (currentLevel == null)
                    {
                        Debug.LogError("Null level");
                        continue;
                    }

                    if (ProgressFeedback.CanGetProgress(currentLevel))
                    {
                        progressLevels.Add(currentLevel);
                        int distance = Math.Abs(ProgressFeedback.GetProgressType(currentLevel) - desiredType);
                        // Strict less-than keeps the first type found at a given distance. With
                        // desired type 1, types 0 and 2 are both at distance 1, so whichever comes
                        // first in the level list wins.
                        if (distance < closestDistance)
                        {
                            closestType = ProgressFeedback.GetProgressType(currentLevel);
                            closestDistance = distance;
                        }
                    }
                }

                if (progressLevels.Count > 0)
                {
                    // Shuffling makes the appended level a random one among those of the closest
                    // type. Nothing is added when no level can give progress.
                    progressLevels.Shuffle();
                    foreach (var level in progressLevels)
                    {
                        if (ProgressFeedback.GetProgressType(level) == closestType)
                        {
                            availableLevels.Add(level);
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Works only in Automatic mode, and only while progress type 1 is above 75% and type 2 is
        /// below 100%. If the batch has no level of progress type 2, the first such level in
        /// GetLevelList order is appended.
        /// </summary>
        private static void MakeSureWeHaveEnoughFluencyLevels(GameLevels gameLevels, ReadingLevelSetting readingLevelSetting, List<GameLevel> availableLevels)
        {
            if (readingLevelSetting == ReadingLevelSetting.Automatic)
            {
                // Do this only for automatic level setting
                if (ProgressFeedback.ProgressPercent(1) > 0.75f && ProgressFeedback.ProgressPercent(2) < 1)
                {
                    bool fluencyFound = false;

                    foreach (var currentLevel in availableLevels)
                    {
                        if (ProgressFeedback.GetProgressType(currentLevel) == 2)
                        {
                            fluencyFound = true;
                        }
                    }

                    if (!fluencyFound)
                    {
                        List<GameLevel> allLevels = new List<GameLevel>();

                        gameLevels.GetLevelList(allLevels);

                        foreach (var currentLevel in allLevels)
                        {
                            if (ProgressFeedback.GetProgressType(currentLevel) == 2)
                            {
                                availableLevels.Add(currentLevel);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the highest value across the player's word adaptation indices. Starting at 0
        /// means a missing setting, an empty map or only negative values all yield 0, and any
        /// exception is logged and also yields 0.
        /// </summary>
        private static int GetBestWordLevelIndex()
        {
            try
            {

                int bestWordIndex = 0;
                Dictionary<string, int> levelToIndex =
                    PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.EkapeliAlkuWordAdaptationIndex,
                        default(Dictionary<string, int>));

                if (levelToIndex != null)
                {
                    foreach (var kvp in levelToIndex)
                    {
                        bestWordIndex = Mathf.Max(bestWordIndex, kvp.Value);
                    }
                }
                return bestWordIndex;
            }
            catch (Exception e)
            {
                Debug.LogError(e);

                return 0;
            }            
        }

        /// <summary>
        /// Returns the fraction of letter-screen letters the player knows. A letter counts when its
        /// lower- or upper-case knowledge is at least 4, e.g. 15 known of 20 gives 0.75.
        /// </summary>
        private static float GetLetterPercentage()
        {
            int knownLetters = 0;
            string[] letters = game.GameSettings.generalSettings.letterScreenLetters;
            foreach (var letter in letters)
            {
                float prob = Mathf.Max(PlayerKnowledge.GetItemKnowledge(letter.ToLowerInvariant()),
                    PlayerKnowledge.GetItemKnowledge(letter.ToUpperInvariant()));
                if (prob >= 4)
                {
                    knownLetters++;
                }
            }
            return (float)knownLetters / (float)letters.Length;
        }

        /// <summary>
        /// Letters need over 10% of letters known. Words need a best word index above 5 or a Words,
        /// AuditoryDuration or Fluency setting. Sentences need an index above 120 or the Fluency
        /// setting. Any other content type throws NotSupportedException.
        /// </summary>
        public bool CanRead(ContentType content)
        {
            if (content == ContentType.Letters)
            {
                var letterPercentage = GetLetterPercentage();
                return letterPercentage > 0.1f;

            }
            else if (content == ContentType.Words)
            {
                int bestWordIndex = GetBestWordLevelIndex();
                if (bestWordIndex > (5) || PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting() == ReadingLevelSetting.Words || PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting() == ReadingLevelSetting.AuditoryDuration || PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting() == ReadingLevelSetting.Fluency)
                {
                    return true;
                }

                return false;
            }
            else if (content == ContentType.Sentences)
            {
                
                int bestWordIndex = GetBestWordLevelIndex();
                if (bestWordIndex > (120) || PlayerHandler.CurrentPlayer.progress.GetReadingLevelSetting() == ReadingLevelSetting.Fluency)
                {
                    return true;
                }

                return false;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// With no restriction the stream is returned untouched. Otherwise levels whose FullName is
        /// not listed are removed in place, and the index steps back after each removal so the
        /// level shifted into slot i is still checked.
        /// </summary>
        private GameLevelStream HandleRestriction(GameLevelStream gameLevelStream,
            string[] restrictToLevels)
        {
            if (restrictToLevels != null)
            {
                for (int i=0; i < gameLevelStream.streamLevels.Count; i++)
                {
                    bool keep = false;
                    for (int j=0; j < restrictToLevels.Length; j++)
                    {
                        if (restrictToLevels[j] == gameLevelStream.streamLevels[i].FullName)
                        {
                            keep = true;
                            break;
                        }
                    }
                    
                    if (!keep)
                    {
                        gameLevelStream.streamLevels.RemoveAt(i);
                        i--;
                    }
                }
            }

            return gameLevelStream;
        }
        
        public bool CanSkipLevelsAfterTries()
        {
            return true;
        }
        
    }
}
