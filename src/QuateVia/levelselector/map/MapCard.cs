/*
 * Shows a Card as a UI element and plays it. Setting Card fills in the picture, title and
 * description, or blanks them for null. PlayCard resets the transform, plays the attached
 * Animation, waits for it to finish, uses the card, waits for the card's after-use delay, then
 * rewinds the animation and hides the object. Update copies the public alpha field to the
 * CanvasGroup every frame, which lets the animation fade the card through that field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Text = UnityEngine.UI.Text;

namespace QuateVia.levelselector.map
{
    public class MapCard : MonoBehaviour
    {
        private CanvasGroup canvasGroup;
        private Card card;
        [SerializeField]
        private Image cardPicture;
        [SerializeField]
        private TextMeshProUGUI cardTitle;
        [SerializeField]
        private TextMeshProUGUI cardDescription;

        public float alpha = 1;

        public Card Card
        {
            get { return card; }
            set
            {
                // A null card clears every field instead of leaving the old card's content on
                // screen.
                cardPicture.sprite = value != null ? value.GetPictureOrOverride(): null;
                cardTitle.text = value != null ? value.TranslatedTitle : string.Empty ;
                cardDescription.text = value != null ? value.TranslatedDescription : string.Empty;
                card = value;
            }
        }

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        private void Update()
        {
            canvasGroup.alpha = alpha;
        }

        private IEnumerator UseCard(float delay)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);
            card.Use();

            BaseMapCardBehaviour mapCard = card.CardBehaviour as BaseMapCardBehaviour;
            // Only behaviours of type BaseMapCardBehaviour supply a pause after use. Any other
            // behaviour finishes straight away.
            if (mapCard != null && mapCard.AfterUseDelay > 0)
            {
                yield return new WaitForSeconds(mapCard.AfterUseDelay);
            }
        }

        private void ResetMapCard()
        {
            // Restores the state the animation may have changed, so every play starts from an
            // upright, full-size, opaque card.
            transform.localEulerAngles = Vector3.zero;
            transform.localScale = Vector3.one;
            alpha = 1;
        }

        public IEnumerator PlayCard()
        {
            ResetMapCard();
            // Plays the Animation component's default clip.
            GetComponent<Animation>().Play();

            while (GetComponent<Animation>().isPlaying)
                yield return null;
            // A delay of 0 skips the wait before use. Yielding on the nested coroutine also holds
            // off the hiding below until the after-use delay has passed.
            yield return StartCoroutine(UseCard(0));

            // Rewinding before deactivation leaves the animation at its first frame for the next
            // PlayCard.
            GetComponent<Animation>().Rewind();
            gameObject.SetActive(false);
        }
    }
}
