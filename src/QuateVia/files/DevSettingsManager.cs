/*
 * Reads developer options from dev_settings.ini, loading the file once in the constructor through
 * INIFile. Each getter reads one key from the DevSettings section and passes a default value for
 * that key.
 */
using QuateVia;
using System.IO;
using UnityEngine;
using STA.Settings;

namespace QuateVia.files
{
    public class DevSettingsManager
    {
        private const string SETTINGS_FILE = "dev_settings.ini";

        private INIFile iniFile;

        public DevSettingsManager()
        {
            LoadSettings();
        }

        private void LoadSettings()
        {
            // The file is looked up directly inside the data folder, not next to it.
            string filename = Path.Combine(Application.dataPath, SETTINGS_FILE );
            FileInfo settingsFile = new FileInfo(filename);
            iniFile = new INIFile(settingsFile);
        }

        public bool TestNotices()
        {
            return iniFile.GetValue("DevSettings", "testNotices", false);
        }
        public bool CheckUpdates()
        {
            return iniFile.GetValue("DevSettings", "checkUpdates", false);
        }

        public string GetBuildPath()
        {
            // Both this getter and GetUpdatesPath read the buildPath key, each with its own
            // default.
            return iniFile.GetValue("DevSettings", "buildPath", "C:/unity_builds/");
        }

        public string GetUpdatesPath()
        {
            return iniFile.GetValue("DevSettings", "buildPath", "C:/unity_updates/");
        }

        public string TestBuildDir()
        {
            return iniFile.GetValue("DevSettings", "testBuildPath", "C:/unity_builds/StandaloneWindows/Ekapeli-Eskari_1");
        }

        /// <summary>
        /// The default is an empty string, so callers should test for emptiness rather than null.
        /// </summary>
        public string DevName()
        {
            return iniFile.GetValue("DevSettings", "devName", string.Empty );
        }
    }
}
