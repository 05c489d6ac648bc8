/*
 * Builds wrong-answer syllables by copying the target syllable and swapping one position for a
 * random vowel, consonant, diphthong or consonant pair, chosen by a structure code such as CV or
 * CVVC. GetDistractors reads an adaptive count from PlayerKnowledge, caps it at maxDistractors and
 * asks GetRandomDistractor for that many distinct strings. TrialFinished raises or lowers the
 * stored count after each trial. Content whose key starts with "M" uses its listed instances
 * instead of generated strings. The cap is a static field, so the most recently constructed
 * instance sets it for all.
 */
using System;
using System.Text;
using QuateVia.ingame;
using System.Collections.Generic;
using QuateVia.ValtaNix.Content;
using UnityEngine;
using QuateVia;

namespace QuateVia.adaptation.dimension
{

	/// <summary>
	/// Generates Finnish syllable distractors.
	/// </summary>
	public class FinnishSyllableDistractorGenerator : DistractorGenerator
	{
		/// <summary>
		/// Static, so it is shared by every instance and subclass. Each constructor resets it to 4,
		/// and a positive forceDistractors replaces that value.
		/// </summary>
		private static int maxDistractors = 4;
		private readonly int forceDistractors;
		private readonly string distractorSetting;

		/// <summary>
		/// Consonants used when a leading or single consonant position is replaced.
		/// </summary>
		private static readonly String[] con =
		{
			"p", "t", "k", "s", "l", "r", "m", "n", "v", "j", "h"
		}

		;

		/// <summary>
		/// Same consonants without v and j, used when a final consonant is replaced.
		/// </summary>
		private static readonly String[] con2 =
		{
			"p", "t", "k", "s", "l", "r", "m", "n", "h"
		}

		;

		/// <summary>
		/// Two-consonant pairs that replace the trailing pair in VCC and CVCC.
		/// </summary>
		private static readonly String[] concon =
		{
			"lp", "lt", "lk", "ls", "rp", "rt", "rk", "rs", "np", "nt", "nk", "ns", "mp"
		}

		;

		private static readonly String[] voc =
		{
			"a", "e", "i", "o", "u", "y", "ä", "ö"
		}

		;

		/// <summary>
		/// Vowel pairs used for VV and for replacing the vowel pair in VVC, CVVC and CVV.
		/// </summary>
		private static readonly String[] dift =
		{
			"ai", "ei", "oi", "ui", "äi", "öi", "yi", "au", "ou", "eu", "iu", "äy", "öy", "ey", "ie", "uo", "yö"
		}

		;

		/// <summary>
		/// Used in place of voc and con for CV and CC when distractorSetting is "tonga".
		/// </summary>
		private static readonly String[] vocTonga =
		{
			"a", "e", "i", "o", "u"
		}

		;

		private static readonly String[] con3Tonga =
		{
			"p", "t", "k", "s", "l", "m", "n", "v", "j", "h", "b", "d", "f", "g"
		}

		;

		/// <summary>
		/// Codes parsed from the structure string by Enum.Parse. UNDEFINED is kept when parsing
		/// fails.
		/// </summary>
		private enum SyllableStructure
		{
			CV,
			CC,
			VC,
			VV,
			LL,
			LLC,
			VVC,
			VCC,
			CVVC,
			CLLC,
			CVV,
			CLL,
			CVCC,
			CVC,
			UNDEFINED
		}

		public FinnishSyllableDistractorGenerator(int forceDistractors, string distractorSetting)
		{
			maxDistractors = 4;
			this.forceDistractors = forceDistractors;
			this.distractorSetting = distractorSetting;
			if (forceDistractors > 0) maxDistractors = forceDistractors;
		}

		/// <summary>
		/// Returns a random element of from, which must not be empty.
		/// </summary>
		private static string Generate(string[] from)
		{
			return from[RandRange.RandInt(0, @from.Length)];
		}

