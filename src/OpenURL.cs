/*
 * Wraps Application.OpenURL in a public method callable from UI events.
 */
using UnityEngine;

internal class OpenUrl : MonoBehaviour
{
    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }
}
