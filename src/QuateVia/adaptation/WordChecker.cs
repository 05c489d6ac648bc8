using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adaptation
{
	/// <summary>
	/// Tells whether a text, such as the letters of a trial read in a row, holds a word that must
	/// not be shown. The words are read from the text resource "inappropriatewords", one a line;
	/// without that resource no text is inappropriate.
	/// </summary>
	public class WordChecker
	{
		private const string wordListResource = "inappropriatewords";

		private readonly List<string> words = new List<string>();

		public WordChecker()
		{
			TextAsset wordList = Resources.Load<TextAsset>(wordListResource);
			if (wordList == null)
			{
				return;
			}
			foreach (string line in wordList.text.Split('\n'))
			{
				string word = line.Trim().ToLowerInvariant();
				if (word.Length > 0)
				{
					words.Add(word);
				}
			}
		}

		public bool IsInappropriate(string text)
		{
			string lowered = text.ToLowerInvariant();
			foreach (string word in words)
			{
				if (lowered.Contains(word))
				{
					return true;
				}
			}
			return false;
		}
	}
}
