namespace QuateVia.adaptation
{
    /// <summary>
    /// Way of calculation level pass.
    /// </summary>
    public enum LevelPassType
    {
        /// <summary>
        /// Implicit ordinal values. Insert new members only at the end if the numbers matter.
        /// </summary>
        AdaptationDetermines, Always, CorrectAnswersCount, CorrectAnswersCountAtEnd, CorrectPercentage, MaxMistakes, AfterTries, NeverPass
    }
}
