/*
 * Drives a button for undoing an avatar scaling effect. SelectScalerSprite picks the button icon
 * from the scaled part and its scale. CancelAvatarScaler destroys the scene's TimedAvatarScaler
 * component and removes its saved progress setting.
 */
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar {
	public class RevertAvatarScale : MonoBehaviour {
		public Sprite giantHeadSprite;
		public Sprite tinyHeadSprite;
		public Sprite giantAvatarSprite;
		public Image buttonIcon;

		public void SelectScalerSprite(AvatarBodyPart part, Vector3 scale) {
			if (part == AvatarBodyPart.Avatar) {
				buttonIcon.sprite = giantAvatarSprite;
			} else if (part == AvatarBodyPart.Head) {
				// Only x is tested: below 1 counts as shrunk, and 1 or more shows the giant head.
				// Other parts leave the icon as it is.
				if (scale.x < 1) {
					buttonIcon.sprite = tinyHeadSprite;
				} else {
					buttonIcon.sprite = giantHeadSprite;
				}
			}
		}

		public void CancelAvatarScaler() {
            TimedAvatarScaler avatarScaler = FindObjectOfType<TimedAvatarScaler>();
            // With no scaler in the scene, the saved setting is kept too.
            if (avatarScaler != null) {
				Destroy(avatarScaler); // Remove logic from current scene.
				// Remove also setting data.
				PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.avatarScalerData, DataChangeImportance.Normal);

				if (Game.IsDebugBuild) {
					Debug.Log("Reverted avatar scaler.");
				}
			}
		}
	}
}
