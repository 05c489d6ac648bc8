/*
 * Builds one button per SongList entry, cloned from buttonModel, and plays the chosen song through
 * this object's AudioSource while map music is paused. At most one song plays: currentSongButton
 * and currentProgressFill track it, Update moves its progress bar, and StopSong clears the
 * highlight, bar and clip whenever the song ends, is clicked again or the menu hides.
 */
using QuateVia.sound;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.adventuremap
{
[RequireComponent(typeof(AudioSource))]
public class JukeboxMenu : BaseMenu
{
	[SerializeField]
	GameObject buttonModel;
	[SerializeField]
	Color activeButtonColor = Color.white;
	[SerializeField]
	Sprite stopIcon;

	Transform currentSongButton;
	Image currentProgressFill;
	AudioSource audioSrc;

	private void Start()
	{
		int songCount = SongList.Instance.GetSongCount();
		for(int i = 0; i < songCount; ++i)
		{
			CreateSongButton(i);
		}
		buttonModel.SetActive(false);

		audioSrc = GetComponent<AudioSource>();
	}

	private void CreateSongButton(int index)
	{
		GameObject button = GameObject.Instantiate(buttonModel, buttonModel.transform.parent);
		SongList.SongInfo song = SongList.Instance.GetSongInfo(index);
		button.GetComponentInChildren<TMPro.TMP_Text>().text = song.caption;
		button.GetComponent<Button>().onClick.AddListener( () => PlaySong(button, song.filename) );
		button.transform.Find("Progress").gameObject.SetActive(false);
	}

	void PlaySong(GameObject button, string file)
	{
		// Read before StopSong clears it, so clicking the playing song's button ends playback and
		// returns instead of restarting it.
		var prevSongButton = currentSongButton;
		// Always allow stopping the song, or pausing the menu music would become forever
		StopSong();

		// The restriction check comes after stopping, so a restricted player can still silence a
		// song but cannot start one.
		if (LimitExtraActivitiesHandler.HandleRestriction())
		{
			return;
		}

		// Clicking the active button will stop playback
		if(prevSongButton == button.transform) return;

		currentSongButton = button.transform;
		AudioClip clip = BaseSoundEngine.LoadClip("sound/songs/" + file);
		if(clip != null)
		{
			Debug.Log("Play song " + file);
			audioSrc.clip = clip;
			audioSrc.Play();
			HighlightButton(button, true);
			currentProgressFill = currentSongButton.Find("Progress").GetComponent<Image>();
			currentProgressFill.gameObject.SetActive(true);
		}
	}

	private void Update()
	{
		if(audioSrc != null && audioSrc.clip != null)
		{
			if(currentProgressFill != null)
				currentProgressFill.fillAmount = Mathf.Clamp01( audioSrc.time / audioSrc.clip.length );

			// A song that ends on its own resets its button here, and because StopSong sets clip
			// to null, this runs once per song.
			if(!audioSrc.isPlaying)
			{
				StopSong();
			}
		}
	}

	internal override void OnShowMenu()
	{
		// Map music and map input stay off while the menu is open, and OnHideMenu restores both.
		MusicEngine.Instance.PauseMusic(true);
		AdventureMapLevelSelector.Instance.EnableInputs = false;
	}

	internal override void OnHideMenu()
	{
		MusicEngine.Instance.PauseMusic(false);
		AdventureMapLevelSelector.Instance.EnableInputs = true;
		StopSong();
	}

	void HighlightButton(GameObject button, bool hilight)
	{
		if(hilight)
		{
			button.transform.Find("Icon").GetComponent<Image>().overrideSprite = stopIcon;
			button.GetComponent<Image>().CrossFadeColor( activeButtonColor, 0.5f, true, false );
		}
		else
		{
			button.transform.Find("Icon").GetComponent<Image>().overrideSprite = null;
			button.GetComponent<Image>().CrossFadeColor( buttonModel.GetComponent<Image>().color, 0.5f, true, false );
		}
	}

	void StopSong()
	{
		if(currentSongButton != null)
		{
			HighlightButton(currentSongButton.gameObject, false);
			currentSongButton = null;
		}
		if(currentProgressFill != null)
		{
			currentProgressFill.gameObject.SetActive(false);
			currentProgressFill = null;
		}
		audioSrc.Stop();
		audioSrc.clip = null;
	}
}
}
