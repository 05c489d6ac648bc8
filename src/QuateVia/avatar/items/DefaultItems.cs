using QuateVia.player;
using UnityEngine;

namespace QuateVia.avatar.items
{
	//These have to be hand-aligned with the assets and which item index they have. In theory we could build a catalogue during development,
	//but it has been hard coded here to prevent changes causing non-backwards-compatible changes.
	public class DefaultItems
	{
		/// <summary>
		/// Item IDs must match the asset catalogue indices; changing them breaks saved avatars.
		/// </summary>
		public const int DEFAULT_HANDS = 3;
		public const int DEFAULT_FEET = 2;

		public const int DEFAULT_HAIR_MALE = 1;
		public const int DEFAULT_HAIR_FEMALE  = -960234895;

		public const int DEFAULT_SHIRT = 5;
		public const int DEFAULT_PANTS = 4;
		public const int DEFAULT_DRESS = 6;

		/// <summary>
		/// Returns -1 for slots without a default, including dress.
		/// </summary>
		public static int GetDefaulSlotItemID(AvatarSlot avatarSlot, Gender gender)
		{
			switch (avatarSlot)
			{
				case AvatarSlot.feet:
					return DefaultItems.DEFAULT_FEET;
				case AvatarSlot.hair:
					// Any gender other than Male gets the female hair.
					return gender == Gender.boy ? DefaultItems.DEFAULT_HAIR_MALE : DefaultItems.DEFAULT_HAIR_FEMALE;
				case AvatarSlot.hands:
					return DefaultItems.DEFAULT_HANDS;
				case AvatarSlot.pants:
					return DefaultItems.DEFAULT_PANTS;
				case AvatarSlot.shirt:
					return DefaultItems.DEFAULT_SHIRT;
				default:
					return -1;
			}
		}
	}
}
