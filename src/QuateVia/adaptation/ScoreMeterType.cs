namespace QuateVia.adaptation
{
    public enum ScoreMeterType
    {
        /// <summary>
        /// GAME_DEFAULT is 0, the value of an unset field.
        /// </summary>
        GAME_DEFAULT, NONE, RADIAL
    }
}
