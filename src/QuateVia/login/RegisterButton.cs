/*
 * Leaves the current menu and, one frame later, shows the user-registration screen on the login
 * module.
 */
using QuateVia.ui.menus;
using UnityEngine;

namespace QuateVia.login
{
	public class RegisterButton : MonoBehaviour
	{
		public void OnClick()
		{
			MenuManager.Instance.BackToPreviousMenu();
			EventScheduler.Instance.ScheduleNextFrame(() =>
			{
				GameModule.FindModule<LoginScreen>().ShowScreen(LoginScreens.RegisterUser);
			});
		}
	}
}
