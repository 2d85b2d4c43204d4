// Stand-in for Unity's Debug (engine replaced by a plain .NET stand-in): logs to the console and Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object _consoleLock = new object();

        /// <summary>
        /// This stub always returns false, whereas in Unity the property is true in the Editor and
        /// in development builds.
        /// </summary>
        public static bool isDebugBuild
        {
            get { return false; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, ToText(message), CallerStack());
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), CallerStack());
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, ToText(message), CallerStack());
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args), CallerStack());
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, ToText(message), CallerStack());
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), CallerStack());
        }

        public static void LogException(Exception exception)
        {
            string condition = exception.GetType().Name + ": " + exception.Message;
            Write(LogType.Exception, condition, exception.ToString());
        }

        private static string ToText(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        private static string CallerStack()
        {
            // Skips this helper and the Debug method that called it.
            return new StackTrace(2, false).ToString();
        }

        private static void Write(LogType type, string condition, string stackTrace)
        {
            lock (_consoleLock)
            {
                switch (type)
                {
                    case LogType.Log:
                        Console.WriteLine(condition);
                        break;
                    case LogType.Warning:
                        Console.WriteLine("Warning: " + condition);
                        break;
                    default:
                        Console.WriteLine(type + ": " + condition);
                        if (type == LogType.Exception)
                        {
                            Console.WriteLine(stackTrace);
                        }
                        break;
                }
            }
            Application.RaiseLogMessage(condition, stackTrace, type);
        }
    }
}
