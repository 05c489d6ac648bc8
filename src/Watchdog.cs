/*
 * Raises an event when Reset has not been called within timeoutValue seconds of game time. Update
 * compares Time.time with the last reset; on timeout it logs a warning, notifies listeners and
 * resets itself, so it fires again after each further period. Start performs the first reset.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Watchdog : MonoBehaviour
{

    private float watchdogTimer;
    /// <summary>
    /// Defaults to 1000 seconds.
    /// </summary>
    public float timeoutValue = DEFAULT_WATCHDOG_TIMEOUT;
    private const float DEFAULT_WATCHDOG_TIMEOUT = 1000f;

    public delegate void WathdogHandler(Watchdog watchdog);
    public event WathdogHandler WatchdogTimeoutListeners;

    // Use this for initialization
    void Start()
    {
        Reset();
    }

    // Update is called once per frame
    void Update()
    {
        CheckWatchdog();
    }

    public void Reset()
    {
        Debug.Log("Watchdog (" + gameObject + ") reset.");
        watchdogTimer = Time.time;
    }

    public void WatchdogTimeout()
    {
        Debug.LogWarning("Wathdog (" + gameObject + ") timed out in \"" + SceneManager.GetActiveScene().name + "\"!" + " - Timeout: " + timeoutValue + " seconds" + ", Playtime: " + Time.time + " seconds" + " - " + System.DateTime.Now);
        if (WatchdogTimeoutListeners != null)
        {
            WatchdogTimeoutListeners(this);
        }
        Reset();
    }

    private void CheckWatchdog()
    {
        float currentTime = Time.time;
        // Time.time follows timeScale, so with timeScale at zero the timer does not advance.
        if (currentTime > watchdogTimer + timeoutValue)
        {
            WatchdogTimeout();
        }
    }
}