		/// <summary>
		/// For each of count slots, makes up to 100 attempts to get a string that differs, ignoring
		/// case, from the target and from every string already chosen. If all attempts fail, the
		/// last one is added anyway, so duplicates can occur. It passes allowSame true, so the
		/// forbidden-word redraw of the public overload does not run here.
		/// </summary>
		protected internal virtual string[] GetRandomDistractor(string target, string structure, int count)
		{
			var distactors = new List<string>();
			for (var i = 0; i < count; i++)
			{
				var f = true;
				var distractor = "-";
				int ifCounter = 0;
				while (f && ifCounter < 100)
				{
					ifCounter++;
					f = false;
					distractor = GetRandomDistractor(target, structure, true, distractorSetting);
					if (distractor.EqualsIgnoreCase(target))
					{
						f = true;
					}
					else
					{
						foreach (var d in distactors)
							if (d.EqualsIgnoreCase(distractor))
							{
								f = true;
								break;
							}
					}
				}

				distactors.Add(distractor);
			}

			return distactors.ToArray();
		}

		private static HashSet<string> forbiddenWords;
		/// <summary>
		/// Fills the set that IsAllowed checks. Lookups use the set's default case-sensitive
		/// comparison.
		/// </summary>
		static FinnishSyllableDistractorGenerator()
		{
            forbiddenWords = new HashSet<string>();
            forbiddenWords.Add("fag");
            forbiddenWords.Add("cum");
            forbiddenWords.Add("ass");
            forbiddenWords.Add("tit");
        }

		/// <summary>
		/// With allowSame false, keeps drawing until the result differs from target by exact
		/// comparison and passes IsAllowed.
		/// </summary>
		public static string GetRandomDistractor(string target, string structure, bool allowSame,
			string distractorSetting)
		{
			var rnd = GetRandomDistractor(target, structure, distractorSetting);
			if (!allowSame)
				while (rnd.Equals(target) || !IsAllowed(rnd))
					rnd = GetRandomDistractor(target, structure, distractorSetting);

			return rnd;
		}

		private static bool IsAllowed(string distractor)
		{
			if (forbiddenWords.Contains(distractor))
				return false;
			return true;
		}

