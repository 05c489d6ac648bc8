/*
 * Shows a details panel for the shop card the player picked and animates it through hidden,
 * visible and bought states. Clicks from ShopContents reach HandleShopCardClicked. Depending on
 * the case, it raises the insta-buy event, selects the card, or queues it behind a running buy
 * animation. Setting SelectedShopCard sets State, and each real state change stops running
 * coroutines and starts SetState. SetState plays the animations, fills in the card's picture,
 * title, description and price, and records the state it reached. While a transition runs,
 * m_currentState reads INVALID and m_targetState holds the destination.
 */
using Prime31;
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;
using QuateVia.avatar.items;
using QuateVia.ui;
using TMPro;
using Prime31.GoKitLite;
using QuateVia.game;
using QuateVia.player;

/// <summary>
/// Highlight selected card and show its description.
/// </summary>
[RequireComponent(typeof(Animation))]
public class ShowCardSelector : MonoBehaviour {
    /// <summary>
    /// INVALID marks a transition in progress; the State setter assigns it before starting
    /// SetState.
    /// </summary>
    public enum CardState {
        INVALID,
        VISIBLE,
        HIDDEN,
        BOUGHT,
    }

    private CardState m_currentState = CardState.HIDDEN;
    private CardState m_targetState = CardState.HIDDEN;

    /// <summary>
    /// A card clicked while the buy animation plays; it is selected once the BOUGHT transition
    /// ends.
    /// </summary>
    private ShopCard m_queuedShopCard;

    public delegate void ShopCardHandlerNew(ShopCard card);

    public event ShopCardHandlerNew CardInstaBuyListeners;

    public event ShopCardHandlerNew CardSelectedListeners;
    public event ShopCardHandlerNew CardBoughtListeners;

    public bool clicking { get; set; } // ugly

    public ShopCard SelectedShopCard {
        get { return _selectedShopCard; }
        set {
            // Selection changes are ignored while a buy transition is under way, that is, the
            // target is BOUGHT but not yet reached.
            if (m_targetState == CardState.BOUGHT && m_currentState != CardState.BOUGHT) {
                return;
            }
            // Assigning the same card again still reruns State when the target is not VISIBLE, for
            // example to reshow a card that the inventory panel hid.
            if (_selectedShopCard != value || m_targetState != CardState.VISIBLE) {
                _selectedShopCard = value;
                State = (value == null ? CardState.HIDDEN : CardState.VISIBLE);

                if (value != null && CardSelectedListeners != null) {
                    CardSelectedListeners(_selectedShopCard);
                }
            }
        }
    }


    [SerializeField]
    private bool m_isVisible = false;
    [SerializeField]
    Image picture;
    [SerializeField]
    TextMeshProUGUI title;
    [SerializeField]
    TextMeshProUGUI description;
    [SerializeField]
    CoinCounterNew priceTag;
    [SerializeField]
    Button buyButton;

    [SerializeField]
    AnimationClip showAnimation;
    [SerializeField]
    AnimationClip hideAnimation;
    [SerializeField]
    AnimationClip buyAnimation;

    private Animation anim;

    public ShopContents shopCards;
    private GameObject avatarButton;

    void Awake() {
        anim = GetComponent<Animation>();
    }

    void Start() {
        buyButton.onClick.AddListener(HandleBuyButtonClicked);
        // Reassigning through the property subscribes the click handler on the serialized
        // contents.
        ShopCards = shopCards;
        // Applies the serialized flag to the children and then hides them, so the panel always
        // starts hidden.
        IsVisible = m_isVisible;
        IsVisible = false;
        if (GameSettings.researchSettings.hideItemDescription) {
            description.enabled = false;
        }
        avatarButton = GameObject.Find("AvatarButton");
    }

    void OnDestroy() {
        // buyTweenID stays 0 until a buy tween has started; a running tween is stopped so it no
        // longer moves this destroyed transform.
        if (GoKitLite.HasInstance && buyTweenID != 0) {
            GoKitLite.instance.stopTween(buyTweenID, false);
        }
    }

    public ShopContents ShopCards {
        get { return shopCards; }
        set {
            if (shopCards != null) {
                shopCards.ShopCardClickedListeners -= HandleShopCardClicked;
            }
            if (value != null) {
                value.ShopCardClickedListeners += HandleShopCardClicked;
            }
            shopCards = value;
        }
    }

    public bool IsVisible {
        get {
            return m_isVisible;
        }
        set {
            m_isVisible = value;
            // Only direct children are toggled, so this object stays active and its Animation and
            // coroutines keep running while the panel is hidden.
            for (int i = 0; i < transform.childCount; i++) {
                transform.GetChild(i).gameObject.SetActive(value);
            }
        }
    }

    public CardState State {
        get {
            return m_currentState;
        }
        set {
            // StopAllCoroutines aborts any unfinished transition, so the newest request wins.
            // Setting VISIBLE while already VISIBLE only refreshes the card info, which is how
            // switching between cards skips the animations.
            if (m_currentState != value) {
                StopAllCoroutines();
                m_targetState = value;
                m_currentState = CardState.INVALID;
                StartCoroutine(SetState(m_targetState));
            } else {
                if (value == CardState.VISIBLE) {
                    UpdateSelectedCardInfo();
                }
            }
        }
    }

    public bool enableAnimations = true; // ugh

    public void HideCurrentIfClicking() { // ugly
        if (clicking && _selectedShopCard != null) {
            SelectedShopCard = null;
        }
    }


    public void BuySelectedCard() {
        // Buying starts only from a finished VISIBLE state with a card selected.
        if (m_currentState == CardState.VISIBLE && SelectedShopCard != null) {
            State = CardState.BOUGHT;
        }
    }

