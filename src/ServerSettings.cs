/*
 * Describes one server endpoint and keeps ServerURL in step with its parts: the constructor and
 * every property setter rebuild it from protocol, host, port and path. When
 * QUATEVIA_SERVER_ADDRESS holds an absolute URI, the constructor takes scheme, host and port from
 * it and keeps only the given path.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

public class ServerSettings
{
	public string ServerURL { get; private set; }

	public ServerSettings( string protocol, string name, int port, string path ) 
	{
		_serverProtocol 	= protocol;
		_serverName 		= name;
		_serverPort 		= port;
		_serverPath 		= path;
		// The environment variable QUATEVIA_SERVER_ADDRESS (for example "http://127.0.0.1:8080")
		// points every server at that one address, such as the server stand-in; each keeps its path.
		Uri address;
		// An unset or non-absolute value makes TryCreate fail, leaving the constructor arguments
		// in place.
		if( Uri.TryCreate( Environment.GetEnvironmentVariable( SERVER_ADDRESS_VARIABLE ), UriKind.Absolute, out address ) )
		{
			_serverProtocol 	= address.Scheme;
			_serverName 		= address.Host;
			_serverPort 		= address.Port;
		}
		SetServerAddress();
	}

	public const string SERVER_ADDRESS_VARIABLE = "QUATEVIA_SERVER_ADDRESS";

	public string ServerProtocol
	{
		get{ return _serverProtocol; }
		set{ _serverProtocol = value; SetServerAddress(); }
	}

	public string ServerName
	{
		get { return _serverName; }
		// A later assignment replaces any host taken from the environment variable.
		set { _serverName = value; SetServerAddress(); }
	}
	public int ServerPort
	{
		get { return _serverPort; }
		set { _serverPort = value; SetServerAddress(); }
	}
	public string ServerPath
	{
		get { return _serverPath; }
		set { _serverPath = value; SetServerAddress(); }
	}

	private void SetServerAddress()
	{
		ServerURL = $"{ ServerProtocol }://{ ServerName }:{ ServerPort }/{ ServerPath }";
	}

	private string _serverProtocol;
	private string _serverName; // Often a web domain
	private int _serverPort; // Normal HTTP-port is 80
	private string _serverPath;

	public bool isLocalTestServer
	{
		get
		{
			return _serverName != null && _serverName.Contains( "localhost" );
		}
	}
}
