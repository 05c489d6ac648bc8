/*
 * Represents one sticker on screen, in the shop or in the book. It keeps the saved record it
 * edits, sets its sprite, position and scale, and wires uGUIDraggableButton so that a drop clamps
 * it inside its drag parent, stores the position and hands it to StickerBookModule to be placed
 * and raised to the top. Shop copies carry a price tag and start a purchase through StickerShop
 * when clicked, while pending copies move into the page area as soon as a drag starts.
 */
using UnityEngine;
using UnityEngine.UI;
using static QuateVia.Protobuf.Player.ProtoStickerBook;
using QuateVia.ValtaNix.serialization;
using QuateVia.sound;
using Prime31.GoKitLite;
using System.Collections;
using System.Collections.Generic;

public class StickerObject : MonoBehaviour
{
    /// <summary>
    /// The persisted record of this sticker; CatchDrop writes the dropped position into it.
    /// </summary>
    public ProtoSticker sticker;
    /// <summary>
    /// Cached in PositionAndScale; BuyingAnimation and CatchDrop rely on that call having come
    /// first, as CreateSticker ensures.
    /// </summary>
    RectTransform rect;

    // for buying
    public StickerShop stickershop;
    public GameObject priceTag;
    public PriceTag priceCoins;

    // for dragging
    RectTransform parent;

    // for the gameobject scaling
    public float animationtime = 3f;

    // Price
    public int Price { get { return priceCoins == null ? 0 : priceCoins.Price; } set { if (priceCoins != null) priceCoins.Price = value; } }
    bool tooExpensive = false;
    /// <summary>
    /// Price reads 0 and ignores writes when there is no priceCoins. TooExpensive recolors the
    /// price tag only when its value actually changes.
    /// </summary>
    public bool TooExpensive
    {
        get { return tooExpensive; }
        set
        {
            if (tooExpensive != value)
            {
                tooExpensive = value;
                if (priceTag != null)
                    priceTag.GetComponent<Image>().color = value ? ShopCard.PRICETAG_EXPENSIVE_COLOR : ShopCard.PRICETAG_DEFAULT_COLOR;
            }
        }
    }

    // Should the sticker be left inside the queue. Then we need to animate it, and re-save it after being placed onto the sticker page
    public int StickerID { get; set; }
    public bool IsPending { get; set; }

    /// <summary>
    /// Sets the sprite at its native size, then the position and scale; returns the position tween,
    /// or null when the position is set directly.
    /// </summary>
    public GoKitLite.Tween PositionAndScale(Vector3 pos, Vector3 scale, Sprite sprite, bool animatePosition)
    {
        rect = GetComponent<RectTransform>();
        GetComponent<Image>().sprite = sprite;
        GetComponent<Image>().SetNativeSize();

        // Animate the position (and scale) if wanted.
        GoKitLite.Tween animation = null;
        if (animatePosition)
        {
            animation = GoKitLite.instance.localPositionTo(rect, 0.5f, pos).setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);
        }
        else
        {
            rect.localPosition = pos;
        }

