/*
 * Lets UI controls ping the auth, game or log server for its time. Each Ping method disables the
 * canvas group and queues a GetServerTime call on that server, passing 10d to QueueNetworkCall.
 * The reply callback re-enables the group and raises the matching PingEvent with the time and
 * status. If a game is running, the reply is OK and the current scene is the login screen, it also
 * activates the login screen module again.
 */
using UnityEngine;

using UnityEngine.UI;
using QuateVia.connection;

public class PingServer : MonoBehaviour
{

    public CanvasGroup canvasGroup;

    public PingEvent authPingEvent;
    public PingEvent gamePingEvent;
    public PingEvent logPingEvent;

    /// <summary>
    /// UnityEvent with generic arguments needs a concrete serializable subclass before Unity can
    /// show and save its listeners in the Inspector.
    /// </summary>
    [System.Serializable]
    public class PingEvent : UnityEngine.Events.UnityEvent<System.DateTime, GraphoStatusCode>
    {
    }

    public void PingAuth()
    {
        // Further clicks stay blocked until the reply arrives. The callback is the only place that
        // turns the group back on.
        canvasGroup.interactable = false;

        AuthServer.Instance.QueueNetworkCall(
            () =>
                AuthServer.Instance.GetServerTime((statusCode, timeStamp) =>
                {
                    canvasGroup.interactable = true;

                    if (authPingEvent != null)
                        authPingEvent.Invoke(timeStamp, statusCode);

                    if(QuateVia.game.GameSettings.isGame && statusCode == GraphoStatusCode.OK
                    && QuateVia.Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.LoginScreen)
                        QuateVia.Ekapeli.EkapeliInstance.ActivateModule(SceneName.LoginScreen);
                }),
            10d
        );
    }

    public void PingGame()
    {
        canvasGroup.interactable = false;

        GameServer.Instance.QueueNetworkCall(
            () =>
                GameServer.Instance.GetServerTime((statusCode, timeStamp) =>
                {
                    canvasGroup.interactable = true;

                    if (gamePingEvent != null)
                        gamePingEvent.Invoke(timeStamp, statusCode);

                    if (QuateVia.game.GameSettings.isGame && statusCode == GraphoStatusCode.OK
                    && QuateVia.Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.LoginScreen)
                        QuateVia.Ekapeli.EkapeliInstance.ActivateModule(SceneName.LoginScreen);
                }),
            10d
        );
    }

    public void PingLog()
    {
        canvasGroup.interactable = false;

        LogServer.Instance.QueueNetworkCall(
            () =>
                LogServer.Instance.GetServerTime((statusCode, timeStamp) =>
                {
                    canvasGroup.interactable = true;

                    if (logPingEvent != null)
                        logPingEvent.Invoke(timeStamp, statusCode);

                    if (QuateVia.game.GameSettings.isGame && statusCode == GraphoStatusCode.OK
                    && QuateVia.Ekapeli.EkapeliInstance.CurrentSceneName == SceneName.LoginScreen)
                        QuateVia.Ekapeli.EkapeliInstance.ActivateModule(SceneName.LoginScreen);
                }),
            10d
        );
    }

    /// <summary>
    /// Its parameters match PingEvent, so it can be added as a listener. It ignores the status
    /// code.
    /// </summary>
    public void PrintServerTime(System.DateTime serverTime, GraphoStatusCode statusCode)
    {
        Debug.Log("Server time is " + serverTime);
    }
}