		/// <summary>
		/// Builds one distractor for target. A null structure with a non-null target replaces every
		/// character through GetRandomLetter. Target must have at least as many characters as the
		/// parsed structure indexes, for example four for CVVC.
		/// </summary>
		private static string GetRandomDistractor(string target, string structureString, string distractorSetting)
		{
			var distractor = new StringBuilder();
			if (structureString == null && target != null)
			{
				for (var i = 0; i < target.Length; i++)
					distractor.Append(FinnishWordDistractorGenerator.GetRandomLetter(target[i]));

				return distractor.ToString();
			}

			var structure = SyllableStructure.UNDEFINED;

			try
			{
				// Parsing is case-sensitive and any failure is swallowed, so an unknown code goes
				// to the UNDEFINED case.
				structure = (SyllableStructure) Enum.Parse(typeof(SyllableStructure), structureString.Trim());
			}
			catch (Exception)
			{
			}

			if (distractorSetting != null)
			{
				// Only CV and CC get this handling. Other structures continue to the general
				// switch even with this setting.
				if (distractorSetting.EqualsIgnoreCase("tonga"))
				{
					if (structure == SyllableStructure.CV || structure == SyllableStructure.CC)
					{
						if (RandRange.RandInt(0, 2) == 0)
						{
							distractor.Append(target[0]);
							distractor.Append(Generate(vocTonga));
						}
						else
						{
							distractor.Append(Generate(con3Tonga));
							distractor.Append(target[1]);
						}

						return distractor.ToString();
					}
				}
			}

			string v;
			switch (structure)
			{
				case SyllableStructure.UNDEFINED:
					// Replaces one random position: a vowel with a random vowel, a con consonant
					// with a random consonant, and any other character with a random character of
					// target. For "kas" with index 1, the result is "k", then a random vowel, then
					// "s".
					var indexOfPartToChange = RandRange.RandInt(0, target.Length);
					var selectedChar = target[indexOfPartToChange];
					distractor.Append(target.Substring(0, indexOfPartToChange));
					if (Contains(voc, selectedChar))
						distractor.Append(Generate(voc));
					else if (Contains(con, selectedChar))
						distractor.Append(Generate(con));
					else
						distractor.Append(target[RandRange.RandInt(0, target.Length)]);
					distractor.Append(target.Substring(indexOfPartToChange + 1, target.Length - indexOfPartToChange - 1));
					return distractor.ToString();
				case SyllableStructure.CV:
					if (RandRange.RandInt(0, 2) == 0)
					{
						distractor.Append(target[0]);
						distractor.Append(Generate(voc));
					}
					else
					{
						distractor.Append(Generate(con));
						distractor.Append(target[1]);
					}

					return distractor.ToString();
				case SyllableStructure.VC:
					if (RandRange.RandInt(0, 2) == 0)
					{
						distractor.Append(target[0]);
						distractor.Append(Generate(con2));
					}
					else
					{
						distractor.Append(Generate(voc));
						distractor.Append(target[1]);
					}

					return distractor.ToString();
				// Returns a whole diphthong, independent of target.
				case SyllableStructure.VV:
					return Generate(dift);
				// Writes one random vowel twice, independent of target.
				case SyllableStructure.LL:
					v = Generate(voc);
					distractor.Append(v);
					distractor.Append(v);
					return distractor.ToString();
				case SyllableStructure.LLC:
					if (RandRange.RandInt(0, 2) == 0)
					{
						distractor.Append(target[0]);
						distractor.Append(target[1]);
						distractor.Append(Generate(con2));
					}
					else
					{
						v = Generate(voc);
						distractor.Append(v);
						distractor.Append(v);
						distractor.Append(target[2]);
					}

					return distractor.ToString();
				case SyllableStructure.VVC:
					if (RandRange.RandInt(0, 2) == 0)
					{
						distractor.Append(target[0]);
						distractor.Append(target[1]);
						distractor.Append(Generate(con2));
					}
					else
					{
						distractor.Append(Generate(dift));
						distractor.Append(target[2]);
					}

					return distractor.ToString();
				case SyllableStructure.VCC:
					if (RandRange.RandInt(0, 2) == 0)
					{
						distractor.Append(target[0]);
						distractor.Append(Generate(concon));
					}
					else
					{
						distractor.Append(Generate(voc));
						distractor.Append(target[1]);
						distractor.Append(target[2]);
					}

					return distractor.ToString();
				// Three-way choice: replace the first consonant, the vowel pair at positions 1 and
				// 2 with a diphthong, or the final consonant. The other positions are copied from
				// target.
				case SyllableStructure.CVVC:
					var rnd0 = RandRange.RandInt(0, 3);
					if (rnd0 == 0)
					{
						distractor.Append(Generate(con));
						distractor.Append(target[1]);
						distractor.Append(target[2]);
						distractor.Append(target[3]);
						return distractor.ToString();
					}
					else if (rnd0 == 1)
					{
						distractor.Append(target[0]);
						distractor.Append(Generate(dift));
						distractor.Append(target[3]);
						return distractor.ToString();
					}
					else if (rnd0 == 2)
					{
						distractor.Append(target[0]);
						distractor.Append(target[1]);
						distractor.Append(target[2]);
						distractor.Append(Generate(con2));
						return distractor.ToString();
					}
					else
						break;
				// Like CVVC, but the middle pair becomes one vowel written twice.
				case SyllableStructure.CLLC:
					var rnd = RandRange.RandInt(0, 3);
					if (rnd == 0)
					{
						distractor.Append(Generate(con));
						distractor.Append(target[1]);
						distractor.Append(target[2]);
						distractor.Append(target[3]);
						return distractor.ToString();
					}
					else if (rnd == 1)
					{
						v = Generate(voc);
						distractor.Append(target[0]);
						distractor.Append(v);
						distractor.Append(v);
						distractor.Append(target[3]);
						return distractor.ToString();
					}
					else if (rnd == 2)
					{
						distractor.Append(target[0]);
						distractor.Append(target[1]);
						distractor.Append(target[2]);
						distractor.Append(Generate(con2));
						return distractor.ToString();
					}
					else
						break;
				case SyllableStructure.CVV:
					if (RandRange.RandInt(0, 2) == 0)
					{
						distractor.Append(target[0]);
						distractor.Append(Generate(dift));
					}
					else
					{
						distractor.Append(Generate(con));
						distractor.Append(target[1]);
						distractor.Append(target[2]);
					}

					return distractor.ToString();
				case SyllableStructure.CLL:
					if (RandRange.RandInt(0, 2) == 0)
					{
						v = Generate(voc);
						distractor.Append(target[0]);
						distractor.Append(v);
						distractor.Append(v);
					}
					else
					{
						distractor.Append(Generate(con));
						distractor.Append(target[1]);
						distractor.Append(target[2]);
					}

					return distractor.ToString();
				case SyllableStructure.CVCC:
					var rnd1 = RandRange.RandInt(0, 3);
					if (rnd1 == 0)
					{
						distractor.Append(Generate(con));
						distractor.Append(target[1]);
						distractor.Append(target[2]);
						distractor.Append(target[3]);
						return distractor.ToString();
					}
					else if (rnd1 == 1)
					{
						distractor.Append(target[0]);
						distractor.Append(Generate(voc));
						distractor.Append(target[2]);
						distractor.Append(target[3]);
						return distractor.ToString();
					}
					else if (rnd1 == 2)
					{
						distractor.Append(target[0]);
						distractor.Append(target[1]);
						distractor.Append(Generate(concon));
						return distractor.ToString();
					}
					else
						break;
				case SyllableStructure.CVC:
					var rnd2 = RandRange.RandInt(0, 3);
					if (rnd2 == 0)
					{
						distractor.Append(Generate(con));
						distractor.Append(target[1]);
						distractor.Append(target[2]);
						return distractor.ToString();
					}
					else if (rnd2 == 1)
					{
						distractor.Append(target[0]);
						distractor.Append(Generate(voc));
						distractor.Append(target[2]);
						return distractor.ToString();
					}
					else if (rnd2 == 2)
					{
						distractor.Append(target[0]);
						distractor.Append(target[1]);
						distractor.Append(Generate(con2));
						return distractor.ToString();
					}
					else
						break;
			}

			// Reached for CC outside the tonga setting, and when a three-way draw yields something
			// other than 0, 1 or 2. The target itself is returned, which callers comparing against
			// target then draw again for.
			Debug.Log("SyllableDistractorGenerator couldn't find category " + structureString);
			return target;
		}

