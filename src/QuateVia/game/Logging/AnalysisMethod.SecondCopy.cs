/*
 * Analysis methods, with Default at zero as the unset value.
 */
namespace QuateVia.game.Logging
{
	public enum AnalysisMethod
	{
		Default,
		LetterSoundTest,
		WordRecognition,
		PhonologyTest
	}
}
