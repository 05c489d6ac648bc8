using UnityEngine;

namespace QuateVia.sound
{
	/// <summary>
	/// Menu button for the sound settings
	/// </summary>
	public class SoundMenuButton : MonoBehaviour
	{
		public void OnClick()
		{
			// Opens the menu registered as "SoundMenu"; the string must match that menu's name.
			MenuManager.Instance.SwitchMenu("SoundMenu", null);
		}
	}

}
