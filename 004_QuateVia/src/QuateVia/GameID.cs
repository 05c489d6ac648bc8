namespace QuateVia
{
	/// <summary>
	/// Numbers are explicit and not in order; reuse none of them, since ids are stored as numbers.
	/// </summary>
	public enum GameID : int
    {
        None = 0,
		Ekapeli_Alku = 1,
        GraphoGame_French = 2,
		RenviLor_EN_US_Rime = 4,
		ReadAll = 6,
		AnalysisTool = 8,
		GraphoGame_UK_Rime_Research = 10,
		AnalysisToolNew = 11,
		UnitTestGame = 12,
		ReadAllNewGame = 13,

		GraphoGame_French_2016 = 14,
		EkapeliMaahanmuuttaja = 15,
		GraphoGame_Brazil = 16,
		GraphoGame_Norwegian = 17,
		
		FlareRecord = 18,
		Flare = 21,

		SanatreeniA = 19,
		SanatreeniB = 20,
		SanatreeniC = 27,

	SanatreeniD = 28,
	SanatreeniE = 31,


   Monilukutaito = 22,
        SelvelixTanzania = 23,

		RenviLor_SwissGerman = 25,
		SpelEtt = 26,
		RenviLorEditable = 29,
		RenviLorFlemish=30,
		RenviLorSwedish = 32,
		
		Ekapeli_englanti = 33,

		RenviLor_englanti_foneemi = 34,
		AllReadTest = 35,
		RenviLor_EN_UK_Phoneme = 24,
		RenviLor_SwissGerman_Pretest = 36,
        RenviLor_SwissGerman_ALT = 37,
        RenviLor_SwissGerman_Study = 38,
        RenviLor_SwissGerman_AllRead = 39,
		RenviLor_Greenland = 40,
		RenviLor_Cyprus = 41,
		/// <summary>
		/// Negative id, kept apart from the real games.
		/// </summary>
		Test = -1,

    }
}
