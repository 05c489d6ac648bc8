/*
 * Names the stages of an HTTP request: setup, TCP and SSL connection, writing, reading, done.
 */
namespace QuateVia.http
{
	public enum HTTPRequestState
	{
		None,
		Initializing,
		StartSend,
		ConnectingTCP,
		ConnectedTCP,
		OpenSSL,
		ConnectSSL,
		ConnectedSSL,
		Writing,
		Reading,
		Done
	}
}
