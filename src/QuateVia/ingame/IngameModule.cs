namespace QuateVia.ingame
{
	/// <summary>
	/// The mini-game a level runs. Generic is zero, so a level with no fixed module picks one from
	/// its possibleGameModules; GENERIC, Default and None name that same value. MapLevelProgress
	/// saves these as numbers, so add new modules at the end.
	/// </summary>
	public enum IngameModule
	{
		Generic = 0,
		GENERIC = Generic,
		Default = Generic,
		None = Generic,
		LetterSoundTest,
		ClassicGame,
		PlainClassicGame,
		WordFormingGame,
		BaseWritingGame,
		StoryGame,
		StarGame,
		LadderGameClassic,
		LadderGameModern,
		FlowGame,
		DiggingGame,
		FrogGame,
		BalloonGameClassic,
		BalloonGameContinuous,
		PirateGame,
		ShootingRangeGame,
		JoinDemo,
		StoryDemo,
		MinimalPairDemo,
		AuditoryDetection,
		QuizGame,
		PhonologyTest,
		PhonologyTestLarge,
		FluencyTest,
		MemoryTaskColours,
		SentenceForming,
		FreestyleForming,
		LetterSoundTestGrouped,
		SelectionDemo,
		SegmentationTask,
		SectionPicking,
		DialogueGame,
		FlashlightGame,
		FlashingTextGame,
		PictureMatchingGame,
		Karaoke,
		MicrophoneRecorderGame,
		TempleGame,
		PictureLocationGame,
		AdventureMapLevelSelector,
		FlashingWordsGame,
		BubbleGame,
		SoundAssemblyGame,
		MemoryGame,
		LetterTracingGame,
		HurdlingGame
	}
}
