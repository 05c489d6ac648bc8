/*
 * Callback type that reports how an operation ended, as a ProcessDoneResult.
 */
namespace QuateVia
{
	public delegate void ProcessDoneDelegate(ProcessDoneResult result);
}
