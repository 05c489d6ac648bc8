/*
 * Shows obj whenever the chosen server's connection is unavailable and hides it otherwise. It
 * checks the static ConnectionAvailable flag of the auth, game or log server every frame.
 */
using UnityEngine;
using QuateVia.connection;

public class ServerConnectionChecker : MonoBehaviour
{
    [SerializeField] GameObject obj;

    public enum ServerType { Auth, Game, Logs }
    [SerializeField] ServerType serverToMonitor;

    void Update()
    {
        switch (serverToMonitor)
        {
            case ServerType.Auth:
                obj.SetActive(!AuthServer.ConnectionAvailable);
                break;
            case ServerType.Game:
                obj.SetActive(!GameServer.ConnectionAvailable);
                break;
            case ServerType.Logs:
                obj.SetActive(!LogServer.ConnectionAvailable);
                break;
        }
    }
}
