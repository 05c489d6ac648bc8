#if UNITY_EDITOR
#define EDITOR_ONLY
#endif

using System;
using System.Globalization;

namespace QuateVia
{
	/// <summary>
	/// Sets configuration per game. Each game has a specific game ID. Every bit of
	/// variable game configuration data (like server names and URLs) of every game is
	/// added to this class.
	/// </summary>
	public class LaunchConfig
	{
		public static LaunchConfig Instance { get; set; }
		public GameID gameID { get; private set; }
		
		public bool UseCommonStorage { get; set; }
		
		public LaunchConfig (GameID key)
		{
			gameID = key;
			
			if (key >= GameID.EKAPELI && key <= GameID.UNESCOTANZANIA)
			{
				switch ((int)( key - GameID.EKAPELI ))
				{
					case 0:
						brandName = "Ekapeli";
						gameName = "Ekapeli-Alku";
						executableName = "Ekapeli-Alku";
						updateServer = "updates-one.example";
						_dataFolderName = "main-one.example";
						locale = LanguageCode.FI;
						
						shortDatePattern = "dd.MM.yyyy";
						infoURL = "https://main-one.example/ekapelinotices3.xml";
						
						_authServerSettings = new ServerSettings ( "https", "auth-one.example", 443, "authclient" );
						_gameServerSettings = new ServerSettings ( "https", "game-one.example", 443, "gameclient" );
						_logServerSettings = new ServerSettings ( "https", "logs-one.example", 443, "logclient" );
						break;
					case 14: // Maahanmuuttaja
						brandName = "Ekapeli";
						gameName = "Ekapeli-Maahanmuuttaja";
						executableName = "Ekapeli-Maahanmuuttaja";
						updateServer = "updates-one.example";
						_dataFolderName = "main-one.example";
						locale = LanguageCode.FI;
						
						shortDatePattern = "dd.MM.yyyy";
						
						_authServerSettings = new ServerSettings ( "https", "auth-one.example", 443, "authclient" );
						_gameServerSettings = new ServerSettings ( "https", "game-one.example", 443, "gameclient" );
						_logServerSettings = new ServerSettings ( "https", "logs-one.example", 443, "logclient" );
						break;
					case 11:
						brandName = "Ekapeli";
						gameName = "UnitTestGame";
						executableName = "UnitTestGame";
						updateServer = "updates-one.example";
						_dataFolderName = "main-one.example";
						locale = LanguageCode.FI;
						
						_authServerSettings = new ServerSettings ( "https", "auth-one.example", 443, "authclient" );
						_gameServerSettings = new ServerSettings ( "https", "test-game.example", 443, "gameclient" );
						_logServerSettings = new ServerSettings ( "https", "test-logs.example", 443, "logclient" );
						break;
					case 1:
					case 13:
						brandName = "RenviLor";
						gameName = "RenviLor-French";
						executableName = "RenviLor-French";
						_dataFolderName = "main-one.example";
						
						UseCommonStorage = true;
						locale = LanguageCode.FR;
						break;
					case 16:
						brandName = "QuateVia";
						gameName = "QuateVia-Norwegian";
						executableName = "QuateVia-Norwegian";
						_dataFolderName = "game-two.example";
						
						UseCommonStorage = true;
						locale = LanguageCode.NO;
						break;
					case 3:
						brandName = "RenviLor";
						gameName = "RenviLor-US Rime";
						executableName = "RenviLor-US Rime";
						locale = LanguageCode.EN_US;
						_dataFolderName = "game-three.example";
						
						_authServerSettings = new ServerSettings ( "https", "auth-two.example", 443, "authclient" );
						_gameServerSettings = new ServerSettings ( "https", "game-three.example", 443, "gameclient" );
						_logServerSettings = new ServerSettings ( "https", "logs-three.example", 443, "logclient" );
						break;
					case 9:
						brandName = "RenviLor";
						gameName = "RenviLor-English-UK";
						executableName = "RenviLor-UK";
						locale = LanguageCode.EN;
						_dataFolderName = "game-four.example";
						shortDatePattern = "dd/MM/yyyy";
						
						_authServerSettings = new ServerSettings ( "https", "auth-four.example", 443, "authclient" );
						_gameServerSettings = new ServerSettings ( "https", "game-four.example", 443, "gameclient" );
						_logServerSettings = new ServerSettings ( "https", "logs-four.example", 443, "logclient" );
						break;
					case 15:
						brandName = "RenviLor";
						gameName = "RenviLor-Brazil";
						executableName = "RenviLor-Brazil";
						locale = LanguageCode.PT_BR;
						_dataFolderName = "RenviLor-Brazil";
						break;
					case 5:
						brandName = "ReadAll";
						gameName = "ReadAll";
						executableName = "ReadAll";
						locale = LanguageCode.FI;
						UseCommonStorage = true;
						break;

                    case 12:
                        brandName = "ReadAll";
                        gameName = "ReadAllNewGame";
                        executableName = "ReadAllNewGame";
                        locale = LanguageCode.FI;
                        UseCommonStorage = false;
                        _dataFolderName = "ReadAllData";
                        break;

					case 7:
						brandName = "QuateVia";
						gameName = "AnalysisTool";
						executableName = "GGAnalysisTool";
						locale = LanguageCode.EN;
						_dataFolderName = "localhost";
						break;
					case 10:
						brandName = "QuateVia";
						gameName = "AnalysisTool";
						executableName = "GGAnalysisTool";
						locale = LanguageCode.EN;
						_dataFolderName = "AnalysisTool";
						break;

                    case 18:
                    case 19:
						brandName = "Sanatreeni";
						if (key == GameID.SanatreeniA)
							gameName = "Sanatreeni A";
						else
							gameName = "Sanatreeni B";
						executableName = "Sanatreeni";
						updateServer = "updates-one.example";
						_dataFolderName = "main-one.example";
						locale = LanguageCode.FI;

						shortDatePattern = "dd.MM.yyyy";
						
						_authServerSettings = new ServerSettings ( "https", "auth-one.example", 443, "authclient" );
						_gameServerSettings = new ServerSettings ( "https", "game-five.example", 443, "gameclient" );
						_logServerSettings = new ServerSettings ( "https", "logs-five.example", 443, "logclient" );
                        break;
                    case 20:
                        // Flare
                        brandName = "Flare";
                        gameName = "Flare";
                        executableName = "Flare";
                        locale = LanguageCode.FI;
                        UseCommonStorage = false;
                        _dataFolderName = "Flare";

                        _authServerSettings = new ServerSettings("https", "auth-one.example", 443, "authclient");
                        _gameServerSettings = new ServerSettings("https", "game-six.example", 443, "gameclient");
                        _logServerSettings = new ServerSettings("https", "logs-six.example", 443, "logclient");
						break;

                    case 21:
                        // Monilukutaito
                        brandName = "Monilukutaito";
                        gameName = "Monilukutaito";
                        executableName = "Monilukutaito";
                        locale = LanguageCode.FI;
						UseCommonStorage = true;

                        _authServerSettings = new ServerSettings("https", "auth-one.example", 443, "authclient");
                        _gameServerSettings = new ServerSettings("https", "game-seven.example", 443, "gameclient");
                        _logServerSettings = new ServerSettings("https", "logs-seven.example", 443, "logclient");
                        break;
					case 22:
                        // SelvelixTanzania
                        brandName = "SelvelixTanzania";
                        gameName = "SelvelixTanzania";
                        executableName = "SelvelixTanzania";
                        locale = LanguageCode.FI;
                        UseCommonStorage = true;
                        break;
				}
			}
		}
		
