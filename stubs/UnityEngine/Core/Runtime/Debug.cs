// Stand-in for the Unity engine (UnityEngine.Debug): not Unity's code. Messages go through
// Debug.unityLogger to the console (UnityEngine.StandIn.Engine.LogToConsole) and to
// Application.logMessageReceived (main thread) / logMessageReceivedThreaded (any thread), with
// the LogType and a stack trace. Drawing calls draw nothing.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly ILogger s_Logger = new Logger(new LogSink());

        public static ILogger unityLogger
        {
            get { return s_Logger; }
        }

        public static bool isDebugBuild
        {
            get { return Engine.IsDebugBuild; }
        }

        public static void Log(object message)
        {
            s_Logger.Log(LogType.Log, message);
        }

        public static void Log(object message, Object context)
        {
            s_Logger.Log(LogType.Log, message, context);
        }

        public static void LogFormat(string format, params object[] args)
        {
            s_Logger.LogFormat(LogType.Log, format, args);
        }

        public static void LogFormat(Object context, string format, params object[] args)
        {
            s_Logger.LogFormat(LogType.Log, context, format, args);
        }

        public static void LogWarning(object message)
        {
            s_Logger.Log(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            s_Logger.Log(LogType.Warning, message, context);
        }

        public static void LogError(object message)
        {
            s_Logger.Log(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            s_Logger.Log(LogType.Error, message, context);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            s_Logger.LogFormat(LogType.Error, format, args);
        }

        public static void LogErrorFormat(Object context, string format, params object[] args)
        {
            s_Logger.LogFormat(LogType.Error, context, format, args);
        }

        public static void LogException(Exception exception)
        {
            s_Logger.LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            s_Logger.LogException(exception, context);
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
        }

        /// <summary>The handler behind unityLogger: formats and hands the message to the stand-in's log.</summary>
        private sealed class LogSink : ILogHandler
        {
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                string message;
                try
                {
                    // With no arguments the format is kept as written, so doubled braces stay
                    // doubled; Unity's handler passes it through string.Format, which turns "{{"
                    // into "{".
                    message = args == null || args.Length == 0 ? format : string.Format(format, args);
                }
                catch (FormatException)
                {
                    // A malformed format string is logged as written; Unity's handler lets the
                    // FormatException from string.Format reach the caller.
                    message = format;
                }
                LogOutput.Write(logType, message, null);
            }

            public void LogException(Exception exception, Object context)
            {
                if (exception == null)
                {
                    exception = new ArgumentNullException("exception");
                }
                LogOutput.Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception);
            }
        }
    }
}
