namespace QuateVia.ingame
{
    /// <summary>
    /// Used by Goto 2.0 digging game in word analysis.
    /// </summary>
    public enum DigStep
    {
        /// <summary>
        /// Values act as a horizontal step: -1 left, 0 straight down, +1 right.
        /// </summary>
        Left = -1,
        Down = 0,
        Right = 1
    }
}