        rect.localScale = scale;
        return animation;
    }

    /// <summary>
    /// Changes only the area used for dragging and leaves all listeners in place.
    /// </summary>
    public void SetDragParent(RectTransform parent)
    {
        this.parent = parent;
        GetComponent<uGUIDraggableButton>().rectParent = parent;
    }

    /// <summary>
    /// Resets every click, drop and drag-begin listener, so callers must add a click handler
    /// afterwards. A pending sticker, on its first drag, moves into dragparent keeping its world
    /// position, and its drag area switches to the module's sticker container.
    /// </summary>
    public void SetDraggable(StickerBookModule module, RectTransform dragparent)
    {
        uGUIDraggableButton dragbutton = GetComponent<uGUIDraggableButton>();

        this.parent = dragparent;
        GetComponent<Button>().onClick.RemoveAllListeners();
        dragbutton.rectParent = this.parent;
        dragbutton.interactable = true;
        dragbutton.dragEnabled = true;
        dragbutton.OnDrop.RemoveAllListeners();
        dragbutton.OnDrop.AddListener(() =>
        {
            this.CatchDrop(module);
        });

        dragbutton.OnDragBegin.RemoveAllListeners();
        if (IsPending)
        {
            dragbutton.OnDragBegin.AddListener(() =>
            {
                // The player is trying to move the pending sticker, meaning he/she is starting to place it.
                this.transform.SetParent(dragparent, true); // Move the sticker into the drag area

                // Set the stickers new drag parent
                this.SetDragParent(module.stickerObjectContainer as RectTransform);
            });
        }
    }

    /// <summary>
    /// The buy handler is added next to any click listeners already present.
    /// </summary>
    public void SetBuyable(int price, int id)
    {
        this.Price = price;
        this.StickerID = id;
        if (priceTag != null)
            priceTag.SetActive(true);

        GetComponent<Button>().onClick.AddListener(() =>
        {
            this.BuySticker();
        });
    }

    /// <summary>
    /// Looks the shop up on each purchase and runs the coroutine on the shop, so it keeps running
    /// on the shop's object.
    /// </summary>
    void BuySticker()
    {
        stickershop = FindObjectOfType<StickerShop>();

        // This starts the buying animation, and it yields, so inputs are stopped for the buying animation
        stickershop.StartCoroutine(stickershop.HandleStickerBuying(this));
    }

    /// <summary>
    /// Centers the sticker at scale 1.5, grows it from 0.1 with a back ease and waits the same
    /// animationtime, so callers resume when the growth ends.
    /// </summary>
    public IEnumerator BuyingAnimation()
    {
        rect.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        Image img = GetComponent<Image>();

        img.SetNativeSize();
        rect.localPosition = Vector3.zero;

        GoKitLite.instance.scaleFrom(rect, animationtime, new Vector3(0.1f, 0.1f, 0.1f)).setEaseFunction(GoKitLiteEasing.Back.EaseOut);

        yield return new WaitForSeconds(animationtime);
    }

	/// <summary>
	/// Shrinks the parent rect by half the sticker's size on each side so the whole sticker stays
	/// inside. Example: a parent spanning x -400 to 400 and a sticker 100 wide allow x -350 to 350;
	/// a drop at x 380 tweens to 350, and 350 is saved at once.
	/// </summary>
	public void CatchDrop(StickerBookModule module)
	{

        // Clamp to stay within the paper boundaries
        float w = rect.rect.width * 0.5f;
        float h = rect.rect.height * 0.5f;
        Rect edge = parent.rect;
        edge.xMin += w;
        edge.xMax -= w;
        edge.yMin += h;
        edge.yMax -= h;
        Vector3 pos = rect.localPosition;
        if (pos.x < edge.xMin || pos.x > edge.xMax || pos.y < edge.yMin || pos.y > edge.yMax)
        {
            pos.x = Mathf.Clamp(pos.x, edge.xMin, edge.xMax);
            pos.y = Mathf.Clamp(pos.y, edge.yMin, edge.yMax);
            GoKitLite.instance.localPositionTo(rect, 0.1f, pos).setEaseFunction(GoKitLiteEasing.Quadratic.EaseOut);
            sticker.position = ProtoConversion.Vec3ToProto(pos);
        }
        else
        {
            sticker.position = ProtoConversion.Vec3ToProto(pos);
        }

        // Save if pending sticker
        if (IsPending)
        {
            // Placing comes before SendStickerToTop so the record is already in the page list when
            // it is raised; placing returns early while inputs are off.
            module.PlaceStickerToCurrentPage(this, false);
        }

        module.SendStickerToTop(this);

        // Play the placing sound
        SoundEngine.Instance.Play(module.placeStickerSound);
    }

    /// <summary>
    /// Shared scratch list filled by GetComponentsInChildren and cleared after each use.
    /// </summary>
    static List<LayoutElement> tmpList = new List<LayoutElement>();
    /// <summary>
    /// Switches the price tag's layout group and each LayoutElement beneath this sticker, inactive
    /// ones included.
    /// </summary>
    public void EnableLayout(bool enabled)
    {
        priceTag.GetComponent<LayoutGroup>().enabled = enabled;
        GetComponentsInChildren<LayoutElement>(true, tmpList);
        for (int i = 0; i < tmpList.Count; i++)
            tmpList[i].enabled = enabled;
        tmpList.Clear();
    }
}
