/*
 * Serializable byte gender value; boy is zero, the default.
 */
namespace QuateVia.player
{
	[System.Serializable]
	public enum Gender : byte
	{
		boy = 0, 
		girl
	}
}
