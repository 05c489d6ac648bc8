/*
 * Runs the sticker shop page of the sticker book. On Start it builds one hidden StickerObject per
 * collection sticker, spread over several frames, while the toggle button stays locked. Opening
 * the shop activates the stickers five per frame. Once all are active and laid out, Update
 * switches the grid layouts off on a later frame to save layout work, and closing the shop
 * switches them back on. Prices are fixed per sticker when it is created, either converted from
 * the catalogue price or scaled against the player's recent average of correct answers. Buying
 * deducts coins, closes the shop and hands the sticker ID to mainModule.
 */
using System.Collections;
using QuateVia.files;
using QuateVia.game;
using QuateVia.player;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;

public class StickerShop : MonoBehaviour {

    public bool IsOpen { get; set; }

    public StickerBookModule mainModule;

    public GridLayoutGroup stickerContainer;
    public GameObject stickerObjectPrefab;


    public GameObject[] shopRelated;
    public GameObject[] deskRelated;

    /// <summary>
    /// Holds one entry per sticker in mainModule.stickerCollection, in the same order, filled by
    /// LoadStickers.
    /// </summary>
    private StickerObject[] stickers;

    public RectTransform stickerbuyPanel;

    public Button toggleShopButton;

    public AudioClip buySound;
    public AudioClip failSound;

    public ScrollRect scrollPanel;

    [SerializeField] GameObject loadingAnim;

    /// <summary>
    /// While true, the scroll position is reset on the next open.
    /// </summary>
    private bool firstTimeOpen = true;
    /// <summary>
    /// When set, tells Update to turn layouts off once a frame after shopOpenedFrame has passed.
    /// </summary>
    private bool disableLayouts = false;
    private int shopOpenedFrame;
    /// <summary>
    /// Allows the ContentSizeFitter to be enabled only on the first full open. After that the
    /// content size stays as first computed.
    /// </summary>
    private bool shouldUseContentSizeFitter = true;

    /// <summary>
    /// Cached once in Start, so adaptive prices do not change while the shop exists.
    /// </summary>
    private float averageCorrectAnswers;

    IEnumerator Start()
    {
        // Keeping the toggle locked until LoadStickers finishes prevents OpenShop from running
        // before the stickers array exists.
        toggleShopButton.interactable = false;
        loadingAnim.SetActive(true);
        averageCorrectAnswers = PlayerHandler.CurrentPlayer.MiniLogs.GetAverageCorrectAnswers(10);
        // Runs on mainModule, so the coroutine's lifetime follows that module's GameObject rather
        // than the shop's.
        yield return mainModule.StartCoroutine(LoadStickers());
        loadingAnim.SetActive(false);
        toggleShopButton.interactable = true;
    }

    public void OpenShop()
    {
        IsOpen = true;
        loadingAnim.SetActive(true);
        foreach (var x in deskRelated)
            x.SetActive(false);

        foreach (var x in shopRelated)
            x.SetActive(true);

        // Coroutine to gradually enable content items so that framerate stays high
        // (otherwise shop becomes unresponsive and turn animation takes a moment to start because layout calculations take too much time)
        mainModule.StartCoroutine(EnableStickerObjects());

        if (firstTimeOpen)
        {
            // Scroll shop to the leftmost position the first time it's open
            scrollPanel.horizontalNormalizedPosition = 0.0f;
            firstTimeOpen = false;
        }

        // Stops any leftover scroll inertia from the previous visit.
        scrollPanel.StopMovement();
    }

    public void CloseShop()
    {
        IsOpen = false;

        foreach (var x in deskRelated)
            x.SetActive(true);

        foreach (var x in shopRelated)
            x.SetActive(false);

        // Clearing the flag after restoring layouts stops a pending Update from switching them off
        // again while the shop is closed.
        EnableLayouts(true);
        disableLayouts = false;

        // Disable child objects so the composite collider works reliably
        foreach (var sticker in stickers)
            sticker.gameObject.SetActive(false);
    }

    public void ToggleShop()
    {
        if (!IsOpen)
        {
            OpenShop();
        }
        else
        {
            CloseShop();
        }
    }

    private void Update()
    {
        // The frame comparison ensures the layout pass of the frame in which enabling finished has
        // run before the layout is frozen.
        if (disableLayouts && (Time.frameCount > shopOpenedFrame))
        {
            disableLayouts = false;
            EnableLayouts(false);
        }
    }

    private IEnumerator LoadStickers()
    {
        int numStickers = mainModule.stickerCollection.stickers.Count;
        stickers = new StickerObject[numStickers];

        // Determine the maximum price for adaptive pricing scheme
        int maxPrice = 0;
        // The maximum is taken over the whole catalogue, not just this collection, so adaptive
        // prices are relative to the priciest sticker in the map.
        foreach (StickerInfo x in StickersMap.Instance.stickers)
        {
            maxPrice = Mathf.Max(x.price, maxPrice);
        }

        for (int i = 0; i < numStickers; i++)
        {
            var stickerData = mainModule.stickerCollection.stickers[i];
            stickers[i] = CreateShopSticker(i, stickerData.sprite, stickerData.id, maxPrice);
            stickers[i].gameObject.SetActive(false);

            // Yields after indexes 5, 10, 15 and so on, spreading instantiation over frames.
            if (i > 0 && i % 5 == 0)
                yield return null;
        }

        // Layouts start off, and EnableStickerObjects turns them back on for each sticker as it
        // activates.
        EnableLayouts(false);
        ColorizePriceTags();
    }

