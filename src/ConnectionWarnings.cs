/*
 * Each frame while server use is enabled, it shows a warning panel if the player selector reports
 * a failure to load profiles or to send player or log data, with a localized message and any
 * server error detail in parentheses.
 */
using QuateVia;
using QuateVia.game;
using QuateVia.playerselector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Localization;

public class ConnectionWarnings : MonoBehaviour
{
    public GameObject internetWarning;

    string errorText;
    PlayerSelector playerSelector;
    public TextMeshProUGUI textComponent;

    void Start()
    {
        // If no PlayerSelector is found, Update does nothing.
        playerSelector = FindObjectOfType<PlayerSelector>();
        errorText = Language.Get("noServerConn", "Servers");
    }

    void Update()
    {
        if (GameSettings.onlineSettings.useServers && playerSelector != null)
        {
            bool serverIssues =
                playerSelector.UnableToLoadPlayerProfilesFromServer ||
                playerSelector.UnableToSendPlayerDataToServer ||
                playerSelector.UnableToSendLogDataToServer;

            internetWarning.SetActive(serverIssues);

            if (serverIssues)
            {
                string text = errorText;
                if (!string.IsNullOrEmpty(playerSelector.serverErrorText))
                {
                    text += " (" + playerSelector.serverErrorText + ")";
                }
                textComponent.SetText(text);
            }
            else
            {
                // Clearing the detail once no issue is reported keeps a stale error from showing
                // with the next failure.
                playerSelector.serverErrorText = null;
            }
        }
    }
}
