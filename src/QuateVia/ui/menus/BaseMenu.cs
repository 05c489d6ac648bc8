/*
 * Base for menu screens run by the global MenuManager. Virtual hooks with empty defaults cover
 * showing, hiding, calling result listeners and ESC handling, which returns false. Public wrappers
 * that UI events can call switch, go back, close or open the feedback form. OnLeavingMenus frees
 * the stored screenshot unless overridden.
 */
using QuateVia;

namespace QuateVia.ui.menus
{
    using UnityEngine;

    public class BaseMenu : MonoBehaviour
    {
        public bool overrideESCHandler;

        public bool useGlobalBackButton = true;

        internal virtual void OnShowMenu()
        {
            
        }

        internal virtual void OnHideMenu()
        {
            
        }

        internal virtual void CallListeners()
        {
            
        }

        internal virtual bool HandleESCPress()
        {
            return false;
        }

        internal virtual void OnLeavingMenus()
        {
            QuateVia.camera.ScreenShotTaker.FreeScreenShot();
        }

        public void SwitchMenu(string menu)
        {
            // global:: selects the top-level MenuManager rather than any type of that name within
            // the QuateVia namespaces.
            global::MenuManager.Instance.SwitchMenu(menu, null);
        }

        public void BackToPreviousMenu()
        {
            global::MenuManager.Instance.BackToPreviousMenu();
        }

        public void CloseMenu()
        {
            global::MenuManager.Instance.CloseMenu(gameObject);
        }

        /// <summary>
        /// Opens Feedback form with screenshots
        /// </summary> 
        public void OpenFeedbackForm()
        {
            // The coroutine runs on MenuManager, so it keeps running if this menu's object is
            // deactivated while it runs.
            global::MenuManager.Instance.StartCoroutine(global::MenuManager.Instance.OpenFeedbackFormCoroutine());
        }
    }
}
