namespace QuateVia.game.Logging
{
    // do not change the values below as they are in the database.
    public enum GameLogEventType
    {
        /// <summary>
        /// Zero means no event.
        /// </summary>
        None = 0,
        // Level
        SceneStart = 1,
        SceneEnd = 2,
        PauseStart = 3,
        PauseEnd = 4,
        Quit = 5,
        AutoAbort = 6,
        LevelStart = 7,
        LevelEnd = 8,
		/// <summary>
		/// Level events take 1 to 9, trial events from 10 on.
		/// </summary>
		LevelTimeOut = 9,

        // Trial
        Trial = 10,
        TrialStart = 11,
        TrialEnd = 12,
        TrialFinished = 13,
        TrialSoundStart = 14,
        TrialSoundEnd = 15,
        TrialSelection = 16,
        TrialTimeOut = 17,
        TrialItemsSelectable = 18,
        TrialItemsUnselectable = 19,
        TrialAnimationStart = 20,
        TrialAnimationEnd = 21,
        /// <summary>
        /// Further event kinds continue after 22; a new kind takes the next free number.
        /// </summary>
        AdaptationParams = 22, // used to log which adaptation levels were chosen prior to a level.
        
        LevelInstructionStart = 23,
        LevelInstructionEnd = 24,
        ClickThrough = 25,
    }
}
