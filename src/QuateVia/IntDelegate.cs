/*
 * Callback type that takes one int argument and returns nothing.
 */
namespace QuateVia
{
	public delegate void IntDelegate(int value);
}
