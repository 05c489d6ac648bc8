using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;

#if false // left out: CardCategory.cs, CardFeature.cs, CardPermanentType.cs and CardPriceCategory.cs hold the enums that the callers use
[Serializable]
public enum CardCategory
{
	INVALID,
	PURCHASABLE,
	CHAPTER_UNLOCK,
    USE_ON_ACQUIRE,
    MINIGAME_ACTIVATION,
    HIDDEN,
    UNUSED,
	NUM_CATEGORIES
}

/// <summary>
/// Bit values are stored as integers in the card strings, so existing bits must not be renumbered.
/// </summary>
[Flags]
public enum CardFeature
{
    None                = 0,      // 0d
    IllustrationChapter = 1 << 0, // 1d
    GraphemeChapter     = 1 << 1, // 2d
    HiddenForUsers      = 1 << 2, // 4d
    NoInventoryDisplay  = 1 << 3, // 8d
    SkipInitialButton   = 1 << 4, // 16d
    DisabledReward      = 1 << 5, // 32d
    NoStore             = 1 << 6, // 64d
    AvatarColorUnlock   = 1 << 7, // 128d
}

[Serializable]
public enum CardPermanentType
{
    NOT_PERMANENT,
    TOGGLEABLE,
    ALWAYS_TRUE
}

[Serializable]
public enum CardPriceCategory
{
    NORMAL,
    SEASONAL,
    EVENT_REWARD
}
#endif

public struct CardInfo
{
    /// <summary>
    /// Returned by lookups that find nothing. Its prefabID is 0, which GetCard and GetCardAsync
    /// reject.
    /// </summary>
    public static CardInfo defaultCard;

    public int              prefabID;
    public string           name;
    public CardCategory     cardCategory;
    public CardFeature      features;
    public CardPermanentType cardPermanentType;
    public string           sortingCategory;
    public int              price;
    public CardPriceCategory priceCategory;

    public bool             locked;

    public CardInfo(int prefabID, string name, CardCategory cardCategory, 
            CardFeature cardFeatures, CardPermanentType cardPermanentType, string sortingCategory, int price, CardPriceCategory priceCategory)
    {
        this.prefabID = prefabID;
        this.name = name;
        this.cardCategory = cardCategory;
        this.features = cardFeatures;
        this.cardPermanentType = cardPermanentType;
        this.sortingCategory = sortingCategory;
        this.price = price;
        this.priceCategory = priceCategory;
        this.locked = false;
    }

    /// <summary>
    /// Both TOGGLEABLE and ALWAYS_TRUE count as permanent.
    /// </summary>
    public bool IsPermanent()
    {
        return cardPermanentType != CardPermanentType.NOT_PERMANENT;
    }

    /// <summary>
    /// Fields are written as integers in a fixed order that Parse reads back by position.
    /// Reordering the fields or the enum members changes how stored strings are read. A
    /// sortingCategory that contains '|' would shift every field after it.
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append((int)cardCategory);
        sb.Append('|');
        sb.Append((int)features);
        sb.Append('|');
        sb.Append((int)cardPermanentType);
        sb.Append('|');
        sb.Append(sortingCategory);
        sb.Append('|');
        sb.Append(price);
        sb.Append('|');
        sb.Append((int)priceCategory);
        return sb.ToString();
    }

    /// <summary>
    /// Parses the string that ToString writes: category, features, permanent type, sorting
    /// category, price and price category, split on '|'. The first five fields are required, and a
    /// bad or missing one throws. If the sixth field is missing or unreadable, priceCategory stays
    /// at its default, NORMAL. For example, "2|1|0|A|50" gives price 50 and NORMAL.
    /// </summary>
    public static CardInfo Parse(int id, string name, string str)
    {
        CardInfo ci = new CardInfo();
        var split = str.Split('|');
        int parsePos = 0;
        ci.prefabID = id;
        ci.name = name;
        ci.cardCategory = (CardCategory)int.Parse(split[parsePos++]);
        ci.features = (CardFeature)int.Parse(split[parsePos++]);
        ci.cardPermanentType = (CardPermanentType)int.Parse(split[parsePos++]);
        ci.sortingCategory = split[parsePos++];
        ci.price = int.Parse(split[parsePos++]);
        try
        {
            ci.priceCategory = (CardPriceCategory)int.Parse(split[parsePos++]);
        }
        catch (Exception)
        {
            // Ignore
        }
        return ci;
    }

    internal bool isColorUnlock()
    {
        return (this.features & CardFeature.AvatarColorUnlock) == CardFeature.AvatarColorUnlock;
    }
}

public class Card : MappedPrefab {

	public string titleTranslationKey;
    public string titleTranslationSheet = "GraphoUnity";
    public string descriptionTranslationKey;
    public string descriptionTranslationSheet = "GraphoUnity";

    /// <summary>
    /// Falls back to the GameObject name when there is no key or the sheet lacks the key.
    /// </summary>
    public string TranslatedTitle { get {
        if (!string.IsNullOrEmpty(titleTranslationKey) && Localization.Language.Has(titleTranslationKey, titleTranslationSheet))
            return Localization.Language.Get(titleTranslationKey, titleTranslationSheet);
        else
            return name;
    } }

