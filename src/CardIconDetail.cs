/*
 * Shows a card's optional detail sprite as an overlay on its picture Image. The overlay is the
 * picture's first child, or a new child created to stretch over the whole picture. Without
 * forceDetail, a card lacking CardIconDetail leaves the picture untouched. With forceDetail, an
 * existing or new overlay is cleared and hidden.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Card))]
public class CardIconDetail : MonoBehaviour {
    public Sprite detailSprite;
    public Color detailSpriteColor = Color.white;

    public static void ApplyDetailSprite(Image picture, GameObject card, bool forceDetail = false)
    {
        RectTransform pictureTransform = picture.transform as RectTransform;
        var detail = card.GetComponent<CardIconDetail>();
        if (!forceDetail && detail == null)
        {
            return;
        }

        Image detailImage = null;
        // Reusing the first child means repeated calls on the same picture do not add more
        // overlays.
        if (pictureTransform.childCount > 0)
        {
            detailImage = pictureTransform.GetChild(0).GetComponent<Image>();
        }
        else
        {
            GameObject detailObject = new GameObject("CardDetail");
            detailObject.AddComponent<RectTransform>();
            detailImage = detailObject.AddComponent<Image>();
            detailImage.preserveAspect = true;
            detailImage.raycastTarget = false;
            RectTransform rectTransform = detailObject.transform as RectTransform;
            rectTransform.SetParent(picture.transform, false);
            // Full anchors with zero offsets make the overlay fill the picture's rect.
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
        }

        if (detail == null)
        {
            detailImage.sprite = null;
            detailImage.gameObject.SetActive(false);
        }
        else
        {
            detailImage.sprite = detail.detailSprite;
            detailImage.color = detail.detailSpriteColor;
            detailImage.gameObject.SetActive(true);
        }
    }
}
