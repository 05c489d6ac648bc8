/*
 * Abstract menu base that adds a title text field shared by dialog menus.
 */
using TMPro;

namespace QuateVia.ui.menus
{
    public abstract class BaseDialogUI : BaseMenu 
    {
        public TextMeshProUGUI title;
    }
}
