// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code. Not a Unity type: the
// platform part's hook for the stand-in's reset (Engine.Reset calls it between tests).
namespace UnityEngine
{
    internal static class PlatformState
    {
        /// <summary>
        /// Puts the platform part back as at start: audio clock and listener (not paused, volume
        /// 1), Screen (1920 × 1080 windowed), QualitySettings and the IMGUI skin.
        /// </summary>
        internal static void Reset()
        {
            AudioClock.Reset();
            AudioListener.volume = 1f;
            Screen.Reset();
            QualitySettings.Reset();
            GUI.skin = null;
        }
    }
}
