/*
 * Opens the group assignment dialog for a player being created, passing it the shared group list
 * from BasePlayerCreationForm and the current-group flag.
 */
using UnityEngine;
using QuateVia.playercreation;
using QuateVia.ui.menus;

public class NewPlayerAssignGroupsButton : MonoBehaviour
{
    /// <summary>
    /// BasePlayerCreationForm.Start sets this to true when no new player is in progress.
    /// </summary>
    public static bool ShouldSelectCurrentGroup = false;


    public void ChooseNewPlayerGroups()
    {
        MenuManager.Instance.SwitchMenu("PlayerGroupAssignDialog", dialogObj =>
        {
            var dialogController = dialogObj.GetComponent<PlayerGroupAssignDialog>();
            dialogController.DialogPurpose = PlayerGroupAssignDialog.GroupDialogType.NewPlayerGroupAssignment;
            dialogController.SelectedGroups = BasePlayerCreationForm.SelectedGroupsForNewPlayer;
            dialogController.ShowDefaultGroup = true;
            dialogController.ShouldSelectCurrentGroup = ShouldSelectCurrentGroup;
		});
    }
}
