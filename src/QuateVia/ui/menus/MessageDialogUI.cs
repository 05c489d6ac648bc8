/*
 * Message dialog that closes through MenuManager and, when its listeners are called, raises
 * closeEvent if one is set.
 */
using QuateVia;
using TMPro;

namespace QuateVia.ui.menus
{
    public class MessageDialogUI : BaseDialogUI
    {
        public TextMeshProUGUI message;
        public DefaultDelegate closeEvent;

        internal override void CallListeners()
        {
            if (closeEvent != null)
                closeEvent();
        }

        public void CloseDialog()
        {
            CloseMenu();
        }
    }
}
