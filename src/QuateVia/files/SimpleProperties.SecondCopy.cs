using System.Text;
using System.Collections.Generic;
using System;
using System.Linq;

namespace QuateVia.files {
	public class SimpleProperties {
		public const char VALUE_DELIMITER = '=';
		
		public SimpleProperties() {
			
		}
		
		public static string Serialize(params KeyValuePair<string, string>[] vals) {
			StringBuilder sb = new StringBuilder();
			
			foreach (KeyValuePair<string, string> kvp in vals) {
				if (sb.Length > 0) {
					sb.Append('\n');
				}
				sb.Append(kvp.Key);
				sb.Append(VALUE_DELIMITER);
				sb.Append(kvp.Value);
			}
			
			return sb.ToString();
		}
		
		// Reads key=value pairs separated by newlines.
		public static Dictionary<string, string> Load(string str)
		{
			string[] lines = str.Split('\n');
			var ret = new Dictionary<string, string>();
			foreach (var line in lines) {
				// Ignore comments and spaces
				var l = line.Trim();
				if (l.Length <= 0 || l.StartsWith("//"))
					continue;
				// Ignore lines without separator
				if (!l.Contains(VALUE_DELIMITER))
					continue;
				// Splits only at the first '=', so "a=b=c" gives key "a" and value "b=c".
				var keyValue = l.Split(new[] { VALUE_DELIMITER }, 2);
				// Key and value are not trimmed, and a later duplicate key overwrites an earlier
				// one.
				ret[keyValue[0]] = keyValue[1];
			}
			return ret;
		}
	}
}
