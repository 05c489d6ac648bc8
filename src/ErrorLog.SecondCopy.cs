/*
 * Keeps incoming log messages in an in-memory list and uploads them as a JSON array to an error
 * server. LogHandler stores each message, drops filtered errors, and on a new error or exception
 * starts a coroutine that sends two seconds later; mustSendToServer stops a second coroutine from
 * starting before that send runs. SendErrors packs the last 500 entries and marks every entry
 * sent, which HasBeenSent uses to skip repeats. On pause or quit a send is forced and the main
 * thread waits up to ten seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Text;
using QuateVia;
using System.Threading;
using UnityEngine.UI;
using Analytics;
using GraphoSerialization;

public class ErrorLog: MonoBehaviour {

	public struct Log {
		public string logString;
		public string stacktrace;
		public LogType type;
		public bool sent;
		public DateTime time;

		internal JSONObject ToJSON() {
			JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);
			
			// Warnings and errors already uploaded are written as plain Log on later uploads,
			// while Exception entries keep their type even after they are sent.
			if (sent && (type == LogType.Warning || type == LogType.Error)){
				jsonObject.AddField("type", LogType.Log.ToString()); //Mark as sent
			} else {
				jsonObject.AddField("type", type.ToString());
			}
			
			jsonObject.AddField("time", time.ToString("yyyy-MM-dd HH:mm:ss:fff"));
			jsonObject.AddField("log", logString);
			if (stacktrace != null)
				jsonObject.AddField("trace", stacktrace);

			return jsonObject;
		}
	}

	public static bool sendInEditor;

	private HashSet<string> filterList = new HashSet<string>();

	/// <summary>
	/// The 200 is only the starting capacity: entries are added and updated here but never removed.
	/// </summary>
	List<Log> logs = new List<Log>(200);

	/// <summary>
	/// Set while a new error waits to be sent, so only the first such error starts a coroutine and
	/// later ones join the same upload.
	/// </summary>
	private bool mustSendToServer;

	private int errorsSentCount;

	public static bool notifyDevelopersOfErrors;

	public void Start()
	{
		filterList.Add("Asynchronous Background loading is only supported in Unity Pro.\nPlease use Application.LoadLevel or Application.LoadLevelAdditive instead.");
		filterList.Add("Failed to get preparsed data.");
		filterList.Add("Failed to get device caps");
	}

	public void LogHandler(string logString, string stacktrace, LogType type) {
		if (type == LogType.Error || type == LogType.Exception) {
			if( Filter(logString) ) {
				return;
			}
		}

		Log log = new Log();
		log.logString = logString;
		if (type == LogType.Exception || type == LogType.Error) {
			log.stacktrace = stacktrace;
		}
		log.type = type;
		log.time = System.DateTime.Now;
		logs.Add(log);

		if (type == LogType.Error || type == LogType.Exception) {
			// An error whose text and trace match an entry already uploaded is still stored but
			// schedules no new send.
			if (!HasBeenSent(logString, stacktrace)) {
				if (!mustSendToServer) {
					StartCoroutine(SendErrorsAfterWait(2));
				}
				mustSendToServer = true;
			}
		}
	}

	bool Filter(string logString) {
		if (logString == null) {
			return false;
		}
		// A null message passes unfiltered, but an empty or whitespace-only one is dropped.
		if (logString.Trim().Length == 0) {
			return true;
		}

		foreach(string filter in filterList) {
			// Each filter is matched case-insensitively anywhere inside the message.
			if( logString.IndexOf(filter, StringComparison.InvariantCultureIgnoreCase) != -1 ) {
				return true;
			}
		}

		return false;
	}

	bool HasBeenSent(string logString, string stacktrace) {
		for (int i=0; i<logs.Count; i++) {
			Log log = logs[i];
			if(log.sent == true && log.logString == logString && log.stacktrace == stacktrace) {
				return true;
			}	
		}

		return false;
	}

	public static void LogError(string message) {
		LogActual(message, LogType.Error);
	}

	public static void LogInfo(string message) {
		if (Application.isEditor) {
			Debug.Log(message);
		} else {
			LogActual(message);
		}
	}
	/// <summary>
	/// Entries added here skip Filter and HasBeenSent and never schedule a send, so they only reach
	/// the server with the next upload that an error triggers.
	/// </summary>
	private static void LogActual(string message, LogType type = LogType.Log){
		if (Game.Exited)
		{
			//Do not log when exiting.
			return;
		}

		Log log = new Log();
		log.logString = message;
		log.type = type;
		log.time = System.DateTime.Now;
		Game.Instance.GetErrorLogger().logs.Add(log);
	}

	public string GetErrorLog(int limitToLastCount)
	{
		JSONObject error_data = new JSONObject(JSONObject.Type.ARRAY);
		int startIndex=0;
		if( limitToLastCount>0 ) {
			// With 620 entries and a limit of 500, the start is 120 and entries 120 to 619 are
			// written; a limit of zero or less writes them all.
			startIndex = Math.Max(0, logs.Count-limitToLastCount);
		}
		for (int i = startIndex; i < logs.Count; i++)
		{
			error_data.Add (logs[i].ToJSON());
		}
		return error_data.ToString(true);
	}

	public void OnApplicationQuit()
	{
		SendErrorsWithoutWaiting();
	}

	public void OnApplicationPause()
	{
		SendErrorsWithoutWaiting();
	}

	private void SendErrorsWithoutWaiting() {
		// Null when nothing is pending or when running in the editor without sendInEditor.
		WWW www = SendErrors(LaunchConfig.Instance);
		if (www != null) {
			// This blocks the main thread for at most 10 real seconds so the upload can finish
			// before the pause or quit goes ahead.
			float sendTimeout = Time.realtimeSinceStartup + 10;
			while(!www.isDone && Time.realtimeSinceStartup < sendTimeout) {
				if (Game.Exited) {
					return;
				}
				Thread.Sleep(1);
			}
			Debug.Log("Error log sent");
		}

		// Then waits, also for at most 10 seconds, for any upload the delayed coroutine already
		// started.
		if (SendingToServerRightNow != null) {
			Debug.Log("Waiting for error log to be sent");			
			float timeout = Time.realtimeSinceStartup + 10;
			while(SendingToServerRightNow != null && !SendingToServerRightNow.isDone && Time.realtimeSinceStartup < timeout) {
				if (Game.Exited) {
					return;
				}
				Thread.Sleep(1);
			}
		}
	}

	IEnumerator SendErrorsAfterWait(float timeToWait) {
		float timeoutTime = Time.realtimeSinceStartup + timeToWait;
		// Real time is used, so Time.timeScale does not stretch or shrink the delay.
		while(Time.realtimeSinceStartup < timeoutTime) {
			yield return null;
		}
		SendingToServerRightNow = SendErrors(LaunchConfig.Instance);
		yield return SendingToServerRightNow;
		// Cleared so that SendErrorsWithoutWaiting stops waiting once this upload is done.
		SendingToServerRightNow = null;
		Debug.Log("Error log sent");
	}

	WWW SendingToServerRightNow;

	WWW SendErrors(LaunchConfig launchConfig) {
		if (mustSendToServer) {
			// Cleared before the upload, so an error logged while it runs schedules a fresh
			// coroutine.
			mustSendToServer = false;
			Debug.Log("Sending error log");
			errorsSentCount ++;
			string error_string = GetErrorLog(500);
			// Every entry is marked, even those older than the 500 written, and marking comes
			// before the editor check, so skipped editor sends also count as sent.
			for (int i=0; i<logs.Count; i++) {
				Log log = logs[i];
				log.sent = true;
				logs[i] = log;
			}

			if (Application.platform == RuntimePlatform.OSXEditor || 
			    Application.platform == RuntimePlatform.WindowsEditor){
				if (!sendInEditor){
					Debug.Log("Didn't send errors to server because we're running in the editor.");
					return null;
				}
			}

			WWWForm form = new WWWForm();
			form.AddBinaryData("log", Encoding.UTF8.GetBytes(error_string));
			form.AddField("version", VersionInfo.Instance.buildDate.UnixTimeStampMilliSeconds().ToString());
			form.AddField("game", launchConfig.GameName + "/" + LaunchConfig.Instance.gameID);
			if (notifyDevelopersOfErrors) {
				form.AddField("notifyDevelopersOfErrors", "true");
			}
			form.AddField("device", SystemInfo.operatingSystem + "/" + SystemInfo.deviceType + "/" + SystemInfo.deviceModel + "/" + SystemInfo.deviceName);

			return new WWW(launchConfig.ErrorServerSettings.ServerURL, form);
		}
		return null;
	}

}
