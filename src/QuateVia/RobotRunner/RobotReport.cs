/*
 * Records the outcome of a run (success flag, start and end times, duration, project path and
 * name, log entries) and saves it to or loads it from a UTF-8 JSON file. RobotReport handles the
 * file and byte work and hands the field mapping to RobotReportJSONSerializer. The serializer
 * writes times as tick-count strings and the log type as an int, and its Deserialize reads them
 * back in that same layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia.RobotRunner
{
	/// <summary>
	/// Contains resulting information of a finished robot run
	/// </summary>
	[Serializable]
	public class RobotReport
	{
		public bool succeeded;
		/// <summary>
		/// These times are saved as tick counts, so they round-trip to the 100-nanosecond tick.
		/// </summary>
		public DateTime startTime, endTime;
		public TimeSpan runTime;
		public string projectPath;
		public string projectName;
		public List<LogEntry> logEntries;

		public RobotReport()
		{

		}

		/// <summary>
		/// Builds the JSON tree, turns it into text and encodes the text as UTF-8; Deserialize
		/// decodes with the same encoding.
		/// </summary>
		public byte[] Serialize()
		{
			JSONObject jObj = RobotReportJSONSerializer.Serialize(this);
			string jsonString = jObj.ToString(true);
			return Encoding.UTF8.GetBytes(jsonString);
		}

		public void Serialize(string filePath)
		{
			FileInfo fInfo = new FileInfo(filePath);
			// Any existing file is deleted before a fresh one is created.
			if (fInfo.Exists)
			{
				fInfo.Delete();
			}

			byte[] bytes = this.Serialize();
			using (MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length))
			{
				Debug.Log("Serializigin robot report \"" + projectName + "\" to " + fInfo.FullName);
				using (FileStream file = fInfo.Create())
				{
					stream.Seek(0, SeekOrigin.Begin);
					CopyStream(stream, file);
				}
			}
		}

		public static void CopyStream(Stream input, Stream output)
		{
			// Copies in 32 KB chunks until Read returns 0, writing only the count actually read,
			// so a short final chunk adds no extra bytes.
			byte[] buffer = new byte[32768];
			int read;
			while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				output.Write(buffer, 0, read);
			}
		}

		public static RobotReport Deserialize(string path)
		{
			FileInfo fInfo = new FileInfo(path);
			// Stays null when the file does not exist, so callers must check the result.
			RobotReport report = null;
			if (fInfo.Exists)
			{
				using (StreamReader reader = new StreamReader(fInfo.OpenRead(), Encoding.UTF8))
				{
					string jsonText = reader.ReadToEnd();
					reader.Close();
					JSONObject jObj = new JSONObject(jsonText, false);
					report = RobotReportJSONSerializer.Deserialize(jObj);
				}
			}

			Debug.Log("Deserializigin robot report from " + fInfo.FullName + (report != null ? " succeeded" : " failed"));
			return report;
		}
	}

	/// <summary>
	/// Handles serialization for generic-use robot runs
	/// </summary>
	public static class RobotReportJSONSerializer
	{

		public static JSONObject Serialize(RobotReport report)
		{
			JSONObject obj = new JSONObject(JSONObject.Type.OBJECT);
			obj.AddField("succeeded", report.succeeded);
			// Ticks are written as strings, e.g. a one-second runTime becomes "10000000", and
			// GetFromLongField parses them back.
			obj.AddField("startTime", report.startTime.Ticks.ToString());
			obj.AddField("endTime", report.endTime.Ticks.ToString());
			obj.AddField("runTime", report.runTime.Ticks.ToString());
			obj.AddField("projectPath", report.projectPath);
			obj.AddField("projectName", report.projectName);
			JSONObject logEntries = new JSONObject(JSONObject.Type.ARRAY);
			foreach (LogEntry entry in report.logEntries)
			{
				JSONObject entryObj = new JSONObject(JSONObject.Type.OBJECT);
				// The log type is stored as its integer value and cast back to LogType when read.
				entryObj.AddField("type", (int)entry.type);
				entryObj.AddField("timeStamp", entry.timeStamp.Ticks.ToString());
				entryObj.AddField("message", entry.message);
				entryObj.AddField("stackTrace", entry.stackTrace);
				logEntries.Add(entryObj);
			}

			obj.AddField("logEntries", logEntries);
			return obj;
		}

		/// <summary>
		/// Reads a string field holding a tick count and builds T through its constructor taking
		/// one long, as DateTime and TimeSpan have; e.g. "10000000" gives a one-second TimeSpan.
		/// Returns false and leaves target as it was if the field is absent or not a valid long.
		/// </summary>
		private static bool GetFromLongField<T>(JSONObject jsonObject, ref T target, string fieldName) where T : new()
		{
			string ticksText = null;
			if (jsonObject.GetField(ref ticksText, fieldName))
			{
				var ticks = 0L;
				if (long.TryParse(ticksText, out ticks))
				{
					target = (T)Activator.CreateInstance(typeof(T), new object[] { ticks });
					return true;
				}
			}
			return false;
		}

		public static RobotReport Deserialize(JSONObject jsonReport)
		{
			RobotReport report = new RobotReport();
			jsonReport.GetField(ref report.succeeded, "succeeded");
			jsonReport.GetField(ref report.projectPath, "projectPath");
			jsonReport.GetField(ref report.projectName, "projectName");
			GetFromLongField(jsonReport, ref report.startTime, "startTime");
			GetFromLongField(jsonReport, ref report.endTime, "endTime");
			GetFromLongField(jsonReport, ref report.runTime, "runTime");

			JSONObject logEntries = jsonReport.GetField("logEntries");
			report.logEntries = new List<LogEntry>(logEntries.Count);
			foreach (JSONObject jEntry in logEntries.list)
			{
				LogEntry entry = new LogEntry();
				jEntry.GetField(ref entry.message, "message");
				jEntry.GetField(ref entry.stackTrace, "stackTrace");
				GetFromLongField(jEntry, ref entry.timeStamp, "timeStamp");
				int entryType = 0;
				jEntry.GetField(ref entryType, "type");
				entry.type = (LogType)entryType;
				report.logEntries.Add(entry);
			}
			return report;
		}
	}
}
