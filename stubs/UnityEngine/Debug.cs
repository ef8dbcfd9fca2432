// Stand-in for the Unity engine's Debug (UnityEngine): log lines go to the console (warnings and
// errors to standard error, with a "Warning: " / "Error: " prefix).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Debug
    {
        static string Text(object message)
        {
            return message != null ? message.ToString() : "Null";
        }

        public static void Log(object message)
        {
            Console.WriteLine(Text(message));
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + Text(message));
        }

        // Stand-in API: every error logged (a script's exception among them), for tests.
        public static readonly List<string> errors = new List<string>();

        public static void LogError(object message)
        {
            errors.Add(Text(message));
            Console.Error.WriteLine("Error: " + Text(message));
        }
    }
}
