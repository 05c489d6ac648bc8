/*
 * Moves a set of transforms between a start and an end position according to a shared progression
 * value from 0 to 1. ProgressionTo clamps the value and works out a target for each item. Each
 * item's ScrollingItem.Tween then uses GoKitLite to ease its transform toward that target.
 */
using Prime31.GoKitLite;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParallaxScroller : MonoBehaviour {
	public List<ParallaxScroller.ScrollingItem> items;
	[Range(0, 1)] public float progression;
	private bool startPositionSet;
	public float smooth = 1f;

	[System.Serializable]
	public class ScrollingItem {
		public Transform item;
		public Vector3 startPosition;
		public Vector3 endPosition;
		public bool moveX;
		public bool moveY;
		public bool moveZ;
		/// <summary>
		/// Holds the id of the running tween so the next Tween call can stop it first, which keeps
		/// one tween per item.
		/// </summary>
		public int lastTweenId = -1;

		public ScrollingItem(Transform item, Vector3 startPosition, Vector3 endPosition, bool moveX = true,
			bool moveY = true, bool moveZ = true) {
			this.item = item;
			this.startPosition = startPosition;
			this.endPosition = endPosition;
			this.moveX = moveX;
			this.moveY = moveY;
			this.moveZ = moveZ;
		}

		public void Tween(float t, Vector3 target, Func<float, float, float> easefunction) {
			GoKitLite.instance.stopTween(this.lastTweenId, false);
			this.lastTweenId = GoKitLite.instance.positionTo(item, t, target, false)
				.setEaseFunction(easefunction)
				.getId();
		}
	}

	public void AddItem(Transform item, Vector3 startPosition, Vector3 endPosition) {
		var newItem = new ParallaxScroller.ScrollingItem(item, startPosition, endPosition,
			true, true, true);
		this.items.Add(newItem);
		// Places the new item at the current progression, for example start x 0, end x 10,
		// progression 0.3 gives x 3.
		item.position = startPosition + (endPosition - startPosition) * this.progression;
	}

	public void ProgressionTo(float progression, float time, Func<float, float, float> easeFunction) {
		// Values above 1 or below 0 would push items past their end or start positions.
		progression = Mathf.Clamp(progression, 0, 1);
		for (int i = 0; i < this.items.Count; i++) {
			var scrolling = items[i];
			// When moveX, moveY or moveZ is off, that axis stays where it is.
			var current = scrolling.item.position;
			var x = (scrolling.moveX) ? scrolling.startPosition.x + (scrolling.endPosition.x - scrolling.startPosition.x) * progression : current.x;
			var y = (scrolling.moveY) ? scrolling.startPosition.y + (scrolling.endPosition.y - scrolling.startPosition.y) * progression : current.y;
			var z = (scrolling.moveZ) ? scrolling.startPosition.z + (scrolling.endPosition.z - scrolling.startPosition.z) * progression : current.z;
			scrolling.Tween(time, new Vector3(x, y, z), easeFunction);
		}
		// The clamped value is stored, so AddItem places later items to match it.
		this.progression = progression;
	}

	void LateUpdate() {
		// On the first LateUpdate only, every item snaps to its startPosition whatever the
		// progression is, and after that this does nothing.
		if (!startPositionSet) {
			for (int i = 0; i < this.items.Count; i++) {
				items[i].item.position = items[i].startPosition;
			}
			this.startPositionSet = true;
		}
	}
}
