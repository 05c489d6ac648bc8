/*
 * Color chooser whose target (clothes, pants or hair) is chosen at run time by colorChooserType
 * instead of by a subclass. Clothes and pants share the clothes color list, and hair uses the hair
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using QuateVia.player;

namespace QuateVia.avatar.customization
{
	public class ConfigurableColorChooser : BaseColorChooser
	{
		[Space]
		public ColorChooserType colorChooserType;

		private ColorChooserType lastColorChooserType;

		/// <summary>
		/// Rebuilds when the base class asks to or when colorChooserType has changed since the last
		/// check. lastColorChooserType is updated in both cases, so a repeat call with the same
		/// type returns false unless the base class says otherwise.
		/// </summary>
		protected override bool NeedToCreateColors( List<ColorUnlock> unlockedColors )
		{
			if ( base.NeedToCreateColors( unlockedColors ) )
			{
				lastColorChooserType = colorChooserType;
				return true;
			}

			if ( lastColorChooserType != colorChooserType )
			{
				lastColorChooserType = colorChooserType;
				return true;
			}

			return false;
		}

		public override List<ColorUnlock> GetColors( Player player )
		{
			// Any type not listed here falls back to the clothes colors.
			switch ( colorChooserType )
			{
				case ColorChooserType.Clothes:
					return player.avatarColors.GetClothesColors();
				case ColorChooserType.Pants:
					return player.avatarColors.GetClothesColors();
				case ColorChooserType.Hair:
					return player.avatarColors.GetHairColors();
				default:
					return player.avatarColors.GetClothesColors();
			}
		}

		public override void SetColor( ColorUnlock colorUnlock )
		{
			if ( avatar != null && avatar.playerAvatarSettings != null )
			{
				// A type not handled here leaves the settings unchanged, and GetDefaultColor
				// returns the default unlock for it.
				switch ( colorChooserType )
				{
					case ColorChooserType.Clothes:
						avatar.playerAvatarSettings.ClothesColorUnlock = colorUnlock;
						break;
					case ColorChooserType.Pants:
						avatar.playerAvatarSettings.PantsColorUnlock = colorUnlock;
						break;
					case ColorChooserType.Hair:
						avatar.playerAvatarSettings.HairColorUnlock = colorUnlock;
						break;
				}

			}
		}

		protected override ColorUnlock GetDefaultColor()
		{
			if ( avatar != null && avatar.playerAvatarSettings != null )
			{
				switch ( colorChooserType )
				{
					case ColorChooserType.Clothes:
						return avatar.playerAvatarSettings.ClothesColorUnlock;
					case ColorChooserType.Pants:
						return avatar.playerAvatarSettings.PantsColorUnlock;
					case ColorChooserType.Hair:
						return avatar.playerAvatarSettings.HairColorUnlock;
				}
			}
			return default( ColorUnlock );
		}
	}
}
