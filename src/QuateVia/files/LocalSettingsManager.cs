using System;
using System.IO;
using UnityEngine;
using STA.Settings;

using QuateVia.files;

namespace QuateVia.files
{
/// <summary>
/// Manager for managing and keeping local .ini file as local storage for all client setting configurations.
/// </summary>
public class LocalSettingsManager
{
	/// <summary>
	/// Resolved through DataStorage.GetCommonFile, so one settings file is shared by whatever that
	/// common location serves.
	/// </summary>
	private const string SETTINGS_FILE = "settings.ini";

	private INIFile iniFile;

	private static float defaultMusicVolume = 0.5f;
	private static float defaultEffectsVolume = 0.5f;
	private static float defaultMasterVolume = 1f;

	/// <summary>
	/// Gets or sets the default music volume.
	/// </summary>
	/// <value>The default music volume.</value>
	public static float DefaultMusicVolume { get { return LocalSettingsManager.defaultMusicVolume; } set { LocalSettingsManager.defaultMusicVolume = Mathf.Clamp01(value); } }

	/// <summary>
	/// Gets or sets the default effects volume.
	/// </summary>
	/// <value>The default effects volume.</value>
	public static float DefaultEffectsVolume { get { return LocalSettingsManager.defaultEffectsVolume; } set { LocalSettingsManager.defaultEffectsVolume = Mathf.Clamp01(value); } }

	/// <summary>
	/// Gets or sets the default master volume.
	/// </summary>
	/// <value>The default master volume.</value>
	public static float DefaultMasterVolume { get { return LocalSettingsManager.defaultMasterVolume; } set { LocalSettingsManager.defaultMasterVolume = Mathf.Clamp01(value); } }
	

	/// <summary>
	/// Gets the instance of this singleton class.
	/// </summary>
	/// <value>The instance of this singleton class.</value>
	public static LocalSettingsManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new LocalSettingsManager();
			}

			return instance;
		}
	}
	private static LocalSettingsManager instance;

	/// <summary>
	/// Constructor for singleton class
	/// </summary>
	private LocalSettingsManager()
	{
		// The first read of Instance loads the file, so settings exist before any property is
		// touched.
		LoadSettings();
	}

	/// <summary>
	/// Loads the local settings from an .ini file.
	/// </summary>
	void LoadSettings()
	{
		try
		{
			FileInfo settingsFile = DataStorage.Instance.GetCommonFile(SETTINGS_FILE);
			iniFile = new INIFile(settingsFile);

			// first run of the game?
			if (!settingsFile.Exists)
			{
				SetDefaultSettings();
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning(e);
			// If GetCommonFile or the INIFile constructor threw, iniFile is still null and no
			// defaults are written.
			if (iniFile != null)
				SetDefaultSettings();
		}
	}

	/// <summary>
	/// Sets the default settings in the local settings file.
	/// </summary>
	void SetDefaultSettings()
	{
		try
		{
			// MusicEnabled below never reads this key; it is derived from musicVolume.
			iniFile.SetValue("VolumeSettings", "musicEnabled", true);
			iniFile.SetValue("VolumeSettings", "masterVolume", (double)LocalSettingsManager.DefaultMasterVolume);
			iniFile.SetValue("VolumeSettings", "musicVolume", (double)LocalSettingsManager.DefaultMusicVolume);
			iniFile.SetValue("VolumeSettings", "effectsVolume", (double)LocalSettingsManager.DefaultEffectsVolume);
			iniFile.Flush();
		}
		catch (Exception e)
		{
			Debug.LogWarning(e);
		}
	}

	/// <summary>
	/// Gets/sets the master volume setting.
	/// </summary>
	/// <value>The master volume setting.</value>
	public float MasterVolume
	{
		get
		{
			// Defaults apply only when the key is missing. Reads are not clamped, so a hand-edited
			// value outside 0..1 comes back unchanged.
			return (float)iniFile.GetValue("VolumeSettings", "masterVolume", (double)LocalSettingsManager.DefaultMasterVolume); 
		}
		set
		{
			// Writes are clamped, e.g. 1.3 is stored as 1.0 and -0.2 as 0.
			iniFile.SetValue("VolumeSettings", "masterVolume", (double)value.Clamp(0f, 1f));
			SaveChanges();
		}
	}

	/// <summary>
	/// Gets/sets the music volume setting.
	/// </summary>
	/// <value>The music volume setting.</value>
	public float MusicVolume
	{
		get
		{
			return (float)iniFile.GetValue("VolumeSettings", "musicVolume", (double)LocalSettingsManager.DefaultMusicVolume); 
		}
		set
		{
			iniFile.SetValue("VolumeSettings", "musicVolume", (double)value.Clamp(0f, 1f));
			SaveChanges();
		}
	}

	/// <summary>
	/// Gets/sets the effects volume setting.
	/// </summary>
	/// <value>The effects volume setting.</value>
	public float EffectsVolume
	{
		get
		{
			return (float)iniFile.GetValue("VolumeSettings", "effectsVolume", (double)LocalSettingsManager.DefaultEffectsVolume);
		}
		set
		{
			iniFile.SetValue("VolumeSettings", "effectsVolume", (double)value.Clamp(0f, 1f));
			SaveChanges();
		}
	}

	/// <summary>
	/// Gets the music enabled setting. This is the same as if music volume is above 0.
	/// </summary>
	/// <value>The music enabled setting.</value>
	public bool MusicEnabled
	{
		get
		{
			// Enabled music when volume is above 0.
			return MusicVolume > 0;
		}
	}

	/// <summary>
	/// Gets/sets the update channel setting.
	/// </summary>
	/// <value>The update channel setting.</value>
	public QuateVia.updater.UpdateChannel updateChannel
	{
		get
		{
			string value = iniFile.GetValue("UpdateSettings", "UpdateChannel", (string)null);
			QuateVia.updater.UpdateChannel channel = QuateVia.updater.UpdateChannel.stable;
			// A missing key gives stable. Enum.Parse is case-sensitive here and throws on a name
			// that is not an UpdateChannel member.
			if(value != null) channel = (QuateVia.updater.UpdateChannel) Enum.Parse(typeof(QuateVia.updater.UpdateChannel), value);

			return channel;
		}

		set
		{
			iniFile.SetValue("UpdateSettings", "UpdateChannel", value.ToString());
			SaveChanges();
		}
	}

	public bool UseOptimalResolution
	{
		get
		{
			bool usualResDefault = false;
			// This default applies only until a value has been saved; a stored value always wins.
			if (ScreenDPI.DPI > 400f) // For high dpi screens, default to optimal res. 
				usualResDefault = true;

			return iniFile.GetValue("GraphicsSettings", "optimalRes", usualResDefault); 
		}
		set 
		{
			iniFile.SetValue("GraphicsSettings", "optimalRes", value);
			SaveChanges();
		}
	}

	public bool VSyncEnabled
	{
		get 
		{
			// Until vSync is saved, the getter reports the engine's current vSyncCount state.
			bool defVal = QualitySettings.vSyncCount > 0;
			return iniFile.GetValue("GraphicsSettings", "vSync", defVal); 
		}
		set 
		{
			iniFile.SetValue("GraphicsSettings", "vSync", value);
			SaveChanges();
		}
	}

	/// <summary>
	/// Saves the changes in field values to a local .ini file.
	/// </summary>
	public void SaveChanges()
	{
		// Flush errors are only logged, so setters never throw because of saving.
		try
		{
			iniFile.Flush();
		}
		catch (Exception e)
		{
			Debug.LogWarning(e);
		}
	}
}
}