    private ShopCard _selectedShopCard = null;

    /// <summary>
    /// Requires _selectedShopCard to be non-null.
    /// </summary>
    private void UpdateSelectedCardInfo() {
        picture.sprite = _selectedShopCard.Card.GetPictureOrOverride();
        description.text = _selectedShopCard.Card.TranslatedDescription;
        title.text = _selectedShopCard.Card.TranslatedTitle;
        priceTag.CoinCount = _selectedShopCard.Price;

        CardIconColor.ApplyColor(picture, _selectedShopCard.Card.gameObject);
        CardIconDetail.ApplyDetailSprite(picture, _selectedShopCard.Card.gameObject, true);

        UpdateBuyButton();
    }

    public void UpdateBuyButton() {
        if (_selectedShopCard != null) {
            // For example, a price of 120 with 100 coins disables the button, as does a permanent
            // card whose prefabID is already in the player's inventory.
            bool canBuy = _selectedShopCard.Price <= PlayerHandler.CurrentPlayer.progress.CoinCount;
            // Prevent purchasing a permanent card already own.
            if (canBuy && _selectedShopCard.Card.IsPermanent) {
                PlayerInventory playerInventory = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
                if (playerInventory.GetCardList().Exists(x => x.prefabID == _selectedShopCard.Card.prefabID)) {
                    canBuy = false;
                }
            }
            buyButton.interactable = canBuy;
        }
    }

    private IEnumerator SetState(CardState state) {
        ShopCard willSelectQueuedCard = null;
        if (state == CardState.BOUGHT) {

            // Colour unlock cards play the buy animation without flying towards the avatar button.
            bool isColorCard = (_selectedShopCard.Card.Features & CardFeature.AvatarColorUnlock) == CardFeature.AvatarColorUnlock;

            if (enableAnimations) {
                buyButton.interactable = false;

                anim.Play(buyAnimation.name);

                if (!isColorCard && avatarButton != null) {
                    // The flight target is one unit right of and above the avatar button, at this
                    // panel's own z; the tween lasts as long as the buy animation.
                    Vector3 destination = avatarButton.transform.position;
                    destination.x += 1;
                    destination.y += 1;
                    destination.z = transform.position.z;
                    buyTweenID = GoKitLite.instance.positionTo(transform, buyAnimation.length, destination, false).setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
                }

            }
            // Cleared before waiting, so SelectedShopCard reads null for the rest of the buy
            // animation.
            _selectedShopCard = null;

            if (enableAnimations) {
                while (anim.isPlaying) {
                    yield return null;
                }
            }
            IsVisible = false;
            // Re-enabled for the next card; UpdateBuyButton applies the real price rules when that
            // card is shown.
            buyButton.interactable = true;

            willSelectQueuedCard = m_queuedShopCard;
            m_queuedShopCard = null;
        } else {
            transform.localScale = Vector3.one;
            transform.localRotation = Quaternion.identity;

            if (state == CardState.HIDDEN) {
                if (enableAnimations) {
                    if (anim.isPlaying) {
                        anim.CrossFade(hideAnimation.name, 0.1f);
                    } else {
                        anim.Play(hideAnimation.name);
                    }
                    while (anim.isPlaying) {
                        yield return null;
                    }
                }
                IsVisible = false;
            } else if (state == CardState.VISIBLE) {
                // If the panel is already showing, the hide animation plays and completes before
                // the new card's info is shown.
                if (IsVisible) {
                    if (enableAnimations) {
                        if (anim.isPlaying) {
                            if (m_currentState == CardState.BOUGHT) {
                                while (anim.isPlaying) {
                                    yield return null;
                                }

                            } else {
                                anim.CrossFade(hideAnimation.name, 0.1f);
                            }
                        } else {
                            anim.Play(hideAnimation.name);
                        }

                        while (anim.isPlaying) {
                            yield return null;
                        }
                    }
                } else {
                    // skip animation
                    GetComponent<Animation>()[showAnimation.name].time = 0; anim.Sample(); anim.Stop();

                    IsVisible = true;
                }

                UpdateSelectedCardInfo();
                if (enableAnimations) {
                    // PlayQueued starts the show animation only after any hide animation still
                    // playing has finished.
                    anim.PlayQueued(showAnimation.name);
                }
            }
        }

        // A coroutine stopped early never reaches this line, so State stays INVALID until a
        // transition completes.
        m_currentState = state;

        // After a purchase, a queued card becomes the selection; without one, a finished BOUGHT
        // state moves on to HIDDEN.
        if (willSelectQueuedCard) {
            SelectedShopCard = willSelectQueuedCard;
        } else {
            if (m_currentState == CardState.BOUGHT) {
                State = CardState.HIDDEN;
            }
        }
    }

    private void HandleShopCardClicked(ShopCard card) {

        // Holding left shift skips selection and raises the insta-buy event for the clicked card.
        if (GInput.GetKey(KeyCode.LeftShift)) {
            if (CardInstaBuyListeners != null) {
                CardInstaBuyListeners(card);
            }
        } else if (m_targetState != CardState.BOUGHT) {
            SelectedShopCard = card;
        } else {
            // Queue if animation is playing
            if (anim.isPlaying) {
                m_queuedShopCard = card;
            }
        }
    }

    private int buyTweenID = 0;

    public void HandleBuyButtonClicked() {
        if (SelectedShopCard != null) {
            // Listeners run before BuySelectedCard, so the purchase is handled while the card is
            // still selected and the state is still VISIBLE.
            if (CardBoughtListeners != null) {
                CardBoughtListeners(SelectedShopCard);
            }
            BuySelectedCard();
        }
    }

    private void HandleCloseButtonClicked(MouseClickedEvent e) {
        SelectedShopCard = null;
    }
}
