/*
 * Splits each run of letters in a sentence into syllables by a vowel-based rule and joins them
 * with a hyphen mark, copying every other character through. AddHyphens and AddHyphensIgnoreTags
 * find the letter runs and hand each one to AddHyphensToWord. The second variant skips words
 * inside bracket pairs. All three build output in shared static buffers and the shared syllable
 * list, which the methods empty after use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

internal static class Hyphenate {
	
	/// <summary>
	/// Matched against the lowercased character; any letter not listed counts as a consonant.
	/// </summary>
	private static string VOWELS = "aeiouyäö";
	/// <summary>
	/// Searched with string.Contains on a two-letter pair, so a pair counts when it occurs anywhere
	/// in this space-separated text.
	/// </summary>
	private static string DIPHTHONGS = "ai au ei eu ey ie iu iy oi ou ui uo yi yö äi äy öi öy";

	private static StringBuilder buf = new StringBuilder();
	private static StringBuilder wordBuf = new StringBuilder();

	private static List<string> syllableList = new List<string>();
	
	/// <summary>
	/// Null, and strings of two characters or fewer, are returned unchanged. On an exception it
	/// logs and returns the original sentence.
	/// </summary>
	public static string AddHyphens(string sentence, string hyphenMark = "-") {
		if (sentence == null || sentence.Length <= 2) return sentence;

		try {

			for (int i = 0; i < sentence.Length; i++) {
				if (char.IsLetter(sentence[i])) {
					int j = i + 1;
					// Moves j to the first non-letter so sentence[i..j) is one whole letter run.
					// Setting i = j - 1 lets the outer loop resume at that non-letter.
					for (; j < sentence.Length; j++) if (!char.IsLetter(sentence[j])) break;
				
					string word = sentence.Substring(i, j - i);
					word = AddHyphensToWord(word, hyphenMark);
					buf.Append(word);
					i = j - 1;

				} else {
					buf.Append(sentence[i]);
				}
			}
			string result = buf.ToString();
			buf.Length = 0;
			return result;
		} catch (Exception e) {
			Debug.LogError("Error hyphening sentence (with tags): " + sentence);
			Debug.LogException(e);
			return sentence;
		} finally {
			buf.Length = wordBuf.Length = 0;
		}
	}
	
	/// <summary>
	/// Any of &lt;, { or [ raises the one shared tagLevel and any of &gt;, } or ] lowers it. Letter
	/// runs are hyphenated only at level 0. In "&lt;b&gt;kala&lt;/b&gt;" the b stays as is and kala
	/// becomes ka-la.
	/// </summary>
	public static string AddHyphensIgnoreTags(string sentence, string hyphenMark = "-") {
		if (sentence == null || sentence.Length <= 2) return sentence;

		try {
			int tagLevel = 0;

			for (int i = 0; i < sentence.Length; i++) {
				char c = sentence[i];
				if ("<{[".Contains(c)) {
					tagLevel++;
					buf.Append(c);
				} else if (">}]".Contains(c)) {
					tagLevel--;
					buf.Append(c);
				} else if (char.IsLetter(c)) {
					int j = i + 1;
					for (; j < sentence.Length; j++) if (!char.IsLetter(sentence[j])) break;

					string word = sentence.Substring(i, j - i);
					if (tagLevel == 0 && word.Length > 0) {
							word = AddHyphensToWord(word, hyphenMark);
					}
					buf.Append(word);
					i = j - 1;

				} else {
					buf.Append(c);
				}
			}
			string result = buf.ToString();
			buf.Length = 0;
			return result;
		} catch (Exception e) {
			Debug.LogError("Error hyphening sentence: " + sentence);
			Debug.LogException(e);
			return sentence;
		} finally {
			buf.Length = wordBuf.Length = 0;
		}
	}
	
	/// <summary>
	/// Marks each letter 0 for a consonant and 1 for a vowel. The second letter of a doubled vowel
	/// or listed diphthong becomes 2, so it never starts a syllable. Walking backwards, each
	/// syllable takes characters up to the previous mark-1 vowel, one consonant before it, and a
	/// leading consonant when only index 0 remains. For "kala" (marks 0 1 0 1), "la" is built
	/// first, then "ka", and the result is "ka-la". Casing is restored from wasUpper.
	/// </summary>
	private static string AddHyphensToWord(string word, string hyphenMark) {
		try {
			List<string> syllables = syllableList;
			
			char[] chars = word.ToCharArray();
			int[] vowelMarks = new int[chars.Length];
			bool[] wasUpper = new bool[chars.Length];

			int i;

			for (i = 0; i < chars.Length; i++) {
				wasUpper[i] = char.IsUpper(chars[i]);
				chars[i] = char.ToLowerInvariant(chars[i]);
			}

			for (i = 0; i < chars.Length; i++) {
				if (VOWELS.Contains(chars[i].ToString())) {
					vowelMarks[i] = 1;
				} else {
					vowelMarks[i] = 0;
				}
			}

			for (i = 0; i < vowelMarks.Length - 1; i++) {
				if (vowelMarks[i] == 1 && vowelMarks[i + 1] == 1) {
					if (chars[i] == chars[i + 1]) { // "aa", "ee" etc.
						vowelMarks[i + 1] = 2;
					} else if (DIPHTHONGS.Contains(chars[i].ToString() + chars[i + 1].ToString())) { // "ai", "eu" etc.
						vowelMarks[i + 1] = 2;
					}
				}
			}

			for (i = vowelMarks.Length - 1; i >= 0;) {
				string syllable = String.Empty;
				do {
					if (!"'-".Contains(chars[i].ToString())) { // don't prefix these chars
						if (wasUpper[i]) {
							syllable = char.ToUpperInvariant(chars[i]) + syllable;
						} else {
							syllable = chars[i] + syllable;
						}
					}
				} while ((vowelMarks[i--] != 1 && i >= 0));
				// iterate to the next vowel because current was not one (and didn't hit 0)

				if (i >= 0 && vowelMarks[i] == 0 && // if previous is consonant
					!"'-".Contains(chars[i].ToString())) { // and it's not the special char, add it to this syllable
					if (wasUpper[i]) {
						syllable = char.ToUpperInvariant(chars[i]) + syllable;
					} else {
						syllable = chars[i] + syllable;
					}
					i--;
				}

				if (i == 0 && !VOWELS.Contains(chars[i].ToString())) { // handle a final consonant
					if (wasUpper[i]) {
						syllable = char.ToUpperInvariant(chars[i]) + syllable;
					} else {
						syllable = chars[i] + syllable;
					}
					i--;
				}
				syllables.Add(syllable);
			}

			// Syllables were collected from the end of the word, so the list is reversed before
			// joining.
			syllables.Reverse();

			for (i = 0; i < syllables.Count; i++) {
				if (i > 0) {
					wordBuf.Append(hyphenMark);
				}
				wordBuf.Append(syllables[i]);
			}

			// The list is shared, so it is emptied before the next word.
			syllables.Clear();

			string result = wordBuf.ToString();
			wordBuf.Length = 0;
			return result;
		} catch (Exception e) {
			Debug.LogError("Error adding hyphens to word '" + word + "'");
			throw e;
		} finally {
			wordBuf.Length = 0;
		}
	}
}
