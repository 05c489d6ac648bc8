/*
 * Drives the sticker book screen: on start it maps sticker IDs to sprites, loads the saved book
 * and last visited page from player progress, builds that page's stickers, shows any pending
 * purchased sticker and then flies the camera in. A page turn copies the visible page onto a
 * separate front page, loads the target page and fires an animator trigger; the OnPageTurn
 * callbacks then swap visibility and containers, and AllowInputs stays false from the trigger
 * until OnPageTurned. Purchased stickers wait in the book's pending list, newest last, and are
 * shown one at a time until placed on the current page. Changes to pages, pending stickers or the
 * visited page are written back through Save.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.sound;
using static QuateVia.Protobuf.Player.ProtoStickerBook;
using QuateVia.Protobuf.GameObject;
using QuateVia.ValtaNix.serialization;
using Prime31.GoKitLite;
using System.Collections;
using System.Collections.Generic;

public class StickerBookModule : GameModule
{
	// Stickers
	public StickerCollection stickerCollection;
	public List<Texture2D> backgroundTextures;
	/// <summary>
	/// Sticker ID to sprite lookup, filled in Start from stickerCollection; a later duplicate ID
	/// overwrites an earlier one.
	/// </summary>
	private Dictionary<int, Sprite> stickerSprites;
	public GameObject stickerPrefab;
	public Transform stickerObjectContainer;
	public Renderer pageBackground;
	public StickerShop stickerShop;

	// Page buying
	public GameObject newPagePriceTag;
	public int newPagePrice = 100;
	/// <summary>
	/// The page price after ShopContents.ConvertCardPrice; this value, not newPagePrice, is the one
	/// displayed, compared with coins and charged.
	/// </summary>
	private int newPagePriceAdjusted;
	public RawImage nextBackgroundImage;

	// Pages
	private ProtoStickerBookPage currentPage;
	/// <summary>
	/// Index into stickerbook.pages of the page shown in stickerObjectContainer; currentPage is the
	/// entry at this index.
	/// </summary>
	private int currentPageNumber;
	/// <summary>
	/// Persisted under ProgressID.LastVisitedStickerBookPage; LoadPage updates it whenever it moves
	/// to a different page.
	/// </summary>
	public int lastVisitedPageNumber;
	public Button newPageButton;
	public Button nextPageButton;
	public Button previousPageButton;

	// Page turning
	public GameObject frontPage, backPage, dummyPage;
	public Renderer frontPageBackground;
	public Transform frontPageStickerContainer;

	// Audio
	public AudioClip turnPageSound, buyPageSound;
	public AudioClip placeStickerSound, smokePuffSound;

	// Sticker buying animation
	public ParticleSystem smokeEffect;

	// Camera
	public Transform cameraStartPos;

	// Other
	private StickerBook stickerbook;
	public const float STICKER_SCALE = 1.5f;

	// Propertys
	public bool AllowInputs { get; set; }

	/// <summary>
	/// Start is a coroutine so it can wait for the pending sticker's buying animation before the
	/// camera moves. stickerSprites must be filled before LoadPage, because CreateSticker looks
	/// sprites up there.
	/// </summary>
	private IEnumerator Start()
	{
		newPagePriceAdjusted = ShopContents.ConvertCardPrice(newPagePrice);

		// Load stickers from the resources folder
		if (stickerCollection == null)
		{
			stickerCollection = Resources.Load<StickerCollection>("Stickers");
			if (stickerCollection == null)
			{
				Debug.LogError("Could not load sticker collection from Resources/Stickers.asset!");
				yield break;
			}
		}

		// Populate the dictionary to avoid searching collection items
		this.stickerSprites = new Dictionary<int, Sprite>(stickerCollection.stickers.Count);
		for (int i = 0; i < stickerCollection.stickers.Count; i++)
		{
			StickerData data = stickerCollection.stickers[i];
			this.stickerSprites[data.id] = data.sprite;
		}

		// Load the stickerbook
		LoadStickerbook();
		// Because currentPageNumber equals lastVisitedPageNumber here, LoadPage sees no page
		// change and does not save.
		currentPageNumber = lastVisitedPageNumber;
		LoadPage(stickerObjectContainer, pageBackground, currentPageNumber);
		CheckPages(currentPageNumber);
		UpdateNewPagePriceTag();

		// Initialize camera animation
		Transform cam = Camera.main.transform;
		// The camera's scene pose is kept as the tween target, then the camera jumps to
		// cameraStartPos and tweens back over 2 seconds.
		Vector3 camPos = cam.localPosition;
		Vector3 camRot = cam.localEulerAngles;
		cam.localPosition = cameraStartPos.localPosition;
		cam.localEulerAngles = cameraStartPos.localEulerAngles;

		// Load stickers that were bought while the player was in the sticker book
		yield return StartCoroutine(LoadLatestPendingSticker(stickerShop.stickerbuyPanel));

		// Animate the camera
		this.AllowInputs = true;
		GoKitLite.instance.localPositionTo(cam, 2.0f, camPos).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
		GoKitLite.instance.localRotationTo(cam, 2.0f, camRot).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut);
	}

	/// <summary>
	/// Shows the previous button unless check is the first page and the next button unless it is
	/// the last. Example: with 3 pages, check 0 hides previous and check 2 hides next.
	/// </summary>
	private void CheckPages(int check)
	{
		this.previousPageButton.gameObject.SetActive(check - 1 >= 0);
		this.nextPageButton.gameObject.SetActive(check < this.stickerbook.pages.Count - 1);
	}

	public void TurnPage(int delta)
	{
		if (!this.AllowInputs)
			return;

		PageTurnRoutine(delta);
	}

	/// <summary>
	/// Swipes are gated on the page buttons' visibility, so a swipe cannot turn before the first or
	/// past the last page.
	/// </summary>
	public void HandlePageSwipe(SwipeDirection dir, Vector2 realDir)
	{
		switch (dir)
		{
			case SwipeDirection.LEFT:
				if (this.nextPageButton.gameObject.activeSelf)
					TurnPage(1);
				break;
			case SwipeDirection.RIGHT:
				if (this.previousPageButton.gameObject.activeSelf)
					TurnPage(-1);
				break;
		}
	}

	/// <summary>
	/// change is the page offset, positive forward and negative backward; it can be larger than 1,
	/// as BuyPage jumps straight to the last page.
	/// </summary>
	private void PageTurnRoutine(int change)
	{
		if (change >= 0)
		{
			// Set next page
			this.frontPageBackground.material.mainTexture = this.pageBackground.material.mainTexture;
			// Going forward, the outgoing page's background and stickers are moved onto the front
			// page so it can turn away while the new page is loaded underneath. Each pass moves
			// child 0, so counting down from childCount moves every child once.
			for (int i = this.stickerObjectContainer.childCount - 1; i >= 0; i--)
			{
				// Move stickers from this.pageArea to this.frontPageArea
				this.stickerObjectContainer.GetChild(0).SetParent(this.frontPageStickerContainer, false);
			}
		}

		// Show front page
		this.frontPage.SetActive(true);
		this.frontPageBackground.gameObject.SetActive(true);

		// Update the buttons
		CheckPages(this.currentPageNumber + change);

		// Load new page
		if (change >= 0)
		{
			LoadPage(this.stickerObjectContainer, this.pageBackground, currentPageNumber + change);
			this.backPage.SetActive(false);
		}
		else
		{
			this.frontPage.SetActive(true);
			// Going backward, the front page receives the previous page instead and is turned in
			// over the current one; OnPageTurned later moves its stickers back into the main
			// container.
			LoadPage(this.frontPageStickerContainer, this.frontPageBackground, currentPageNumber + change);
		}

		// Play animation by triggering one of the animations set by animator
		this.frontPage.GetComponent<Animator>().SetTrigger(change < 0 ? "TurnBackward" : "TurnForward");
		// Inputs stay off until OnPageTurned turns them back on, so TurnPage, BuyPage, the shop
		// toggle and sticker placing are ignored mid-turn.
		this.AllowInputs = false;
	}

	/// <summary>
	/// Hides the dummy page when turning back onto the first page, since LoadPage has already made
	/// page 0 current and no page lies beneath it.
	/// </summary>
	public void OnPageTurnBegin(int delta)
	{
		if (delta < 0 && this.currentPageNumber == 0)
		{
			this.dummyPage.SetActive(false);
		}

		SoundEngine.Instance.Play(this.turnPageSound);
	}

	/// <summary>
	/// param is compared against 0.5 as the halfway point of a forward turn: below it the back page
	/// is shown, from it on the front page's stickers and background are removed. Example: 0.3
	/// shows backPage, 0.7 clears the front page. A backward turn clears the main container at
	/// once, since the front page now covers it.
	/// </summary>
	public void OnPageTurnProgress(int delta, float param)
	{
		if (delta < 0)
		{
			ClearStickerObjectContainer(this.stickerObjectContainer);
			this.backPage.SetActive(false);
		}
		else
		{
			if (param < 0.5f)
			{
				this.backPage.SetActive(true);
			}
			else
			{
				this.ClearStickerObjectContainer(this.frontPageStickerContainer);
				this.frontPageBackground.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Ends a turn: hides the front page, shows the dummy page when a page lies before the current
	/// one, and on a backward turn moves the front page's background and stickers into the main
	/// container, which becomes the visible page. Input is enabled again at the end.
	/// </summary>
	public void OnPageTurned(int delta)
	{
		this.frontPage.SetActive(false);
		if (this.currentPageNumber > 0)
		{
			this.dummyPage.SetActive(true);
		}

		if (delta < 0)
		{
			this.backPage.SetActive(true);
			this.pageBackground.material.mainTexture = this.frontPageBackground.material.mainTexture;
			for (int i = this.frontPageStickerContainer.childCount - 1; i >= 0; i--)
			{
				// Move stickers from this.frontPageArea to this.pageArea
				this.frontPageStickerContainer.GetChild(0).SetParent(this.stickerObjectContainer, false);
			}
		}

		UpdateNewPagePriceTag();
		this.AllowInputs = true;
	}

	/// <summary>
	/// Reads the book and last visited page from player progress, with an empty book and page 0 as
	/// defaults. An empty page list gets one page with the first background texture and is saved at
	/// once.
	/// </summary>
	private void LoadStickerbook()
	{
		PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
		stickerbook = progress.GetSetting<StickerBook>(ProgressID.stickerBook, new StickerBook());
		lastVisitedPageNumber = progress.GetSetting<int>(ProgressID.LastVisitedStickerBookPage, 0);

		if (stickerbook.pages == null || stickerbook.pages.Count <= 0)
		{
			// Create a page if none exist
			currentPage = new ProtoStickerBookPage();
			stickerbook.pages.Add(currentPage);
			currentPage.pageBackground = backgroundTextures[0].name;
			currentPage.stickers = new List<QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker>();
			this.Save();
		}
	}

	/// <summary>
	/// Makes pageNum current and rebuilds container and background from its data; a negative
	/// pageNum keeps the current page number. Each sticker is created at its saved position at
	/// STICKER_SCALE and made draggable within stickerObjectContainer, whichever container it is
	/// built in.
	/// </summary>
	private void LoadPage(Transform container, Renderer background, int pageNum)
	{
		// If '-1', load page without any updates
		if (currentPageNumber != pageNum)
		{
			lastVisitedPageNumber = pageNum;
			this.Save();
		}
		if (pageNum >= 0)
			currentPageNumber = pageNum;

		// Get the page data
		currentPage = stickerbook.pages[currentPageNumber];

		// Initialize page on demand
		if (currentPage.stickers == null)
			currentPage.stickers = new List<QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker>();

		// Get background texture
		background.material.mainTexture = GetBackground(currentPage.pageBackground);

		// Clear the container
		ClearStickerObjectContainer(container);

		// Create stickers to scene
		for (int i = 0; i < currentPage.stickers.Count; i++)
		{
			ProtoSticker stickerdata = currentPage.stickers[i];

			// Create the sticker
			StickerObject sticker = CreateSticker(
				container,
				stickerdata.stickerID,
				ProtoConversion.ProtoToVec3(stickerdata.position),
				new Vector3(STICKER_SCALE, STICKER_SCALE, STICKER_SCALE)
			);
			// Linking the view to its saved record lets a drop write its position straight into
			// the page data.
			sticker.sticker = stickerdata;
			sticker.SetDraggable(this, this.stickerObjectContainer as RectTransform);
		}
	}

	/// <summary>
	/// Instantiates stickerPrefab under container and applies the mapped sprite; an unknown ID logs
	/// an error and goes on with a null sprite. The position is set at once, not animated.
	/// </summary>
	public StickerObject CreateSticker(Transform container, int stickerID, Vector3 pos, Vector3 scale)
	{
		GameObject newObj = Instantiate(stickerPrefab);
		newObj.transform.SetParent(container, false);
		StickerObject sticker = newObj.GetComponent<StickerObject>();

		sticker.StickerID = stickerID;
		Sprite sprite = null;
		if (!stickerSprites.TryGetValue(stickerID, out sprite))
		{
			Debug.LogError("Couldn't find sprite for sticker ID " + stickerID);
		}
		sticker.PositionAndScale(pos, scale, sprite, false);

		return sticker;
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so childCount stays stable and the forward
	/// index reaches every child.
	/// </summary>
	private void ClearStickerObjectContainer(Transform container)
	{
		for (int i = 0; i < container.childCount; i++)
		{
			GameObject.Destroy(container.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Linear search by texture name; an unknown name logs an error and falls back to the first
	/// texture.
	/// </summary>
	private Texture2D GetBackground(string name)
	{
		for (int i = 0; i < backgroundTextures.Count; i++)
		{
			if (backgroundTextures[i].name.Equals(name))
			{
				return backgroundTextures[i];
			}
		}

		Debug.LogError("Couldn't find background with name " + name);
		return backgroundTextures[0];
	}

	/// <summary>
	/// Saves the book first, then records the last visited page in player progress.
	/// </summary>
	private void Save()
	{
		stickerbook.Save();
		PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.LastVisitedStickerBookPage, lastVisitedPageNumber);
	}

	/// <summary>
	/// Runs when a sticker is bought while the book is open. Any sticker already shown in container
	/// is destroyed, the new ID is appended to the pending list and saved, and the newest pending
	/// sticker is shown with its buying animation before input is restored.
	/// </summary>
	public IEnumerator StickerPurchasedRoutine(int stickerID, Transform container)
	{
		// The player is in the Sticker Book
		// Destroy the other instance, and create this instance
		StickerObject pending = container.GetComponentInChildren<StickerObject>();
		if (pending != null)
		{
			GameObject.Destroy(pending.gameObject);
		}

		// Add sticker into pending stickers and save
		stickerbook.PendingStickers.Add(stickerID);
		this.Save();

		// The buying animation will stop input.
		yield return StartCoroutine(LoadLatestPendingSticker(container as RectTransform));
		this.AllowInputs = true;
	}

	/// <summary>
	/// Shows only the last pending ID, as a fresh record at the origin that cannot be dragged
	/// during the buying animation. Afterwards it can be dragged onto the page, and a click places
	/// it at the page origin. Nothing happens when no sticker is pending.
	/// </summary>
	private IEnumerator LoadLatestPendingSticker(RectTransform container)
	{
		if (stickerbook.PendingStickers.Count <= 0)
			yield break;

		int stickerID = stickerbook.PendingStickers[stickerbook.PendingStickers.Count - 1];

		// Create a sticker
		StickerObject sticker = CreateSticker(container, stickerID, Vector3.zero, Vector3.one);
		sticker.sticker = new ProtoSticker();
		sticker.sticker.stickerID = sticker.StickerID;
		sticker.sticker.position = new ProtoVector3(0, 0, 0);
		sticker.IsPending = true;
		sticker.GetComponent<uGUIDraggableButton>().dragEnabled = false;

		// Do buying animation, which yields until finished, and stops inputs
		SoundEngine.Instance.Play(this.smokePuffSound);
		this.smokeEffect.Play();
		yield return StartCoroutine(sticker.BuyingAnimation());

		// Check that the sticker still exists. It might not exist, if the player exited the stickerbook during the buying process, thus destroying everything & the pending sticker queue was not altered
		if (sticker != null)
		{
			// Setup the sticker
			sticker.SetDraggable(this, this.stickerObjectContainer as RectTransform);
			// SetDraggable removes all click listeners, so the click handler has to be added after
			// it.
			sticker.GetComponent<Button>().onClick.AddListener(() => { PlaceStickerToCurrentPage(sticker, true); });
		}
	}

	/// <summary>
	/// Adds the sticker's record to the current page, moves it into the page container at
	/// STICKER_SCALE and pops the last pending ID, which is the one LoadLatestPendingSticker
	/// showed. The next pending sticker, if any, is then shown in the shop panel.
	/// </summary>
	public void PlaceStickerToCurrentPage(StickerObject sticker, bool animate)
	{
		if (!AllowInputs)
			return;

		// The player is still in the Sticker Book
		currentPage.stickers.Add(sticker.sticker);
		sticker.IsPending = false;
		sticker.GetComponent<Button>().onClick.RemoveAllListeners();
		sticker.SetDraggable(this, this.stickerObjectContainer as RectTransform);
		sticker.transform.SetParent(this.stickerObjectContainer);
		sticker.PositionAndScale(ProtoConversion.ProtoToVec3(sticker.sticker.position), new Vector3(STICKER_SCALE, STICKER_SCALE, STICKER_SCALE), sticker.GetComponent<Image>().sprite, animate);
		UpdateNewPagePriceTag();

		// Remove sticker from pending stickers and save
		stickerbook.PendingStickers.RemoveAt(stickerbook.PendingStickers.Count - 1);
		this.Save();

		// Load the new sticker
		StartCoroutine(LoadLatestPendingSticker(stickerShop.stickerbuyPanel));
	}

	/// <summary>
	/// Page stickers are built in list order, so moving a record to the end keeps it drawn on top
	/// after a reload. Remove returns false for a record that is not on the page, and the list is
	/// then left unchanged.
	/// </summary>
	public void SendStickerToTop(StickerObject sticker)
	{
		if (currentPage.stickers.Remove(sticker.sticker))
			currentPage.stickers.Add(sticker.sticker);

		sticker.transform.SetAsLastSibling();
	}

	public void ToggleShop()
	{
		if (!AllowInputs)
			return;

		this.stickerShop.ToggleShop();
		this.stickerShop.ColorizePriceTags();
	}

	/// <summary>
	/// With fewer coins than the adjusted price, only the shop's fail sound plays. Otherwise the
	/// new page takes the next background in the cycle, the coins are deducted, and the book turns
	/// straight to the new page.
	/// </summary>
	public void BuyPage()
	{
		if (!AllowInputs)
			return;

		// Can't afford
		int currentCoins = PlayerHandler.CurrentPlayer.progress.CoinCount;
		if (currentCoins < newPagePriceAdjusted)
		{
			SoundEngine.Instance.Play(this.stickerShop.failSound);
			return;
		}

		// Buy page, reset counter and save
		SoundEngine.Instance.Play(this.buyPageSound);

		ProtoStickerBookPage page = new ProtoStickerBookPage();
		// Example: with 3 pages and 2 textures, the new page uses texture 3 % 2 = 1.
		page.pageBackground = this.backgroundTextures[stickerbook.pages.Count % this.backgroundTextures.Count].name;

		page.stickers = new List<QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker>();
		this.stickerbook.pages.Add(page);
		PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(-newPagePriceAdjusted);
		this.Save();

		// Renew scene and turn to the next page
		PageTurnRoutine(stickerbook.pages.Count - 1 - currentPageNumber);
		UpdateNewPagePriceTag();
	}

	/// <summary>
	/// The first exit only closes an open shop and returns false to stay in the module; otherwise
	/// the book is saved and the level selector starts.
	/// </summary>
	public override bool ExitModule()
	{
		if (stickerShop.IsOpen)
		{
			this.stickerShop.CloseShop();
			return false;
		}

		Save();
		BaseLevelSelector.StartLevelSelector();
		return true;
	}

	/// <summary>
	/// Same as ExitModule without the shop check.
	/// </summary>
	public void ForceExitModule()
	{
		Save();
		BaseLevelSelector.StartLevelSelector();
	}

	/// <summary>
	/// Colors the price tag by whether the player can afford a page and previews the background the
	/// next bought page would get. The new page button is hidden and the preview dimmed while the
	/// last page holds fewer than 5 stickers.
	/// </summary>
	private void UpdateNewPagePriceTag()
	{
		// Update UI
		this.newPagePriceTag.GetComponentInChildren<CoinCounterNew>().CoinCount = newPagePriceAdjusted;
		int currentCoins = PlayerHandler.CurrentPlayer.progress.CoinCount;
		if (currentCoins < newPagePriceAdjusted)
			this.newPagePriceTag.GetComponent<Image>().color = ShopCard.PRICETAG_EXPENSIVE_COLOR;
		else
			this.newPagePriceTag.GetComponent<Image>().color = ShopCard.PRICETAG_DEFAULT_COLOR;

		// Uses the same index as BuyPage, so the preview matches the page that would be bought.
		this.nextBackgroundImage.texture = this.backgroundTextures[stickerbook.pages.Count % this.backgroundTextures.Count];
		if (stickerbook != null && // Book exists, so that we can query pages
			stickerbook.pages != null && // Page list exists
			stickerbook.pages[stickerbook.pages.Count - 1].stickers != null && // Sticker list exists
			stickerbook.pages[stickerbook.pages.Count - 1].stickers.Count < 5) // The MAXIMUM amount has not been filled
		{
			this.newPageButton.gameObject.SetActive(false);
			this.nextBackgroundImage.color = new Color(0.75f, 0.75f, 0.75f);
		}
		else
		{
			this.newPageButton.interactable = true;
			this.newPageButton.gameObject.SetActive(true);
			this.nextBackgroundImage.color = Color.white;
		}
	}
}
