/*
 * Clicking the button stops sounds through the SoundEngine singleton, then loads and plays the
 * clip named by soundAsset.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.sound;

namespace QuateVia.game.testsounds
{
	public class SoundButton : MonoBehaviour
	{
		
		public string soundAsset { get; set; }

		public Text text;

		public void PlaySound()
		{
			SoundEngine.Instance.StopAllSounds(false);
			SoundEngine.Instance.LoadAndPlay(this.soundAsset, 1f);
		}
	}
}
