using UnityEngine;
using TMPro;

namespace QuateVia.ui.menus
{
	public class LoginFailDialog : BaseDialogUI
	{
		#region Public Properties
		public TextMeshProUGUI message;
		public DefaultDelegate cancelListener;
		public DefaultDelegate forgotPasswordListener;
		#endregion

		#region Private Properties
		private bool canceled = false;
		private bool forgotPassword = false;
		#endregion

		#region Main
		/// <summary>
		/// Flags are reset on every show so a reused dialog never repeats the last choice.
		/// </summary>
		internal override void OnShowMenu()
		{
			// Clear out any old states.
			canceled = false;
			forgotPassword = false;
		}
		#endregion

		#region Commands
		public void Cancel()
		{
			canceled = true;
			CloseMenu();
		}

		public void ForgotPassword()
		{
			forgotPassword = true;
			CloseMenu();
		}
		#endregion

		#region Listeners
		/// <summary>
		/// Runs after the dialog closes; only one listener fires, and neither fires if the dialog
		/// closed without a button.
		/// </summary>
		internal override void CallListeners()
		{
			// Check for a cancel first which is priority over a forgotten password.
			if (canceled)
			{
				if (cancelListener != null)
				{
					// On a cancel call our cancel listener.
					cancelListener();
				}
			}
			else if (forgotPassword)
			{
				if (forgotPasswordListener != null)
				{
					// On a forgotten password call our forgot password listener.
					forgotPasswordListener();
				}
			}
		}
		#endregion
	}
}
