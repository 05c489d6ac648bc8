using System;
using UnityEngine;
using QuateVia.sound;

namespace QuateVia.avatar.customization
{
	/// <summary>
	/// Instance of single button for a color chooser
	/// </summary>
	public class ColorSelectionButton : MonoBehaviour
	{
		public ColorUnlock colorUnlock;
		private BaseColorChooser baseColorChooser;

		// Use this for initialization
		void Start ()
		{
			baseColorChooser = transform.GetComponentUpwards<BaseColorChooser>();
			if ( baseColorChooser == null )
			{
				throw new InvalidOperationException("Could not find BaseColorChooser in parent hierarchy");
			}
		}
		
		public void OnClick()
		{
			// This is the same component as this one, so colorUnlock could be read directly.
			ColorSelectionButton s = GetComponent<ColorSelectionButton>();
			ColorUnlock unlock = s.colorUnlock;
			// Set the avatar color
			baseColorChooser.SetColor( unlock );
			// Set as selected
			baseColorChooser.SetSelected( transform );
			// play click sound
			SoundEngine.Instance.PlayClickEffect();
		}
	}
}
