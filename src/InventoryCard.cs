/*
 * Shows one selected inventory item as a card and plays the animation that uses it. Assigning
 * SelectedItem fills in the picture, title and description, or hides everything for empty,
 * wearable and pet selections. PlayCardEffect starts a delayed particle burst and a sound. It then
 * turns the card edge-on in three RotateCard steps, hides the content, calls the card's Use and
 * clears the selection before turning the card back. RotateCard waits on a GoKitLite tween, so
 * each step finishes before the next begins.
 */
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using QuateVia.sound;

public class InventoryCard : MonoBehaviour
{
    [SerializeField]
    private Image cardBackground;
    [SerializeField]
    private Image cardPicture;
    [SerializeField]
    private GameObject _useButton;
    public TextMeshProUGUI header;
    public TextMeshProUGUI description;
    public ParticleSystem particleEffect;

    [SerializeField]
    private AudioClip cardUseAudio;

    private InventoryItem _selectedItem;
    private bool m_showCardContent = true;

    public GameObject UseButton { get { return _useButton; } }
    /// <summary>
    /// Null, wearable and pet items hide the content instead of showing it, but the value is still
    /// stored in _selectedItem.
    /// </summary>
    public InventoryItem SelectedItem
    {
        get { return _selectedItem; }
        set
        {
            if (value != null
                && value.Card.Category != CardCategory.WEARABLE
                && value.Card.Category != CardCategory.PETS)
            {
                bool hasNewItem = value != null;
                if (hasNewItem)
                {
                    cardPicture.sprite = value.Card.GetPictureOrOverride();
                    description.text = value.Card.TranslatedDescription;
                    header.text = value.Card.TranslatedTitle;
                    CardIconColor.ApplyColor(cardPicture, value.Card.gameObject);
                    CardIconDetail.ApplyDetailSprite(cardPicture, value.Card.gameObject, false);
                }
                ShowCardContent = hasNewItem;
            }
            else
            {
                ShowCardContent = false;
            }
            this._selectedItem = value;
        }
    }

    /// <summary>
    /// Toggles the background, picture, button, header and description together; the description
    /// stays hidden while the research setting hideItemDescription is on.
    /// </summary>
    public bool ShowCardContent
    {
        get { return m_showCardContent; }
        set
        {
            m_showCardContent = value;
            cardBackground.enabled = value;
            cardPicture.enabled = value;
            _useButton.SetActive(value);
            description.enabled = !QuateVia.game.GameSettings.researchSettings.hideItemDescription && value;
            header.enabled = value;
        }
    }

    /// <summary>
    /// Shares the use button with ShowCardContent, so a later ShowCardContent assignment overrides
    /// this value.
    /// </summary>
    public bool EnableSelecting
    {
        get { return _useButton.activeSelf; }
        set { _useButton.SetActive(value); }
    }

    private System.Collections.IEnumerator PlayParticleEffect(float delay)
    {
        yield return new WaitForSeconds(delay);
        particleEffect.Play();
    }

    public System.Collections.IEnumerator PlayCardEffect()
    {
        if (particleEffect != null)
        {
            // The particle effect runs in its own coroutine and is not awaited, so it starts 0.2
            // seconds into the first turn.
            StartCoroutine(PlayParticleEffect(0.2f));
        }

        if (cardUseAudio != null)
        {
            SoundEngine.Instance.Play(cardUseAudio, 1f, 1f);
        }

        yield return StartCoroutine(RotateCard(90, 0.4f, GoKitLiteEasing.Cubic.EaseIn));

        if (SelectedItem != null)
        {
            //The content has been hidden since the card has been rotated by 90 degrees
            ShowCardContent = false;
        }
        // Snapping to -90 makes the next rotation start from the opposite edge-on angle, so the
        // card appears to keep turning in the same direction.
        transform.localEulerAngles = new Vector3(0, -90, 0);
        yield return StartCoroutine(RotateCard(90, 0.4f, GoKitLiteEasing.Linear.EaseNone));

        transform.localEulerAngles = new Vector3(0, -90, 0);
        // Use runs while the item is still selected; clearing the selection afterwards hides the
        // content through the setter before the card turns back to face-on.
        SelectedItem.Card.Use();
        SelectedItem = null;
        yield return StartCoroutine(RotateCard(0, 0.4f, GoKitLiteEasing.Cubic.EaseOut));
    }

    /// <summary>
    /// Tweens only the local Y rotation and yields once per frame until GoKitLite reports the tween
    /// inactive, so callers can yield on the whole turn.
    /// </summary>
    private System.Collections.IEnumerator RotateCard(float targetAngle, float duration, 
                                                        System.Func<float, float, float> easeFunction)
    {
        var tweenId = GoKitLite.instance
            .localRotationTo(transform, duration, new Vector3(0, targetAngle, 0), 
                    false)
            .setEaseFunction(easeFunction)
            .getId();
        while (GoKitLite.instance.isTweenActive(tweenId))
        {
            yield return null;
        }
    }

    private void Awake()
    {
        // Starts with no selection, which leaves the card content hidden until an item is
        // assigned.
        SelectedItem = null;
    }
}
