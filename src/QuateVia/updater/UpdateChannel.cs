/*
 * Three update channels, stable, beta and test, with values 0 to 2.
 */
namespace QuateVia.updater
{
	public enum UpdateChannel
	{
		stable,
		beta,
		test
	}
}
