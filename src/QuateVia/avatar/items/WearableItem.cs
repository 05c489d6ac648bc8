namespace QuateVia.avatar.items {
	public class WearableItem : MappedPrefab {
		
		public AvatarSlot slot;

		//Items are set to cover these slots in avatar creator on select
		//So that avatar customization doesn't look clumsy
				
		[BitMask]
		public AvatarSlot hideSlots;

		//Get all slots needed
		public AvatarSlot UsedSlots {
			get{ 
				// An item occupies its own slot plus every slot it hides.
				return slot | hideSlots;
			}
		}
	}

}
