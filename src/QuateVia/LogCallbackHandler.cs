using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Lets several handlers receive the log messages. A handler registered twice still gets each
    /// message once. A handler that takes the robot runner's LogType gets the same type by its
    /// number (the two enums have the same order).
    /// </summary>
    public static class LogCallbackHandler
    {
        private static readonly Dictionary<Action<string, string, RobotRunner.LogType>, Application.LogCallback> robotCallbacks =
            new Dictionary<Action<string, string, RobotRunner.LogType>, Application.LogCallback>();

        public static void RegisterLogCallback(Application.LogCallback callback)
        {
            Application.logMessageReceived -= callback;
            Application.logMessageReceived += callback;
        }

        public static void UnregisterLogCallback(Application.LogCallback callback)
        {
            Application.logMessageReceived -= callback;
        }

        public static void RegisterLogCallback(Action<string, string, RobotRunner.LogType> callback)
        {
            UnregisterLogCallback(callback);
            Application.LogCallback wrapper = (logString, stackTrace, type) => callback(logString, stackTrace, (RobotRunner.LogType)(int)type);
            robotCallbacks[callback] = wrapper;
            RegisterLogCallback(wrapper);
        }

        public static void UnregisterLogCallback(Action<string, string, RobotRunner.LogType> callback)
        {
            Application.LogCallback wrapper;
            if (robotCallbacks.TryGetValue(callback, out wrapper))
            {
                robotCallbacks.Remove(callback);
                UnregisterLogCallback(wrapper);
            }
        }
    }
}
