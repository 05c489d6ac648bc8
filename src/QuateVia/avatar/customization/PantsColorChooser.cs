/*
 * Color chooser for pants: it offers the same clothes color list as the clothes chooser but reads
 * or writes the avatar's PantsColorUnlock. Without an avatar or settings it does nothing, or
 * returns the default unlock.
 */
using System.Collections.Generic;
using QuateVia.player;

namespace QuateVia.avatar.customization
{
	public class PantsColorChooser : BaseColorChooser
	{
		public override List<ColorUnlock> GetColors( Player player )
		{
			return player.avatarColors.GetClothesColors();
		}

		public override void SetColor( ColorUnlock colorUnlock )
		{
			if ( avatar != null && avatar.playerAvatarSettings != null )
				avatar.playerAvatarSettings.PantsColorUnlock = colorUnlock;
		}

		protected override ColorUnlock GetDefaultColor()
		{
			if ( avatar != null && avatar.playerAvatarSettings != null )
				return avatar.playerAvatarSettings.PantsColorUnlock;
			return default( ColorUnlock );
		}
	}
}
