/*
 * Builds distractor words for a spelling target by changing one letter, and adapts how many
 * distractors each content gets. getDistractors reads the stored count from PlayerKnowledge,
 * clamps it, fills it first with the content's own instances and then with generated variants.
 * trialFinished moves the stored count up by one after a first-try correct answer and down by one
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using UnityEngine;

public class SpelEttWordDistractorGenerator : SpelEttDistractorGenerator {
	private int maxDistractors;
	private int maxDistractorToKnow;
	private int minDistractors;
	private int forceDistractors;

	/// <summary>
	/// A non-negative forceDistractors overrides the minimum, maximum and max-to-know; a minimum
	/// above the maximum is logged and the two are swapped, so min 5 and max 3 become min 3 and max
	/// 5.
	/// </summary>
	public SpelEttWordDistractorGenerator(int maxNumberOfDistractors, int maxDistractorToKnow, int minDistractors, int forceDistractors) {
		this.forceDistractors = forceDistractors;
		if (forceDistractors >= 0) {
			minDistractors = forceDistractors;
			maxNumberOfDistractors = forceDistractors;
			maxDistractorToKnow = forceDistractors;
		}
		this.minDistractors = minDistractors;
		maxDistractors = maxNumberOfDistractors;
		if (this.minDistractors > maxDistractors) {
			Debug.LogError("WARNING: Min distractors (" + this.minDistractors + ") is larger than max (" + maxDistractors + ")!");
			int cache = this.minDistractors;
			this.minDistractors = maxDistractors;
			maxDistractors = cache;
		}
		this.maxDistractorToKnow = maxDistractorToKnow;

	}

	private static string[] voc = new string[] { "a", "e", "i", "o", "u", "y", "å", "ä", "ö" };
	private static string[] con = new string[] { "b", "d", "f", "g", "j", "k", "l", "m", "n", "p", "r", "s", "t", "v" };

	private static string[] blackList = new string[] { "kuk", "kuka", "kluk", "fis", "kåt", "fes", "pitt", "fitt", "röv", "ball", "balle", "pippa", "piss", "pissa", "runk", "runka", "flata", "svär", "pung", "punga", "pugn" };

	/// <summary>
	/// A null character counts as a vowel, so the start or end of a word counts as a vowel
	/// neighbour in the consonant check.
	/// </summary>
	private static bool isVowel(string character) {
		if (character == null) return true;
		for (int i = 0; i < voc.Length; i++) {
			if (voc[i].Equals(character))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Draws from the vowel set until the letter differs from the current lowercase one, then
	/// writes it at index in the word.
	/// </summary>
	private static string swapVowel(string word, int index) {
		string wordLower = word.ToLowerInvariant();
		StringBuilder sb = new StringBuilder(word);
		string swapTo = wordLower[index] + "";
		string cache = swapTo;

		do {
			swapTo = voc[RandRange.RandInt(0, voc.Length)];
		} while (swapTo.Equals(cache));
		sb[index] = swapTo[0];
		return sb.ToString();
	}

	private static string swapConsonant(string word, int index) {
		string wordLower = word.ToLowerInvariant();
		StringBuilder sb = new StringBuilder(word);
		string swapTo = wordLower[index] + "";
		string cache = swapTo;

		do {
			swapTo = con[RandRange.RandInt(0, con.Length)];
		} while (swapTo.Equals(cache));

		sb[index] = swapTo[0];
		return sb.ToString();
	}


	/// <summary>
	/// For "katt", 'k' has a word start and a vowel around it, so lastConsonant is 0, and 'a' has
	/// no vowel beside it, so firstVocal is 1. Distractors then change either the 'a' or the 'k'.
	/// </summary>
	private static string[] getRandomDistractors(string target, int distCount) {
		int firstVocal = -1;
		int lastConsonant = -1;

		int wordLength = target.Length;
		for (int i = 0; i < wordLength; i++) {
			if (firstVocal >= 0 && lastConsonant >= 0) break;

			string prevChar = (i > 0 ? target[i - 1] + "" : null);
			string currentChar = (target[i] + "");
			string nextChar = (i < wordLength - 1 ? target[i + 1] + "" : null);

			if (firstVocal < 0 && isVowel(currentChar)) {
				if (prevChar == null || !isVowel(prevChar)) {
					if (nextChar == null || !isVowel(nextChar)) {
						firstVocal = i;
					}
				}
			}

			if (lastConsonant < 0 && !isVowel(currentChar) && isVowel(prevChar) && isVowel(nextChar)) {
				lastConsonant = i;
			}
		}

		// With neither position found, no generated distractors are returned and the caller adds
		// none.
		if (firstVocal < 0 && lastConsonant < 0) {
			Debug.LogError("ERROR generating distractors for \"" + target + "\"! No matching rules to generate from.");
			return null;
		}

		string[] distractors = new string[distCount];
		for (int i = 0; i < distCount; i++) {
			// Chooses the vowel or the consonant position at random, falling back to the other
			// when one of them was not found.
			int swapVocalFirst = RandRange.RandInt(0, 2);//first or last?
			if (swapVocalFirst == 0 && firstVocal < 0)
				swapVocalFirst = 1;
			if (swapVocalFirst == 1 && lastConsonant < 0)
				swapVocalFirst = 0;

			int repeat = 0;
			string dist = string.Empty;
			// After 100 rejected tries the last candidate is still stored.
			while (repeat < 100) {
				repeat++;
				if (swapVocalFirst == 0) {
					dist = swapVowel(target, firstVocal);
				} else {
					dist = swapConsonant(target, lastConsonant);
				}
				if (IsOKDist(dist, target, distractors, i))
					break;
			}
			distractors[i] = dist;
		}

		return distractors;
	}

	/// <summary>
	/// Rejects a candidate equal to the target, to any distractor before position i, or to a
	/// blacklisted word, all ignoring case.
	/// </summary>
	private static bool IsOKDist(string newDist, string target, string[] distractors, int i) {
		if (newDist.EqualsIgnoreCase(target))
			return false;
		for (int j = 0; j < i; j++) {
			if (newDist.EqualsIgnoreCase(distractors[j]))
				return false;
		}
		//Check blacklist
		for (int j = 0; j < blackList.Length; j++) {
			if (newDist.EqualsIgnoreCase(blackList[j]))
				return false;
		}
		return true;
	}

	public List<TrialItem> getDistractors(List<ContentData> adjustedContentDimension, TrialItem target, ContentData content) {
		List<TrialItem> distractors = new List<TrialItem>();
		int distractorCount = PlayerKnowledge.GetDistractorsCount(content.content);

		// With min 1 and max 4, a stored count of 6 becomes 4 and a stored count of 0 becomes 1.
		distractorCount = Mathf.Min(getMaxDistractors(), Mathf.Max(getMinDistractors(), distractorCount));

		if (forceDistractors >= 0) {
			distractorCount = forceDistractors;
			if (forceDistractors == 0)
				return distractors;
		}

		// A count raised to 1 or to the minimum is written back, but a count lowered by the
		// maximum is not.
		if (distractorCount < 1) {
			distractorCount = 1; //Clamp to 1 distractor at least
			PlayerKnowledge.SetDistractorsCount(content.content, 1);
		} else if (distractorCount > PlayerKnowledge.GetDistractorsCount(content.content))
			PlayerKnowledge.SetDistractorsCount(content.content, distractorCount);

		//Add user contributed samples
		if (content.instances.Count > 0) {
			int ccount = 0;
			// Content instances that differ from the target text are used first; the method
			// returns as soon as the needed count is reached, and only the shortfall is generated.
			foreach (string inst in content.instances) {
				if (!inst.Equals(target.RichText)) {
					TrialItem fc = new TrialItem(inst, inst, string.Empty);
					distractors.Add(fc);
					ccount++;
					if (distractors.Count >= distractorCount) {
						return distractors;
					}
				}
			}
			distractorCount -= ccount;
			if (distractorCount < 0)
				distractorCount = 0;
		}

		//None are fillers
		if (distractorCount > 0) {
			string[] distString = getRandomDistractors(target.RichText, distractorCount);
			if (distString != null) {
				foreach (string distraktor in distString) {
					TrialItem fc = new TrialItem(distraktor, distraktor, string.Empty);
					distractors.Add(fc);
				}
			}
		}

		return distractors;
	}

	public void trialFinished(string content, TrialResult trialResult) {
		int distractors = PlayerKnowledge.GetDistractorsCount(content);

		distractors = Mathf.Max(getMinDistractors(), distractors);
		if (distractors < 1)
			distractors = 1;

		// The clamped value only decides whether to change the count; the step of one is applied
		// to the stored value.
		if (trialResult == TrialResult.CorrectOnFirst) {
			//Increase distractors if possible
			if (distractors < getMaxDistractors())
				PlayerKnowledge.IncreaseDistractorsCount(content, 1);
		} else {//Decrease distractors if possible
			if (distractors > 1)
				PlayerKnowledge.IncreaseDistractorsCount(content, -1);
		}
	}

	public static void main(string[] args) {
	}

	public int getMaxDistractorsToKnow() {
		return maxDistractorToKnow;
	}

	public int getMaxDistractors() {
		return maxDistractors;
	}

	public int getMinDistractors() {
		return minDistractors;
	}

	/// <summary>
	/// Each element is followed by a space, including the last.
	/// </summary>
	private static string printArray(string[] args) {
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < args.Length; i++) {
			sb.Append(args[i] + " ");
		}
		return sb.ToString();
	}
}
