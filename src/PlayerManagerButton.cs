using QuateVia.ui.menus;
using QuateVia.user;
using UnityEngine;

/// <summary> A simple button start player manager </summary>
public class PlayerManagerButton : MonoBehaviour
{

	public void StartPlayerManager()
	{
		// ask for password if it is not a local user
		if ( !UserHandler.Instance.CurrentUser.isLocal && UserHandler.Instance.CurrentUser.settings.askForPlayerManagerPassword )
		{
			PasswordChecker.PasswordCheck( ( result) =>
			{
				switch (result)
				{
					case PasswordChecker.PasswordResult.OK:
						// Lets the player manager skip asking again. Any other result leaves the
						// menu closed.
						PlayerManager.PasswordVerifiedPriorEntering = true;
						QuateVia.Game.Instance.ActivateModule( SceneName.PlayerManager );
						break;
					default:
						break;
				}
			}, null );
		}
		else
		{
			// Reset so an earlier successful check does not carry over.
			PlayerManager.PasswordVerifiedPriorEntering = false;
			QuateVia.Game.Instance.ActivateModule( SceneName.PlayerManager );
		}
	}
}
