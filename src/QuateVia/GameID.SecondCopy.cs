/*
 * Defines a long-backed enumeration that gives each game a numeric identifier, with zero meaning
 * none and minus one for tests.
 */
namespace QuateVia
{
	public enum GameID : long
	{
		None = 0L,
		Ekapeli_Alku = 1L,
		/// <summary>
		/// With no explicit value, this member gets 2, one more than the member before it.
		/// </summary>
		GraphoGame_French,
		RenviLor_EN_US_Rime = 4L,
		ReadAll = 6L,
		AnalysisTool = 8L,
		GraphoGame_UK_Rime_Research = 10L,
		AnalysisToolNew = 11L,
		UnitTestGame = 12L,
		ReadAllNewGame = 13L,
		GraphoGame_French_2016 = 14L,
		EkapeliMaahanmuuttaja = 15L,
		GraphoGame_Brazil = 16L,
		GraphoGame_Norwegian = 17L,
		GGRecord = 18L,
		SanatreeniA = 19L,
		SanatreeniB = 20L,
		Flare = 21L,
		Monilukutaito = 22L,
		SelvelixTanzania = 23L,
		Test = -1L
	}
}
