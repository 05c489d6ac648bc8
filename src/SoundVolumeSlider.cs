using QuateVia.sound;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SoundVolumeSlider : MonoBehaviour, ISelectHandler, IDeselectHandler
{
	public Image disabledIcon;
	public AudioSource audioSource;
	public Slider slider;
	//The property name for the volume.
	//This is set in the inspector.
	public string audioPropertyName;

	public float volume
	{
		get { return slider.value; }
		set
		{
			slider.value = value;
			UpdateVolume();
		}
	}


	//This is set by the slider so it is in (0,1).
	//The converter to the mixer gain is in BaseSoundEngine.
	public void UpdateVolume()
	{
		// At zero or below the disabled icon is shown to mark the channel as muted.
		disabledIcon.gameObject.SetActive(slider.value <= 0); 
		// Writes straight to the mixer parameter named by audioPropertyName, so the change is
		// heard before Save stores it.
		audioSource.outputAudioMixerGroup.audioMixer.SetFloat(audioPropertyName, BaseSoundEngine.VolumeToGain(slider.value));
	}

	/// <summary>
	/// The preview sound plays only while this slider has focus.
	/// </summary>
	public void OnSelect(BaseEventData eventData)
	{
		audioSource.Play();
	}

	public void OnDeselect(BaseEventData eventData)
	{
		audioSource.Stop();
	}
}
