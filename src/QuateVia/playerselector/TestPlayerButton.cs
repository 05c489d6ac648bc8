using UnityEngine;

namespace QuateVia.playerselector
{
	/// <summary>
	/// Button which triggers a started test player when clicked.
	/// </summary>
	public class TestPlayerButton : MonoBehaviour
	{
		/// <summary>
		/// Must be assigned in the scene; a click with it unset throws.
		/// </summary>
		public PlayerSelector playerSelector;
		/// <summary>
		/// Called when this buttton is clicked. Starts a test player.
		/// </summary>
		public void OnClick()
		{
			playerSelector.StartTestPlayer();
		}
	}
} // namespace GraphoGame.playerselector
