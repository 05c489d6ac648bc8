/*
 * Chooses Read All levels in three stages: a chain of custom pretests, in-order progress through
 * the streams, and a random level from "Stream 5" onward once that progress runs out. Each
 * FindNextPlayLevels call refreshes the played-level data and reruns the pretest chain, which
 * either returns the next untried pretest or sets startStreamIndex. GetNextPlayLevel then scans
 * streams from that index and records currentStreamIndex. That index and the pretest state decide
 * whether a story level from StoryStreamName is appended on every fourth counted try.
 * Generic-module levels are expanded into copies and passed to the module chooser.
 */
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.stringutils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelchooser
{
    /// <summary>
    /// Implementation of the level chooser for Read All
    /// </summary>
    public class ReadAllLevelChooser : DefaultLevelChooser
    {
        private const string STREAM = "Stream ";
        private const string PRETEST = "Pretest:";
        /// <summary>
        /// Used when a level's skipLevelAfterTries is zero or negative.
        /// </summary>
        private const int DEFAULT_SKIP_AFTER_TRIES = 5;
        /// <summary>
        /// Filled on the first call and reused after that; the "Stream N" lookups give positions in
        /// this list.
        /// </summary>
        private List<string> streamNames;
        private PlayedLevels playedLevels;
        private GameLevelStream currentStream;
        /// <summary>
        /// First stream that GetNextPlayLevel searches, set by the pretest outcome. It starts at 0
        /// and keeps its last value between calls.
        /// </summary>
        private int startStreamIndex;
        /// <summary>
        /// Stream in which GetNextPlayLevel last found a level; it is reset to 0 at the start of
        /// each FindNextPlayLevels call.
        /// </summary>
        private int currentStreamIndex;

        public ReadAllLevelChooser() : base() { }

        public string StoryStreamName { get; set; }

        /// <summary>
        /// When false, the pretest chain returns null at once and leaves startStreamIndex
        /// untouched.
        /// </summary>
        public bool UseCustomPretests { get; set; }

        public override bool CanSkipLevelsAfterTries()
        {
            // Always false here, unlike the choosers that return true.
            return false;
        }
            
        /// <summary>
        /// Finds what level the player should play next from all levels
        /// </summary>
        /// <returns>Level to play</returns>
        public override List<GameLevel> FindNextPlayLevels(int preferredCount, IGenericModuleChooser genericModuleChooser, string[] restrictToLevels)
        {
            var playLevels = new List<GameLevel>();
            GameLevels gameLevels = GameLevels.Instance;

            // Reset so that a turn spent on a pretest, which skips GetNextPlayLevel, leaves the
            // index at 0 and rules out a story level.
            currentStreamIndex = 0;
            if(streamNames == null) {
                streamNames = (List<string>)gameLevels.GetStreamNamesList();
            }
            playedLevels = player.PlayerHandler.CurrentPlayer.playedLevels;

            GameLevel playLevel = HandleCustomPretests();
            bool pretestsDone = playLevel == null;

            if(playLevel == null) {
                playLevel = GetNextPlayLevel(gameLevels);
            }

            // IndexOf gives -1 when no stream has that name. Every index then passes the story
            // check, and GetRandomLevel clamps the start to stream 0.
            int randomLevelStartsFrom = streamNames.IndexOf("Stream 5");

            // from 'read all' streams we will add story levels, but only after randomly playing
            bool storyPossible = (!UseCustomPretests || pretestsDone) && currentStreamIndex >= randomLevelStartsFrom;

            // Used only when both the pretest chain and the stream scan gave nothing, so already
            // passed levels can come back here.
            if (playLevel == null) { playLevel = GetRandomLevel(gameLevels, randomLevelStartsFrom); };
            if (playLevel == null) { Debug.LogError("Unable to get level to play!"); return null; }

            GameLevel storyLevel = null;

            if (storyPossible && !string.IsNullOrEmpty(StoryStreamName))
            {
                var allTimesPlayed = playedLevels.GetTimesTriedAllLevels("demo");
                // A story level is added when the count is a multiple of 4, including 0: at 8
                // tries it is added, at 9 it is not.
                if (allTimesPlayed % 4 == 0)
                {
                    var storyStream = gameLevels.CopyStream(StoryStreamName, true);
                    // add a shared start level - should show the S0 test for this kid
                    storyLevel = storyStream.streamLevels[0];

                    // The story level takes one of the preferred slots. With preferredCount 3 and
                    // a Generic play level, two copies plus the story level are returned.
                    if (storyLevel != null) { preferredCount--; }
                }
            }

            
            // When preferredCount is 1, including after the story decrement, a Generic level gets
            // its module through the single-level call and is added once.
            if (playLevel.settings.moduleSettings.gameModule == ingame.IngameModule.Generic)
            {
                if(preferredCount > 1)
                {
                    for(int i=0; i<preferredCount; i++)
                    {
                        playLevels.Add(playLevel.DeepCopy());
                    }
                    genericModuleChooser.ChooseGenericModules(playLevels);
                    if (storyLevel != null) { playLevels.Add(storyLevel); }
                    return playLevels;
                }
                genericModuleChooser.ChooseGenericModule(playLevel);
            }            

            playLevels.Add(playLevel);
            if (storyLevel != null) { playLevels.Add(storyLevel); }

            return playLevels;
        }

        /// <summary>
        /// Walks a fixed pretest chain and stops at the first pretest the player has not tried,
        /// returning a copy of it. Once every needed pretest is tried, it returns null with
        /// startStreamIndex set from the scores. LetterSound 1 failed or under 6, or
        /// WordRecognition failed or under 8, leads to the phonology test. WordRecognition 8–11
        /// gives stream 1. Otherwise WritingTest failed or 8 or less gives stream 1, 9–15 gives
        /// stream 5, and higher leads to ReadingTest: a pass with 49 or more gives stream 10,
        /// anything else stream 5.
        /// </summary>
        private GameLevel HandleCustomPretests()
        {
            if (!UseCustomPretests)
            {
                return null;
            }
            GameLevel nextLevel = null;
            bool usePhonTest = false;
            ProtoPlayedLevelResult result = null;
            bool passed = false;

            if (PlayLevelAndGetResult("Pretest:LetterSound 1", ref nextLevel, ref result, ref passed))
            {
                if(!passed || result.correct < 6)
                {
                    usePhonTest = true;
                }else if (PlayLevelAndGetResult("Pretest:LetterSound 2", ref nextLevel, ref result, ref passed))
                {
                    // LetterSound 2 only has to have been tried; its score is never checked.
                    ProtoPlayedLevelResult wordPretestResult = null;
                    ProtoPlayedLevelResult writingPretestResult = null;
                    // play word tests
                    if (PlayLevelAndGetResult("Pretest:WordRecognition", ref nextLevel, ref wordPretestResult, ref passed))
                    {
                        if (!passed || wordPretestResult.correct < 8)
                        {
                            // go ph test
                            usePhonTest = true;
                        }else if (passed && wordPretestResult.correct >= 8 && wordPretestResult.correct <= 11)
                        {
                            // start at stream 1
                            startStreamIndex = streamNames.IndexOf(STREAM + "1");
                        }else if (PlayLevelAndGetResult("Pretest:WritingTest", ref nextLevel, ref writingPretestResult, ref passed))
                        {
                            if (!passed || writingPretestResult.correct <= 08)
                            { 
                                startStreamIndex = streamNames.IndexOf(STREAM + "1");
                            }
                            else if (passed && writingPretestResult.correct >= 09 && writingPretestResult.correct <= 15) 
                            {
                                // start at stream 5
                                startStreamIndex = streamNames.IndexOf(STREAM + "5");
                            }else if (PlayLevelAndGetResult("Pretest:ReadingTest", ref nextLevel, ref result, ref passed))
                            {
                                // start at stream 10 or just 5
                                if(result != null)
                                {
                                    Debug.Log("<color=orange>FINAL SCORES, reading: " + result.correct + ", word tests: " + wordPretestResult.correct + ", writing: " + writingPretestResult.correct + "</color>");
                                }
                                if(passed && result.correct >= 49)
                                {
                                    startStreamIndex = streamNames.IndexOf(STREAM + "10");
                                }else
                                {
                                    startStreamIndex = streamNames.IndexOf(STREAM + "5");
                                }
                            }
                        }
                    }
                }
            }
            if (usePhonTest)
            {
                if (PlayLevelAndGetResult("Pretest:PhonologyTest", ref nextLevel, ref result, ref passed))
                {
                    // A failed phonology test or fewer than 8 correct starts at stream 0;
                    // otherwise the start is stream 1.
                    if (!passed || result.correct < 8)
                    {
                        // start at stream 0
                        startStreamIndex = streamNames.IndexOf(STREAM + "0");
                    }
                    else
                    {
                        // start at stream 1
                        startStreamIndex = streamNames.IndexOf(STREAM + "1");
                    }
                }
            }
            if (nextLevel != null){
                Debug.Log("<color=orange>PLAYING TEST " + nextLevel.FullName + "</color>");
            }else
            {
                Debug.Log("<color=lime>TESTS DONE!\nSTART STREAM IS " + streamNames[startStreamIndex] + "</color>");
            }

            return nextLevel;
        }

        /// <summary>
        /// When the level was never tried, puts a deep copy of it into nextLevel and returns false,
        /// which stops the caller's chain there; a missing level is logged and leaves nextLevel
        /// null. Otherwise fills result with the best result, sets passed when the level was passed
        /// at least once, and returns true.
        /// </summary>
        private bool PlayLevelAndGetResult(string levelName, ref GameLevel nextLevel, ref ProtoPlayedLevelResult result, ref bool passed)
        {
            bool hasPlayed = playedLevels.GetTimesTried(levelName) > 0;
            if (!hasPlayed)
            {
                Debug.Log(" --> will play " + levelName + " next..");
                GameLevel level = GameLevels.Instance.GetLevel(levelName);
                if(level != null) { level = level.DeepCopy(); } else { Debug.LogError("Did not find pretest level " + levelName); }
                nextLevel = level;
                return false;
            }
            result = playedLevels.GetBestResult(levelName);
            passed = (result != null && playedLevels.GetTimesPassed(levelName) > 0);
            if (passed)
            {
                Debug.Log("<color=cyan>Pretest " + levelName + " passed: TRUE\nResult: correct: " + result.correct + ", wrong: " + result.wrong + ", p: " + (result.Percentage) + "</color>");
            }else
            {
                Debug.Log("<color=cyan>Pretest " + levelName + " passed: FALSE\nResult: -</color>");
            }
            return true;
        }

        /// <summary>
        /// Gets the next play level
        /// </summary>
        /// <param name="levels">Available levels</param>
        /// <returns>Next level</returns>
        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            // Scans streams in order from startStreamIndex and returns a copy of the first active,
            // allowed, unpassed level that has not reached its skip-after-tries limit.
            List<GameLevelStream> streams = levels.GetStreamsReference();

            int nextStreamIndex = startStreamIndex;
            List<GameLevel> failedLevelsQueue = new List<GameLevel>();

            GameLevel nextLevel = null;
            PlayedLevels playedLevels = player.PlayerHandler.CurrentPlayer.playedLevels;
            do
            {
                GameLevelStream stream = streams[nextStreamIndex];
                Debug.Log(" - looking in stream " + stream.streamName + ", index: "+nextStreamIndex);

                nextLevel = levels.GetFirstApplicableLevelFromStream(stream, (GameLevel unit) =>
                {
                    if(unit.settings == null || unit.settings.inactive) {
                        return false;
                    }
                    bool allowed = IsLevelAllowed(unit.FullName);
                    if (!allowed)
                    {
                        return false;
                    }

                    bool passed = playedLevels.IsPassed(unit);
                    if (!passed)
                    {
                        int timesTried = playedLevels.GetTimesTried(unit.FullName);
                        int failAfter = unit.settings.passSettings.skipLevelAfterTries;
                        // For example, a skipLevelAfterTries of 0 falls back to 5, so a level
                        // tried 5 times without a pass is set aside; a setting of 3 sets it aside
                        // after 3 tries.
                        if (failAfter <= 0) { failAfter = DEFAULT_SKIP_AFTER_TRIES; }
                        if (timesTried >= failAfter)
                        {
                            failedLevelsQueue.Add(unit);
                            Debug.Log("<color=orange> - level " + unit.FullName + " not passed after " + timesTried + " tries, skipping for now..\nQueue is: " + failedLevelsQueue.ListToString(",") + "</color>");
                            return false;
                        }
                    }
                    return !passed;
                });
                if (nextLevel != null)
                {
                    break;
                }

                // nothing to play, found failed levels, play a failed one
                if (failedLevelsQueue.Count > 0)
                {
                    // This check runs after each stream, so the queue only ever holds set-aside
                    // levels of the current stream. The first of them in stream order is replayed
                    // before any later stream is opened.
                    nextLevel = failedLevelsQueue[0];
                    Debug.Log("<color=orange> - forcing to practice failed level <color=white>" + nextLevel.FullName + "</color>, queue is:\n" + failedLevelsQueue.ListToString(",") + "</color>");
                    break;
                }
                nextStreamIndex++;
            } while (nextStreamIndex < streams.Count);

            if (nextLevel != null) { 
                nextLevel = nextLevel.DeepCopy();
                // Records the stream of the found level, which FindNextPlayLevels compares with
                // the "Stream 5" index to allow story levels.
                currentStreamIndex = nextStreamIndex;
                return nextLevel;
            }

            // Reached when nothing is playable from startStreamIndex to the last stream.
            return null;
        }

        /// <summary>
        /// Makes up to 101 attempts, each taking a random stream from fromStreamIndex onward,
        /// shuffling the stream obtained from CopyStream and picking its first active, allowed
        /// level whose intention is LEVEL. Passed levels are accepted. Exceptions are logged and
        /// give null.
        /// </summary>
        private GameLevel GetRandomLevel(GameLevels gameLevels, int fromStreamIndex)
        {
            GameLevel level = null;
            try
            {
                // try several times to find an applicable level
                int tryCount = 0;
                do
                {
                    // Clamping turns a -1 from a failed stream name lookup into stream 0.
                    fromStreamIndex = Mathf.Max(0, fromStreamIndex);
                    // Unity's integer Range excludes the maximum, so the index stays below
                    // streamNames.Count.
                    int randomIndex = UnityEngine.Random.Range(fromStreamIndex, streamNames.Count);
                    List<GameLevelStream> levelStreams = gameLevels.GetStreamsReference();
                    GameLevelStream randomStream = gameLevels.CopyStream(levelStreams[randomIndex], false);
                    randomStream.streamLevels.Shuffle();

                    level = gameLevels.GetFirstApplicableLevelFromStream(randomStream, (GameLevel unit) =>
                    {
                        if (unit.settings == null || unit.settings.inactive)
                        {
                            return false;
                        }
                        if (unit.settings.analysisSettings.levelIntention != LevelIntention.LEVEL)
                        {
                            return false;
                        }
                        bool allowed = IsLevelAllowed(unit.FullName);
                        if (!allowed)
                        {
                            return false;
                        }
                        // ignore already playable check
                        return true;
                    });
                } while (tryCount++ < 100 && level == null);
            }catch (Exception ex) { Debug.LogWarning("Failed to get random level, starting from stream index " + fromStreamIndex); Debug.LogException(ex); }
            return level;
        }
    }
}
