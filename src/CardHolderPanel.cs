/*
 * Builds a row or column of in-game card buttons from the current player's inventory, lets the
 * player use each card, and slides the panel in and out with GoKitLite tweens. Start filters the
 * inventory's INGAME cards by whitelist or blacklist, picks up to usableCardsCount at random
 * without repeats, and binds each card instance to an icon holder whose button calls UseCard.
 * UseCard checks pause, level state and a list of card behaviour types already in progress.
 * HandleCardUsingEnded, subscribed on every card, removes that type again and hides the panel once
 * every holder reports used. iconTween and moveTween keep live tween ids so they can be stopped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31.GoKitLite;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;
using System;

public class CardHolderPanel : MonoBehaviour {

	public CardIconHolder cardIconHolderPrefab;
	public AudioClip cardUseAudio;

	private List<CardIconHolder> cards;

	private List<int> usedCards;

	private BaseTrialGame gameModule;

	public int usableCardsCount = 4;
	public enum PanelOrientation {HORIZONTAL, VERTICAL};
	public PanelOrientation orientation = PanelOrientation.HORIZONTAL;

	private Transform _transform;
	
	/// <summary>
	/// Both lists are read only in Start, so entries must be added before Start runs to affect
	/// which cards are offered.
	/// </summary>
	private List<int> _blacklistedCardIDs;
	public List<int> BlacklistedCardIDs {
		get {
			if (_blacklistedCardIDs == null) {
				_blacklistedCardIDs = new List<int> ();
			}
			return _blacklistedCardIDs;
		}
	}
	private List<int> _whitelistedCardIDs;
	public List<int> WhitelistedCardIDs {
		get {
			if (_whitelistedCardIDs == null) {
				_whitelistedCardIDs = new List<int> ();
			}
			return _whitelistedCardIDs;
		}
	}

	// Tracks which cards are currently in progress. 
	// This is so the same card cannot be used multiple times if it delays use.
	List<Type> cardsInProgress = new List<Type>();

	/// <summary>
	/// Builds a new list on each call from cards, which is only filled in Start; a holder counts
	/// when it is neither used nor in use and its card's CanUse passes.
	/// </summary>
	public List<CardIconHolder> GetUsableCards() {
		var usableCards = new List<CardIconHolder> ();
		foreach (var card in cards) {
			if (!card.IsUsed && !card.IsInUse && card.Card.CanUse()) { 
				usableCards.Add (card);
			}
		}
		return usableCards;
	}

	/// <summary>
	/// Needs all three components on this GameObject: a horizontal panel scales by height, a
	/// vertical one by width.
	/// </summary>
	void UpdateOrientation() {
		this.GetComponent<HorizontalLayoutGroup> ().enabled = orientation == PanelOrientation.HORIZONTAL;
		this.GetComponent<VerticalLayoutGroup> ().enabled = orientation == PanelOrientation.VERTICAL;
		this.GetComponent<ComponentDPIScaler> ().constraintDirection = orientation == PanelOrientation.HORIZONTAL ? ComponentDPIScaler.ConstraintDirection.Height : ComponentDPIScaler.ConstraintDirection.Width;
	}

	void Start() {
		UpdateOrientation ();

		_transform = this.transform;

		// A player with no stored inventory gets a fresh empty PlayerInventory, which yields no
		// cards and hides the panel below.
		var playerInventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory () );

		List<CardInfo> usableCardInfos = playerInventory.GetCardsOfCategory (CardCategory.INGAME);
		// A non-empty whitelist takes precedence, and the blacklist is then ignored.
		if (WhitelistedCardIDs.Count > 0) {
			usableCardInfos = usableCardInfos.Where (x => WhitelistedCardIDs.Contains (x.prefabID)).ToList ();
		} else if (BlacklistedCardIDs.Count > 0) {
			usableCardInfos = usableCardInfos.Where (x => !BlacklistedCardIDs.Contains (x.prefabID)).ToList ();
		}

		// With 6 eligible cards and usableCardsCount 4 the panel gets 4 cards; with 2 eligible
		// cards it gets 2.
		int unlockedCardCount = Mathf.Min(usableCardInfos.Count, usableCardsCount);
		var usableCardsForPanel = new List<Card> (unlockedCardCount);
		usedCards = new List<int> (unlockedCardCount);

		for (int i = 0; i < unlockedCardCount; ++i) {
			// The int overload of Random.Range excludes its upper bound, so with 5 remaining infos
			// the index is 0 to 4; removing the picked info below prevents picking the same card
			// twice.
			int pickedCardIndex = UnityEngine.Random.Range (0, usableCardInfos.Count);
			CardInfo randomCardInfo = usableCardInfos[pickedCardIndex];
			Card cardPrefab = QuateVia.game.CardsMap.Instance.GetCard (randomCardInfo);
			Card cardInstance = Instantiate (cardPrefab);
			usableCardInfos.RemoveAt (pickedCardIndex);
			usableCardsForPanel.Add (cardInstance);
		}

		cards = new List<CardIconHolder> (usableCardsForPanel.Count);
		for (int i = 0; i < usableCardsForPanel.Count; i++) {
			
			Card card = usableCardsForPanel[i];
			CardIconHolder iconHolder = Instantiate (cardIconHolderPrefab);
			iconHolder.Card = card;

			// This subscription is how the panel learns a card's effect has ended, which clears
			// its in-progress type and may hide the panel.
			card.CardUsingEndedListeners += HandleCardUsingEnded;

			card.transform.parent = iconHolder.transform;

			// Passing false keeps the holder's local values so the layout group can place it.
			iconHolder.transform.SetParent (_transform, false);
			// iconHolder is declared inside the loop, so each button's lambda captures its own
			// holder.
			iconHolder.GetComponent<Button> ().onClick.AddListener (() => UseCard (iconHolder));

			cards.Add (iconHolder);
		}

		gameModule = FindObjectOfType<BaseTrialGame> ();

		// && binds tighter than ||. The panel hides when there are no cards, or when a game module
		// exists and its level is not a plain LEVEL.
		if (unlockedCardCount <= 0 || gameModule != null && gameModule.currentLevel.analysisSettings.levelIntention != LevelIntention.LEVEL) 
			gameObject.SetActive (false);

		// Forcing a canvas update makes the layout size the rect before AnimatePanel reads its
		// world corners.
		if (gameObject.activeSelf) {
			Canvas.ForceUpdateCanvases ();
			AnimatePanel (0.5f, false);
		}
	}

	/// <summary>
	/// Stops the shake coroutine and, while the GoKitLite instance still exists, both stored
	/// tweens.
	/// </summary>
	void Destroy() {
		StopCoroutine (iconAnim);
		if (GoKitLite.instance) {
			GoKitLite.instance.stopTween (iconTween, false);
			GoKitLite.instance.stopTween (moveTween, false);
		}
	}

	/// <summary>
	/// Returns true only when all checks pass and the card's own Use succeeds; the button is then
	/// disabled and the card's behaviour type is marked in progress until HandleCardUsingEnded
	/// clears it.
	/// </summary>
	public bool UseCard(CardIconHolder cardHolder) {
		if (QuateVia.Game.Paused || gameModule.levelEnded || gameModule.activeTrial == null)
			return false;

		if (cardHolder == null)
			return false;

		bool useable = true;

		// The check is by behaviour type, so a second holder whose card has the same behaviour
		// type is also blocked while the first is running.
		if (cardsInProgress.Contains (cardHolder.Card.CardBehaviour.GetType ())) {
			if (QuateVia.Game.IsDebugBuild)
				Debug.Log("Tried to use a card type that is already in use: " + cardHolder.Card.CardBehaviour.GetType());
			useable = false;
		} else
			useable = cardHolder.Card.CanUse ();

		if (!useable) {
			// iconTween is -1 when no shake is running, so repeated taps during a shake do not
			// start overlapping shakes.
			if (iconTween < 0) {
				iconAnim = CantUseCardAnimation (cardHolder.gameObject);
				StartCoroutine (iconAnim);
			}
			return false;
		}

		var useResult = cardHolder.Card.Use ();
		if (!useResult)
			return false;
				
		if (cardUseAudio != null)
			SoundEngine.Instance.Play (cardUseAudio, 1f, 1f);

		cardHolder.GetComponent<Button> ().interactable = false;

		cardsInProgress.Add(cardHolder.Card.CardBehaviour.GetType());

		return true;
	}

	/// <summary>
	/// Records the card's prefabID, then hides the panel with a 1 second delay only when every
	/// holder reports IsUsed.
	/// </summary>
	void HandleCardUsingEnded (Card card) {
		usedCards.Add (card.prefabID);

		bool completed = true;
		for (int i = 0; i < cards.Count; ++i) {
			if (!cards[i].IsUsed) {
				completed = false;
				break;
			}
		}

		if (completed) 
			AnimatePanel (1.0f, true);

		cardsInProgress.Remove(card.CardBehaviour.GetType());
	}

	/// <summary>
	/// Darkens the icon to 75% and rotates it to +10 degrees over 0.05 s, then to -10 over 0.1 s,
	/// then back over 0.05 s; the 0.2 s wait matches that total, after which colour, rotation,
	/// iconTween and the button's previous interactable state are restored.
	/// </summary>
	IEnumerator CantUseCardAnimation(GameObject iconHolder) {

		Button button = iconHolder.GetComponent<Button> ();
		bool wasInteractable = button.interactable;
		button.interactable = false;

		CardIconHolder icon = iconHolder.GetComponent<CardIconHolder> ();
		Image iconImg = icon.icon;

		Transform iconTr = iconHolder.transform;

		Color col = iconImg.color;
		iconImg.color = new Color (col.r * 0.75f, col.g * 0.75f, col.b * 0.75f, col.a);

		Vector3 currentRot = iconTr.localEulerAngles;
		Vector3 rot = new Vector3 (0, 0, 10);

		GoKitLite.Tween tween = GoKitLite.instance.localRotationTo (
			trans: iconTr,
			duration: 0.05f,
			targetEulers: rot + currentRot
		).setEaseFunction (GoKitLiteEasing.Linear.EaseNone);

		iconTween = tween.getId ();

		tween.setCompletionHandler ((Transform t) => {
			// rot is captured by the nested handlers, so flipping it here changes the target of
			// the next leg.
			rot.z = -rot.z;

			tween = GoKitLite.instance.localRotationTo (
				trans: t,
				duration: 0.1f,
				targetEulers: rot + currentRot
			).setEaseFunction (GoKitLiteEasing.Linear.EaseNone);
			iconTween = tween.getId ();

			tween.setCompletionHandler ((Transform tr) => {
				rot.z = 0;

				tween = GoKitLite.instance.localRotationTo (
					trans: tr,
					duration: 0.05f,
					targetEulers: rot + currentRot
				).setEaseFunction (GoKitLiteEasing.Linear.EaseNone);

				iconTween = tween.getId ();
			});
		});
		yield return new WaitForSeconds (0.2f);

		iconImg.color = col;
		iconTween = -1;
		iconTr.localEulerAngles = currentRot;

		button.interactable = wasInteractable;
	}

	private int iconTween = -1;
	private int moveTween = -1;
	private Vector3[] corners = new Vector3[4];
	private IEnumerator iconAnim;

	/// <summary>
	/// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in order, so x is world
	/// width and y is world height; the corners array is reused between calls.
	/// </summary>
	private Vector2 ComputeBounds() {
		
		RectTransform trans = this.GetComponent<RectTransform> ();

		trans.GetWorldCorners (corners);

		return new Vector2 (corners [2].x - corners [0].x, corners [1].y - corners [0].y);
	}

	/// <summary>
	/// The off-screen point is one panel height above (horizontal) or one width to the left
	/// (vertical): a panel at y 100 with height 80 uses y 180. Hiding tweens to that point and then
	/// deactivates the panel; showing uses positionFrom, so the panel slides from that point back
	/// to where it is.
	/// </summary>
	void AnimatePanel(float delay, bool hide) {
		Vector2 bounds = ComputeBounds ();
		Vector3 pos = _transform.position;
		if (orientation == PanelOrientation.HORIZONTAL) {
			pos.y += bounds.y;
		} else {
			pos.x -= bounds.x;
		}

		GoKitLite.Tween tween = null;

		if (hide) {
			tween = GoKitLite.instance.positionTo (
				trans: _transform,
				duration: 0.75f,
				targetPosition: pos
			).setDelay(delay).setEaseFunction (GoKitLiteEasing.Exponential.EaseOut);

			tween.setCompletionHandler ((Transform t) => {
				this.gameObject.SetActive(false);
			});

		} else {
			tween = GoKitLite.instance.positionFrom (
				trans: _transform,
				duration: 0.75f,
				fromPosition: pos
			).setDelay(delay).setEaseFunction (GoKitLiteEasing.Exponential.EaseOut);
		}

		moveTween = tween.getId ();
	}


}