		/// <summary>
		/// Case-insensitive test of one character against a letter array.
		/// </summary>
		private static bool Contains(string[] voc2, char c)
		{
			foreach (var c1 in voc2)
				if (c1.EqualsIgnoreCase(c.ToString()))
					return true;

			return false;
		}

		/// <summary>
		/// Ignores percentage and delegates.
		/// </summary>
		public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target,
			ContentData content, float percentage)
		{
			return GetDistractors(adjustedContentDimension, target, content);
		}

		/// <summary>
		/// For "M" content, returns every instance except the target's text. Otherwise the count is
		/// read from PlayerKnowledge under content.content and capped by GetMaxDistractors. A
		/// positive forceDistractors replaces it, and a value below 1 is raised to 1, with that 1
		/// stored back. content.content also serves as the structure string for generation.
		/// </summary>
		public virtual IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target,
			ContentData content)
		{
			IList<TrialItem> target_def = new List<TrialItem>();
			if (content.content.StartsWith("M"))
			{
				foreach (var instance in content.instances)
					if (!instance.Equals(target.RichText))
					{
						var item = new TrialItem(instance, instance, string.Empty);
						target_def.Add(item);
					}

				return target_def;
			}

			var dCount = PlayerKnowledge.GetDistractorsCount(content.content);
			dCount = Math.Min(GetMaxDistractors(), dCount);
			if (forceDistractors > 0) dCount = forceDistractors;
			if (dCount < 1)
			{
				dCount = 1;
				PlayerKnowledge.SetDistractorsCount(content.content, 1);
			}

			var distractors = GetRandomDistractor(target.RichText, content.content, dCount);
			foreach (var distractorStr in distractors)
			{
				var item = new TrialItem(distractorStr, distractorStr, string.Empty);
				target_def.Add(item);
			}

			return target_def;
		}

		public virtual int GetMaxDistractors()
		{
			return maxDistractors;
		}

		/// <summary>
		/// A first-try correct answer adds 1 while the stored count is below maxDistractors; any
		/// other result subtracts 1 while it is above 1. A stored value below 1 is read as 1. With
		/// max 4, a count of 3 becomes 4 after a correct answer and returns to 3 after a miss.
		/// </summary>
		public virtual void TrialFinished(string structure, TrialResult trialResult)
		{
			var n = PlayerKnowledge.GetDistractorsCount(structure);

			if (n < 1) n = 1;
			if (trialResult == TrialResult.CorrectOnFirst)
			{
				if (n < maxDistractors)
					PlayerKnowledge.IncreaseDistractorsCount(structure, 1);
			}
			else
			{
				if (n > 1)
					PlayerKnowledge.IncreaseDistractorsCount(structure, -1);
			}
		}
	}
}
