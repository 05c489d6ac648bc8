/*
 * Tints a sprite renderer or UI image with the color from the card object's CardIconColor, or with
 * white when the card has none.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardIconColor : MonoBehaviour {

    public Color iconColor;

    public static void ApplyColor(SpriteRenderer renderer, GameObject card)
    {
        var iconColor = card.GetComponent<CardIconColor>();
        // Setting white rather than leaving the color alone means a reused renderer does not keep
        // another card's tint.
        if (iconColor != null)
            renderer.color = iconColor.iconColor;
        else
            renderer.color = Color.white;
    }

    public static void ApplyColor(Image image, GameObject card)
    {
        var iconColor = card.GetComponent<CardIconColor>();
        if (iconColor != null)
            image.color = iconColor.iconColor;
        else
            image.color = Color.white;
    }
}
