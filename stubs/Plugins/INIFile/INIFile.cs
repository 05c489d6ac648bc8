// Stand-in for the INIFile plug-in (namespace STA.Settings): not its code. Written from the game's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace STA.Settings
{
	/// <summary>
	/// An .ini file of [sections] with key=value lines. The file is read once when the object is
	/// made; SetValue changes only the copy in memory until Flush writes it all back.
	/// Numbers are kept in the invariant culture, so a file reads the same on every locale.
	/// </summary>
	public class INIFile
	{
		private readonly FileInfo file;
		/// <summary>
		/// Sections and their keys in the order they were read or added, so a flush keeps the file's order.
		/// </summary>
		private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

		public INIFile(FileInfo file)
		{
			this.file = file;
			if (file.Exists)
				Read();
		}

		private void Read()
		{
			List<KeyValuePair<string, string>> current = null;
			foreach (string raw in File.ReadAllLines(file.FullName, Encoding.UTF8))
			{
				string line = raw.Trim();
				// Blank lines and ; or # comments are skipped.
				if (line.Length == 0 || line[0] == ';' || line[0] == '#')
					continue;
				if (line[0] == '[' && line[line.Length - 1] == ']')
				{
					current = GetSection(line.Substring(1, line.Length - 2).Trim(), true);
					continue;
				}
				int eq = line.IndexOf('=');
				// A key outside any section, or a line without '=', is ignored.
				if (eq <= 0 || current == null)
					continue;
				Set(current, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
			}
		}

		private List<KeyValuePair<string, string>> GetSection(string name, bool create)
		{
			foreach (var s in sections)
				if (string.Equals(s.Key, name, StringComparison.OrdinalIgnoreCase))
					return s.Value;
			if (!create)
				return null;
			var keys = new List<KeyValuePair<string, string>>();
			sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, keys));
			return keys;
		}

		private static void Set(List<KeyValuePair<string, string>> keys, string key, string value)
		{
			for (int i = 0; i < keys.Count; i++)
			{
				if (string.Equals(keys[i].Key, key, StringComparison.OrdinalIgnoreCase))
				{
					keys[i] = new KeyValuePair<string, string>(keys[i].Key, value);
					return;
				}
			}
			keys.Add(new KeyValuePair<string, string>(key, value));
		}

		private string Get(string section, string key)
		{
			var keys = GetSection(section, false);
			if (keys != null)
				foreach (var k in keys)
					if (string.Equals(k.Key, key, StringComparison.OrdinalIgnoreCase))
						return k.Value;
			return null;
		}

		/// <summary>
		/// The stored text, or defaultValue when the key is missing.
		/// </summary>
		public string GetValue(string section, string key, string defaultValue)
		{
			return Get(section, key) ?? defaultValue;
		}

		/// <summary>
		/// The stored value, or defaultValue when the key is missing or is no true/false (1/0 also read).
		/// </summary>
		public bool GetValue(string section, string key, bool defaultValue)
		{
			string value = Get(section, key);
			bool result;
			if (value == null)
				return defaultValue;
			if (bool.TryParse(value, out result))
				return result;
			if (value == "1")
				return true;
			if (value == "0")
				return false;
			return defaultValue;
		}

		/// <summary>
		/// The stored value, or defaultValue when the key is missing or no number.
		/// </summary>
		public double GetValue(string section, string key, double defaultValue)
		{
			string value = Get(section, key);
			double result;
			if (value != null && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return result;
			return defaultValue;
		}

		public void SetValue(string section, string key, string value)
		{
			Set(GetSection(section, true), key, value ?? string.Empty);
		}

		public void SetValue(string section, string key, bool value)
		{
			SetValue(section, key, value ? "True" : "False");
		}

		public void SetValue(string section, string key, double value)
		{
			SetValue(section, key, value.ToString("R", CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Writes every section to the file, making its folder if needed.
		/// </summary>
		public void Flush()
		{
			var sb = new StringBuilder();
			foreach (var s in sections)
			{
				sb.Append('[').Append(s.Key).Append("]\n");
				foreach (var k in s.Value)
					sb.Append(k.Key).Append('=').Append(k.Value).Append('\n');
				sb.Append('\n');
			}
			if (file.Directory != null && !file.Directory.Exists)
				file.Directory.Create();
			File.WriteAllText(file.FullName, sb.ToString(), new UTF8Encoding(false));
			file.Refresh();
		}
	}
}
