/*
 * Holds one content string with its instances and optional distractor lists.
 */
using System.Collections.Generic;

namespace QuateVia.adaptation.dimension
{
	public class ContentData
	{
		public string content;
		public IList<string> instances = new List<string> ();
		public List<string> distractors = null;
		public List<string> forbiddenDistractors = null;
	}
}
