/*
 * Holds one server's protocol, host, port and path and keeps ServerURL rebuilt from them. The URL
 * is recomputed in the constructor and in every setter, so it never lags behind a field.
 */
using UnityEngine;
using System;



/// <summary>
/// Server settings - used for logging, feedback, etc
/// </summary>
public class ServerSettings
{
	private string _serverProtocol;
	private string _serverName;
	private int _serverPort;
	private string _serverPath;

	public ServerSettings(string protocol, string name, int port, string path)
	{
		_serverProtocol = protocol;
		_serverName = name;
		_serverPort = port;
		_serverPath = path;
		SetServerAddress ();
	}

	public string ServerProtocol 
	{
		get { return _serverProtocol; }
		set { _serverProtocol = value; SetServerAddress(); } 
	}
	public string ServerName
	{
		get { return _serverName; }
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
	public string ServerURL { get; private set; }
	
	private void SetServerAddress()
	{
		ServerURL = String.Format( "{0}://{1}:{2}/{3}", this.ServerProtocol,
		                          this.ServerName, this.ServerPort, this.ServerPath );
	}

	/// returns true if server name contains localhost (e.g. if server name is "localhost:8888")
	public bool isLocalTestServer
	{
		get { return (_serverName != null && _serverName.Contains ("localhost")); }
	}
}
