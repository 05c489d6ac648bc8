using System.Text;
using System.Collections.Generic;

namespace QuateVia.files {
    public class SimpleProperties {
        public SimpleProperties() {

        }

        public const char VALUE_DELIMITER = '=';

        /// <summary>
        /// Create a serialization using \n as delimiter.
        /// </summary>
        /// <param name="vals">key-value pairs</param>
        /// <returns>serialized result</returns>
        public static string Serialize(params KeyValuePair<string,string>[] vals) {
            var sb = new StringBuilder();
            foreach (var v in vals) {
                if (sb.Length > 0) {
                    sb.Append('\n');
                }
                sb.Append(v.Key);
                sb.Append(VALUE_DELIMITER);
                sb.Append(v.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses the key=value text written by Serialize. Blank lines and lines starting with //
        /// are skipped; a later duplicate key overwrites an earlier one.
        /// </summary>
        public static Dictionary<string,string> Load (string str) {
            var lines = str.Split('\n');
            var dict = new Dictionary<string,string>();
            foreach(var l in lines) {
                var line = l.Trim();
                if (line.Length <= 0 || line.StartsWith("//")) {
                    continue;
                } // ignore empty lines

                if (!line.Contains (VALUE_DELIMITER)) {
                    continue;
                } // ignore invalid lines

                // Split cuts only at the first '=', so the value keeps any further '=';
                // "a=b=c" stores "b=c" under "a".
                var cells = line.Split(new[] { VALUE_DELIMITER }, 2);
                dict[cells[0]] = cells[1];
            }
            return dict;
        }
    }
}
