using UnityEngine;

namespace QuateVia.avatar {
	/// <summary>
	/// The materials for legacy avatar resources.
	/// </summary>
	[CreateAssetMenu(menuName = "Avatar/Legacy avatar resources")]
	public class LegacyAvatarResources : BaseAvatarResources
	{
		/// <summary>
		/// Materials used only by the legacy avatar model; the new model takes its own from
		/// NewAvatarResources.
		/// </summary>
		[Header("Legacy avatar")]
		public Material femaleHeadMaterial;
		public Material maleHeadMaterial;
		public Material pupilMaterial;
	}
}