    private IEnumerator EnableStickerObjects()
    {
        stickerContainer.enabled = true;

        int count = 0;

        // Each new open walks the array from the start, setting active again any sticker that is
        // already active.
        foreach (var sticker in stickers)
        {
            if (!IsOpen)
            {
                loadingAnim.SetActive(false);
                yield break; // Stop loading if shop was prematurely closed to resume opening operation next time it's opened
            }

            sticker.EnableLayout(true);
            sticker.gameObject.SetActive(true);

            if (++count % 5 == 0)
                yield return null;
        }
        // This is true only on the first completed pass, so the fitter sizes the content once;
        // EnableLayouts never turns it back on.
        stickerContainer.GetComponent<ContentSizeFitter>().enabled = shouldUseContentSizeFitter;
        shouldUseContentSizeFitter = false;
        disableLayouts = true;
        shopOpenedFrame = Time.frameCount;
        loadingAnim.SetActive(false);
    }

    public IEnumerator HandleStickerBuying(StickerObject sticker)
    {
        // Allow inputs check disallows sticker card opening when it is being set up on the book
        if (!mainModule.AllowInputs)
            yield break;

        var profile = PlayerHandler.CurrentPlayer;

        // This uses the same coins < price test as ColorizePriceTags, so a tag marked too
        // expensive always fails here.
        if (profile.progress.CoinCount < sticker.Price)
        {
            SoundEngine.Instance.Play(failSound);
            yield break;
        }

        SoundEngine.Instance.Play(buySound);
        // Inputs are locked before the coins are deducted and the shop closes, so a second
        // purchase cannot start during the sticker routine.
        mainModule.AllowInputs = false;
        profile.progress.ChangeCoinCount(-sticker.Price);

        CloseShop();

        yield return mainModule.StartCoroutine(mainModule.StickerPurchasedRoutine(sticker.StickerID, stickerbuyPanel));
    }

    private StickerObject CreateShopSticker(int index, Sprite sprite, int id, int maxPrice)
    {
        GameObject go = Instantiate(stickerObjectPrefab);
        StickerObject sticker = go.GetComponent<StickerObject>();
        sticker.priceTag.SetActive(true);

        sticker.transform.SetParent(stickerContainer.transform, false);
        sticker.PositionAndScale(Vector3.zero, Vector3.one, sprite, false);

        // The price is computed once at creation, so settings or answer averages that change later
        // do not affect existing stickers.
        sticker.SetBuyable(GetStickerPrice(id, maxPrice), id);
        return sticker;
    }

    private int GetStickerPrice(int id, int maxPrice)
    {
        int basePrice = StickersMap.Instance.GetStickerInfo(id).price;
        // GetStickerInfo throws when the ID is absent from the catalogue, so every collection
        // sticker must appear in the map.
        if (GameSettings.shopSettings.priceSystem == ShopSettings.ShopPriceType.Fixed)
            return ShopContents.ConvertCardPrice(basePrice, null, CardPriceCategory.NONE, true);

        if (GameSettings.shopSettings.priceSystem == ShopSettings.ShopPriceType.Adaptive)
        {
            // The price ceiling scales with recent performance but never drops below 10. For
            // example, an average of 8 gives a ceiling of 16, and an average of 3 gives 10.
            float maxStickerPrice = Mathf.Max(10.0f, this.averageCorrectAnswers * 2.0f);
            float priceCoeff = (float) basePrice / (float) maxPrice;
            // The result is truncated. For example, base 20 with max 60 and ceiling 16 gives 0.333
            // × 16 = 5.33, which becomes 5.
            return (int)(priceCoeff * maxStickerPrice);
        }
        // Any other price system uses the catalogue price unchanged.
        return basePrice;
    }

    public void ColorizePriceTags()
    {
        var coins = PlayerHandler.CurrentPlayer.progress.CoinCount;
        for (int i = 0; i < stickers.Length; i++)
        {
            var sticker = stickers[i];
            sticker.TooExpensive = coins < sticker.Price;
        }
    }

    private void EnableLayouts(bool enabled)
    {
        stickerContainer.enabled = enabled;
        // The ContentSizeFitter is only ever switched off here; only EnableStickerObjects switches
        // it on.
        if (!enabled)
            stickerContainer.GetComponent<ContentSizeFitter>().enabled = enabled;
        for (int i = 0, length = stickers.Length; i < length; i++)
        {
            stickers[i].EnableLayout(enabled);
        }
    }
}
