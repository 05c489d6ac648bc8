/*
 * Turns text lines into a queue of demo trials, where each trial shows the pieces of one word and
 * then the joined word. SetContent splits every line into words, splits each word into letters,
 * and builds a TrialItem per letter plus a final MODEL item for the whole word. Some letters are
 * instead read as random sound instructions or carry sound presets. SetupAdaptation must run
 * before SetContent, because it creates the list that SetContent fills. Trials are served from the
 * front of that list, and a trial is dropped only when it is answered correctly on the first try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adaptation {
    public class JoinDemoAdaptation : AdaptationBase {
        /// <summary>
        /// Pending trials in content order; index 0 is the trial currently being played.
        /// </summary>
        private List<Trial> demoTrials;

        public JoinDemoAdaptation() {
        }

        public override void SetupAdaptation() {
            // Calling this again throws away any trials already parsed.
            demoTrials = new List<Trial>();
        }

        public override void SetContent(IList<string> content) {
            foreach (string line in content) {
                string[] words;
                // A line with any '|' is split only on '|', so its words may contain spaces;
                // otherwise it is split on single spaces, and the empty pieces left by repeated
                // spaces are skipped below.
                if (line.Contains("|"))
                    words = line.Trim().Split( new[] { '|' } );
                else
                    words = line.Trim().Split( new[] { ' ' } );
                foreach (string aWord in words) {
                    string bigWord = aWord.Trim();

                    if (bigWord.Length <= 0) continue;
                    
                    Trial trial = new Trial();
                    
                    string combinedSoundOverride = null;
                    
                    string[] letters;
                    // "b,a,t" gives the letters "b", "a", "t", and "bat" gives the same. Only the
                    // comma form lets one letter have several characters or carry the [ ] and { }
                    // markup, because the '>' 0 checks below never match a single character.
                    if (bigWord.Contains(",")) {
                        letters = bigWord.Split(',');
                    } else {
                        letters = bigWord.ToCharArray().Select(c=>c.ToString()).ToArray();
                    }

                    var resultingItem = new StringBuilder(); //Used to create item from the letters.
                    for (var letterIndex = 0; letterIndex < letters.Length; letterIndex++) {
                        string letter = letters[letterIndex].Trim();
                        
                        if (letter.Length <= 0) continue;

                        // A leading '$' adds a random sound instruction to the trial instead of an
                        // item, and it adds nothing to the joined word.
                        if (letter.StartsWith("$")) {
                            letter = letter.Substring(1);
                            RandomSound randomSound;
                            if (letter.Contains(","))
                                randomSound = new RandomSound(letter.Split(','));
                            else
                                randomSound = new RandomSound(new[] { letter });
                            
                            trial.AddSoundInstruction(randomSound);
                        } else {
                            int soundPresetIndex = letter.IndexOf('[');
                            int soundPresetEndIndex = letter.IndexOf(']');
                            string soundPreset = null;
                            // A preset must follow at least one character. For "a[ba1]", the
                            // preset is "ba1" and the letter becomes "a"; any text after ']' is
                            // kept.
                            if (soundPresetIndex > 0 && soundPresetEndIndex > 0) {
                                soundPreset = letter.Substring(soundPresetIndex + 1, soundPresetEndIndex - soundPresetIndex - 1);
                                letter = letter.Substring(0, soundPresetIndex) + letter.Substring(soundPresetEndIndex + 1);
                                Debug.Log("Replaced sound: '" + letter + "' - '" + soundPreset + "'");
                            }

                            int soundOverridePresetIndex = letter.IndexOf('{');
                            int soundOverridePresetEndIndex = letter.IndexOf('}');

                            // For "t{bat2}", "bat2" becomes the sound override of the whole word
                            // and the letter becomes "t". Everything from '{' onward is dropped,
                            // and the last letter with braces wins.
                            if (soundOverridePresetIndex > 0 &&
                                (soundOverridePresetEndIndex > soundOverridePresetIndex)) {
                                combinedSoundOverride = letter.Substring(soundOverridePresetIndex + 1,
                                    soundOverridePresetEndIndex - soundOverridePresetIndex - 1);
                                letter = letter.Substring(0, soundOverridePresetIndex);
                                Debug.Log("Combined item sound override: " + letter + " - " + combinedSoundOverride);
                            }
                            
                            TrialItem item = new TrialItem(letter, letter, null);

                            item.presetSoundName = soundPreset;
                            // Reads the sound folder from the level settings, so the level must be
                            // set before SetContent runs.
                            item.SoundFolder = level.settings.trialSettings.soundFolder;
                            item.InitItemSound(true);
                            item.canClick = false;

                            trial.AddItem(item);

                            resultingItem.Append(letter);
                        }
                        
                    }

                    // Contains the cleaned letters only. For example, "b,a[ba1],t{bat2}" joins to
                    // "bat".
                    string word = resultingItem.ToString();
                    
                    TrialItem wordItem = new TrialItem(word, word, null);

                    wordItem.presetSoundName = combinedSoundOverride;
                    wordItem.SoundFolder = level.settings.trialSettings.soundFolder;
                    wordItem.InitItemSound(true);
                    // The joined word is added after all letter items and is marked as the model
                    // item; its preset stays null unless some letter gave an override.
                    wordItem.itemType = ItemType.MODEL;
                    wordItem.canClick = false;

                    trial.AddItem(wordItem);
                    
                    demoTrials.Add(trial);
                }

            }
        }


        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return demoTrials.Count;
        }

        /// <summary>
        /// Peeks without removing, so the same trial comes back until TrialFinished drops it.
        /// </summary>
        public override Trial GetNextTrialInternal() {
            if (demoTrials.Count <= 0)
                return null;

            Trial currentTrial = demoTrials[0];

            return currentTrial;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            // Any other result leaves the trial at the front, so it is repeated.
            if (trialResult == TrialResult.CorrectOnFirst)
                demoTrials.RemoveAt(0);
        }
    }
}
