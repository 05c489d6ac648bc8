/*
 * Makes one item movable by a pointer drag or by click-to-pick, where the next mouse release drops
 * it. OnPointerDown records which pointer grabbed the item and where on it. While held, the item
 * sits on a dragging layer and follows the pointer. On release, DropDown picks the tile whose
 * centre is nearest and passes the decision to PictureLocationGame.LocateItem. When not held,
 * Update eases the item's local position to zero, which is the centre of its tile, and a pause
 * sends the item back to its slot.
 */
using QuateVia.adaptation;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace QuateVia.ingame {
	public class PictureLocationGameItem : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
		private Canvas canvas;

		private GameObject draggingLayer;

		public PictureLocationGame gameModule;
		public PictureLocationGame.PictureLocationGameBackground slot;

		public adaptation.PictureLocationGameAdaptation.LocationItem itemModel;

		/// <summary>
		/// Pointer position within the item, subtracted while dragging so the grabbed spot stays
		/// under the pointer; it is zero for click-picking.
		/// </summary>
		private Vector2 dragOffset;
		public bool movable;

		public Image itemImage;
		public Image shadowImage;
		public Image selectedItemHighlight;

		internal bool done = false;

		public void Start() {
			movable = true;
			canvas = GetComponentInParent<Canvas>();
			draggingLayer = GameObject.Find("DraggingLayer");
		}

        /// <summary>
        /// SmoothDamp state for the glide back to the tile centre.
        /// </summary>
        private Vector3 velocity = new Vector3(0, 0, 0);

        private bool dragging = false;
		private int dragPointerID;

		private bool draggingByClicking = false;

        /// <summary>
        /// These frame numbers stop one mouse release from both dropping and re-picking the item,
        /// or both picking and dropping it.
        /// </summary>
        private int droppedOnFrame;
		private int pickedOnFrame;

		void IDragHandler.OnDrag(PointerEventData eventData) {
			if (dragging) {
				draggingByClicking = false;
				if(eventData.pointerId == dragPointerID && eventData.dragging && movable) {
					MoveToCursorPosition();
				}
			}
		}

		/// <summary>
		/// Reparenting to the dragging layer keeps the world position, so the item does not jump
		/// before being placed under the pointer.
		/// </summary>
		private void MoveToCursorPosition() {
            gameModule.eyes.lookAtPosition = transform.position;

			gameObject.transform.SetParent(draggingLayer.transform, true);

			Vector2 localPointerPosition;
            (canvas.transform as RectTransform).MouseToPointInRectangle(canvas.worldCamera, out localPointerPosition);

			transform.position = canvas.transform.TransformPoint(localPointerPosition-dragOffset);
		}

		void IEndDragHandler.OnEndDrag(PointerEventData eventData) {
			if (dragging && eventData.pointerId == dragPointerID) {
				DropDown();
			}
		}

		/// <summary>
		/// Chooses the tile with the smallest squared distance between centres; comparing squares
		/// gives the same winner without square roots. The bestBack == null test lets the first
		/// tile win whatever best holds.
		/// </summary>
		private void DropDown() {
			MoveToCursorPosition();
			droppedOnFrame = Time.frameCount;
			dragging = false;

			gameModule.StopHighlightingItems();

			Vector2 itemWorldMiddle = GetWorldMiddle(transform as RectTransform);

			float best = 0f;
			PictureLocationGame.PictureLocationGameBackground bestBack = null;

			foreach (var back in gameModule.backs) {
				Vector2 backWorldMiddle = GetWorldMiddle(back.backgroundObject.transform as RectTransform);
				float dist = (itemWorldMiddle-backWorldMiddle).sqrMagnitude;
				if(bestBack == null || dist < best) {
					best = dist;
					bestBack = back;
				}
			}

			gameModule.LocateItem(bestBack, gameObject, true);
			gameModule.ItemDropped();
		}

		private Vector2 GetWorldMiddle(RectTransform trans) {
			var itemWorldCorners = new Vector3[4];
			trans.GetWorldCorners(itemWorldCorners);

			// Averages the four corners to get the centre point.
			float centerX = 0;
			float centerY = 0;
			for (int c = 0; c < 4; c++) {
				centerX += itemWorldCorners[c].x / 4;
				centerY += itemWorldCorners[c].y / 4;
			}

			return new Vector2(centerX, centerY);
		}

		void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) {
			if(eventData.pointerId == dragPointerID && movable) {
				dragging = true;
				gameModule.ItemPicked(this);
			}
		}

		public void OnPointerDown(PointerEventData eventData) {
			if(!dragging && movable) {
				dragPointerID = eventData.pointerId;
				(transform as RectTransform).MouseToPointInRectangle(canvas.worldCamera, out dragOffset);
			}
		}

		public void OnPointerUp(PointerEventData eventData) {
			if (eventData.pointerId == dragPointerID && !eventData.dragging) {
				gameModule.HighlightActiveItems();
			}
		}

		/// <summary>
		/// Click-to-pick starts only when no item is held, and never on the frame of a drop, so the
		/// click that released an item cannot pick it again.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) {
			if(eventData.pointerId == dragPointerID && !eventData.dragging && movable
				&& gameModule.GetPickedItem() == null && !draggingByClicking
				&& Time.frameCount > droppedOnFrame)
			{
				pickedOnFrame = Time.frameCount;

				draggingByClicking = true;
				dragOffset = new Vector2(0,0);
				gameModule.ItemPicked(this);
			}
		}

		public void Update() {
			if (Game.Paused) {
				dragging = false;
				draggingByClicking = false;
				// Every paused frame cancels any hold and returns the item to its slot.
				gameModule.RevertBackToOwnSlot(gameObject);
				gameModule.ItemDropped();
				return;
			}

			if (!dragging) {
                // A smoothing time of two frames makes the glide settle within a few frames.
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, new Vector3(0, 0, 0), ref velocity, Time.deltaTime * 2);
			}

            // A click-picked item is dropped on the next mouse release after the pick frame, so
            // the release that produced the click itself is skipped.
            if (Time.frameCount > pickedOnFrame && draggingByClicking) {
				if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)) {
					draggingByClicking = false;
					DropDown();
				}
			}

			// On desktop the item follows the cursor. On mobile there is no hover, so the item
			// stays put and shows a highlight until the next release drops it.
			if (!Application.isMobilePlatform) {
				if(draggingByClicking) {
					MoveToCursorPosition();
				}
			}
			else {
				selectedItemHighlight.gameObject.SetActive(draggingByClicking);
			}

		}
	}
}
