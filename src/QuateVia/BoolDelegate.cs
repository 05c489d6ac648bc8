/*
 * Callback type that takes one bool argument and returns nothing.
 */
namespace QuateVia
{
	public delegate void BoolDelegate(bool value);
}
