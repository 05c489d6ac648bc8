// Stand-in for the Unity engine (UnityEngine.Logger): not Unity's code. Filters by type and hands
// the message to its handler (for Debug.unityLogger, the stand-in's console and log events).
using System;

namespace UnityEngine
{
    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler)
        {
            this.logHandler = logHandler;
            logEnabled = true;
            filterLogType = LogType.Log;
        }

        public ILogHandler logHandler { get; set; }

        public bool logEnabled { get; set; }

        public LogType filterLogType { get; set; }

        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled)
            {
                return false;
            }
            if (logType == LogType.Exception)
            {
                return true;
            }
            if (filterLogType != LogType.Exception)
            {
                return logType <= filterLogType;
            }
            return false;
        }

        private static string GetString(object message)
        {
            if (message == null)
            {
                return "Null";
            }
            IFormattable formattable = message as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            }
            return message.ToString();
        }

        public void Log(LogType logType, object message)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, null, "{0}", GetString(message));
            }
        }

        public void Log(LogType logType, object message, Object context)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, context, "{0}", GetString(message));
            }
        }

        public void Log(object message)
        {
            Log(LogType.Log, message);
        }

        public void Log(string tag, object message)
        {
            if (IsLogTypeAllowed(LogType.Log))
            {
                logHandler.LogFormat(LogType.Log, null, "{0}: {1}", tag, GetString(message));
            }
        }

        public void LogWarning(string tag, object message)
        {
            if (IsLogTypeAllowed(LogType.Warning))
            {
                logHandler.LogFormat(LogType.Warning, null, "{0}: {1}", tag, GetString(message));
            }
        }

        public void LogError(string tag, object message)
        {
            if (IsLogTypeAllowed(LogType.Error))
            {
                logHandler.LogFormat(LogType.Error, null, "{0}: {1}", tag, GetString(message));
            }
        }

        public void LogFormat(LogType logType, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, null, format, args);
            }
        }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (IsLogTypeAllowed(logType))
            {
                logHandler.LogFormat(logType, context, format, args);
            }
        }

        public void LogException(Exception exception)
        {
            if (logEnabled)
            {
                logHandler.LogException(exception, null);
            }
        }

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled)
            {
                logHandler.LogException(exception, context);
            }
        }
    }
}
