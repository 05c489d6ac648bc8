/*
 * Yes/no dialog: Accept or Cancel records the answer before closing through MenuManager, and
 * CallListeners passes that answer to resultListener.
 */
using QuateVia;
using TMPro;

namespace QuateVia.ui.menus
{
    public class ConfirmDialog : BaseDialogUI
    {
        public BoolDelegate resultListener;
        public TextMeshProUGUI question;

        private bool result;

        public void Accept()
        {
            result = true;

            CloseMenu();
        }

        public void Cancel()
        {
            result = false;

            CloseMenu();
        }

        internal override void OnShowMenu()
        {
            // The reset on each show means any close other than Accept reports false.
            result = false;
        }

        internal override void CallListeners()
        {
            if (resultListener != null)
                resultListener(result);
        }
    }
}
