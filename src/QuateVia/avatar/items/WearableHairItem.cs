using UnityEngine;

namespace QuateVia.avatar.items {
	/// <summary>
	/// A piece of clothing that is worn over the avatar hair.
	/// </summary>
	public class WearableHairItem : WearableItem
	{
		[Header("Hair Item")]
		[SerializeField] private GameObject[] upperHair;
		[SerializeField] private GameObject[] lowerHair;


		/// <summary>
		/// When a hat/helmet is worn on the avatar, the hair must be changed to match the hat.
		/// </summary>
		/// <param name="hatWorn">If set to <c>true</c>, some parts of the avatar hair are hidden to reveal what is under the wearable item.</param>
		public void WearHairWithHat(bool hatWorn)
		{
			// Hat on: the upper hair hides and the lower hair shows; hat off reverses both.
			if ( upperHair != null && upperHair.Length > 0 )
			{
				foreach ( GameObject hair in upperHair )
					hair.SetActive(!hatWorn);
			}

			if ( lowerHair != null && lowerHair.Length > 0 )
			{
				foreach ( GameObject hair in lowerHair )
					hair.SetActive(hatWorn);
			}
		}
	}
}
