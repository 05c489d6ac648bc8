/*
 * At start, when online servers are enabled, shows either the local panel or the online panel with
 * the current user's name and connection warnings, depending on whether UserHandler's current user
 * is local. With servers off nothing changes, so the panels keep their scene state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia.user;
using QuateVia;

namespace QuateVia.playerselector
{
    public class LoggedUserName : MonoBehaviour
    {
        public GameObject onlinePanel;
        public GameObject localPanel;
        public TextMeshProUGUI userName;
        public ConnectionWarnings warnings;
        // Start is called before the first frame update



        void Start()
        {
            if (game.GameSettings.onlineSettings.useServers)
            {
                UpdateUserNamePanel();

            }

        }
        private void UpdateUserNamePanel()
        {
            if (UserHandler.Instance.CurrentUser.isLocal)
            {
                localPanel.SetActive(true);
                onlinePanel.SetActive(false);
                // Cleared so no earlier name stays visible for a local user.
                userName.text = null;
                warnings.gameObject.SetActive(false);
            }
            else
            {
                userName.text = UserHandler.Instance.CurrentUser.UserName;
                onlinePanel.SetActive(true);
                localPanel.SetActive(false);
                warnings.gameObject.SetActive(true);
            }

        }
   
    }
}
