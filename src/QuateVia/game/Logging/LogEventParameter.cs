/*
 * Holds one string key–value pair for a log event; the object constructor converts both arguments
 * with ToString.
 */
namespace QuateVia.game.Logging
{
    public struct LogEventParameter
    {
        public string key;
        public string value;
        public LogEventParameter(string key, string value)
        {
            this.key = key;
            this.value = value;
        }

        public LogEventParameter(object key, object value) : this(key.ToString(), value.ToString()) { }
    }
}
