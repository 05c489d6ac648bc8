/*
 * A fixed set of language values: the constructor is private and the class sealed, so the static
 * fields are the only instances, and since Equals is not overridden two values match only when
 * they are the same field.
 */
namespace QuateVia
{
	/// <summary>
	/// A game's language by its short code. ToString gives the code ("fi", "en-US"), which is what
	/// the login sends to the server.
	/// </summary>
	public sealed class LanguageCode
	{
		public static readonly LanguageCode SHORT_CODE_FI = new LanguageCode("fi");
		public static readonly LanguageCode SHORT_CODE_SV = new LanguageCode("sv");
		public static readonly LanguageCode SHORT_CODE_FR = new LanguageCode("fr");
		public static readonly LanguageCode SHORT_CODE_NB = new LanguageCode("nb");
		public static readonly LanguageCode SHORT_CODE_EN_US = new LanguageCode("en-US");
		public static readonly LanguageCode SHORT_CODE_EN = new LanguageCode("en");
		public static readonly LanguageCode SHORT_CODE_PT_BR = new LanguageCode("pt-BR");
		public static readonly LanguageCode SHORT_CODE_DE = new LanguageCode("de");
		public static readonly LanguageCode SHORT_CODE_SU = new LanguageCode("su");
		public static readonly LanguageCode SHORT_CODE_KL = new LanguageCode("kl");
		public static readonly LanguageCode SHORT_CODE_EL = new LanguageCode("el");
		public static readonly LanguageCode SHORT_CODE_NL = new LanguageCode("nl");

		/// <summary>
		/// Set once in the constructor and never changed, so ToString of a given field always
		/// returns the same string, with its case and hyphen as written.
		/// </summary>
		private readonly string code;

		private LanguageCode(string code)
		{
			this.code = code;
		}

		public override string ToString()
		{
			return code;
		}
	}
}
