/*
 * Keeps the volume sliders tied to stored settings. Enabling pauses music and fills both sliders,
 * disabling resumes music unless the game has exited, and Save persists both volumes and has the
 * engines reload them.
 */
using QuateVia.files;
using QuateVia.sound;
using UnityEngine;

public class SaveVolumes : MonoBehaviour
{
	public SoundVolumeSlider music;
	public SoundVolumeSlider effects;


	private void OnEnable()
	{
		MusicEngine.Instance.PauseMusic(true);

		LocalSettingsManager lsm = LocalSettingsManager.Instance;
		music.volume = lsm.MusicVolume;
		effects.volume = lsm.EffectsVolume;
	}

	private void OnDisable()
	{
		if(!QuateVia.Game.Exited)   //If the user quits this would throw an exception.
		MusicEngine.Instance.PauseMusic(false);
	}

	public void Save()
	{
		LocalSettingsManager lsm = LocalSettingsManager.Instance;
		lsm.MusicVolume = music.volume;
		lsm.EffectsVolume = effects.volume;
		lsm.SaveChanges();
		SoundEngine.Instance.LoadEffectsVolume();
		MusicEngine.Instance.LoadMusicVolume();
	}
}
