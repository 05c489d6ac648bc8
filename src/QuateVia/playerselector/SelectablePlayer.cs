/*
 * One entry in the player-selection list. It holds a player's data and UI parts, forwards clicks
 * to PlayerSelector, and lets the selector hide its avatar and name or freeze its animation.
 */
using QuateVia.player;
using QuateVia.avatar;
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace QuateVia.playerselector {
	public class SelectablePlayer : MonoBehaviour {
		
		public PlayerSelector playerSelector { get; set; }

		
		public Player PlayerData {
			get;
			set;
		}

		public RectTransform rectTrans;
		public RectTransform avatarHolder;
		public TextMeshProUGUI playerName;
		public PlayerAvatar playerAvatar;

		[NonSerialized] bool visible = true;

		Animator animator;

		[NonSerialized] bool animEnabled = true;

		public AvatarExpressions avatarExpressions { get; set; }

		private void Awake() {
			rectTrans = (RectTransform)transform;
			animator = GetComponentInChildren<Animator>();
		}

		public void OnClick() {
			if(playerSelector == null)
				playerSelector = FindObjectOfType<PlayerSelector>();
			playerSelector.PlayerClicked(this);
		}

		internal void setVisible(bool visible) {
			// Acts only on a change, so repeated calls with the same value do nothing.
			if(this.visible != visible) {
				this.visible = visible;
				avatarHolder.gameObject.SetActive(visible);
				playerName.gameObject.SetActive(visible);
			}
		}

		internal void EnableAnimation(bool p) {
			if(animEnabled != p) {
				if(animator == null)
					animator = GetComponentInChildren<Animator>();
				// If no Animator exists, animEnabled is left unchanged so a later call tries
				// again.
				if(animator != null) {
					animEnabled = p;
					if(!p) {
						// Before freezing, the avatar holder is briefly activated and the animator
						// is forced to advance 0.01 s even if culled, so the frozen pose is
						// current. The culling mode and visibility are then restored.
						avatarHolder.gameObject.SetActive(true);
						if(gameObject.activeInHierarchy) {
							var orig = animator.cullingMode;
							animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
							animator.Update(0.01f);
							animator.cullingMode = orig;
						}
						avatarHolder.gameObject.SetActive(visible);
					}
					if(p)
						animator.speed = 1.00f;
					else
						animator.speed = 0.1f;
					animator.enabled = p;
				}
			}
		}
	}
}
