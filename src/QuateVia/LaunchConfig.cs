/*
 * Turns a GameID into one product's launch settings: display and executable names, update server,
 * data folder, locale, short date pattern, info URL and the error, feedback, auth, game and log
 * server endpoints. Field initializers give defaults, and the constructor's switch overwrites only
 * what each key's case assigns, so an unassigned field keeps its default. Error and feedback
 * endpoints are created per instance and some cases only rename their host, while auth, game and
 * log endpoints exist only when a case builds them. DataFolderName falls back from the explicit
 * folder to the game server host to a fixed name.
 */
using System.Globalization;

namespace QuateVia {
public class LaunchConfig {

	/// <summary>
	/// A settable shared slot with no initializer, so it reads null until some code assigns a
	/// config to it.
	/// </summary>
	public static LaunchConfig Instance { get; set; }

	/// <summary>
	/// Set by the constructor and by SetGameID; outside code can read it but not assign it.
	/// </summary>
	public GameID gameID { get; private set; }
	/// <summary>
	/// Defaults to false. Only GraphoGame_French, GraphoGame_French_2016, GraphoGame_Norwegian,
	/// ReadAll, Monilukutaito and SelvelixTanzania turn it on; the other cases either set false or
	/// leave it alone.
	/// </summary>
	public bool UseCommonStorage { get; set; }
	public string infoURL { get; set; }

	public string BrandName { get { return brandName; } }
	public string GameName { get { return gameName; } }

	/// <summary>
	/// Changes only the ID; names, locale and server endpoints stay those chosen by the key given
	/// to the constructor.
	/// </summary>
	public void SetGameID(GameID id)
	{
		gameID = id;
	}

	public string ExecutableName { get { return executableName; } }
	public string UpdateServer { get { return updateServer; } }

	public string DataFolderName {
		get {
			// An explicit folder set by the constructor wins over any game server host.
			if (!string.IsNullOrEmpty (_dataFolderName))
			    return _dataFolderName;

			// For example Monilukutaito sets no folder, so this returns "game-11.example"; if
			// QUATEVIA_SERVER_ADDRESS overrode that endpoint's host, the overriding host is
			// returned instead.
			if (_gameServerSettings != null && !string.IsNullOrEmpty (_gameServerSettings.ServerName))
				return _gameServerSettings.ServerName;

			// This is reached by ReadAll and SelvelixTanzania, which set neither a folder nor a
			// game server. It is also reached by any key the switch does not list.
			return "data-server.example";
		}
	}

	public ServerSettings ErrorServerSettings { get { return _errorServerSettings; } }
	public ServerSettings FeedbackServerSettings { get { return _feedbackServerSettings; } }
	public ServerSettings AuthServerSettings { get { return _authServerSettings; } }
	public ServerSettings GameServerSettings { get { return _gameServerSettings; } }
	public ServerSettings LogServerSettings { get { return _logServerSettings; } }

	public string ShortDatePattern { get { return shortDatePattern; } }

	public LanguageCode Locale { get { return locale; } }

	/// <summary>
	/// These initial values survive in any case that does not assign them; e.g. updateServer stays
	/// "updates.example" for GraphoGame_French, ReadAll and Flare.
	/// </summary>
	string brandName = "Ekapeli";
	string gameName = "TestGame";
	string executableName = "Ekapeli";
	string _dataFolderName;
	string updateServer = "updates.example";

	ServerSettings _errorServerSettings 	= new ServerSettings("https", "data-server.example", 			443, "error");
	ServerSettings _feedbackServerSettings 	= new ServerSettings("https", "data-server.example"	, 		443, "feedback");
	/// <summary>
	/// These stay null unless a case creates them. GraphoGame_French, Norwegian, ReadAll,
	/// ReadAllNewGame, both AnalysisTool keys, SelvelixTanzania, RenviLorEditable and Cyprus
	/// leave them null, so callers of the matching getters must handle null.
	/// </summary>
	ServerSettings _authServerSettings;
	ServerSettings _gameServerSettings;
	ServerSettings _logServerSettings;

