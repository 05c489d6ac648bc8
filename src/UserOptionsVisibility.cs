/*
 * Each time the object is enabled, shows the login button for local users and the options button
 * for everyone else, and hides both when servers are off.
 */
using UnityEngine;
using QuateVia.user;
using QuateVia;

public class UserOptionsVisibility : MonoBehaviour {

	public GameObject loginButton;
	public GameObject userOptionsButton;

	void OnEnable ()
	{
		if (loginButton != null)
		{
			//Only show the login/user button when online.
			if (QuateVia.game.GameSettings.onlineSettings.useServers)
			{

				loginButton.SetActive(UserHandler.Instance.CurrentUser.isLocal);
                userOptionsButton.SetActive(!UserHandler.Instance.CurrentUser.isLocal);
            }
			else
			{
				loginButton.SetActive(false);
                userOptionsButton.SetActive(false);
            }
		}
	}
}
