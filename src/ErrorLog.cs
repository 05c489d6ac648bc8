using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia;
using System.Runtime.CompilerServices;
using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine.Networking;
using System.Threading;

public class ErrorLog : MonoBehaviour {
	public static bool sendInEditor = false;

	public static long currentPlayerID = -1;

	private bool mustSendToServer = false;

	//We will only send a certain number of errors so that heavily erroring games don't get shut down from spamming the network
	private int errorsSentCount = 0;

	//HashSet of error strings that we know about that aren't useful and we don't want to report home.
	HashSet<string> filterList = new HashSet<string>();

	//List of errors -- errors should never uninit -- the set size can only increase
	List<Log> logs = new List<Log>(200);

	public static bool notifyDevelopersOfErrors = false;

	public struct Log {
		public string logString;
		public string stacktrace;
		public LogType type;
		public bool sent;
		public DateTime time;

		internal JSONObject ToJSON() {
			JSONObject obj = new JSONObject(JSONObject.Type.OBJECT);
			if(sent && (type == LogType.Exception || type == LogType.Error)) {
				obj.AddField("type", LogType.Warning.ToString());
			} else {
				obj.AddField("type", type.ToString());
			}
			obj.AddField("time", time.ToString("yyyy-MM-dd HH:mm:ss:fff"));
			obj.AddField("log", logString);
			if(stacktrace != null) {
				obj.AddField("trace", stacktrace);
			}
			return obj;
		}
	}

	public void Start() {
		//Filter Error List
		filterList.Add("Asynchronous Background loading is only supported in Unity Pro.\nPlease use Application.LoadLevel or Application.LoadLevelAdditive instead.");
		filterList.Add("Failed to get preparsed data.");
		filterList.Add("Failed to get device caps");
		filterList.Add("The loaded level has a different lightmaps mode than the current one.");
	}

	//Just log a single instance of a message
	public static void LogError(string message) {
		LogActual(message, LogType.Error);
	}

//Log something to the console without showing the console
	public static void LogInfo(string message) {
		if(Application.isEditor) {
			UnityEngine.Debug.Log(message);
		}
		else {
			LogActual(message);
		}
	}
	/// <summary>
	/// Logs message without going to the console. This is useful for statistics events.
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="context">Context.</param>
	public static void LogWithoutConsole(string message, UnityEngine.Object context) {
		LogActual(message);
	}
	/// <summary>
	/// Logs message without going to the console. This is useful for statistics events.
	/// </summary>
	/// <param name="message">Message.</param>
	public static void LogWithoutConsole (string message) {
		LogActual (message);
	}
	/// <summary>
	/// Logs message without going to the console. This is useful for statistics events.
	/// </summary>
	/// <param name="message">Message format.</param>
	/// <param name="args">Arguments to fill into message.</param>
	public static void LogWithoutConsole(string message, params object[] args) {
		LogActual(String.Format(message, args));
	}

	private static void LogActual(string message, LogType type = LogType.Log) {
		if (Game.Exited|| Game.Instance == null) {
			return;
		}

		Log log = new Log {
			logString = message,
			type = type,
			time = DateTime.Now
		};

		Game.Instance.GetErrorLogger().logs.Add(log);
	}
		
	public string GetErrorLog(int limitToLastCount) {
		LogActual("Current player: " + currentPlayerID);
		
		JSONObject logs = new JSONObject(JSONObject.Type.ARRAY);
		int start = 0;
		if (limitToLastCount > 0) {
			start = Math.Max(0, this.logs.Count - limitToLastCount);
		}
		for (int i = start; i < this.logs.Count; i++) {
			logs.Add(this.logs[i].ToJSON());
		}
		return logs.ToString(true);
	}

	public void LogHandler(string logString, string stacktrace, LogType type) {

		if (LaunchConfig.Instance.gameID == GameID.AnalysisToolNew || LaunchConfig.Instance.gameID == GameID.AnalysisTool) {
			return;
		}

		if (type == LogType.Error || type == LogType.Exception || type == LogType.Warning) {
			if (Filter(logString)) {
				return;
			}
		}

		if (logs.Count > 0) {
			if (logs[logs.Count - 1].logString == logString) {
				return;
			}
		}

		if (Game.Exited || this == null) {
			return;
		}



		Log log = new Log();
		log.logString = logString;

		if (type == LogType.Exception || type == LogType.Error) {
			// Force a stack trace if one is not given, or it's really short
			if (stacktrace == null || stacktrace.Length <= 1) {
				var trace = new System.Diagnostics.StackTrace(4, true);
				stacktrace = trace.ToString();
			}
			log.stacktrace = stacktrace;
		}

		log.type = type;
		log.time = DateTime.Now;

		logs.Add(log);

		//If it's an exception, don't report dupes
		if (type == LogType.Error || type == LogType.Exception) {
			if (!HasBeenSent(logString, stacktrace)) {
				//Send the error after 2 seconds of this initial we so we could potentially get a bunch of errors out 
				//We also queue it on the UI thread any send it ourselves with a fire and forget method (we can't listen to the response because we might have terminated since then
				if (!mustSendToServer) {
					Loom.QueueOnMainThread (() => StartCoroutine (SendErrorsAfterWait (2)));
				}
				mustSendToServer = true;
			}
		}
	}
	
