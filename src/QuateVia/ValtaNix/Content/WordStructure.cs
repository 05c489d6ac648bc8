using System;
using System.Text;
using System.Globalization;

namespace QuateVia.ValtaNix.Content
{
/// <summary>
/// Maps words to letter-type patterns, for example "kissa" becomes "CVCCV".
/// </summary>
public class WordStructure
{
	public WordStructure() {
	}

	/**
	 * Return a String where vowels become uppercase V-letters
	 * and consonants become uppercase C-letters. Does not
	 * change anything else.
	 * 
	 * @param text Some text
	 * @return Text structure
	 */
	public static String GetStructure(String text)
	{
		// Null and one-character input both give null, not a pattern.
		if(text == null || text.Length <= 1){
			return null;
		}
			
		// Fixed culture so that lowering does not change with the device locale.
		text = text.ToLower(CultureInfo.CreateSpecificCulture("en-US"));

		StringBuilder str = new StringBuilder();
		
		for (int c=0; c<text.Length; c++)
		{
			// Digits, spaces and punctuation are copied through unchanged.
			if(!Char.IsLetter(text[c])) {		//skip non letter characters
				str.Append(text[c]);
				continue;
			}

			String s = Char.ToString(text[c]);

			if (s.Equals("a") || s.Equals("e") || s.Equals("i") || s.Equals("o") || s.Equals("u") || s.Equals("y") || s.Equals("ä") || s.Equals("ö") || s.Equals("å")) {
				// Long sounds (ll, rr, aa, ee etc) should be noted
				// Short and long sounds become the same structure,
				// because children can't see the difference between
				// longs and short (in Text-writing level).
				if ((c > 0 && text[(c-1)] == text[c]) || (c < text.Length-1 && text[(c+1)] == text[c])) {
					str.Append('L');
				} else {
					str.Append('V');
				}
			} else {
				str.Append('C');
			}
		}

		return str.ToString();
	}
}
}