	/// <summary>
	/// Every listed case assigns a locale, so this English default matters only for an unlisted
	/// key.
	/// </summary>
	LanguageCode locale = LanguageCode.SHORT_CODE_EN;
	/// <summary>
	/// Read from the current culture when the object is built, so cases that set no pattern, such
	/// as UnitTestGame, GraphoGame_French or Flare, format dates as the machine's culture does.
	/// </summary>
	string shortDatePattern = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;

	/// <summary>
	/// There is no default branch. An unlisted key keeps every field default and null auth, game
	/// and log servers. updateServer stays "updates.example" wherever a case does not set it.
	/// infoURL is set only for Ekapeli_Alku, SpelEtt and RenviLorSwedish; otherwise it stays
	/// null.
	/// </summary>
	public LaunchConfig( GameID key )
	{
		// Stored before the switch so an unlisted key still records its ID even though every other
		// field keeps its default.
		gameID = key;

		switch ( key )
		{
		// Ekapeli_Alku, SpelEtt, RenviLorSwedish, EkapeliMaahanmuuttaja, UnitTestGame and the
		// Sanatreeni keys are the cases that assign updateServer "updates-fi.example".
		case GameID.Ekapeli_Alku:
			brandName = "Ekapeli";
			gameName = "Ekapeli-Alku";
			executableName = "Ekapeli-Alku";
			updateServer = "updates-fi.example";
			_dataFolderName = "data-server.example";
			locale = LanguageCode.SHORT_CODE_FI;
			shortDatePattern = "dd.MM.yyyy";
			infoURL = "https://data-server.example/notices.xml";

			_authServerSettings = new ServerSettings( "https", "auth-1.example",		443, "authclient");
			_gameServerSettings = new ServerSettings( "https", "game-1.example", 443, "gameclient");
			_logServerSettings = new ServerSettings( "https", "log-1.example",		443, "logclient");

			break;

		// Same servers, update server, folder and info URL as Ekapeli_Alku; only the names and the
		// Swedish locale differ.
		case GameID.SpelEtt:
			brandName = "Spel-Ett";
			gameName = "Spel-Ett";
			executableName = "Spel-Ett";
			updateServer = "updates-fi.example";
			_dataFolderName = "data-server.example";
			locale = LanguageCode.SHORT_CODE_SV;
			shortDatePattern = "dd.MM.yyyy";
			infoURL = "https://data-server.example/notices.xml";

			_authServerSettings = new ServerSettings( "https", "auth-1.example",		443, "authclient");
			_gameServerSettings = new ServerSettings( "https", "game-1.example", 443, "gameclient");
			_logServerSettings = new ServerSettings( "https", "log-1.example",		443, "logclient");

			break;

		// Differs from SpelEtt only in names and in using the game-2 and log-2 hosts for the game
		// and log servers.
		case GameID.RenviLorSwedish:
			brandName = "RenviLorSwedish";
			gameName = "RenviLorSwedish";
			executableName = "RenviLorSwedish";
			updateServer = "updates-fi.example";
			_dataFolderName = "data-server.example";
			locale = LanguageCode.SHORT_CODE_SV;
			shortDatePattern = "dd.MM.yyyy";
			infoURL = "https://data-server.example/notices.xml";

			_authServerSettings = new ServerSettings( "https", "auth-1.example",		443, "authclient");
			_gameServerSettings = new ServerSettings( "https", "game-2.example", 443, "gameclient");
			_logServerSettings = new ServerSettings( "https", "log-2.example",		443, "logclient");

			break;

		// Same endpoints as Ekapeli_Alku but no infoURL, so it stays null here.
		case GameID.EkapeliMaahanmuuttaja:
			brandName = "Ekapeli";
			gameName = "Ekapeli-Maahanmuuttaja";
			executableName = "Ekapeli-Maahanmuuttaja";
			updateServer = "updates-fi.example";
			_dataFolderName = "data-server.example";
			locale = LanguageCode.SHORT_CODE_FI;
			shortDatePattern = "dd.MM.yyyy";

			_authServerSettings = new ServerSettings( "https", "auth-1.example",		443, "authclient");
			_gameServerSettings = new ServerSettings( "https", "game-1.example", 443, "gameclient");
			_logServerSettings = new ServerSettings( "https", "log-1.example",		443, "logclient");

			break;

		// No updateServer assignment, so it keeps "updates.example"; the same folder and endpoints
		// recur in RenviLor_englanti_foneemi, AllReadTest and RenviLor_Greenland.
		case GameID.Ekapeli_englanti:
			brandName = "Ekapeli";
			gameName = "Ekapeli englanti";
			executableName = "Ekapeli-englanti";
			locale = LanguageCode.SHORT_CODE_FI;
			shortDatePattern = "dd.MM.yyyy";
			UseCommonStorage = false;
			_dataFolderName = "renvilor-common";
			// The chained assignment gives both the error and the feedback endpoint the host
			// "feedback.example"; each keeps its own path.
			_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example"; 
			_authServerSettings = new ServerSettings( "https", "auth-2.example",		443, "authclient");
			_gameServerSettings = new ServerSettings( "https", "game-3.example", 		443, "gameclient");
			_logServerSettings = new ServerSettings( "https", "log-3.example",		443, "logclient");

			break;

		// No date pattern is set, so dates follow the current culture; the game and log endpoints
		// point at test hosts.
		case GameID.UnitTestGame:
			brandName = "Ekapeli";
			gameName = "UnitTestGame";
			executableName = "UnitTestGame";
			updateServer = "updates-fi.example";
			_dataFolderName = "data-server.example";
			locale = LanguageCode.SHORT_CODE_FI;

			_authServerSettings = new ServerSettings( "https", "auth-1.example",		443, "authclient" );
			_gameServerSettings = new ServerSettings( "https", "game-test.example", 				443, "gameclient" );
			_logServerSettings = new ServerSettings( "https", "log-test.example",				443, "logclient" );

			break;

		// Both French IDs share this body. No endpoints are built, so the auth, game and log
		// getters return null.
		case GameID.GraphoGame_French:		// FALL THROUGH
		case GameID.GraphoGame_French_2016:
			brandName = "RenviLor";
			gameName = "RenviLor-French";
			executableName = "RenviLor-French";
			_dataFolderName = "data-server.example";
			UseCommonStorage = true;
			locale = LanguageCode.SHORT_CODE_FR;
			break;

		// Sets a folder but no endpoints, so auth, game and log stay null.
		case GameID.GraphoGame_Norwegian:
			brandName = "GraphoGame";
			gameName = "GraphoGame-Norwegian";
			executableName = "GraphoGame-Norwegian";
			_dataFolderName = "game-4.example";
			UseCommonStorage = true;
			locale = LanguageCode.SHORT_CODE_NB;
			break;

		case GameID.RenviLor_EN_US_Rime:
			brandName = "RenviLor";
			gameName = "RenviLor-US Rime";
			executableName = "RenviLor-US Rime";
			locale = LanguageCode.SHORT_CODE_EN_US;
			_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example";
			// The folder matches the game server host, so DataFolderName gives "game-5.example"
			// either way.
			_dataFolderName = "game-5.example";

			_authServerSettings = new ServerSettings( "https", "auth-2.example", 	443, "authclient" );
			_gameServerSettings = new ServerSettings( "https", "game-5.example", 		443, "gameclient" );
			_logServerSettings = new ServerSettings( "https", "log-5.example", 		443, "logclient" );

			break;

		case GameID.GraphoGame_UK_Rime_Research:
			brandName = "RenviLor";
			gameName = "RenviLor-English-UK";
			executableName = "RenviLor-UK";
			locale = LanguageCode.SHORT_CODE_EN;
			// This and RenviLor_EN_UK_Phoneme are the only cases with the day/month/year slash
			// pattern.
			shortDatePattern = "dd/MM/yyyy";
			_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example";
			_dataFolderName = "game-6.example";

			_authServerSettings = new ServerSettings( "https", "auth-6.example", 	443, "authclient" );
			_gameServerSettings = new ServerSettings( "https", "game-6.example", 	443, "gameclient" );
			_logServerSettings = new ServerSettings( "https", "log-6.example", 		443, "logclient" );

			break;

		case GameID.RenviLor_EN_UK_Phoneme:
			brandName = "RenviLor";
			gameName = "RenviLor-UK-Phoneme";
			executableName = "RenviLor-UKPhoneme";
			locale = LanguageCode.SHORT_CODE_EN;
			shortDatePattern = "dd/MM/yyyy";
			_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example";
			_dataFolderName = "game-7.example";

			_authServerSettings = new ServerSettings( "https", "auth-2.example", 	443, "authclient" );
			_gameServerSettings = new ServerSettings( "https", "game-7.example", 		443, "gameclient" );
			_logServerSettings = new ServerSettings( "https", "log-7.example", 		443, "logclient" );

			break;

		// Matches Ekapeli_englanti in folder, date pattern and endpoints; it does not assign
		// UseCommonStorage, which stays false by default.
		case GameID.RenviLor_englanti_foneemi:
			brandName = "RenviLor";
			gameName = "RenviLor englanti foneemi";
			executableName = "RenviLor-englanti-foneemi";
			locale = LanguageCode.SHORT_CODE_FI;
			shortDatePattern = "dd.MM.yyyy";
			_dataFolderName = "renvilor-common";
			_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example"; 
			_authServerSettings = new ServerSettings( "https", "auth-2.example",	443, "authclient");
			_gameServerSettings = new ServerSettings( "https", "game-3.example",	443, "gameclient");
			_logServerSettings = new ServerSettings( "https", "log-3.example",	443, "logclient");

			break;

		// Shares the auth, game and log hosts of RenviLor_EN_US_Rime but uses its own folder name.
		case GameID.GraphoGame_Brazil:
			brandName = "RenviLor";
			gameName = "RenviLor-Brazil";
			executableName = "RenviLor-Brazil";
			locale = LanguageCode.SHORT_CODE_PT_BR;
			_dataFolderName = "RenviLor-Brazil";
			_errorServerSettings.ServerName = 
				_feedbackServerSettings.ServerName = "feedback.example";

			_authServerSettings = new ServerSettings( "https", "auth-2.example", 	443, "authclient" );
			_gameServerSettings = new ServerSettings( "https", "game-5.example", 	443, "gameclient" );
			_logServerSettings = new ServerSettings( "https", "log-5.example", 		443, "logclient" );

			break;

		// Every variant except the base one appends a suffix to gameName and executableName and
		// moves to the shared "-2019" folder. The base ID keeps "RenviLor-SwissGerman" for all
		// three. Servers are shared by all five.
		case GameID.RenviLor_SwissGerman:	// FALL THROUGH
		case GameID.RenviLor_SwissGerman_Pretest:
		case GameID.RenviLor_SwissGerman_ALT:
		case GameID.RenviLor_SwissGerman_Study:
		case GameID.RenviLor_SwissGerman_AllRead:
			brandName = "RenviLor";
			gameName = "RenviLor-SwissGerman";
			executableName = "RenviLor-SwissGerman";
			locale = LanguageCode.SHORT_CODE_DE;
			UseCommonStorage = false;
			_dataFolderName = "RenviLor-SwissGerman";
			// For example, Pretest gives gameName "RenviLor-SwissGerman-Pretest" and folder
			// "RenviLor-SwissGerman-2019".
			if ( key == GameID.RenviLor_SwissGerman_Pretest )
			{
				gameName += "-Pretest";
				executableName += "-Pretest";
				_dataFolderName = "RenviLor-SwissGerman-2019";
			}
			else if ( key == GameID.RenviLor_SwissGerman_ALT )
			{
				gameName += "-ALT";
				executableName += "-ALT";
				_dataFolderName = "RenviLor-SwissGerman-2019";
			}
			else if ( key == GameID.RenviLor_SwissGerman_Study )
			{
				gameName += "-Study";
				executableName += "-Study";
				_dataFolderName = "RenviLor-SwissGerman-2019";
			}
			else if ( key == GameID.RenviLor_SwissGerman_AllRead )
			{
				gameName += "-AllRead";
				executableName += "-AllRead";
				_dataFolderName = "RenviLor-SwissGerman-2019";
			}

			_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example";

			_authServerSettings = new ServerSettings( "https", "auth-2.example", 		443, "authclient" );
			_gameServerSettings = new ServerSettings( "https", "game-8.example", 		443, "gameclient" );
			_logServerSettings = new ServerSettings( "https", "log-8.example", 443, "logclient" );

			break;

		// Only names, locale and the storage flag are set; error and feedback keep
		// "data-server.example" and the other endpoints stay null.
		case GameID.ReadAll:
			brandName = "ReadAll";
			gameName = "ReadAll";
			executableName = "ReadAll";
			locale = LanguageCode.SHORT_CODE_FI;
			UseCommonStorage = true;
			break;

		// Unlike ReadAll it has its own folder and renamed error and feedback hosts, but still no
		// auth, game or log endpoint.
		case GameID.ReadAllNewGame:
			brandName = "ReadAll";
			gameName = "ReadAllNewGame";
			executableName = "ReadAllNewGame";
			locale = LanguageCode.SHORT_CODE_FI;
			UseCommonStorage = false;
			_dataFolderName = "ReadAllData";
			_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example";
			break;

		case GameID.AllReadTest:
			brandName = "AllRead";
			gameName = "AllReadTest";
			executableName = "AllReadTest";
			locale = LanguageCode.SHORT_CODE_FI;
			shortDatePattern = "dd.MM.yyyy";
			_dataFolderName = "renvilor-common";
			_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example";
			_authServerSettings = new ServerSettings( "https", "auth-2.example",	443, "authclient");
			_gameServerSettings = new ServerSettings( "https", "game-3.example",	443, "gameclient");
			_logServerSettings = new ServerSettings( "https", "log-3.example",	443, "logclient");

			break;

		// AnalysisTool and AnalysisToolNew set the same names and locale and differ only in
		// folder; neither builds any auth, game or log endpoint.
		case GameID.AnalysisTool:
			brandName = "GraphoGame";
			gameName = "AnalysisTool";
			executableName = "GGAnalysisTool";
			locale = LanguageCode.SHORT_CODE_EN;
			_dataFolderName = "localhost";
			break;

		case GameID.AnalysisToolNew:
			brandName = "GraphoGame";
			gameName = "AnalysisTool";
			executableName = "GGAnalysisTool";
			locale = LanguageCode.SHORT_CODE_EN;
			_dataFolderName = "AnalysisTool";
			break;

		case GameID.SanatreeniA:
		case GameID.SanatreeniB:
		case GameID.SanatreeniC:
		case GameID.SanatreeniD:
		case GameID.SanatreeniE:
			brandName = "Sanatreeni";
			// Starts every key except A at "Sanatreeni B"; the checks below then rename C, D and
			// E, and give D and E their own executable name, so A, B and C share "Sanatreeni".
			gameName = key == GameID.SanatreeniA ? "Sanatreeni A" : "Sanatreeni B";
			executableName = "Sanatreeni";
			if ( key == GameID.SanatreeniC )
			{
				gameName = "Sanatreeni C";
			}
			if ( key == GameID.SanatreeniD )
			{
				gameName = "Sanatreeni D";
				executableName = "Sanatreeni D";
			}
			if ( key == GameID.SanatreeniE )
			{
				gameName = "Sanatreeni E";
				executableName = "Sanatreeni E";
			}
			updateServer = "updates-fi.example";
			_dataFolderName = "data-server.example";
			locale = LanguageCode.SHORT_CODE_FI;
			shortDatePattern = "dd.MM.yyyy";
			_authServerSettings = new ServerSettings( "https", "auth-1.example",		443, "authclient" );
			_gameServerSettings = new ServerSettings( "https", "game-9.example", 				443, "gameclient" );
			_logServerSettings = new ServerSettings( "https", "log-9.example",			443, "logclient" );

			break;

		// FlareRecord and Flare produce identical settings; gameID is the only field that tells
		// them apart.
		case GameID.FlareRecord:	// FALL THROUGH
		case GameID.Flare:
			brandName = "Flare";
			gameName = "Flare";
			executableName = "Flare";
			locale = LanguageCode.SHORT_CODE_FI;
			UseCommonStorage = false;
			_dataFolderName = "Flare";
			_authServerSettings = new ServerSettings( "https", "auth-1.example",	443, "authclient" );
			_gameServerSettings = new ServerSettings( "https", "game-10.example", 	443, "gameclient" );
			_logServerSettings = new ServerSettings( "https", "log-10.example",			443, "logclient" );
			break;

		// No folder is set, so DataFolderName falls back to the game server host; update server
		// and date pattern keep their defaults.
		case GameID.Monilukutaito:
			brandName = "Monilukutaito";
			gameName = "Monilukutaito";
			executableName = "Monilukutaito";
			locale = LanguageCode.SHORT_CODE_SU;
			UseCommonStorage = true;

			_authServerSettings = new ServerSettings( "https", "auth-1.example",		443, "authclient" );
			_gameServerSettings = new ServerSettings( "https", "game-11.example",		443, "gameclient" );
			_logServerSettings = new ServerSettings( "https", "log-11.example",			443, "logclient" );

			break;

		// Builds no endpoints and no folder, so auth, game and log are null and DataFolderName
		// uses the fixed fallback.
		case GameID.SelvelixTanzania:
			brandName = "SelvelixTanzania";
			gameName = "SelvelixTanzania";
			executableName = "SelvelixTanzania";
			locale = LanguageCode.SHORT_CODE_FI;
			UseCommonStorage = true;
			break;

		// Folder and error and feedback hosts are set, but no auth, game or log endpoint.
		case GameID.RenviLorEditable:
			brandName = "RenviLor";
			gameName = "RenviLorEditable";
			executableName = "RenviLorEditable";
			locale = LanguageCode.SHORT_CODE_EN;
			UseCommonStorage = false;
			_dataFolderName = "RenviLorEditable";
			_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example";

			break;

		case GameID.RenviLor_Greenland :
			brandName = "RenviLor";
			gameName = "RenviLorGreenland";
			executableName = "RenviLorGreenland";
			locale = LanguageCode.SHORT_CODE_KL;
			UseCommonStorage = false;
			_dataFolderName = "renvilor-common";
			_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example"; 
			_authServerSettings = new ServerSettings( "https", "auth-2.example",	443, "authclient");
			_gameServerSettings = new ServerSettings( "https", "game-3.example",	443, "gameclient");
			_logServerSettings = new ServerSettings( "https", "log-3.example",	443, "logclient");
			break;

    // Like RenviLor_Greenland in folder and error and feedback hosts, but builds no auth, game or
    // log endpoint.
    case GameID.RenviLor_Cyprus :
       brandName = "RenviLor";
        gameName = "RenviLorCyprus";
        executableName = "RenviLorCyprus";
         locale = LanguageCode.SHORT_CODE_EL; 
		UseCommonStorage = false;
		_dataFolderName = "renvilor-common";
		_errorServerSettings.ServerName = _feedbackServerSettings.ServerName = "feedback.example"; 
			break;

		// Does not rename the error and feedback hosts, so they stay on "data-server.example"
		// while its other endpoints use game-12 and log-12.
		case GameID.RenviLorFlemish:
			brandName = "RenviLor";
			gameName = "RenviLorFlemish";
			executableName = "RenviLorFlemish";
			locale = LanguageCode.SHORT_CODE_NL;
			UseCommonStorage = false;
			_dataFolderName = "RenviLorFlemish";			
			_authServerSettings = new ServerSettings( "https", "auth-1.example",		443, "authclient" );
			_gameServerSettings = new ServerSettings( "https", "game-12.example", 			443, "gameclient" );
			_logServerSettings = new ServerSettings( "https", "log-12.example",			443, "logclient" );
			break;
		}
	}
}

}
