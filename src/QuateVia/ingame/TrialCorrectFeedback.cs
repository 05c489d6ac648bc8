/*
 * Feedback after a correct answer: NoFeedback (0) or ShowCorrect (1).
 */
namespace QuateVia.ingame
{
	public enum TrialCorrectFeedback
	{
		NoFeedback = 0,
		ShowCorrect = 1,
	}
}
