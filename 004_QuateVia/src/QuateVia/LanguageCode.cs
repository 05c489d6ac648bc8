namespace QuateVia {
/// <summary>
/// The language of an edition (LaunchConfig.Locale). Each value is one shared instance, so two
/// codes compare with ==; ToString gives the short code that the servers are sent.
/// </summary>
public sealed class LanguageCode {

	public static readonly LanguageCode SHORT_CODE_DE = new LanguageCode("de");
	public static readonly LanguageCode SHORT_CODE_EL = new LanguageCode("el");
	public static readonly LanguageCode SHORT_CODE_EN = new LanguageCode("en");
	public static readonly LanguageCode SHORT_CODE_EN_US = new LanguageCode("en_US");
	public static readonly LanguageCode SHORT_CODE_FI = new LanguageCode("fi");
	public static readonly LanguageCode SHORT_CODE_FR = new LanguageCode("fr");
	public static readonly LanguageCode SHORT_CODE_KL = new LanguageCode("kl");
	public static readonly LanguageCode SHORT_CODE_NB = new LanguageCode("nb");
	public static readonly LanguageCode SHORT_CODE_NL = new LanguageCode("nl");
	public static readonly LanguageCode SHORT_CODE_PT_BR = new LanguageCode("pt_BR");
	public static readonly LanguageCode SHORT_CODE_SU = new LanguageCode("su");
	public static readonly LanguageCode SHORT_CODE_SV = new LanguageCode("sv");

	readonly string shortCode;

	LanguageCode(string shortCode) {
		this.shortCode = shortCode;
	}

	public override string ToString() {
		return shortCode;
	}
}
}
