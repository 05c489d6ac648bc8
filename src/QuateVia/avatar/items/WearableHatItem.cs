using UnityEngine;

namespace QuateVia.avatar.items {
	/// <summary>
	/// Used to set some special behaviour for hat items.
	/// </summary>
	public class WearableHatItem : WearableItem
	{
		/// <summary>
		/// A hat with this set leaves WearHairWithHat uncalled, so the full hairstyle stays
		/// visible.
		/// </summary>
		[Header("Hat Item")]
		[Tooltip("If true, this hat item does not modify the avatar hair in any way.")]
		public bool dontMessWithHair = false;
	}
}
