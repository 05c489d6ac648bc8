using System;
using System.IO;
using System.Text;
using QuateVia.files;
using QuateVia.ValtaNix.xml;
using UnityEngine;

namespace QuateVia
{
	/// <summary>
	/// Contains the version and build date information of a game. The <see cref="Instance"/> object is automatically created.
	/// </summary>
	public class VersionInfo {

		/// <summary>
		/// Used both to write and to parse the date key, so changing it breaks reading of files
		/// saved earlier.
		/// </summary>
		public const string TIME_FORMAT_SERIALIZATION = "yyyy/MM/dd HH:mm:ss";
		public const string BUILD_TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
		public const string BUILD_TIME_FILE_NAME_FORMAT = "yyyy_MM_dd_HH_mm_ss";


		public const string RESOURCES_FILE = "Assets/GameSpecific/Resources/version.txt";

		/// <summary>
		/// Delimiter used when parsing key value pairs.
		/// </summary>
		public const char VALUE_DELIMITER = '=';
		private const string KEY_GAMEID = "gameID";
        private const string KEY_VERSIONCODE = "versionCode";
        private const string KEY_VERSIONNAME = "versionName";
        private const string KEY_GAMENAME = "gameName";
        private const string KEY_UPDATESERVER = "updateServer";
        private const string KEY_DATE = "date";
        private const string KEY_PLATFORM = "platform";

        public long gameID;

        /// <summary>
        /// Integer version code. Used by android to verify versions.
        /// </summary>
        public int versionCode;

        public string versionName;

        public string gameName;
        public string updateServer;

        /// <summary>
        /// Date information was last saved.
        /// </summary>
        public DateTime infoSavedDate;

        /// <summary>
        /// Date the executable was built.
        /// </summary>
        public DateTime buildDate
        {
			get;
			private set;
		}

        public GamePlatform platform;

        private static VersionInfo instance;
		
		/// <summary>
		/// Contains the version and build date information of a game.
		/// </summary>
		public VersionInfo() {
			// Casting through int means a launch id outside the int range would be truncated
			// before widening to long.
			gameID = (int)LaunchConfig.Instance.gameID;
			versionCode = 0;
			gameName = LaunchConfig.Instance.GameName;
			updateServer = LaunchConfig.Instance.UpdateServer;
        }
		
		/// <summary>
		/// Lines are parsed in order, so a key that appears twice keeps its last value; keys that
		/// never appear keep their defaults.
		/// </summary>
		public VersionInfo(string[] lines, bool notifyErrors = true) {
			foreach (string l in lines) {
				ParseLine(l, notifyErrors);
			}
		}
		
		/// <summary>
		/// Gets the singleton instance of version info. Automatically loads the information the first time instance is accessed.
		/// </summary>
		public static VersionInfo Instance {
			get {
				if(instance == null) {
					instance = Load();
					// Runs only on first access, so the build date is read once per process;
					// calling Load directly leaves buildDate at its default.
					instance.loadBuildDate();
				}
				
				return instance;
			}
		}
	
		private void ParseLine(string line, bool notifyErrors = true) {
			// Splits on every delimiter, so a value that itself contains '=' is cut at the first
			// one. A line without '=' throws when index 1 is read, which includes blank lines.
			string[] split = line.Split(VALUE_DELIMITER);
			string key = split[0];
			string value = split[1].Trim();
			
			switch(key) {
				case KEY_GAMEID:
					// Parse throws on a malformed number, which aborts loading the whole file.
					gameID = long.Parse(value);
					break;
				case KEY_VERSIONCODE:
					versionCode = int.Parse(value);
					break;
				case KEY_VERSIONNAME:
					versionName = value;
					break;
			    case KEY_GAMENAME:
			        gameName = value;
			        break;
			    case KEY_UPDATESERVER:
			        updateServer = value;
			        break;
				case KEY_DATE:
					// A date that does not match the format is ignored and infoSavedDate stays at
					// its default value.
					DateTime.TryParseExact(value, TIME_FORMAT_SERIALIZATION, null, System.Globalization.DateTimeStyles.None, out this.infoSavedDate);
					break;
                case KEY_PLATFORM:
                    // An unknown platform name throws here; the three older OSX values all
                    // collapse to OSX, so a save writes back "OSX".
                    platform = (GamePlatform)Enum.Parse(typeof(GamePlatform), value);
                    // Need to filter out OSX platform varians, since they may cause problems in some places.
                    // We use only plain OSX for version control.
					switch(platform) {
						case GamePlatform.OSX_x86:
						case GamePlatform.OSX_x86_x64:
						case GamePlatform.OSX_Universal:
							platform = GamePlatform.OSX;
							break;
					}
                    break;
			    default:
			        if (notifyErrors)
			        {
			            Debug.LogError("Unimplemented key " + key + " on line " + line);
			        }
			        break;
			}
		}

