/*
 * Forwards toggle changes to eventActivate, except that switching on is dropped whenever
 * RestrictedModule2.HandleRestriction returns true.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorChooserButton : MonoBehaviour
{
	public Toggle.ToggleEvent eventActivate;

	public void Toggle( bool value )
	{
		if ( value && RestrictedModule2.HandleRestriction() )
			return;

		eventActivate.Invoke( value );
	}
}
