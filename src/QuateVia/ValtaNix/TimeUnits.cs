namespace QuateVia.ValtaNix
{
    /// <summary>
    /// Conversions of the millisecond times that the game keeps.
    /// </summary>
    public static class TimeUnits
    {
        public static float MSToSec(long milliseconds)
        {
            return milliseconds / 1000f;
        }

        /// <summary>
        /// Minutes and seconds, e.g. 125000 ms gives "2:05".
        /// </summary>
        public static string MSToMinSecStr(long milliseconds)
        {
            long seconds = milliseconds / 1000;
            return (seconds / 60) + ":" + (seconds % 60).ToString("00");
        }
    }
}
