/*
 * Produces wrong-answer spellings of whole hyphenated words in one of three ways: change one
 * syllable with the inherited syllable generator, reverse the word, or double or undouble one
 * letter. GetRandomDistractorWords draws candidates and rejects any that match the target, short
 * words mixing a/o/u with ä/ö/y, blocklisted words, duplicates and entries of an avoid list.
 * GetDistractors keys the adaptive count by the structure from WordStructure, and the cap and
 * TrialFinished come from the base class. isDoubleLetterDistractor tests whether two words differ
 * by one doubled letter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuateVia.ingame;
using QuateVia.ValtaNix.Content;
using UnityEngine;

namespace QuateVia.adaptation.dimension {
    public class FinnishWordDistractorGenerator : FinnishSyllableDistractorGenerator {
        /// <summary>
        /// Shadows the base field. The constructor passes 0 to base, so the base constructor resets
        /// the shared maxDistractors to 4 whatever this value is.
        /// </summary>
        private readonly int forceDistractors;

        public FinnishWordDistractorGenerator(int forceDistractors, string distractorSetting) : base(0, distractorSetting) {
            this.forceDistractors = forceDistractors;
        }

        private static string StripDashes(string input) {
            return input.Replace("-", string.Empty);
        }

        /// <summary>
        /// Fills up to distractorCount slots with at most 100 attempts each. A slot whose attempts
        /// are all rejected is left out, so the array can be shorter. Only the first
        /// includeDoubleLetterDistractors slots try a double-letter candidate first.
        /// </summary>
        public static string[] GetRandomDistractorWords(string target, string structure, int distractorCount, int includeDoubleLetterDistractors, string[] distractorsToAvoid = null) {
            IList<string> distractors = new List<string>();

            bool hasMadeBackDistractor = false;

            for (int i = 0; i < distractorCount; i++) {
                int whileCounter = 0;
                while (whileCounter < 100) {
                    whileCounter2++;
                    whileCounter++;
                    string distractor = null;
                    if (i < includeDoubleLetterDistractors) {
                        distractor = GetDoubleLetterDistractor(target);
                    }
                    if (null == distractor && !hasMadeBackDistractor) {
                        // At most one reversed word per call. Its chance is min(0.25, 0.1 ×
                        // distractorCount): 0.2 for two distractors, 0.25 for three or more.
                        var criReverseDistractorSpawn = Mathf.Min(0.25f, distractorCount * 0.1f);
                        if (RandRange.RandFloat(0f, 1f) < criReverseDistractorSpawn) {
                            distractor = GetBackwardDistractor(target, structure);
                            if (null != distractor) {
                                hasMadeBackDistractor = true;
                            }
                        }
                    }
                    if (null == distractor){
                        distractor = GetRandomWordDistractor(target, structure);
                    }

                    if (distractor.EqualsIgnoreCase(target)) {
                        continue;
                    }

                    // The length includes hyphens.
                    if (distractor.Length <= 5 && ContainsBackAndForwardVowels(distractor))
                        continue;

                    if (Unacceptable(distractor))
                        continue;

                    if (AlreadyHave(distractors, distractor, distractorsToAvoid))
                        continue;

                    distractors.Add(distractor);
                    break;
                }
            }

            string[] result = new string[distractors.Count];
            distractors.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Reverses every character, hyphens included, so "ka-la" gives "al-ak". Returns null when
        /// the reversal matches target, ignoring case.
        /// </summary>
        private static string GetBackwardDistractor(string target, string structure) {
            var backwards = Reverse(target);
            if (backwards.EqualsIgnoreCase(target)){
                return null;
            }
            return backwards;
        }
        public static string Reverse(string s) {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Case-insensitive check against the optional avoid list and the distractors already
        /// accepted.
        /// </summary>
        private static bool AlreadyHave(IList<string> dist, string newOne, string[] distractorsToAvoid) {
            if (distractorsToAvoid != null) {
                foreach (string s in distractorsToAvoid) {
                    if (s.EqualsIgnoreCase(newOne)) {
                        return true;
                    }
                }
            }
            foreach (string i in dist) {
                if (i.EqualsIgnoreCase(newOne))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares with hyphens removed and case ignored, so a hyphenated form of a listed word is
        /// also rejected.
        /// </summary>
        private static bool Unacceptable(string word) {
            var stripped = StripDashes(word);
            foreach (string cur in unacceptableList) {
                if (cur.EqualsIgnoreCase(stripped)) {
                    return true;
                }
            }

            return false;
        }

        private static string[] vowels = new string[] { "a", "e", "i", "o", "u", "y", "ä", "ö" };

        private static bool isVowel(string letter) {
            for (int i = 0; i < vowels.Length; ++i) {
                if (vowels[i].EqualsIgnoreCase(letter)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works on target with '-' and '·' removed. If either was present, the result is
        /// re-hyphenated with Hyphenate.AddHyphens, so a middle dot returns as '-'. A one-letter
        /// vowel is doubled, while a one-letter consonant or an empty string gives null. Longer
        /// words may first undouble the first doubled pair; otherwise a letter at a qualifying
        /// random index is duplicated, with null when none qualifies.
        /// </summary>
        public static string GetDoubleLetterDistractor(string target) {
            bool hyphenated = target.Contains("-") || target.Contains("·");
            if (hyphenated) {
                target = target.Replace("-", string.Empty);
                target = target.Replace("·", string.Empty);
            }

            if (target.Length == 1) {
                if (isVowel(target)) {
                    return AddHyphen(target + target, hyphenated);
                }
                return null;
            } else if (target.Length > 1) {

                // Range with int bounds excludes 100, so 0–49 out of 100 gives even odds.
                if (UnityEngine.Random.Range ( 0, 100 ) < 50) {
                    // case "po-rro" -> "po-ro": remove one letter of the first doubled letter pair
                    for (int i = 0; i < target.Length - 1; ++i) {
                        if (target [ i ] == target [ i + 1 ]) {
                            return AddHyphen (target.Remove (i,1), hyphenated);
                        }
                    }
                }

                // Acceptable cases:
                // - the same letter duplicated isn't surrounded by the same letter
                // - vowel is duplicated
                // - consonant with a vowel on both sides is duplicated, for example "a-na" -> "an-na"
                // generate random order of indices
                int[] indices = new int[target.Length];
                for (int i = 0; i < target.Length; ++i) {
                    indices[i] = i;
                }
                indices.Shuffle();

                for (int random = 0; random < indices.Length; ++random) {
                    var i = indices[random];
                    int dupeNeighbors = 0;
                    // Looks only at the immediate neighbours of i, clamped at the word ends.
                    for (int j = Math.Max(0, i - 1); j <= Math.Min(target.Length - 1, i + 1); ++j) {
                        if (j != i && target[j] == target[i]) {
                            dupeNeighbors += 1;
                        }
                    }
                    if (dupeNeighbors == 0) {
                        bool isVowelToDupe = isVowel(target[i].ToString());
                        int vowelsNearby = 0;
                        if (!isVowelToDupe) {
                            // consonants are acceptable only with a vowel on both sides
                            for (int j = Math.Max(0, i - 1); j <= Math.Min(target.Length - 1, i + 1); ++j) {
                                if (j != i) {
                                    if (isVowel(target[j].ToString())) {
                                        vowelsNearby += 1;
                                    }
                                }
                            }
                        }
                        // For "ana", index 1 'n' has no equal neighbour and a vowel on each side,
                        // giving "anna", or "an-na" when target was hyphenated. A consonant at
                        // either end has only one neighbour and never qualifies.
                        if (isVowelToDupe || vowelsNearby == 2) {
                            return AddHyphen(target.Insert(i, target[i].ToString()), hyphenated);
                        }
                    }
                }
            }
            return null;
        }

        private static string AddHyphen(string v, bool hyphenated) {
            if (hyphenated) {
                return Hyphenate.AddHyphens(v, "-");
            } else {
                return v;
            }
        }

        /// <summary>
        /// Ignores case. e and i count for neither group, so "talo" gives false while "tälo" gives
        /// true.
        /// </summary>
        public static bool ContainsBackAndForwardVowels(string newOne) {
            bool back = false;
            bool forward = false;

            for (int i = 0; i < newOne.Length; i++) {
                string s = newOne [ i ].ToString();
                if ("ä".EqualsIgnoreCase(s)) {
                    forward = true;
                }

                if ("ö".EqualsIgnoreCase(s)) {
                    forward = true;
                }

                if ("y".EqualsIgnoreCase(s)) {
                    forward = true;
                }

                if ("a".EqualsIgnoreCase(s)) {
                    back = true;
                }

                if ("o".EqualsIgnoreCase(s)) {
                    back = true;
                }

                if ("u".EqualsIgnoreCase(s)) {
                    back = true;
                }
            }

            if (back && forward) {
                return true;
            }

            return false;
        }



        /// <summary>
        /// Splits on '-' and replaces one randomly picked segment; the others are copied. A
        /// one-letter segment goes through GetRandomLetter. A longer one goes through the base
        /// generator with its own structure and allowSame false, which redraws until the result
        /// differs and is allowed. "ka-la" may become "ka-lo" if "la" has structure CV.
        /// </summary>
        protected internal static string GetRandomWordDistractor(string target, string structure) {
            var targets = target.Split(new char[] { '-' });
            var rnd = RandRange.RandInt(0, targets.Length);
            var distractor = new StringBuilder();
            for (var i = 0; i < targets.Length; i++) {
                if (i > 0) {
                    distractor.Append('-');
                }

                if (rnd == i) {
                    if (targets[i].Length == 1) {
                        distractor.Append(GetRandomLetter(targets[i][0]));
                    }
                    else {
                        distractor.Append(GetRandomDistractor(targets[i], WordStructure.GetStructure(targets[i]), false,
                            null));
                    }
                }
                else {
                    distractor.Append(targets[i]);
                }
            }

            return distractor.ToString();
        }

        /// <summary>
        /// Exact comparison: 'å' takes the vowel branch but is never produced, and an uppercase
        /// vowel takes the consonant branch.
        /// </summary>
        protected internal static string GetRandomLetter(char character) {
            var charStr = char.ToString(character);

            var cons = new[]
            {
                "p", "t", "k", "s", "l", "r", "m", "n", "h"
            }
            ;

            if (charStr.Equals("a") || charStr.Equals("e") || charStr.Equals("i") ||
                charStr.Equals("o") || charStr.Equals("u") || charStr.Equals("y") ||
                charStr.Equals("ä") || charStr.Equals("ö") || charStr.Equals("å"))
                return vowels[RandRange.RandInt(0, vowels.Length)];
            else
                return cons[RandRange.RandInt(0, cons.Length)];
        }

        /// <summary>
        /// Same flow as the base method, but the PlayerKnowledge key and the structure come from
        /// WordStructure.GetStructure of the target text. Random.Range(0, 2) with int bounds lets
        /// zero or one slot try a double-letter distractor.
        /// </summary>
        public override IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content) {
            IList<TrialItem> target_def = new List<TrialItem>();
            if (content.content.StartsWith("M")) {
                foreach (string instance in content.instances)
                    if (!instance.Equals(target.RichText)) {
                        var item = new TrialItem(instance, instance, string.Empty);
                        target_def.Add(item);
                    }

                return target_def;
            }

            var structure = WordStructure.GetStructure(target.RichText);

            var dCount = PlayerKnowledge.GetDistractorsCount(structure);
            dCount = Math.Min(GetMaxDistractors(), dCount);
            if (forceDistractors > 0) {
                dCount = forceDistractors;
            }
            if (dCount < 1) {
                dCount = 1;
                PlayerKnowledge.SetDistractorsCount(structure, 1);
            }

            var distractors = GetRandomDistractorWords(target.RichText, structure,
                dCount, UnityEngine.Random.Range(0, 2), null);
            foreach (string distractorStr in distractors) {
                var item = new TrialItem(distractorStr, distractorStr, string.Empty);
                target_def.Add(item);
            }

            return target_def;
        }

        private static readonly string[] unacceptableList = { "paska", "paskaa", "piru", "vittu", "tapa", "tissi", "kusi", "hutsu", "rivo"};

        /// <summary>
        /// Counts every candidate attempt across all calls of GetRandomDistractorWords; no shown
        /// code resets it.
        /// </summary>
        public static int whileCounter2 = 0;

        /// <summary>
        /// Logs distractor sets for four sample targets through P.
        /// </summary>
        public static void Main(string[] args) {
            Debug.Log("VC-CV an-na*"
                      + P(GetRandomDistractorWords("an-na", "VC-CV", 5, 1, null)));
            Debug.Log("CV-CLL-CV po-lii-si*"
                      + P(GetRandomDistractorWords("po-lii-si", "CV-CLL-CV", 5, 1, null)));
            Debug.Log("CV-CV ka-la*"
                      + P(GetRandomDistractorWords("ka-la", "CV-CV", 5, 1, null)));
            Debug.Log("V-CV i-sÃ¤*"
                      + P(GetRandomDistractorWords("i-sä", "V-CV", 5, 2, null)));
        }

        /// <summary>
        /// Prefixes each element with a space, so an empty array gives an empty string.
        /// </summary>
        private static string P(string[] array) {
            string result = string.Empty;
            foreach (String s in array)
                result = result + " " + s;
            return result;
        }

        internal static string[] GetRandomDistractors(string target, int distCount, int includeDoubleLetterDistractors, string[] distractorsToAvoid = null) {
                var structure = WordStructure.GetStructure(target);
                var distractors = GetRandomDistractorWords(target,
                    structure, distCount, includeDoubleLetterDistractors, distractorsToAvoid);
                return distractors;
        }

        /// <summary>
        /// True only when the lengths differ by exactly one and dropping one letter of an adjacent
        /// identical pair in the longer word gives the shorter. "anna" and "ana" give true in
        /// either order.
        /// </summary>
        public static bool isDoubleLetterDistractor(string target, string distractor) {
            int diffInLen = target.Length - distractor.Length;
            if (Math.Abs(diffInLen) == 1) {
                if (diffInLen < 0) {
                    // distractor is 1 char longer than target
                    return CheckDoubleLetterDifference(distractor, target);
                } else {
                    // target is 1 char longer than distractor
                    return CheckDoubleLetterDifference(target, distractor);
                }
            }
            return false;
        }

        /// <summary>
        /// word1 must be the longer word. Each doubled pair is tried in turn, with an exact,
        /// case-sensitive comparison.
        /// </summary>
        private static bool CheckDoubleLetterDifference(string word1, string word2) {
            for (int i = 0; i < word1.Length - 1; i++) {
                if (word1[i] == word1[i + 1]) {
                    var attempt = word1.Remove(i, 1);
                    if (attempt == word2) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
