/*
 * Stores no volumes itself: each getter and internal setter forwards to a static
 * LocalSettingsManager value, so every SoundSettings instance reads and writes the same defaults.
 */
using QuateVia.files;
using QuateVia.game;

namespace QuateVia.game
{
    public class SoundSettings
    {
        public float DefaultMasterVolume { get { return LocalSettingsManager.DefaultMasterVolume; } internal set { LocalSettingsManager.DefaultMasterVolume = value; } }
        public float DefaultEffectsVolume { get { return LocalSettingsManager.DefaultEffectsVolume; } internal set { LocalSettingsManager.DefaultEffectsVolume = value; } }
        public float DefaultMusicVolume { get { return LocalSettingsManager.DefaultMusicVolume; } internal set { LocalSettingsManager.DefaultMusicVolume = value; } }
    }
}
