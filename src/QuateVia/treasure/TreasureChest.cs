/*
 * Runs a treasure chest's open, reveal and close sequence and sets its resting state. GiveCards
 * starts a coroutine that switches to the TreasureCardsMenu and lets the menu build the card list
 * from the serialized contents. The coroutine then plays the open animation and sounds and creates
 * one TreasureCard per non-null card, counting reveals until the menu's close button appears. The
 * menu's close listener is wired to Close, which hides the cards, adds them to the player profile,
 * raises ClosedListeners and returns to the previous menu. Close relies on GiveCardsRoutine having
 * filled cards and treasureCards first.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.treasure
{
    public class TreasureChest : MonoBehaviour
    {
        /// <summary>
        /// Card prefab to use for instantiating a card in treasure chest
        /// </summary>
        public GameObject cardPrefab;

        /// <summary>
        /// Contents of the treasure chest
        /// </summary>
        [SerializeField]
        private TreasureContents treasureContents;

        /// <summary>
        /// List of cards in this chest
        /// </summary>
        private List<Card> cards;

        /// <summary>
        /// List of treasure cards (MonoBehaviours). 
        /// This array has the same count as "cards" (those that are not null - because impossible).
        /// </summary>
        private TreasureCard[] treasureCards;

        /// <summary>
        /// How many cards are left to open
        /// </summary>
        private int unrevealedCardsCount;

        /// <summary>
        /// Opening unlock sound
        /// </summary>
        public AudioSource unlockSound;
        
        /// <summary>
        /// Opening creak sound
        /// </summary>
        public AudioSource creakSound;
        /// <summary>
        /// Sound played when the cards of a treasure get revealed
        /// </summary>
        [SerializeField]
        private AudioClip cardsAnimateSound;
        
        /// <summary>
        /// Chest opening animator
        /// </summary>
        public Animator animator;
        
        /// <summary>
        /// Main camera (castle camera)
        /// </summary>
        public Camera treasureCamera;
        
        /// <summary>
        /// Second camera (page camera)
        /// </summary>
        public Camera chestCamera;

        /// <summary>
        /// Chest transform
        /// </summary>
        public Transform chestTransform;

        /// <summary>
        /// Lock image object
        /// </summary>
        [SerializeField] 
        private GameObject lockImage;
        
        /// <summary>
        /// Fluff object
        /// </summary>
        [SerializeField]
        private GameObject fluff;
        
        /// <summary>
        /// Chest closed listener
        /// </summary>
        public delegate void TreasureChestHandler(TreasureChest chest);
        /// <summary>
        /// Raised from NotifyClosing with this chest, before the cards menu is left.
        /// </summary>
        public event TreasureChestHandler ClosedListeners;
        /// <summary>
        /// Invoked at the start of OpenChest; ClearOpenListeners removes every subscriber at once.
        /// </summary>
        public event DefaultDelegate openListener;
        
        /// <summary>
        /// Cards menu reference
        /// </summary>
        private TreasureCardsMenu cardsMenu;
        


        /// <summary>
        /// Fills in the cameras from Camera.main and the animator from this GameObject, but only
        /// for references left unassigned in the inspector.
        /// </summary>
        private void Awake()
        {
            if (treasureCamera == null)
            {
                treasureCamera = Camera.main;
            }
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }

            if (chestCamera == null)
            {
                chestCamera = Camera.main;
            }
        }

        public GameObject GetFluff() { return fluff; }

        /// <summary>
        /// Sets ClickProbability to zero on a TestRobotClickable, if this GameObject has one,
        /// before the sequence starts.
        /// </summary>
        public void GiveCards()
        {
            var robot = GetComponent<TestRobotClickable>();
            if (robot != null)
            {
                robot.ClickProbability = 0;
            }
            StartCoroutine(GiveCardsRoutine());
        }

        private IEnumerator GiveCardsRoutine()
        {
            // Stores the menu so that CardRevealed and NotifyClosing can reach its close button,
            // and wires its close listener to Close.
            var menuObject = MenuManager.Instance.SwitchMenu("TreasureCardsMenu", null);
            cardsMenu = menuObject.GetComponent<TreasureCardsMenu>();
            cardsMenu.closeListener = Close;
            cards = cardsMenu.PrepareCards(treasureContents);
            // The counter and the array are both sized from the full card list, so
            // treasureCards[i] always lines up with cards[i].
            unrevealedCardsCount = cards.Count;
            treasureCards = new TreasureCard[unrevealedCardsCount];

            // Opening is deferred to the end of the frame in which the menu was switched in.
            yield return new WaitForEndOfFrame();

            OpenChest();
            
            // The chest animation gets one second before the cards appear and their sound plays.
            yield return new WaitForSeconds(1f);
            
            if (cardsAnimateSound != null)
            {
                SoundEngine.Instance.Play(cardsAnimateSound, 1f, 1f);
            }
            
            for (int i = 0; i < cards.Count; i++)
            {
                Card card = cards[i];
                if (card == null) continue;
                GameObject cardObject = Instantiate(cardPrefab);
                cardObject.transform.SetParent(cardsMenu.cardsHolder, false);
                TreasureCard treasureCard = cardObject.GetComponent<TreasureCard>();
                treasureCard.SetCard(card);
                // Stored at the card's own index, so a null card leaves its slot empty.
                treasureCards[i] = treasureCard;
                treasureCard.AddRevealListener(CardRevealed);
            }

            // Waits one frame so the layout components can place the new cards. It then disables
            // them so that they no longer drive the card positions.
            yield return null;
            cardsMenu.cardsHolder.GetComponent<ContentSizeFitter>().enabled = false;
            cardsMenu.cardsHolder.GetComponent<LayoutGroup>().enabled = false;
        }

        /// <summary>
        /// Called once per card reveal. With three cards, the third call brings the count to 0 and
        /// shows and enables the close button. Using &lt;= keeps the button shown on any further
        /// calls.
        /// </summary>
        private void CardRevealed()
        {
            unrevealedCardsCount--;
            if (unrevealedCardsCount <= 0)
            {
                Debug.Log("All cards revealed");
                cardsMenu.closeButton.interactable = true;
                cardsMenu.closeButton.gameObject.SetActive(true);
            }
        }
        
        [ContextMenu("Open Chest")]
        public void OpenChest()
        {
            if (openListener != null)
            {
                openListener();
            }

            if (unlockSound != null)
            {
                unlockSound.PlayDelayed(0.01f);
            }
            if (creakSound != null)
            {
                creakSound.PlayDelayed(0.22f);
            }
            if (fluff != null)
            {
                fluff.SetActive(false);
            }

            // A zero transition duration makes the animator jump straight into the state.
            animator.CrossFade("Open", 0);
        }

        [ContextMenu("Close Chest")]
        public void CloseChest()
        {
            animator.CrossFade("Close", 0);
        }

        /// <summary>
        /// Sets the resting look without running the sequence. If already opened, fluff and lock
        /// are hidden and the chest is not clickable. Otherwise canOpen decides: for example
        /// (false, false) shows the lock, hides the fluff and blocks clicks.
        /// </summary>
        public void SetAlreadyOpened(bool alreadyOpened, bool canOpen)
        {
            if (alreadyOpened)
            {
                if(Game.IsDebugBuild) Debug.Log("Chest already opened!");
                fluff.SetActive(false);
                animator.CrossFade("Opened",0);
                lockImage.SetActive(false);
                chestTransform.gameObject.SetClickable(false);
            }
            else
            {
                lockImage.SetActive(!canOpen);
                fluff.SetActive(canOpen);
                animator.CrossFade("Closed",0);
                chestTransform.gameObject.SetClickable(canOpen);
            }
        }

        public void Close()
        {
            StartCoroutine(CloseRoutine());
        }

        private IEnumerator CloseRoutine()
        {
            // A single wait object is reused, so the cards are hidden 0.2 s apart.
            WaitForSeconds waitFor = new WaitForSeconds(0.2f);
            GameObject avatarButton = GameObject.Find("AvatarButton");
            // If no AvatarButton exists, the cards are hidden toward the world origin.
            Vector3 targetPos = Vector3.zero;
            if (avatarButton != null)
            {
                targetPos = avatarButton.transform.position;
            }
            for (int i = 0; i < treasureCards.Length; i++)
            {
                TreasureCard treasureCard = treasureCards[i];
                treasureCard.HideCard(targetPos);
                yield return waitFor;
            }
            // The profile is updated 1.1 s after the last card starts hiding.
            yield return new WaitForSeconds(1.1f);
            // A failure while adding cards is only logged, so NotifyClosing still runs.
            try
            {
                foreach (Card card in cards)
                {
                    if (card == null) continue;
                    TreasureCard.AddCardToPlayerProfile(card, true);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error adding treasure cards to player inventory!");
                Debug.LogException(e);
            }

            NotifyClosing();
        }

        /// <summary>
        /// Listeners are notified before the menu goes back. The menu reference is then cleared, so
        /// the next GiveCards must fetch a menu again.
        /// </summary>
        private void NotifyClosing()
        {
            if (ClosedListeners != null)
            {
                ClosedListeners(this);
            }
            cardsMenu.closeButton.gameObject.SetActive(false);
            cardsMenu.BackToPreviousMenu();
            cardsMenu = null;
        }

        internal void ClearOpenListeners()
        {
            openListener = null;
        }
    }
}
