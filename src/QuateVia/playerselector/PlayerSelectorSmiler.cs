/*
 * Each frame sets the avatar's happiness from horizontal distance to world x = 0, measured in
 * camera half-widths: 1 at zero, 0 at one half-width.
 */
using QuateVia.avatar;
using UnityEngine;

namespace QuateVia.playerselector {
	public class PlayerSelectorSmiler : MonoBehaviour {
		[SerializeField] AvatarExpressions playerAvatarExpressions;

		public Camera cam;

		public float insidePercent {
			get;
			private set;
		}

		void Start() {
			playerAvatarExpressions = gameObject.AddOrGetComponent<AvatarExpressions>();
		}

		void Update() {
			float xpos = Mathf.Abs(transform.position.x) / (cam.orthographicSize * cam.aspect);
			insidePercent = (1 - xpos);

			playerAvatarExpressions.Happiness = insidePercent;
		}
	}
}
