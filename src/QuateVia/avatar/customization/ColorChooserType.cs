/*
 * Names which avatar color a chooser edits: clothes, pants or hair.
 */
namespace QuateVia.avatar.customization
{
	public enum ColorChooserType
	{
		Clothes,
		Pants,
		Hair
	}
}
