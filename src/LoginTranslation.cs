/*
 * On enable, shows the login label for a local current user, otherwise the logout label.
 */
using QuateVia.user;
using TMPro;
using UnityEngine;
using Localization;

public class LoginTranslation : MonoBehaviour
{
	public TextMeshProUGUI tmp;
	private void OnEnable()
	{
		if (tmp != null)
		{
			tmp.text = Language.Get(UserHandler.Instance.CurrentUser.isLocal ? "loginscreen_login" : "loginscreen_logout", "Servers");
		}
	}

}
