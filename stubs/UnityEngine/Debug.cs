// Stand-in for UnityEngine.Debug: the console log on standard output; warnings and errors are prefixed.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(Text(message));

        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + Text(message));

        public static void LogError(object message) => Console.WriteLine("[Error] " + Text(message));

        private static string Text(object message) => message?.ToString() ?? "Null";
    }
}
