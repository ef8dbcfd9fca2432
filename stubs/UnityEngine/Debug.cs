// Stand-in for the Unity engine's Debug (UnityEngine): log lines go to the console (warnings and
// errors to standard error, with a "Warning: " / "Error: " prefix).
using System;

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

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + Text(message));
        }
    }
}
