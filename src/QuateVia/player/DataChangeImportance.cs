/*
 * Three data change importance levels, with Critical at zero as the default.
 */
namespace QuateVia.player
{
	public enum DataChangeImportance
	{
		Critical, Normal, DoesNotTriggerSaveToServer
	}
}
