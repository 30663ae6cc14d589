// Stand-in for UnityEngine.Debug: the log goes to the console (warnings and errors marked) and to
// Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        internal static void LogExceptionInternal(Exception e)
        {
            Application.Report(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? string.Empty);
            Console.WriteLine("Exception: " + e);
        }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            // Handlers of Application.logMessageReceived get an empty stack trace here, where
            // Unity by default passes the stack of the calling script.
            Application.Report(type, text, string.Empty);
            switch (type)
            {
                case LogType.Warning:
                    Console.WriteLine("Warning: " + text);
                    break;
                case LogType.Error:
                    Console.WriteLine("Error: " + text);
                    break;
                default:
                    Console.WriteLine(text);
                    break;
            }
        }
    }
}
