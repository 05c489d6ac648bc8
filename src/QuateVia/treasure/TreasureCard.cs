/*
 * Drives one treasure card on screen: it appears hidden, becomes clickable, flips open, and
 * finally flies away. Awake shows the card back and locks the button, and Start plays the appear
 * animation and schedules CardReady about one second later to unlock it. RevealCard swaps in the
 * open face after a short delay, and HideCard tweens the card toward a target and destroys it.
 * SetCard must run before RevealCard, because RevealCard reads the stored card. A static helper
 * stores a card in the current player's inventory.
 */
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.player;

namespace QuateVia.treasure
{
    public class TreasureCard : MonoBehaviour
    {
        public Image cardBGImage;
        public Sprite cardBGSpriteHidden;
        public Sprite cardBGSpriteOpen;
        public GameObject smokePuff;
        public GameObject starParticles;
        public GameObject cardContent;
        public GameObject cardAppearParticles;
        public Animator animator;

        [SerializeField]
        private Image picture;
        [SerializeField]
        private TextMeshProUGUI title;
        [SerializeField]
        private TextMeshProUGUI description;
        [SerializeField]
        private AudioSource cardRevealSound;
 
        private Button button;
        private Card card;
        /// <summary>
        /// Holds the id of the position tween from HideCard; 0 means no tween is pending.
        /// </summary>
        private int tweenID;

        public void SetCard(Card card)
        {
            this.card = card;
            picture.sprite = card.GetPictureOrOverride();
            title.text = card.TranslatedTitle;
            description.text = card.TranslatedDescription;

            // Colour and detail overlays are applied to the picture after its sprite is set, and
            // they are based on the card's own GameObject.
            CardIconColor.ApplyColor(picture, card.gameObject);
            CardIconDetail.ApplyDetailSprite(picture, card.gameObject);
        }

        void Awake()
        {
            cardBGImage.sprite = cardBGSpriteHidden;
            // The Button must sit on the first child. AddRevealListener depends on this lookup, so
            // it only works after Awake.
            button = transform.GetChild(0).GetComponent<Button>();
            button.interactable = false;
        }
    
        void Start()
        {
            animator.enabled = true;			
            cardAppearParticles.SetActive(true);

            EventScheduler.Instance.ScheduleEvent(CardReady, 1.01f);
        }

        void OnDestroy()
        {
            // Only the position tween is stopped here; its completion handler would otherwise call
            // Destroy on an object that is already gone.
            if(tweenID != 0 && GoKitLite.HasInstance)
                GoKitLite.instance.stopTween(tweenID);
        }

        private void CardReady()
        {
            animator.enabled = false;
            cardAppearParticles.SetActive(false);
            // Clears any rotation and scale left by the appear animation, so the card rests
            // upright at full size.
            transform.eulerAngles = Vector3.zero;
            transform.localScale = Vector3.one;
            starParticles.SetActive(true);
            button.interactable = true;
        }

        public void RevealCard()
        {
            cardRevealSound.Play();
            starParticles.SetActive(false);
            button.interactable = false;

            smokePuff.SetActive(true);

            // The 0.4 s delay lets the smoke puff cover the swap from the back sprite to the open
            // face.
            EventScheduler.Instance.ScheduleEvent(
                delegate
                {
                    cardBGImage.sprite = cardBGSpriteOpen;
                    cardContent.SetActive(true);
                }, 
                0.4f
            );
        
        
            // Cards with this category are used right away, without waiting for the delayed face
            // swap.
            if(card.Category == CardCategory.USE_ON_ACQUIRE)
                card.Use();
        }

        public static void AddCardToPlayerProfile(Card card, bool disableUse = false) {

            if (PlayerHandler.CurrentPlayer != null) {

                PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
                // When no inventory is saved yet, a new empty one is used.
                PlayerInventory inventory = progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());

                // The progress setting is written only when AddCard reports a change. The avatar
                // buttons are refreshed in either case.
                if (inventory.AddCard(card, disableUse)) {

                    progress.SetSetting(ProgressID.playerInventory, inventory);
                }

                AvatarButtonManager.UpdateButtonsAvailability();
            }
        }

        public void HideCard(Vector3 targetPosition)
        {
            if(transform)
            {
                // Despite its name, this value is the final uniform scale, which shrinks the card
                // to 1% of its size.
                float transTime = 0.01f;
                float moveTime = 1.0f;
            
                GoKitLite.instance.scaleTo(transform, moveTime, new Vector3(transTime, transTime, transTime)).setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);
                // Rotates the card twice around Z (720°) while it shrinks and moves, all over
                // moveTime seconds.
                GoKitLite.instance.rotationTo(transform, moveTime, new Vector3(0, 0, 720), true).setEaseFunction(GoKitLiteEasing.Quadratic.EaseIn);

                GoKitLite.Tween tween = GoKitLite.instance.positionTo(transform, moveTime, targetPosition).setEaseFunction(GoKitLiteEasing.Exponential.EaseIn);

                tween.setCompletionHandler(delegate(Transform trans)
                {
                    // Clears the id before Destroy, so OnDestroy does not try to stop a tween that
                    // has already finished.
                    tweenID = 0;
                    Destroy(gameObject);
                });

                tweenID = tween.getId();
            }
        }
    
        public void AddRevealListener(DefaultDelegate defaultDelegate)
        {
            button.onClick.AddListener(delegate {
                defaultDelegate();
            });
        }
    }
}
