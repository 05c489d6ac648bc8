/*
 * Each Toggle call alternately shows and closes a progress dialog, starting with show.
 */
using UnityEngine;
using QuateVia;

public class TestToggle : MonoBehaviour {

	private bool toggleStatus;

	public void Toggle() {

		if(toggleStatus)
		{
			QuateVia.ui.menus.ProgressDialogUI.CloseProgressDialog();
		}
		else
		{
			QuateVia.ui.menus.ProgressDialogUI.ShowProgressDialog("progress test", true, false);
		}

		toggleStatus = !toggleStatus;

	}

}
