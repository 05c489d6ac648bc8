using QuateVia.playerselector;
using UnityEngine;

/// <summary>
/// Allows to use the CTRL+T key combination to start a test player.
/// </summary>
public class TestPlayerKeycode : MonoBehaviour
{
	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update()
	{
		// The shortcut works only while cheats are enabled.
		if (QuateVia.Ekapeli.CheatsEnabled)
		{
			// Either Control key counts, and T must go down while it is held, so holding T first
			// and then pressing Control does nothing.
			if (GInput.GetKey(KeyCode.LeftControl) || GInput.GetKey(KeyCode.RightControl))
			{
				if (GInput.GetKeyDown(KeyCode.T))
				{
					GameModule.FindModule<PlayerSelector>().StartTestPlayer();
				}
			}
		}
	}
}
