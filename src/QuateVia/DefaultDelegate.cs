/*
 * Callback type that takes no arguments and returns nothing.
 */
namespace QuateVia
{
	public delegate void DefaultDelegate();
}
