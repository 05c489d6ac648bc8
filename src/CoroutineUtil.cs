using System.Collections;
using UnityEngine;

/// <summary>
/// Coroutine helpers.
/// </summary>
public static class CoroutineUtil {

    /// <summary>
    /// Waits the given seconds of real time, so the wait goes on while the game is paused (timeScale 0).
    /// </summary>
    public static IEnumerator WaitForRealSeconds(float time) {
        yield return new WaitForSecondsRealtime(time);
    }
}