    /// <summary>
    /// Empty, not null, when no translation exists.
    /// </summary>
    public string TranslatedDescription { get {
        if (!string.IsNullOrEmpty(descriptionTranslationKey) && Localization.Language.Has(descriptionTranslationKey, descriptionTranslationSheet))
            return Localization.Language.Get(descriptionTranslationKey, descriptionTranslationSheet);
        else
            return string.Empty;
    } }


    // Behaviour attached is the owner of the card type attributes
    public CardCategory Category { get {
        // Cards without a behaviour are treated as used on acquire. That lets Use accept them even
        // when they are not in the inventory.
        if (CardBehaviour == null)
            return CardCategory.USE_ON_ACQUIRE;
        return CardBehaviour.GetCategory();
    } }

    [SerializeField]
    private CardFeature features;

    public CardFeature Features { get {  return this.features; } }

    public CardPermanentType PermanentType { get {
        if (CardBehaviour == null)
            return CardPermanentType.NOT_PERMANENT;
        return CardBehaviour.GetPermanentType();
    } }

    public bool IsPermanent { get {
        if (CardBehaviour == null)
            return false;
        return CardBehaviour.GetPermanentType() != CardPermanentType.NOT_PERMANENT;
    } }

    public string SortingCategory { get {
        if (CardBehaviour == null)
            return null;
        return CardBehaviour.GetSortingCategory();
    } }

    public int price;
    public CardPriceCategory priceCategory = CardPriceCategory.NORMAL;

    public Sprite picture;
    public string pictureOverride;
    private BaseCardBehaviour m_behaviour;

    public delegate void CardEventHandler(Card card);

    public event CardEventHandler CardUsedListeners;
    public event CardEventHandler CardUsingStartedListeners;

    public event CardEventHandler CardUsingEndedListeners;

    /// <summary>
    /// Looked up lazily and cached. A null result is looked up again on each access.
    /// </summary>
    internal BaseCardBehaviour CardBehaviour { get{
        if (this.m_behaviour == null)
            this.m_behaviour = GetComponent<BaseCardBehaviour>();
        return this.m_behaviour;
    } }

    internal void NotifyUse()
    {
        if (this.CardUsedListeners != null)
            CardUsedListeners.Invoke(this);
    }

    internal void NotifyUsingStarted()
    {
        if (this.CardUsingStartedListeners != null)
            CardUsingStartedListeners.Invoke(this);
    }

    internal void NotifyUsingEnded()
    {
        if (this.CardUsingEndedListeners != null)
            CardUsingEndedListeners.Invoke(this);
    }

    /**
     * Try to activate the card.
     */ 
    public bool Use()
    {
        // Inventory entries are matched by prefabID. A missing card gives cIndex -1.
        if (CardBehaviour != null)
        {
            var playerProgress = QuateVia.player.PlayerHandler.CurrentPlayer.progress;
            var playerInventory = playerProgress.GetSetting<PlayerInventory>(QuateVia.player.ProgressID.playerInventory, new PlayerInventory());
            int cIndex = playerInventory.GetCardList().FindIndex(x => x.prefabID == this.prefabID);

            // USE_ON_ACQUIRE cards may be used without an inventory entry, but only a real entry
            // is ever removed.
            if (cIndex >= 0 || this.Category == CardCategory.USE_ON_ACQUIRE)
            {
                if (CardBehaviour.Use())
                {
                    // Permanent cards stay in the inventory after use. Other cards lose only the
                    // first matching entry, and the removal is saved back to progress.
                    if (!this.IsPermanent && cIndex >= 0)
                    {
                        playerInventory.RemoveCardAt(cIndex);
                        playerProgress.SetSetting(QuateVia.player.ProgressID.playerInventory, playerInventory);
                    }

                    var soundBehaviour = this.CardBehaviour.GetComponent<CardActivationSound>();
                    if (soundBehaviour != null)
                    {
                        soundBehaviour.PlayActivationSound();
                    }

                    // Listeners are told after the inventory change and the sound, started before
                    // used. Nothing here raises CardUsingEndedListeners.
                    this.NotifyUsingStarted();
                    this.NotifyUse();
                    return true;
                }
            }
        }
        // Also returned when the behaviour's own Use refuses. In that case the inventory is left
        // untouched.
        return false;
    }

    /**
     * Check whether this Card can be activated.
     */ 
    public bool CanUse()
    {
        // Use card can only occure when card is in inventory
        if (CardBehaviour)
        {
            var playerProgress = QuateVia.player.PlayerHandler.CurrentPlayer.progress;
            var playerInventory = playerProgress.GetSetting<PlayerInventory>(QuateVia.player.ProgressID.playerInventory, new PlayerInventory());
            int cIndex = playerInventory.GetCardList().FindIndex(x => x.prefabID == this.prefabID);
            if (cIndex >= 0)
                return CardBehaviour.CanUse();
        }
        return false;
    }

    public CardInfo GetCardInfo()
    {
        // Category, permanent type and sorting category come from the behaviour, so they reflect
        // its defaults when none is attached.
        return new CardInfo(prefabID, name, Category, Features, PermanentType, SortingCategory, this.price, this.priceCategory);
    }

    /// <summary>
    /// The override is a Resources path. An empty path or a failed load falls back to the
    /// serialized picture.
    /// </summary>
    public Sprite GetPictureOrOverride()
    {
        if (!string.IsNullOrEmpty(pictureOverride))
        {
            Sprite overriden = Resources.Load<Sprite>(pictureOverride);
            if (overriden != null)
            { 
                return overriden; 
            }
        }
        return picture;
    }
}
