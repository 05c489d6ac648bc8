/*
 * Map card that adds a TimedAvatarScaler to the Game object to scale one avatar body part for a
 * time. CanUse refuses while any TimedAvatarScaler exists, so only one scaling runs at once, and
 * Use checks this again before adding.
 */
using QuateVia.avatar;
using UnityEngine;

namespace QuateVia.levelselector.map
{
	// Scales the player Avatar for a given while
	public class AvatarScalerCardBehaviour : BaseMapCardBehaviour
	{
		public AvatarBodyPart targetBodyPart;

		public Vector3 targetScaleMul = new Vector3(2, 2, 2);

		/// <summary>
		/// Passed straight to the scaler; the default 0.5 minutes is 30 seconds.
		/// </summary>
		public float durationInMinutes = 0.5f;

		public float transitionDuration = 1.5f;

		public override bool CanUse()
		{
			// Already scaling/scaled
			if (FindObjectOfType<TimedAvatarScaler>()) {
				return false;
			}

			return true;
		}

		public override bool Use()
		{
			bool retval = CanUse();

			if (retval) {
				var scaler = Game.Instance.gameObject.AddComponent<TimedAvatarScaler>();
				scaler.StartScaler(targetScaleMul, durationInMinutes, targetBodyPart, transitionDuration);
			}
			return retval;
		}
	}
}
