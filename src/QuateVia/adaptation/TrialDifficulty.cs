namespace QuateVia.adaptation
{
    /// <summary>
    /// Difficulty levels ending as a character in XML file.
    /// </summary>
    public enum TrialDifficulty
    {
        /// <summary>
        /// DEFAULT is 0, the value of an unset field.
        /// </summary>
        DEFAULT, EASY, HARD
    }
}
