/*
 * Shows the login button only when online settings use servers, checked each time this component
 * is enabled. While the button is visible and the current user is not local, it is kept
 * non-interactable every frame in which AuthServer, GameServer or LogServer is processing. For
 * local users its interactable state is left as it is.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.connection;
using QuateVia.user;

public class LoginButtonVisibility : MonoBehaviour
{
    public GameObject loginButton;

    private void OnEnable()
    {
        if (loginButton != null)
        {
            if (QuateVia.game.GameSettings.onlineSettings.useServers)
            {
                loginButton.SetActive(true);
            }
            else
            {
                loginButton.SetActive(false);
            }
        }
    }

    private void Update()
    {
        if (loginButton != null && loginButton.activeInHierarchy)
        {
            if (!UserHandler.Instance.CurrentUser.isLocal)
            {
                loginButton.GetComponent<Button>().interactable = !AuthServer.InstanceProcessing 
                    && !GameServer.InstanceProcessing && !LogServer.InstanceProcessing; 
            }
        }
    }
}