	//Method to filter errors
	private bool Filter(string logString) {
		if (logString == null) {
			return false;
		}

		logString = logString.Trim();

		if (logString.Length == 0) {
			return true;
		}

		foreach (string item in filterList) {
			if (logString.IndexOf(item, StringComparison.OrdinalIgnoreCase) != -1) {
				return true;
			}
		}
		return false;
	}

	//Has this exception been sent
	private bool HasBeenSent(string logString, string stacktrace) {
		for (int i = 0; i < logs.Count; i++) {
			Log log = logs[i];
			if (log.sent) {
				if (log.logString == logString && log.stacktrace == stacktrace) {
					return true;
				}
			}
		}
		return false;
	}

	public void OnApplicationQuit() {
		SendErrorsWithoutWaiting();
	}

	public void OnApplicationPause() {
		SendErrorsWithoutWaiting();
	}

	//Method to send our error log to the server (fire and forget)
	private void SendErrorsWithoutWaiting() {
		UnityWebRequestAsyncOperation sending = SendErrors(LaunchConfig.Instance);

		if (sending != null) {
			//Wait for it to send -- it doesn't send to a thread because when the app is quitting, who knows if the thread would be cleaned up or not!

			float end = Time.realtimeSinceStartup + 10;
			while (!sending.isDone && Time.realtimeSinceStartup < end) {
				if (Game.Exited) {
					//App is exiting, no point in waiting or trying to send errors...
					return;
				}
				Thread.Sleep(1);
			}

			UnityEngine.Debug.Log("Error log sent");
		}

		if (sendingToServerRightNow != null) {
			UnityEngine.Debug.Log ("Waiting for error log to be sent");
			float end = Time.realtimeSinceStartup + 10;
			while (sendingToServerRightNow != null && !sendingToServerRightNow.isDone && Time.realtimeSinceStartup < end) {
				if (Game.Exited) {
					//App is exiting, no point in waiting or trying to send errors...
					return;
				}
				Thread.Sleep(1);
			}
		}
	}

	private UnityWebRequestAsyncOperation sendingToServerRightNow;
	//Method to send our error log to the server -- possibly after a wait occurs
	IEnumerator SendErrorsAfterWait(float timeToWait) {
		float timeoutTime = Time.realtimeSinceStartup + timeToWait;
		while (Time.realtimeSinceStartup < timeoutTime) {
			yield return null;
		}

		 sendingToServerRightNow = SendErrors(LaunchConfig.Instance);
		yield return sendingToServerRightNow;
		sendingToServerRightNow = null;
	}

	/// <summary>
	/// Sends the errors off to the server, if any are present.
	/// </summary>
	/// <param name="launchConfig">The launch configuation. This is passed along in case we threw such an early exception that that hasn't been set yet.</param>
	/// <returns>Callable coroutine if the sending process occurred, null otherwise.</returns>
	private UnityWebRequestAsyncOperation SendErrors(LaunchConfig launchConfig) {
		if(mustSendToServer) {
			mustSendToServer = false;
			errorsSentCount ++;

			//Note that we assume the server will get what we pass it
			string logPath = GetErrorLog(500);
			
			//Mark the log as already sent
			for(int i=0;i<logs.Count;i++) {
				Log log = logs[i];
				log.sent = true;
				logs[i] = log;
			}

			if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor) {
				if (!sendInEditor) {
					return null;
				}
			}

			WWWForm form = new WWWForm();

			form.AddBinaryData("log", Encoding.UTF8.GetBytes(logPath));
			form.AddField("version", VersionInfo.Instance.buildDate.UnixTimeStampMilliSeconds() + "");
			form.AddField("game", launchConfig.GameName + "/" + ((int)LaunchConfig.Instance.gameID));
			if (notifyDevelopersOfErrors) {
				form.AddField("notifyDevelopersOfErrors", "true");
			}
			form.AddField("device", SystemInfo.operatingSystem + "/" + SystemInfo.deviceType + "/" + SystemInfo.deviceModel + "/" + SystemInfo.deviceName);


			UnityWebRequest request = UnityWebRequest.Post(launchConfig.ErrorServerSettings.ServerURL, form);
			return request.SendWebRequest();
		}

		return null;
	}
}
