/*
 * Pet that follows the avatar through a WalkAroundQuest walker, which it wakes first if the walker
 * is asleep. Nothing is saved.
 */
using UnityEngine;

namespace QuateVia.pets {
	public class NavMeshPetBehaviour : BasePetBehaviour {
		[SerializeField]
		private WalkAroundQuest walker;

		public override void FollowAvatar() {
			if (!walker.IsWake()) {
				walker.WakeUp();
			}

			walker.followTarget = true;
			walker.target = null;
		}

		public override bool NeedsToSave() {
			return false;
		}

		public override byte[] SerializeBytes() {
			return null;
		}

		public override void DeserializeBytes(byte[] bytes) {
			
		}
	}
}
