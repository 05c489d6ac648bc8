// Stand-in for the Unity engine: not Unity's code. Where Debug's messages go: the console (unless
// Engine.LogToConsole is false) and Application's log events.
using System;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Writes each Debug message to the console when Engine.LogToConsole is set, under one lock so
    /// threads don't interleave lines, then raises Application's log event unless five raises are
    /// already nested on the calling thread.
    /// </summary>
    internal static class LogOutput
    {
        private static readonly object s_ConsoleLock = new object();

        [ThreadStatic]
        private static int s_Depth;

        internal static void Write(LogType type, string message, Exception exception)
        {
            if (message == null)
            {
                message = "Null";
            }
            if (Engine.LogToConsole)
            {
                lock (s_ConsoleLock)
                {
                    switch (type)
                    {
                        case LogType.Log:
                            Console.Out.WriteLine(message);
                            break;
                        case LogType.Warning:
                            Console.Out.WriteLine("Warning: " + message);
                            break;
                        case LogType.Exception:
                            Console.Error.WriteLine(exception != null ? exception.ToString() : message);
                            break;
                        default:
                            Console.Error.WriteLine(type + ": " + message);
                            break;
                    }
                }
            }
            if (s_Depth > 4)
            {
                return;
            }
            s_Depth++;
            try
            {
                Application.RaiseLog(message, type, exception);
            }
            finally
            {
                s_Depth--;
            }
        }

        internal static string StackTraceText(Exception exception)
        {
            if (exception != null)
            {
                return exception.StackTrace ?? string.Empty;
            }
            return new StackTrace(4, true).ToString();
        }
    }
}