		/// <summary>
		/// Loads version info from the version file. Does not load the build date for the executable.
		/// </summary>
		public static VersionInfo Load() {
            // In the editor the file is read from the project folder on disk; players read the
            // copy packed into Resources.
            switch(Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                {
                    FileInfo versionFile = new FileInfo(RESOURCES_FILE);
                        return Load(versionFile);
				}
				default:
                    return LoadFromResources(RESOURCES_FILE);
            }
        }

        public static VersionInfo LoadFromResources(string path) {
            // Loads the asset named "version", so the path argument is not used for lookup. A
            // missing asset gives null and the bytes access throws.
            TextAsset ta = (TextAsset)Resources.Load("version");
			using(MemoryStream stream = new MemoryStream(ta.bytes, 0, ta.bytes.Length)) {
				using(StreamReader reader = new StreamReader(stream)) {
					string str = reader.ReadToEnd();
					// The text is fully read into memory before the asset is unloaded, so
					// unloading here loses nothing.
					Resources.UnloadAsset(ta);
					return FromString(str);
				}
			}
        }

		public static VersionInfo Load(FileInfo file, bool notifyErrors = true) {
			if(!file.Exists) {
				// A missing file gives launch-config defaults with versionCode 0 instead of
				// failing.
				return new VersionInfo();
			}
			
			return FromString(FileOperations.ReadTextFile(file), notifyErrors);
		}
			
		public static VersionInfo FromString(string str, bool notifyErrors = true) {
			//Sometimes c# text file format creates whitespace at the end of version string
			string[] lines = str.Trim().Split('\n');
			VersionInfo info = new VersionInfo(lines, notifyErrors);

            return info;
		}
			
		public string BuildDateString() {
			return buildDate.ToString(BUILD_TIME_FORMAT);
		}
			
		public string BuildDateFileNameString() {
			return buildDate.ToString(BUILD_TIME_FILE_NAME_FORMAT);
		}

        private void loadBuildDate() {

            TextAsset thetextAsset = (TextAsset)Resources.Load("buildversion");
            if (thetextAsset != null) {
                // The asset holds a tick count, for example "636000000000000000", parsed with
                // invariant culture. Sets it on the shared instance rather than on this.
                instance.buildDate = new DateTime(Int64.Parse(thetextAsset.text, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Writes exactly the keys ParseLine reads, one per line, with no newline after the last,
        /// so FromString can read the output back.
        /// </summary>
        public override string ToString() {
			StringBuilder sb = new StringBuilder();
			
			sb.Append(KEY_GAMEID);
			sb.Append(VALUE_DELIMITER);
			sb.Append(gameID);
			sb.Append("\n");
			
			sb.Append(KEY_VERSIONCODE);
			sb.Append(VALUE_DELIMITER);
			sb.Append(versionCode);
			sb.Append("\n");
	
			sb.Append(KEY_VERSIONNAME);
			sb.Append(VALUE_DELIMITER);
			sb.Append(versionName);
			sb.Append("\n");

			sb.Append(KEY_GAMENAME);
			sb.Append(VALUE_DELIMITER);
			sb.Append(gameName);
			sb.Append("\n");

			sb.Append(KEY_UPDATESERVER);
			sb.Append(VALUE_DELIMITER);
			sb.Append(updateServer);
			sb.Append("\n");

			sb.Append(KEY_DATE);
			sb.Append(VALUE_DELIMITER);
			sb.Append(infoSavedDate.ToString(TIME_FORMAT_SERIALIZATION));
			sb.Append("\n");

			sb.Append(KEY_PLATFORM);
			sb.Append(VALUE_DELIMITER);
			sb.Append(platform.ToString());
			
            return sb.ToString();
        }

		public void Save(FileInfo file) {
			// Stamped in UTC but written without a zone marker, so it reads back as an unspecified
			// kind.
			this.infoSavedDate = DateTime.UtcNow;
            FileOperations.WriteTextFile(file, ToString());
        }
    }
}
