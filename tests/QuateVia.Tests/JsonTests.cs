/*
 * Checks that JSON written by the game reads back. The error log's output is parsed both with
 * System.Text.Json and with the game's JSONObject reader. A RobotReport is written to a temporary
 * file, read back with Deserialize, and compared field by field. The constructor resets the engine
 * and turns console logging off before each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using QuateVia.RobotRunner;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>JSON that the game writes with JSONObject (the stand-in over Newtonsoft.Json) reads back.</summary>
    public class JsonTests
    {
        public JsonTests()
        {
            Engine.Reset();
            Engine.LogToConsole = false;
        }

        [Fact]
        public void ErrorLogWritesItsLogsAsJson()
        {
            // LaunchConfig.Instance is static, so the previous config is put back in the finally
            // block whether or not the checks pass.
            var previousConfig = LaunchConfig.Instance;
            LaunchConfig.Instance = new LaunchConfig(GameID.Ekapeli_Alku);
            try
            {
                // The ErrorLog component is created while the Ekapeli_Alku launch config is set.
                CheckLogsAsJson(new UnityEngine.GameObject("ErrorLog").AddComponent<ErrorLog>());
            }
            finally
            {
                LaunchConfig.Instance = previousConfig;
            }
        }

        private static void CheckLogsAsJson(ErrorLog errorLog)
        {
            // The warning text holds quotes and a newline, which the JSON must escape and give
            // back unchanged. The stack trace is null.
            errorLog.LogHandler("Texture \"grass\" not found\nin level 3", null, UnityEngine.LogType.Warning);
            errorLog.LogHandler("Level started", null, UnityEngine.LogType.Log);

            // Both logs come back in one JSON string.
            string json = errorLog.GetErrorLog(0);

            // Valid JSON for any reader: an array of the two logs.
            using (var document = JsonDocument.Parse(json))
            {
                var logs = document.RootElement;
                Assert.Equal(JsonValueKind.Array, logs.ValueKind);
                Assert.Equal(2, logs.GetArrayLength());
                Assert.Equal("Warning", logs[0].GetProperty("type").GetString());
                Assert.Equal("Texture \"grass\" not found\nin level 3", logs[0].GetProperty("log").GetString());
                // The time has date, hours, minutes and seconds, with the milliseconds after a
                // colon rather than a dot.
                Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}:\d{3}$", logs[0].GetProperty("time").GetString());
                // The null stack trace leaves no trace field at all.
                Assert.False(logs[0].TryGetProperty("trace", out _));
                Assert.Equal("Log", logs[1].GetProperty("type").GetString());
            }

            // And for the game's own reader, JSONObject.
            var read = new JSONObject(json, false);
            // The two logs read back as a list of two items.
            Assert.Equal(2, read.Count);
            string text = null;
            // GetField returns true when the field exists, and it fills text through the ref
            // parameter.
            Assert.True(read.list[1].GetField(ref text, "log"));
            Assert.Equal("Level started", text);
        }

        [Fact]
        public void RobotReportFileReadsBack()
        {
            // The strings hold backslashes, quotes, letters outside ASCII and newlines. One stack
            // trace has two lines and the other is empty, so escaping is tested in both
            // directions.
            var report = new RobotReport
            {
                succeeded = true,
                startTime = new DateTime(2024, 3, 1, 10, 0, 0),
                endTime = new DateTime(2024, 3, 1, 10, 5, 30),
                runTime = TimeSpan.FromSeconds(330),
                projectPath = "C:\\robots\\\"quoted\" path",
                projectName = "Ääkköset ja \"lainaus\"\nrivi",
                logEntries = new List<LogEntry>
                {
                    new LogEntry { type = LogType.Warning, timeStamp = new DateTime(2024, 3, 1, 10, 1, 0), message = "first", stackTrace = "at A()\nat B()" },
                    new LogEntry { type = LogType.Error, timeStamp = new DateTime(2024, 3, 1, 10, 2, 0), message = "second", stackTrace = "" },
                },
            };

            // A unique temporary file name per run; it is deleted in the finally block.
            string path = Path.Combine(Path.GetTempPath(), "robot-report-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                // Writes the whole report, then reads it back from the same path.
                report.Serialize(path);
                var read = RobotReport.Deserialize(path);

                Assert.True(read.succeeded);
                // Times and the run time must come back exactly equal, not just close.
                Assert.Equal(report.startTime, read.startTime);
                Assert.Equal(report.endTime, read.endTime);
                Assert.Equal(report.runTime, read.runTime);
                Assert.Equal(report.projectPath, read.projectPath);
                Assert.Equal(report.projectName, read.projectName);
                Assert.Equal(2, read.logEntries.Count);
                Assert.Equal(LogType.Warning, read.logEntries[0].type);
                Assert.Equal("at A()\nat B()", read.logEntries[0].stackTrace);
                Assert.Equal(report.logEntries[1].timeStamp, read.logEntries[1].timeStamp);
                Assert.Equal("second", read.logEntries[1].message);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
