namespace QuateVia.adaptation
{
    public enum ScoreMeterProgressType
    {
        /// <summary>
        /// GAME_DEFAULT is 0, the value of an unset field.
        /// </summary>
        GAME_DEFAULT, ONLY_CORRECT, CORRECT_AND_INCORRECT, ALL
    }
}
