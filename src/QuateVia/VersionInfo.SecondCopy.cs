/*
 * Holds a game's version record as key=value lines and exposes a lazily created shared copy. In
 * the Windows or macOS editor the shared copy is read from version.txt on disk; on other platforms
 * it is read from the "version" Resources asset. Both routes end in FromString, which splits the
 * text into lines and parses each one. An optional "buildversion" asset supplies the build date as
 * a tick count. ToString writes the same keys back, and Save stamps the current UTC time first.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using QuateVia.files;

namespace QuateVia
{
	public class VersionInfo
	{
        public const string TIME_FORMAT_SERIALIZATION = "yyyy/MM/dd HH:mm:ss";

		public const string BUILD_TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
		public const string BUILD_TIME_FILE_NAME_FORMAT = "yyyy_MM_dd_HH_mm_ss";
		
		public DateTime buildDate { get; private set; }
		
		public const string RESOURCES_FILE = "Assets/GameSpecific/Resources/version.txt";
		public const char VALUE_DELIMITER = '=';
		private const string KEY_GAMEID = "gameID";
		private const string KEY_VERSIONCODE = "versionCode";
		private const string KEY_VERSIONNAME = "versionName";
		private const string KEY_GAMENAME = "gameName";
		private const string KEY_UPDATESERVER = "updateServer";
		private const string KEY_DATE = "date";
		private const string KEY_PLATFORM = "platform";
		
		public long gameID;
		public int versionCode;
		public string versionName;
		public string gameName;
		public string updateServer;
		public DateTime infoSavedDate;
		public GamePlatform platform;

		public static VersionInfo Instance
        {
            get
            {
                // The first access loads the record and then reads the build date. loadBuildDate
                // writes through the static field, so it must run after the assignment.
                if(instance == null)
                {
                    instance = Load();
                    instance.loadBuildDate();
                }
                return instance;
            }
        }
        
        static VersionInfo instance;

		/// <summary>
		/// Create a VersionInfo with sensible defaults relevant to this application.
		/// </summary>
		public VersionInfo()
		{
			// Load(FileInfo) uses these defaults when the file is missing, so a missing file still
			// carries the launch configuration's ID, name and server.
			gameID = (long)LaunchConfig.Instance.gameID;
			versionCode = 0;
			gameName = LaunchConfig.Instance.GameName;
			updateServer = LaunchConfig.Instance.UpdateServer;
		}
		
		/// <summary>
		/// This constructor does not chain to the default one, so keys absent from the lines keep
		/// zero, null or DateTime.MinValue.
		/// </summary>
		public VersionInfo(string[] lines, bool notifyErrors = true)
		{
			foreach(string line in lines)
			{
				ParseLine(line, notifyErrors);
			}
		}
		
		void ParseLine(string line, bool notifyErrors = true)
		{
			// A value containing '=' is cut at that point, and a line with no '=' makes parts[1]
			// throw. The key is not trimmed, but the value is, so "versionCode=12\r" yields key
			// "versionCode" and value "12".
			string[] parts = line.Split(VALUE_DELIMITER);
			string key = parts[0];
			string val = parts[1].Trim();
			switch(key)
			{
			case KEY_GAMEID:
				gameID = long.Parse(val);
				break;
			case KEY_VERSIONCODE:
				versionCode = int.Parse(val);
				break;
			case KEY_VERSIONNAME:
				versionName = val;
				break;
			case KEY_GAMENAME:
				gameName = val;
				break;
			case KEY_UPDATESERVER:
				updateServer = val;
				break;
			case KEY_DATE:
				// The parse result is ignored, so a malformed date leaves infoSavedDate at
				// DateTime.MinValue.
				DateTime.TryParseExact(
                    val, TIME_FORMAT_SERIALIZATION, null, System.Globalization.DateTimeStyles.None, out infoSavedDate);
				break;
			case KEY_PLATFORM:
				// Enum.Parse is case-sensitive and throws on a name GamePlatform lacks.
				platform = (GamePlatform)Enum.Parse(typeof(GamePlatform), val);
				break;
			default:
				// Unknown keys are only logged and never stop parsing.
				if(notifyErrors)
				    Debug.LogError("Unimplemented key "+key+" on line "+line);
				break;
			}
		}
		
		public static VersionInfo Load()
		{
			switch(Application.platform)
			{
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
			    // This relative path resolves against the process working directory.
			    var file = new FileInfo(RESOURCES_FILE);
                return Load(file, true);
			default:
				return LoadFromResources(RESOURCES_FILE);
			}
		}

		public static VersionInfo LoadFromResources(string path)
		{
			var textAsset = (TextAsset)Resources.Load("version");
            using(var mem = new MemoryStream(textAsset.bytes, 0, textAsset.bytes.Length))
            using(var reader = new StreamReader(mem))
            {
				string str = reader.ReadToEnd();
                // The text has already been copied into str, so the asset can be released before
                // parsing.
                Resources.UnloadAsset(textAsset);
				return FromString(str);
            }
		}
		
		public static VersionInfo Load(FileInfo file, bool notifyErrors = true)
		{
			if(!file.Exists)
				return new VersionInfo();
			var str = FileOperations.ReadTextFile(file);
			return FromString(str, notifyErrors);
		}
		
		public static VersionInfo FromString(string str, bool notifyErrors = true)
		{
			// Trim drops the trailing newline, which would otherwise leave an empty last line with
			// no delimiter for ParseLine.
			string[] lines = str.Trim().Split('\n');
			VersionInfo vi = new VersionInfo(lines, notifyErrors);
			return vi;
		}
		
		public string BuildDateString()
		{
			return buildDate.ToString(BUILD_TIME_FORMAT);
		}
		
		public string BuildDateFileNameString()
		{
			return buildDate.ToString(BUILD_TIME_FILE_NAME_FORMAT);
		}
		
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			// Lines end with Environment.NewLine, which is "\r\n" on Windows. FromString splits on
			// '\n' and trims values, so the stray '\r' is removed on reading.
			builder.Append(KEY_GAMEID);builder.Append(VALUE_DELIMITER);builder.Append(gameID);builder.Append(Environment.NewLine);
			builder.Append(KEY_VERSIONCODE);builder.Append(VALUE_DELIMITER);builder.Append(versionCode);builder.Append(Environment.NewLine);
			builder.Append(KEY_VERSIONNAME);builder.Append(VALUE_DELIMITER);builder.Append(versionName);builder.Append(Environment.NewLine);
			builder.Append(KEY_GAMENAME);builder.Append(VALUE_DELIMITER);builder.Append(gameName);builder.Append(Environment.NewLine);
			builder.Append(KEY_UPDATESERVER);builder.Append(VALUE_DELIMITER);builder.Append(updateServer);builder.Append(Environment.NewLine);
            // Uses the same format that ParseLine expects, so the date survives a round trip.
            builder.Append(KEY_DATE); builder.Append(VALUE_DELIMITER); builder.Append(infoSavedDate.ToString(TIME_FORMAT_SERIALIZATION)); builder.Append(Environment.NewLine);
            builder.Append(KEY_PLATFORM);builder.Append(VALUE_DELIMITER);builder.Append(platform.ToString());
			return builder.ToString();
		}
		
		/// <summary>
		/// Write the data to the file.
		/// </summary>
		/// <param name="file">The file to write to.</param>
		public void Save(FileInfo file)
		{
			// The timestamp is set before ToString runs, so the written file contains it.
			infoSavedDate = DateTime.UtcNow;
			FileOperations.WriteTextFile(file, ToString());
		}

        void loadBuildDate()
        {
            var textAsset = (TextAsset)Resources.Load("buildversion");
            if(textAsset != null)
            {
                // The text is read as ticks, so "0" gives DateTime.MinValue. Without the asset,
                // buildDate keeps its default.
                instance.buildDate = new DateTime(long.Parse(textAsset.text));
            }
        }
	}
}
