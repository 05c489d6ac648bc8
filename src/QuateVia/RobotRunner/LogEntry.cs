/*
 * One captured log message with its severity, time, text and stack trace.
 */
using UnityEngine;
using System;

namespace QuateVia.RobotRunner{
    [System.Serializable]
    public struct LogEntry {
        public LogType type;
        public System.DateTime timeStamp;
        public string message;
        public string stackTrace;
    }
}
