using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// button may be referenced and accessicble in the inspector.
/// 
/// PlayerManager scene returns to Settings with PlayerSelector
/// always on.
/// 
/// The button testing in the update method makes sure the button
/// does not remain accessible following a player reload.
/// All other screens with player manager buttons have a close button,
/// which will make the player manager button available again.
/// 
/// </summary>
public class PlayerManagerButtonVisibility : MonoBehaviour
{
	[SerializeField] private Button playerManagerButton;
	private QuateVia.playerselector.PlayerSelector playerSelector;

	/// <summary>
	/// On becoming visible, check the PlayerManager button and make sure it can be seen.
	/// </summary>
	private void OnEnable()
	{
		// The selector is looked up on each enable; with none found the button stays usable.
		playerSelector = FindObjectOfType<QuateVia.playerselector.PlayerSelector>();

		if (playerManagerButton != null)
		{
			playerManagerButton.interactable = CanShowPlayerManager();
		}
	}

	private bool CanShowPlayerManager()
	{
		if (playerSelector != null)
		{
			// The button is disabled while the selector must wait for a player to load.
			return !playerSelector.MustWaitForPlayerLoad();
		}

		return true;
	}

	/// <summary>
	/// Checked every frame while the button is visible, so it turns off during a player reload and
	/// back on after it.
	/// </summary>
	private void Update()
	{
		if (playerManagerButton != null && playerManagerButton.gameObject.activeInHierarchy)
		{
			playerManagerButton.interactable = CanShowPlayerManager();
		}
	}
}
