/* Stand-in for Unity's Debug and LogType: warnings, errors and exceptions go to standard error and to
   Application.logMessageReceived. */
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(string text, string stack, LogType type)
        {
            Console.Error.WriteLine(text);
            Application.Logged(text, stack, type);
        }
        public static void LogWarning(object message) => Write(message?.ToString() ?? "Null", Environment.StackTrace, LogType.Warning);
        public static void LogError(object message) => Write(message?.ToString() ?? "Null", Environment.StackTrace, LogType.Error);
        public static void LogException(Exception exception) => Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
    }
}
