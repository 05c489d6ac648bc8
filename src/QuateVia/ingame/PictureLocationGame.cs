/*
 * Runs a drag-and-drop placement game: item pictures sit in a grid of background tiles, and each
 * trial asks the player to move the target item onto its matching tile. LevelStart builds the grid
 * and puts each item into a random empty tile. After that, LocateItem handles every placement: it
 * keeps PictureLocationGameBackground.itemInSlot and PictureLocationGameItem.slot pointing at each
 * other, swaps occupants and scores player drops. Correct and wrong drops lock items and play
 * avatar reactions, and timed coroutines unlock the items again. ShowTutorial loops a hint arrow
 * until the next placement stops it, and HighlightActiveItems copies each item's movable flag into
 * its Animator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using QuateVia.adaptation;
using QuateVia.player;
using QuateVia.avatar;
using QuateVia.adventuremap;
using QuateVia.levels;
using QuateVia.game;

namespace QuateVia.ingame {
	public class PictureLocationGame : BaseTrialGame {

		[Header("PictureLocationGame")]
		public RectTransform contentGrid;
		public PictureLocationContents contentFitter;
		public GameObject BackgroundElement;
		public GameObject ItemElement;

		public GameObject trialInstructionBack;
		public Canvas levelCanvas;
		public TextMeshProUGUI trialInstruction;

		public AvatarExpressions expressions;
		public EyeFollower eyes;
		public GameObject SpeechBubble;
		public GameObject blueCircle;
		public GameObject tutorialArrow;

		public GameObject intro;
		public TextMeshProUGUI introText;

		// --

		public List<PictureLocationGameBackground> backs = new List<PictureLocationGameBackground>();
		/// <summary>
		/// Counts wrong drops in the current trial. GenerateTrial resets it, and at 4 or more
		/// ShowTutorial shows the arrow regardless of play history.
		/// </summary>
		private int mistakesCount;

		private PictureLocationGameAdaptation locationAdaptation;

		public GameObject hostAvatar;
		private Animator avatarAnimator;
		/// <summary>
		/// Trigger names on the host avatar's Animator; PlayAvatarReaction picks one of them at
		/// random.
		/// </summary>
		private String[] correctAnimationTriggers = new[] { "Correct1", "Correct2", "Correct3", "Correct4" };
		private String[] wrongAnimationTriggers = new[] { "Wrong1", "Wrong2", "Wrong3" };


		/// <summary>
		/// Guards ContinueClicked so the level is built only once.
		/// </summary>
		private bool LevelStarted = false;

		/// <summary>
		/// Handle to the running MoveArrow loop, which never ends by itself; LocateItem and
		/// ShowTutorial use it to stop the loop.
		/// </summary>
		private Coroutine TutorialRoutine = null;

		// --
		public class PictureLocationGameBackground {
			/// <summary>
			/// One grid tile: its content model, the instantiated tile object, and the item
			/// currently on it, or null when the tile is empty.
			/// </summary>
			public PictureLocationGameAdaptation.LocationBackground model;
			public GameObject backgroundObject;
			public PictureLocationGameItem itemInSlot;
		}

		public enum MatchingItemType {
			Image,
			TextAndImage,
			TextAndImageFading,
			Text
		}

		/// <summary>
		/// Builds a level with the default sound folder and raw content entries naming the
		/// background and item lists.
		/// </summary>
		public override GameLevel GetLevelForTesting() {
			GameLevel level = new GameLevel("PictureLocationGame");

			level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;

			// Backgrounds list to choose from
			level.contentRawData.Add("backgrounds=levels/placement_task_backgrounds");

			// What do we ask users to locate
			level.contentRawData.Add("items=levels/placement_task_items");
			return level;
		}

		/// <summary>
		/// Hides the templates that LevelStart clones and shows the intro; the grid is built later,
		/// in ContinueClicked.
		/// </summary>
		protected override void Start() {
			base.Start();

			this.locationAdaptation = this.adaptation as PictureLocationGameAdaptation;

			BackgroundElement.SetActive(false);
			ItemElement.SetActive(false);
			trialInstructionBack.SetActive(false);

			intro.SetActive(true);
			introText.text = this.locationAdaptation.GetIntroText();

			tutorialArrow.SetActive(false);
		}

		/// <summary>
		/// Stretches the instruction strip to fill the gap between the exit button and the score
		/// bar. Both loops convert world corners into canvas-local space. The left inset is the
		/// largest distance of any exit-button corner from the canvas's left edge, which is the
		/// button's right edge. The right inset is the largest distance of any score-bar corner
		/// from the canvas's right edge, measured from the bar's left edge. The -100000 start lets
		/// the first corner win.
		/// </summary>
		private void PositionTrialInfo() {
			var exitButton = GameObject.Find("LevelExitButton");
			RectTransform exitButtonTransform = exitButton.transform as RectTransform;

			RectTransform canvasRect = levelCanvas.transform as RectTransform;
			RectTransform trialInstructionRect = trialInstructionBack.transform as RectTransform;

			var worldCorners = new Vector3[4];
			exitButtonTransform.GetWorldCorners(worldCorners);

			float minx = -100000;
			for(int i = 0; i < 4; i++) {
				var screenSpace = canvasRect.InverseTransformPoint(worldCorners[i]);
				minx = Mathf.Max(minx, screenSpace.x - canvasRect.rect.xMin);
			}
			trialInstructionRect.offsetMin = new Vector2(minx, trialInstructionRect.offsetMin.y);

			(scoreBarObj.transform.GetChild(0).transform as RectTransform).GetWorldCorners(worldCorners);
			float maxx = -100000;
			for(int i = 0; i < 4; i++) {
				var screenSpace = canvasRect.InverseTransformPoint(worldCorners[i]);
				maxx = Mathf.Max(maxx, canvasRect.rect.xMax - screenSpace.x);
			}
			// offsetMax is measured from the right anchor, so the inset is negated.
			trialInstructionRect.offsetMax = new Vector2(-maxx, trialInstructionRect.offsetMax.y);
		}

		public void PlayAvatarReaction(bool answerCorrect) {
			// The Animator is found on first use and cached. Integer Random.Range excludes its
			// upper bound, so the index runs from 0 to Length-1. ResetTrigger clears a
			// still-pending copy of the same trigger before it is set again.
			if (avatarAnimator == null) avatarAnimator = hostAvatar.GetComponentInChildrenRecursive<Animator>();
			String[] animsList = answerCorrect ? correctAnimationTriggers : wrongAnimationTriggers;
			String animTrigger = animsList[UnityEngine.Random.Range(0, animsList.Length)];
			avatarAnimator.ResetTrigger(animTrigger);
			avatarAnimator.SetTrigger(animTrigger);
		}

		/// <summary>
		/// Converts a RectTransform into a screen rectangle with its origin at the top left: the
		/// size is scaled by lossyScale, y is flipped against Screen.height, and the pivot is
		/// subtracted. Example: position (200,300), rect 100x50, unit scale, pivot (0.5,0.5) and
		/// screen height 800 give x 150 and y 800-300-25 = 475.
		/// </summary>
		public static Rect RectTransformToScreenSpace(RectTransform transform) {
			Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
			Rect rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
			rect.x -= (transform.pivot.x * size.x);
			rect.y -= ((1.0f - transform.pivot.y) * size.y);
			return rect;
		}

		public void ContinueClicked() {
			if (!LevelStarted) {
				LevelStarted = true;
				LevelStart();
				intro.SetActive(false);
			}
			else {

			}
		}

		/// <summary>
		/// The item currently held by drag or by click-to-pick; PictureLocationGameItem refuses to
		/// start a click-pick while this is set.
		/// </summary>
		PictureLocationGameItem movingItem = null;

		internal void ItemPicked(PictureLocationGameItem item) {
			this.movingItem = item;
		}

		internal void ItemDropped() {
			this.movingItem = null;
		}

		internal PictureLocationGameItem GetPickedItem() {
			return movingItem;
		}


		/// <summary>
		/// Pads the adaptation's backgrounds with random extra ones until they fill the w*h layout
		/// that GuessGridCount picks for their count. For example, 5 backgrounds in a 3x2 grid get
		/// one random extra. Each tile shows one randomly chosen picture from its model.
		/// </summary>
		private void LevelStart() {
			var backgrounds = new List<PictureLocationGameAdaptation.LocationBackground>(locationAdaptation.GetBackgrounds());

			var locationItems = locationAdaptation.GetLocationItems();

			int w, h;
			int backs = backgrounds.Count;
			contentFitter.GuessGridCount(backs, out w, out h);
			while (backgrounds.Count < w * h) {
				backgrounds.Add(locationAdaptation.getRandomBackground());
			}
			backgrounds.Shuffle();

			foreach (PictureLocationGameAdaptation.LocationBackground be in backgrounds) {
				GameObject back = GameObject.Instantiate(BackgroundElement);
				back.transform.GetChild(0).GetComponent<Image>().sprite = ResourceList.Instance.GetSprite(be.pictures[UnityEngine.Random.Range(0, be.pictures.Count)]);

				back.transform.SetParent(contentGrid);
				back.transform.localScale = new Vector3(1f, 1f, 1f);
				back.SetActive(true);


				var backBehaviour = new PictureLocationGameBackground();
				backBehaviour.model = be;
				backBehaviour.backgroundObject = back;

				this.backs.Add(backBehaviour);
			}

			locationItems.Shuffle();
			// Each item gets one random picture, shared with its shadow, and is placed into a
			// random empty tile without scoring.
			foreach (PictureLocationGameAdaptation.LocationItem locItem in locationItems) {
				GameObject newElement = GameObject.Instantiate(ItemElement);
				var itemBehaviour = newElement.GetComponent<PictureLocationGameItem>();
				var imageComponent = itemBehaviour.itemImage;

				var sprite = ResourceList.Instance.GetSprite(locItem.pictures[UnityEngine.Random.Range(0, locItem.pictures.Count)]);
				itemBehaviour.shadowImage.sprite = sprite;
				imageComponent.sprite = sprite;

				itemBehaviour.itemModel = locItem;

				// This call also shuffles backs in place, so the tile order changes as each item
				// is placed.
				var backBehaviour = FindSuitableRandomBackground(this.backs, locItem);
				LocateItem(backBehaviour, newElement, false);
			}

			// Layout and instruction positioning run only after every tile and item exists; the
			// first trial starts 0.2 s later.
			contentFitter.Fit(backs);
			PositionTrialInfo();
			PlayLevelInstructionsAndStartTrial(0.2f);
		}

		private IEnumerator Test() {
			yield return new WaitForSeconds(1f);
			PlayEndingAnimationRoutine();
		}

		/// <summary>
		/// Places itemObject on tile back. With checkCorrect false, the item is snapped to the tile
		/// centre. With true, this is a player drop: the item keeps its world position, the item's
		/// Update glides it to the centre, and the drop is scored. Placements are ignored while the
		/// trial state is Starting, Ending or Finished.
		/// </summary>
		public void LocateItem(PictureLocationGameBackground back, GameObject itemObject, bool checkCorrect) {
			if(trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Ending
				|| trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Finished
				|| trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Starting
			) {
				return;
			}

			// Any placement attempt cancels the hint arrow, even one that returns just below.
			tutorialArrow.SetActive(false);
			if (TutorialRoutine != null) {
				StopCoroutine(TutorialRoutine);
				TutorialRoutine = null;
			}

			if (checkCorrect && activeTrial==null) {
				return;
			}

			var item = itemObject.GetComponent<PictureLocationGameItem>();
			PictureLocationGameItem otherItem = null;

			var oldSlot = item.slot;

			// An immovable occupant cannot be displaced, so the dropped item goes back to its own
			// tile.
			if (back.itemInSlot != null) {
				otherItem = back.itemInSlot;
				if (!otherItem.movable) {
					RevertBackToOwnSlot(itemObject);
					return;
				}
			}

			// The item is stretched to fill its tile with zero offsets, so it scales with the
			// tile.
			item.transform.SetParent(back.backgroundObject.transform, true);

			if(!checkCorrect) {
				item.transform.localPosition = new Vector3(0, 0, 0);
			}

			item.transform.localScale = new Vector3(1, 1, 1);
			var draggerTransform = item.transform as RectTransform;
			draggerTransform.offsetMin = new Vector2(0, 0);
			draggerTransform.offsetMax = new Vector2(0, 0);
			draggerTransform.anchorMin = new Vector2(0, 0);
			draggerTransform.anchorMax = new Vector2(1, 1);
			draggerTransform.pivot = new Vector2(0.5f,0.5f);

			itemObject.SetActive(true);

			item.slot = back;
			item.itemModel.CurrentlyOnBackground = back.model;
			back.itemInSlot = item;

			// When the tile was occupied, the two items swap, and the displaced item moves to the
			// dragged item's old tile. Dropping an item on its own tile also lands here, with
			// otherItem being the item itself, which just snaps it back to the centre.
			if (otherItem != null) {
				otherItem.transform.SetParent(oldSlot.backgroundObject.transform);
				otherItem.transform.localPosition = new Vector3(0, 0, 0);
				otherItem.slot = oldSlot;
				otherItem.itemModel.CurrentlyOnBackground = oldSlot.model;
				oldSlot.itemInSlot = otherItem;
			}
			else if(oldSlot != null) {
				oldSlot.itemInSlot = null;
			}

			// A drop is correct when both the destination tile's name and the item's name appear
			// among the trial's target entries. placeHasPair records whether the tile the item
			// left is a target tile.
			if (checkCorrect) {
				bool place = false;
				bool pair = false;
				bool placeHasPair = false;
				foreach (var i in activeTrial.Items) {
					if (i.isTarget) {
						if (i.name == back.model.name) {
							place = true;
						}
						if (i.name == item.itemModel.name) {
							pair = true;
						}
						if (i.name == oldSlot.model.name) {
							placeHasPair = true;
						}
					}
				}

				//Try to swap here, check if swapping would make it correct
				if(placeHasPair && otherItem != null) {
					foreach (var i in activeTrial.Items) {
						if (i.isTarget) {
							if(i.name == otherItem.itemModel.name) {
								place = true;
								pair = true;
								//Swap!
								var temp = item;
								item = otherItem;
								otherItem = temp;
								otherItem.movable = true;
								itemObject = item.gameObject;
							}
						}
					}
				}

				// On a correct drop, happiness is set to 1 for 2 s, the result is recorded, the
				// trial ends and the item is locked as done. CorrectClick then freezes all items
				// for a second.
				if (place && pair) {
					expressions.Happiness = 1f;
					expressions.HoldExpressionFor = 2f;

					PlayAvatarReaction(true);

					back.model.usedUp = true;

					UpdateTrialResult(true);
					CorrectClicked(item.gameObject, /*XP*/ 1, true, new Vector3());
					trialBehaviour.EndTrial();

					item.movable = false;
					item.done = true;

					itemObject.GetComponentInChildren<Animator>().SetTrigger("correct");
					StartCoroutine(CorrectClick(item));
				}
				else {
					// A wrong drop counts as a mistake only when the item really changed tiles and
					// did not come from a target tile; otherwise items are just re-highlighted.
					if(oldSlot != item.slot) {
						if(placeHasPair) {
							HighlightActiveItems();
						}
						else {
							mistakesCount++;
							expressions.Happiness = -1f;
							expressions.HoldExpressionFor = 2f;

							PlayAvatarReaction(false);

							UpdateTrialResult(false);
							WrongClicked(item.gameObject, true, new Vector3());
							itemObject.GetComponentInChildren<Animator>().SetTrigger("wrong");

							StartCoroutine(afterWrong());
							itemBehaviour.itemEvents.InvokeTrialSelectedEvent(item.itemModel.name + "|" + item.slot.model.name, false);

							// Every movable item is greyed and locked; afterWrong restores the
							// unsolved ones after 2 s.
							var items = GameObject.FindObjectsOfType<PictureLocationGameItem>();
							foreach (var item2 in items) {
								if (item2.movable) {
									item2.itemImage.GetComponentInChildren<Image>().color = new Color(0.75f, 0.75f, 0.75f);
									item2.movable = false;
								}
							}
						}
					}
					else {
						HighlightActiveItems();
					}

					// ShowTutorial decides for itself whether the hint appears after this attempt.
					ShowTutorial();
				}
			}
		}

		/// <summary>
		/// Reparents the item with its world position kept, then jumps it straight to the slot's
		/// position; item.slot must already be set.
		/// </summary>
		public void RevertBackToOwnSlot(GameObject itemObject) {
			var item = itemObject.GetComponent<PictureLocationGameItem>();
			itemObject.transform.SetParent(item.slot.backgroundObject.transform, true);
			itemObject.transform.position = itemObject.transform.parent.position;
			HighlightActiveItems();
		}

		/// <summary>
		/// Reports the pairing as item name and tile name joined by a bar, then locks every item
		/// for one second. Afterwards it hides the solved item's shadow and unlocks every item not
		/// marked done. The item list is taken once, before the wait.
		/// </summary>
		IEnumerator CorrectClick(PictureLocationGameItem item) {
			itemBehaviour.itemEvents.InvokeTrialSelectedEvent(item.itemModel.name + "|" + item.slot.model.name, true);
			var items = GameObject.FindObjectsOfType<PictureLocationGameItem>();
			foreach (var a in items) {
				a.movable = false;
			}

			//This is terrible way to wait for the animation, but works for now
			yield return new WaitForSeconds(1f);

			item.shadowImage.gameObject.SetActive(false);

			foreach (var a in items) {
				if (!a.done) a.movable = true;
			}
			HighlightActiveItems();
		}

		/// <summary>
		/// After the 2 s pause, restores full colour and movability to every item not marked done.
		/// </summary>
		IEnumerator afterWrong() {
			yield return new WaitForSeconds(2f);
			var items = GameObject.FindObjectsOfType<PictureLocationGameItem>();
			foreach (var item2 in items) {
				if (!item2.done) {
					item2.itemImage.GetComponentInChildren<Image>().color = new Color(1f, 1f, 1f);
					item2.movable = true;
				}
			}
			HighlightActiveItems();
		}

		IEnumerator enableMoving(PictureLocationGameItem item) {
			yield return new WaitForSeconds(2f);
			item.movable = true;
			item.itemImage.GetComponentInChildren<Image>().color = new Color(1f, 1f, 1f);
		}

		/// <summary>
		/// Unless the level was skipped, the host dances, looks at the camera and moves onto the
		/// reshaped blue circle for 4 s before the base ending runs.
		/// </summary>
		protected override IEnumerator PlayEndingAnimationRoutine() {
			if (!levelWasSkipped) {
				if (avatarAnimator == null) avatarAnimator = hostAvatar.GetComponentInChildrenRecursive<Animator>();
				avatarAnimator.SetTrigger("Dance");

				eyes.lookAt = Camera.main.transform;

				SpeechBubble.SetActive(false);

				StartCoroutine(MoveBlueCircle());

				PlayVictorySequence(true, null, "Dance", true);

				yield return new WaitForSeconds(4f);
			}

			yield return base.PlayEndingAnimationRoutine();
		}

		/// <summary>
		/// Over 1.5 s, moves the circle to the canvas's horizontal middle, 85% of the height down,
		/// and reshapes it to twice its width and 0.6 of its height. At the same time the host is
		/// tweened to x 0 and a height of 45% of the new circle height. Example: a 200x100 circle
		/// becomes 400x60, and the host moves to y 27.
		/// </summary>
		private IEnumerator MoveBlueCircle() {
			blueCircle.transform.SetParent(levelCanvas.transform);
			RectTransform circleTransform = blueCircle.transform as RectTransform;
			RectTransform canvasRect = (RectTransform)levelCanvas.transform;

			Vector3 targetPos = new Vector3(
				canvasRect.rect.width * 0.5f,
				-canvasRect.rect.height * 0.85f,
				0);


			GoKitLite.instance.rectTransformPositionTo(circleTransform, 1.5f, targetPos, false)
					.setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

			Vector2 targetCircleSize = new Vector2(circleTransform.sizeDelta.x * 2f, circleTransform.sizeDelta.y * 0.6f);
			Vector2 targetCircleSizeVelocity = new Vector2(0, 0);

			RectTransform hostTransform = hostAvatar.transform as RectTransform;
			Vector3 hostTarget = new Vector3(0, targetCircleSize.y * 0.45f, hostTransform.anchoredPosition3D.z);
			GoKitLite.instance.rectTransformPositionTo(hostTransform, 1.5f, hostTarget, false)
					.setEaseFunction(GoKitLiteEasing.Quadratic.EaseInOut);

			float time = 1.5f;
			while (time > 0f) {
				time -= Time.deltaTime;
				// The remaining time serves as the smoothing time, so it shrinks toward zero and
				// the size settles on the target as the loop ends.
				var newSize = Vector2.SmoothDamp(circleTransform.sizeDelta, targetCircleSize, ref targetCircleSizeVelocity, time, 1000f, Time.deltaTime);
				circleTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize.x);
				circleTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize.y);
				yield return null;
			}
		}

		/// <summary>
		/// Shuffles the shared list in place and returns the first tile with no item, or null when
		/// every tile is occupied. The item argument is not consulted.
		/// </summary>
		private PictureLocationGameBackground FindSuitableRandomBackground(List<PictureLocationGameBackground> backgrounds, PictureLocationGameAdaptation.LocationItem item) {
			backgrounds.Shuffle();

			for(int i=0; i<backgrounds.Count; i++) {
				if (backgrounds[i].itemInSlot == null) {
					return backgrounds[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Runs at each trial start: shows the trial's instruction, resets the mistake count and
		/// offers the hint.
		/// </summary>
		protected internal override List<TrialItem> GenerateTrial() {
			trialInstruction.text = activeTrial.TextInstruction;
			trialInstructionBack.SetActive(true);

			mistakesCount = 0;
			var items = activeTrial.Items;

			HighlightActiveItems();
			ShowTutorial();

			return items;
		}

		/// <summary>
		/// With fewer than 4 mistakes, the hint appears only for a player who has passed this level
		/// at most twice and has not yet solved a trial in it; at 4 or more it always appears. For
		/// each target entry, the item and tile with the same name are looked up, and the last
		/// match wins.
		/// </summary>
		private void ShowTutorial() {
			if (TutorialRoutine != null) {
				StopCoroutine(TutorialRoutine);
				TutorialRoutine = null;
			}

			if (mistakesCount < 4) {
				var timesPassed = PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed(currentLevel);
				if (timesPassed > 2) {
					return;
				}

				if (correctTrialsInLevel > 0) {
					return;
				}
			}

			var items = GameObject.FindObjectsOfType<PictureLocationGameItem>();
			PictureLocationGameItem targetItem = null;
			PictureLocationGameBackground targetBack = null;
			foreach (var item in activeTrial.Items) {
				if (item.isTarget) {
					foreach (var i in items) {
						if (i.itemModel.name == item.name) {
							targetItem = i;
						}
					}

					foreach (var b in backs) {
						if (b.model.name == item.name) {
							targetBack = b;
						}
					}
				}
			}

			Debug.Log(targetItem.itemModel.name);
			Debug.Log(targetBack.model.name);

			TutorialRoutine = StartCoroutine(MoveArrow(targetItem, targetBack));
		}

		/// <summary>
		/// Loops until stopped: it pauses 0.6 s at the item, travels along a cubic Bezier to the
		/// tile over 2 s, then pauses 1 s. Each handle sits at 90% of its endpoint, pulled 10%
		/// toward the world origin, which bends the path slightly. The endpoints are read once, so
		/// later moves are not followed.
		/// </summary>
		private IEnumerator MoveArrow(PictureLocationGameItem targetItem, PictureLocationGameBackground targetBack) {
			Vector3 from = targetItem.transform.position;
			Vector3 to = targetBack.backgroundObject.transform.position;
			Vector3 middle = new Vector3(0, 0, 0);
			Vector3 fromHandle = from * 0.9f + middle * 0.1f;
			Vector3 toHandle = to * 0.9f + middle * 0.1f;

			tutorialArrow.transform.position = from;
			tutorialArrow.SetActive(true);

			float maxTime = 2f;

			while (true) {
				tutorialArrow.transform.position = from;
				yield return new WaitForSeconds(0.6f);

				float t = 0f;
				while (t < maxTime) {
					float percent = t / maxTime;

					tutorialArrow.transform.position = MapPath.GetBezierPoint(from, fromHandle, toHandle, to, percent);

					yield return null;
					// The travel uses unscaled time, while the pauses use WaitForSeconds, which
					// follows the time scale.
					t += Time.unscaledDeltaTime;
				}
				yield return new WaitForSeconds(1f);
			}
		}

		/// <summary>
		/// The instruction text is hidden while the game is paused.
		/// </summary>
		protected override void OnPauseInternal(bool value, PauseCause cause) {
			trialInstruction.gameObject.SetActive(!value);
		}

		/// <summary>
		/// Each item Animator's selectable flag mirrors movable, so only items the player may pick
		/// show as selectable.
		/// </summary>
		public void HighlightActiveItems() {
			var items = GameObject.FindObjectsOfType<PictureLocationGameItem>();

			foreach (var item in items) {
				if (item.movable) {
					item.GetComponent<Animator>().SetBool("selectable", true);
				}
				else {
					item.GetComponent<Animator>().SetBool("selectable", false);
				}
			}
		}

		/// <summary>
		/// Every drop clears this first; LocateItem and the unlock coroutines turn it back on where
		/// they call HighlightActiveItems.
		/// </summary>
		public void StopHighlightingItems() {
			var items = GameObject.FindObjectsOfType<PictureLocationGameItem>();

			foreach (var item in items) {
				item.GetComponent<Animator>().SetBool("selectable", false);
			}
		}

		internal void HighlightAll() {
		}
	}
}