		string brandName = "Ekapeli";
		string gameName = "TestGame";
		string executableName = "Ekapeli";
		string updateServer = "updates-two.example";
		string _dataFolderName;
		
		ServerSettings _errorServerSettings = new ServerSettings ( "https", "main-one.example", 443, "error" );
		ServerSettings _feedbackServerSettings = new ServerSettings ( "https", "main-one.example", 443, "feedback" );
		ServerSettings _authServerSettings;
		ServerSettings _gameServerSettings;
		ServerSettings _logServerSettings;
		LanguageCode locale = LanguageCode.EN;
		
		string shortDatePattern = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;

		
		
		public string infoURL { get; set; }
		
		public string BrandName { get { return brandName; } }
		public string GameName { get { return gameName; } }
		public void SetGameID(GameID id)
		{
			gameID = id;
		}
		public string ExecutableName { get { return executableName; } }
		public string UpdateServer { get { return updateServer; } }
		
		/// Deprecated:
		public string DataFolderName
		{
			get
			{
				if (!String.IsNullOrEmpty(_dataFolderName))
					return _dataFolderName;
				
				// GameServerSettings always included a ServerName
				if (_gameServerSettings != null && !String.IsNullOrEmpty(_gameServerSettings.ServerName))
					return _gameServerSettings.ServerName;

				// Need a default value for other games
				return "main-one.example"; 
			}
		}
		public ServerSettings ErrorServerSettings { get { return _errorServerSettings; } }
		public ServerSettings FeedbackServerSettings { get { return _feedbackServerSettings; } }
		public ServerSettings AuthServerSettings { get { return _authServerSettings; } }
		public ServerSettings GameServerSettings { get { return _gameServerSettings; } }
		public ServerSettings LogServerSettings { get { return _logServerSettings; } }
		
		public string ShortDatePattern { get { return shortDatePattern; } }
		public LanguageCode Locale { get { return locale; } }
	}
}
