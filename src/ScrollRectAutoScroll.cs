/*
 * Keeps a horizontal ScrollRect centred on one element of equally spaced content, so index i sits
 * at normalized position i/(n-1) for n active children. Drag events decide what happens on
 * release: a nudge to the neighbouring element, a short timed scroll to the centred element, or
 * free coasting that CheckAutoSnap later turns into a snap once the estimated coasting distance
 * can't reach the next element. Update drives the one AutoScroll record, either by setting the
 * position along a curve over a fixed time or by steering the ScrollRect velocity toward the
 * target. Wheel and click input start timed scrolls, and selectedIndex is updated when a scroll
 * ends.
 */
using QuateVia;
using QuateVia.ValtaNix.math;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectAutoScroll : UIBehaviour,
	IBeginDragHandler, IEndDragHandler, IScrollHandler, IPointerClickHandler {

	[SerializeField] private ScrollRect scrollRect;

	private RectTransform content;
	private int selectedIndex;
	private float smoothedDragSpeed;

	private int visibleContentCount;
	private List<RectTransform> visibleContentRects = new List<RectTransform>();

	private float contentElementWidth;
	private RectOffset padding;
	private bool dragging;
	private float scrollableWidth;

	private Camera cam;
	private int dragStartIndex;
	private AutoScroll autoScroll = new AutoScroll();

	private bool mustSnap;
	private enum ScrollType { linear, nonlinear, velocity };
	private int lastCenter;

	public bool Stopped {
		get {
			// Velocity-type scrolls count as stopped while running, so only timed scrolls, drags,
			// pending snaps and a normalized speed of 100 or more block this.
			return !dragging && !mustSnap && (autoScroll.totalTime <= 0 || autoScroll.scrollType == ScrollType.velocity) &&
				Mathf.Abs(GetScrollSpeedNormalized()) < 100;
		}
	}

	/// <summary>
	/// Scales the velocity to a 768-pixel-tall screen so thresholds act the same at any resolution:
	/// on a 1536-pixel screen a velocity of 400 becomes 200.
	/// </summary>
	public float GetScrollSpeedNormalized() {
		return scrollRect.velocity.x * (768f / Screen.height);
	}

	protected override void Awake() {

		base.Awake();

		content = scrollRect.content;

		// The content must carry this listener; layout changes then rebuild the element list
		// through ContentDimensionsChanged.
		var listener = content.GetComponent<RectTransformDimensionChangeListener>();
		listener.DimensionsChangeEvent += ContentDimensionsChanged;

		// Camera used by OnPointerClick to map screen points into content space.
		cam = GetComponentInParent<Canvas>().worldCamera;
	}

	private void ContentDimensionsChanged() {

		if (Game.Exited) {
			return;
		}

		visibleContentRects.Clear();
		contentElementWidth = 0;

		var layoutGroup = content.GetComponent<LayoutGroup>();

		if (layoutGroup != null) {
			padding = layoutGroup.padding;
		} else {
			padding = new RectOffset();
		}

		// Only active children count as elements, and all are taken to have the width of the first
		// one.
		for (int i = 0; i < content.childCount; i++) {

			var rt = (RectTransform)content.GetChild(i);

			if (rt.gameObject.activeSelf) {

				// get element width from the first element
				if (contentElementWidth == 0) {
					contentElementWidth = rt.rect.width;
				}

				visibleContentRects.Add(rt);
			}
		}

		visibleContentCount = visibleContentRects.Count;
		// Span between the centres of the first and last element: content 1000 wide, padding 50 on
		// each side and elements 200 wide give 700.
		scrollableWidth = content.rect.width - padding.left - padding.right - contentElementWidth;

		// reset position if out of bounds
		if (selectedIndex > visibleContentCount) {
			selectedIndex = 0;
			scrollRect.horizontalNormalizedPosition = 0;
		}
	}

	private void Update() {

		if (dragging) {

			// The lerp factor reaches 1 once a frame takes 0.02 s, so at 50 fps or slower the raw
			// velocity is used unsmoothed.
			smoothedDragSpeed = Mathf.Lerp(smoothedDragSpeed, scrollRect.velocity.x, Time.unscaledDeltaTime * 50);

		} else {

			// While the content is past an end and heading further out, timed scrolls and snapping
			// are paused for that frame.
			if (OnEdge()) {
				return;
			}

			if (autoScroll.totalTime > 0) {
				UpdateAutoScroll();
			} else if (mustSnap) {
				CheckAutoSnap();
			}
		}
	}

	private bool OnEdge() {

		bool onEdge = false;
		float velX = scrollRect.velocity.x;
		float normalizedX = scrollRect.horizontalNormalizedPosition;

		// A positive x velocity lowers the normalized position, so each test pairs an end with
		// motion beyond it.
		if (normalizedX <= 0 && velX > 0) {
			onEdge = true;
		} else if (normalizedX >= 1 && velX < 0) {
			onEdge = true;
		}

		if (onEdge) {

			mustSnap = false;
			// The pending snap is dropped, so the centred element becomes the selection here.
			selectedIndex = GetCenterIndex();

			return true;

		} else {
			return false;
		}
	}

	private void UpdateAutoScroll() {
		if (autoScroll.scrollType == ScrollType.velocity) {
			var remaining = autoScroll.target - scrollRect.horizontalNormalizedPosition;
			var distance = Mathf.Abs(autoScroll.target - autoScroll.start);
			// Velocity falls in proportion to the fraction still to go: start 0.2, target 0.5 and
			// position 0.44 leave 0.2 of the way, so velocity is 0.2 of the start speed.
			var remainingRel = Mathf.Abs(remaining / distance);
			var scrolled = 1.0f - remainingRel;

			if (scrolled > 0.999f) {
				EndAutoScroll();
				scrollRect.velocity = new Vector2(0, 0);
			} else {
				// A negative remainder means the position must fall, which needs a positive
				// velocity.
				if (remaining < 0) {
					scrollRect.velocity = new Vector2(autoScroll.startVelocity * remainingRel, 0);
				} else {
					scrollRect.velocity = new Vector2(-autoScroll.startVelocity * remainingRel, 0);
				}
			}

		} else {

			// Timed scrolls run on scaled time, unlike the drag smoothing above.
			autoScroll.elapsedTime += Time.deltaTime;

			if (autoScroll.elapsedTime >= autoScroll.totalTime) {
				EndAutoScroll();
			} else {

				if (autoScroll.scrollType == ScrollType.linear) {
					scrollRect.horizontalNormalizedPosition =
						Mathfx.Sinerp(autoScroll.start, autoScroll.target, autoScroll.elapsedTime / autoScroll.totalTime);
				}

				if (autoScroll.scrollType == ScrollType.nonlinear) {
					scrollRect.horizontalNormalizedPosition =
						Mathf.SmoothStep(autoScroll.start, autoScroll.target, autoScroll.elapsedTime / autoScroll.totalTime);
				}
			}
		}
	}

	private void EndAutoScroll() {

		// Lands exactly on the target and clears totalTime, so Update stops calling
		// UpdateAutoScroll.
		scrollRect.horizontalNormalizedPosition = autoScroll.target;
		selectedIndex = GetClosestVisibleIndex(autoScroll.target);

		autoScroll.Reset();

		if (scrollRect.movementType == ScrollRect.MovementType.Elastic) {
			scrollRect.velocity = Vector2.zero;
		}
	}

	/// <summary>
	/// Runs only while the content coasts after a fast release, and acts once per change of the
	/// centred element; OnEndDrag sets lastCenter to -1 so the first frame always checks.
	/// </summary>
	private void CheckAutoSnap() {
		float normalizedX = scrollRect.horizontalNormalizedPosition;
		var velX = scrollRect.velocity.x;

		var currentNear = GetCenterIndex();

		if (currentNear != lastCenter) {

			lastCenter = currentNear;

			int compare;

			// Picks the neighbour in the direction of travel: a negative velocity raises the
			// position, so the next index.
			if (velX < 0) {
				compare = currentNear + 1;
			} else {
				compare = currentNear - 1;
			}

			var normCurrent = GetNormalizedPos(currentNear);
			var offsetCurrent = normCurrent - normalizedX;

			var normCompare = GetNormalizedPos(compare);
			var offsetCompare = normCompare - normalizedX;

			// Pixel distance still needed to reach that neighbour.
			var scrollDistance = Mathf.Abs(offsetCompare * scrollableWidth);

			// estimated debt threshold for reaching a target
			var dt = 0.2f;
			var debtThreshold = (1 - dt) * CalculateElapsedDistance(Mathf.Abs(velX), scrollRect.decelerationRate);

			// When 80% of the estimated coasting distance falls short of the neighbour, coasting
			// stops and the current element becomes the target.
			if (debtThreshold < scrollDistance) {

				mustSnap = false;
				var targetN = GetNormalizedPos(currentNear);

				if (Mathf.Abs(GetScrollSpeedNormalized()) < 200 ||
					Mathf.Abs(offsetCurrent) < 0.07f * (1f / (visibleContentCount - 1f)) ||
					float.IsNaN(velX)) {

					autoScroll.StartScroll(normalizedX, normCurrent, 0.25f, ScrollType.nonlinear);

				} else {

					autoScroll.StartScroll(normalizedX, targetN, 0.5f, ScrollType.velocity, velX);
				}
			}
		}
	}

	private float GetNormalizedPos(int index) {
		// With five elements, index 2 maps to 0.5.
		return (float)index / (visibleContentCount - 1);
	}

	private int GetClosestVisibleIndex(float normalizedPosition) {
		// Rounds to the nearest element: 0.6 with five elements gives 2.4, so index 2.
		return Mathf.RoundToInt(normalizedPosition * (visibleContentCount - 1));
	}

	public int GetCenterIndex() {
		return Mathf.RoundToInt((scrollRect.horizontalNormalizedPosition) * (visibleContentCount - 1));
	}

	// calculate distance scrolled with given start velocity
	private float CalculateElapsedDistance(float startVelocity, float decelerationRate) {

		const float dt = 0.1f;

		if (Mathf.Approximately(startVelocity, 0) || float.IsNaN(startVelocity)) {
			return 0;
		}

		float totalDistance = 0;
		float d = 0;
		float t = 0;

		while (true) {
			d = dt * startVelocity * Mathf.Pow(decelerationRate, t + dt * 0.5f);
			totalDistance += d;
			t += dt;

			if (d < 5) {
				break;
			}
		}

		return totalDistance;
	}

	/// <summary>
	/// Jumps with no animation; the index is not clamped here.
	/// </summary>
	public void SkipToTarget(int index) {
		selectedIndex = index;
		scrollRect.horizontalNormalizedPosition = GetNormalizedPos(index);
	}

	/// <summary>
	/// selectedIndex is left as is; EndAutoScroll sets it when the 0.4 s SmoothStep scroll ends.
	/// </summary>
	public void ScrollToTarget(int index) {
		var normalizedTarget = GetNormalizedPos(index);
		autoScroll.StartScroll(scrollRect.horizontalNormalizedPosition, normalizedTarget, 0.4f);
	}

	public void OnBeginDrag(PointerEventData eventData) {

		dragStartIndex = GetCenterIndex();
		// -1 marks no selection during a drag, so a later click or wheel step never matches it.
		selectedIndex = -1;

		autoScroll.Reset();
		dragging = true;
	}

	public void OnEndDrag(PointerEventData eventData) {

		var centerIndex = GetCenterIndex();
		var startedNextOrPrevious = false;

		// A release that still has the starting element centred, away from both ends and moving
		// past that element's position, goes to the neighbour even without crossing halfway.
		if (centerIndex == dragStartIndex &&
			scrollRect.horizontalNormalizedPosition > 0 && scrollRect.horizontalNormalizedPosition < 1) {

			if (scrollRect.velocity.x < 0 && scrollRect.horizontalNormalizedPosition > GetNormalizedPos(centerIndex)) {
				ScrollToTarget(centerIndex + 1);
				startedNextOrPrevious = true;
			}

			if (scrollRect.velocity.x > 0 && scrollRect.horizontalNormalizedPosition < GetNormalizedPos(centerIndex)) {
				ScrollToTarget(centerIndex - 1);
				startedNextOrPrevious = true;
			}
		}

		// Slow releases snap straight to the centred item; faster ones coast and snap later in
		// CheckAutoSnap.
		if (!startedNextOrPrevious && Mathf.Abs(smoothedDragSpeed * ((768f / Screen.height))) < 500) {
			ScrollToTarget(centerIndex);
			startedNextOrPrevious = true;
		}

		if (!startedNextOrPrevious) {
			// Left to coast; CheckAutoSnap picks the target once the centred element changes.
			mustSnap = true;
			lastCenter = -1;
		}

		dragging = false;
	}

	public void OnScroll(PointerEventData eventData) {

		// The wheel delta is truncated, so deltas under 1 in size do nothing; a positive y moves
		// to a higher index, clamped to the element range.
		var scrollTarget = Mathf.Clamp(selectedIndex + (int)eventData.scrollDelta.y, 0, visibleContentCount - 1);

		if (scrollTarget != selectedIndex) {
			selectedIndex = scrollTarget;
			ScrollToTarget(selectedIndex);
		}
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (!dragging) {
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(content, eventData.pressPosition, cam, out localPoint);

			// Undoes the ContentDimensionsChanged layout: with left padding 50, elements 200 wide
			// and a scrollable width of 700, local x 500 gives 0.5, which is index 2 of five.
			var normalized = Mathf.Clamp((localPoint.x - padding.left - (contentElementWidth * 0.5f)) / scrollableWidth, 0f, 1f);

			var clickTarget = GetClosestVisibleIndex(normalized);
			// A click on the element already selected starts no scroll.
			if (selectedIndex == clickTarget) {
				return;
			}
			var normalizedTarget = GetNormalizedPos(GetClosestVisibleIndex(normalized));

			autoScroll.StartScroll(scrollRect.horizontalNormalizedPosition, normalizedTarget, 0.4f);
		}
	}

	/// <summary>
	/// One scroll at a time: totalTime above 0 marks it as running, and StartScroll replaces
	/// whatever was running.
	/// </summary>
	private class AutoScroll {

		public float start, target, totalTime, elapsedTime;
		public ScrollType scrollType;
		public float startVelocity;

		/// <summary>
		/// scrollType and startVelocity are left as they were; only a zero totalTime ends the
		/// scroll.
		/// </summary>
		public void Reset() {

			start = 0;
			target = 0;
			totalTime = 0;
			elapsedTime = 0;
		}

		public void StartScroll(float startPos, float targetPos, float scrollTime,
			ScrollType scrollType = ScrollType.nonlinear, float velocity = 0) {

			// Only the speed is kept; UpdateAutoScroll takes the direction from the sign of the
			// remaining distance.
			startVelocity = Mathf.Abs(velocity);
			start = startPos;
			target = targetPos;
			totalTime = scrollTime;
			elapsedTime = 0;
			this.scrollType = scrollType;
		}
	}
}
