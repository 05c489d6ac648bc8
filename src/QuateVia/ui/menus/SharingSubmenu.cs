/*
 * A sharing submenu that opens the pending or sent shares dialog, the share code entry dialog, or
 * the player manager module. It hides the player manager button when that module is already
 * active.
 */
using QuateVia.Protobuf.User;
using UnityEngine;

namespace QuateVia.ui.menus
{
    public class SharingSubmenu : BaseMenu
    {
        [SerializeField]
        private GameObject openPlayerManagerButton;

        internal override void OnShowMenu()
        {
            base.OnShowMenu();
            if (Game.Instance.CurrentModuleIs(SceneName.PlayerManager))
            {
                openPlayerManagerButton.SetActive(false);
            }
        }

        public void ListShares(bool pendingShares)
        {
            // Init runs in the callback once the dialog is active; true selects pending shares,
            // false selects sent shares.
            MenuManager.Instance.SwitchMenu("PendingSharesDialog", (GameObject dialog) => {
                dialog.GetComponent<PendingSharesDialog>().Init(pendingShares ? PendingSharesDialog.ShareDialogType.PendingShares : PendingSharesDialog.ShareDialogType.SentShares);
            });
        }

        public void OpenEnterSharedCodeMenu()
        {
            MenuManager.Instance.SwitchMenu("EnterSharedCodeDialog", null);
        }

        public void OpenPlayerManager()
        {
            // Switches the active game module instead of opening a dialog.
            Game.Instance.ActivateModule(SceneName.PlayerManager);
        }
    }

}
