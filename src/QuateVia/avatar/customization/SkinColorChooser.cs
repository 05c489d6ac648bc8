/*
 * Loads the avatar's SkinColor into the color slider at start and stores picked colors back. The
 * private SetColor is reached by ColorSlider's SendMessageUpwards("SetColor") call.
 */
using UnityEngine;

namespace QuateVia.avatar.customization
{
	public class SkinColorChooser : MonoBehaviour
	{
		[HideInInspector]
		public PlayerAvatar avatar;
		public	ColorSlider skinColorSlider;

		private void Start()
		{
			if ( skinColorSlider == null )
				skinColorSlider = GetComponentInChildren<ColorSlider>();
			
			if (avatar != null && avatar.playerAvatarSettings != null )
				skinColorSlider.Color = avatar.playerAvatarSettings.SkinColor;
		}

		private void SetColor( Color color )
		{
			if ( avatar != null && avatar.playerAvatarSettings != null )
				avatar.playerAvatarSettings.SkinColor = color;
		}
	}
}
