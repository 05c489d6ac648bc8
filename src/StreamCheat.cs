/*
 * Declares a MonoBehaviour whose Update method does nothing each frame.
 */
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

public class StreamCheat : MonoBehaviour
{
    void Update()
    {
    }
}
