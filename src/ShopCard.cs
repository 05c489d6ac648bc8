/*
 * Drives one shop tile that shows a Card's icon, its price and the sold-out, locked, new and
 * too-expensive states. Each state setter acts only when the value changes and turns child objects
 * and tints on or off. Locked wins over the others: while locked, SoldOut and TooExpensive still
 * store their flag but leave the visuals alone. Awake hides the icon and price tag until Card and
 * Price are set. The remaining helpers switch layout components and destroy inactive child
 * objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopCard : MonoBehaviour
{
    private Card card;
    [SerializeField]
    private Image itemIcon;
    [SerializeField]
    private GameObject soldOutTag;
    [SerializeField]
    private GameObject lockedImage;
    [SerializeField]
    private GameObject newItemBadge;
    [SerializeField]
    private Image priceTagImage;
    [SerializeField]
    private PriceTag priceTag;
    [SerializeField]
    private Image colorableTag;

    internal bool visibleNow = true;

    private int _price;
    private bool _soldOut;
    private bool _locked;
    private bool _isNewItem;
    private bool _tooExpensive;

    public static readonly Color PRICETAG_DEFAULT_COLOR = Color.white ;
    public static readonly Color PRICETAG_EXPENSIVE_COLOR = new Color(0.9f, 0.6f, 0.6f);
    private static readonly Color PRICETAG_LOCKED_COLOR = new Color(0.4f, 0.4f, 0.4f);
    private static readonly Color LOCKED_TINT_COLOR = new Color(1, 1, 1, 1);
    private static readonly Color SOLD_OUT_TINT_COLOR = new Color(0.3f, 0.3f, 0.3f, 0.5f);

    public Button button { get; private set; }

    public Card Card
    {
        get
        {
            return card;
        }
        set
        {
            card = value;
            // A null card clears the sprite, but the icon object is still activated.
            itemIcon.sprite = value != null ? value.GetPictureOrOverride() : null;
            itemIcon.gameObject.SetActive(true);

            if (value != null)
            {
                CardIconColor.ApplyColor(itemIcon, value.gameObject);
         
                CardIconDetail.ApplyDetailSprite(itemIcon, value.gameObject);
            }
            
        }
    }

    public bool Colorable
    {
        get
        {
            return colorableTag.gameObject.activeSelf;
        }
        set
        {
            colorableTag.gameObject.SetActive(value);
        }
    }

    public int Price
    {
        get
        {
            return _price;
        }
        set
        {
            _price = value;
            priceTag.Price = value;
            // Only a positive price shows the tag; a zero or negative price leaves it in its
            // current state, which is hidden after Awake.
            if (value > 0)
            {
                priceTag.gameObject.SetActive(true);
            }
        }
    }

    public bool SoldOut
    {
        get
        {
            return _soldOut;
        }
        set
        {
            if (_soldOut != value)
            {
                _soldOut = value;
                // Sold-out visuals apply only while unlocked; the flag is stored either way.
                if (!Locked)
                {
                    soldOutTag.SetActive(value);
                    priceTagImage.gameObject.SetActive(!value);
                    itemIcon.color = value ? SOLD_OUT_TINT_COLOR : Color.white;
                    if (value)
                    {
                        // A sold-out item drops its new-item badge.
                        IsNewItem = false;
                    }
                }
            }
        }
    }

    public bool Locked
    {
        get
        {
            return _locked;
        }
        set
        {
            if (_locked != value)
            {
                _locked = value;
                lockedImage.SetActive(value);
                // Locking hides the sold-out tag, greys the price tag and makes the button
                // non-interactable. Unlocking only hides the lock image.
                if (value)
                {
                    soldOutTag.SetActive(false);
                    priceTagImage.gameObject.SetActive(true);
                    priceTagImage.color = PRICETAG_LOCKED_COLOR;
                    // Reads a component of Card, so Card must be assigned before the card is
                    // locked. Cards with CardIconColor keep the tint set in the Card setter.
                    if (Card.GetComponent<CardIconColor>() == null)
                    {
                        itemIcon.color = LOCKED_TINT_COLOR;
                    }
                    button.interactable = false;

                }
            }
        }
    }

    public bool IsNewItem
    {
        get
        {
            return _isNewItem;
        }
        set
        {
            if (_isNewItem != value)
            {
                _isNewItem = value;
                if (newItemBadge != null)
                {
                    newItemBadge.SetActive(value);
                }
            }
        }
    }

    public bool TooExpensive
    {
        get
        {
            return _tooExpensive;
        }
        set
        {
            if (_tooExpensive != value)
            {
                _tooExpensive = value;
                if (!Locked)
                {
                    // Icons with CardIconColor keep their own tint here as well.
                    if (Card.GetComponent<CardIconColor>() == null)
                    {
                        itemIcon.color = value ? SOLD_OUT_TINT_COLOR : Color.white;
                    }

                    priceTagImage.color = !value ? PRICETAG_DEFAULT_COLOR : PRICETAG_EXPENSIVE_COLOR;
                }
            }
        }
    }      

    private void Awake()
    {
        button = GetComponentInChildren<Button>();
        itemIcon.gameObject.SetActive(false);
        priceTag.gameObject.SetActive(false);
        if (newItemBadge != null)
        {
            newItemBadge.SetActive(false);
        }
        // Re-applies the stored price so the tag shows again if a positive price was set.
        Price = _price;               
    }

    internal void SetContentSizeFitterEnabled(bool value)
    {
        priceTag.GetComponent<ContentSizeFitter>().enabled = value;
    }

    internal void SetLayoutsEnabled(bool value)
    {       
        priceTag.GetComponent<HorizontalLayoutGroup>().enabled = value;
        // Fills the shared static list rather than allocating a new one; it is cleared afterwards
        // so it keeps no references between calls.
        priceTag.GetComponentsInChildren<LayoutElement>(tmpList);
        for (int i = 0; i < tmpList.Count; i++)
        {
            LayoutElement element = tmpList[i];
            element.enabled = value;
        }
        tmpList.Clear();
    }

    static List<LayoutElement> tmpList = new List<LayoutElement>();

    public void RemoveUnusedChildren(Transform parent)
    {
        for (int childIndex = parent.childCount - 1; childIndex >= 0; childIndex--) // loop backwards, because of the destroys
        {
            RemoveUnusedChildrenInternal(parent.GetChild(childIndex), soldOutTag);
        }
    }

    private static void RemoveUnusedChildrenInternal(Transform child, GameObject soldOutTag)
    {
        // Inactive objects are destroyed along with their whole subtree, except the sold-out tag,
        // which SoldOut may still switch on. Active objects are searched deeper, again from the
        // last child back.
        if (!child.gameObject.activeSelf && child.gameObject != soldOutTag)
        {
            Destroy(child.gameObject);
        }
        else
        {
            for (int deeperChildIndex = child.childCount - 1; deeperChildIndex >= 0; deeperChildIndex--)
            {
                RemoveUnusedChildrenInternal(child.GetChild(deeperChildIndex), soldOutTag);
            }
        }
    }
}
