/*
 * Lists grammatical word forms; Unknown is -1 and NUM_FORMS equals the count of real forms, 8.
 */
namespace QuateVia.adaptation
{
	public enum WordForm
	{
		Unknown = -1,
		Nominative,
		Genitive,
		Partitive,
		Elative,
		ElativePlural,
		Accusative,
		Dative,
		Compound,
		NUM_FORMS
	}
}
