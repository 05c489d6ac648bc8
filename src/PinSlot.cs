/*
 * Holds an image, a text label and an integer code for one slot.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PinSlot : MonoBehaviour
{
    public Image image;
    public TMP_Text text;

    public int code { get; set; }
}
