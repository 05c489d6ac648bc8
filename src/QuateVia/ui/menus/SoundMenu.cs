/*
 * Sound settings menu. Showing it pauses music and loads the stored music and effects volumes into
 * the two sliders. Save writes the slider values back, persists them and has both engines reload
 * their volumes. Hiding resumes music unless the game has exited.
 */
using QuateVia.files;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ui.menus
{
	public class SoundMenu : BaseMenu
	{
		public SoundVolumeSlider music;
		public SoundVolumeSlider effects;

		internal override void OnShowMenu()
		{
			base.OnShowMenu();

			MusicEngine.Instance.PauseMusic(true);

			LocalSettingsManager lsm = LocalSettingsManager.Instance;
			music.volume = lsm.MusicVolume;
			effects.volume = lsm.EffectsVolume;
		}

		internal override void OnHideMenu()
		{
			base.OnHideMenu();

			if(!Game.Exited)   //If the user quits this would throw an exception.
				MusicEngine.Instance.PauseMusic(false);
		}

		//Called from the Save button.
		public void Save()
		{
			LocalSettingsManager lsm = LocalSettingsManager.Instance;
			lsm.MusicVolume = music.volume;
			lsm.EffectsVolume = effects.volume;
			lsm.SaveChanges();
			SoundEngine.Instance.LoadEffectsVolume();
			MusicEngine.Instance.LoadMusicVolume();
			// Lets the music engine react to the new volume after reloading it.
			MusicEngine.Instance.MusicToggled();
		}
	}
}
