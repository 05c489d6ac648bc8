/*
 * Each time this object is enabled, it simulates a click on applyButton by running its onClick
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerAvatarCustomizationRobot : Robot
{
	[SerializeField]
	private Button applyButton;

	private void OnEnable ()
	{
		applyButton.onClick.Invoke();
	}
}
