using System;
using System.Collections.Generic;
using System.Globalization;

namespace UUNI.Utilities
{
    /// <summary>
    /// The game's log front end. Every line is written through UnityEngine.Debug with a
    /// "#### [Level yyyy-MM-dd HH:mm:ss.fffff] " prefix (LogManager strips that prefix again), so
    /// Application.logMessageReceived sees every error. Debug and Warn lines are written only in a
    /// development build (Setup) or after ForceAllOutput; while filters are set, only Debug lines
    /// that contain one of them are written. Errors are always written.
    /// </summary>
    public static class Debugger
    {
        private static readonly object _lock = new object();
        private static readonly List<string> _filters = new List<string>();
        private static bool _outputEnabled = true;
        private static bool _forceAllOutput;

        /// <summary>
        /// Turns Debug and Warn output on for a development build and off otherwise.
        /// </summary>
        public static void Setup(bool developmentBuild)
        {
            _outputEnabled = developmentBuild;
        }

        /// <summary>
        /// From now on every level is written, whatever Setup said.
        /// </summary>
        public static void ForceAllOutput()
        {
            _forceAllOutput = true;
        }

        /// <summary>
        /// Adds a text that Debug lines must contain to be written.
        /// </summary>
        public static void AddFilter(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return;
            }
            lock (_lock)
            {
                if (!_filters.Contains(filter))
                {
                    _filters.Add(filter);
                }
            }
        }

        public static void ClearFilter()
        {
            lock (_lock)
            {
                _filters.Clear();
            }
        }

        public static void Debug(object message)
        {
            Debug(ToText(message), new object[0]);
        }

        public static void Debug(string format, params object[] args)
        {
            if (!Enabled)
            {
                return;
            }
            string message = Format(format, args);
            if (!PassesFilters(message))
            {
                return;
            }
            UnityEngine.Debug.Log(Prefix("Debug") + message);
        }

        public static void Warn(string format, params object[] args)
        {
            if (!Enabled)
            {
                return;
            }
            UnityEngine.Debug.LogWarning(Prefix("Warn") + Format(format, args));
        }

        public static void Error(Exception exception)
        {
            UnityEngine.Debug.LogError(Prefix("Error") + ToText(exception));
        }

        public static void Error(object message)
        {
            Error(ToText(message), new object[0]);
        }

        public static void Error(string format, params object[] args)
        {
            UnityEngine.Debug.LogError(Prefix("Error") + Format(format, args));
        }

        private static bool Enabled
        {
            get { return _outputEnabled || _forceAllOutput; }
        }

        private static bool PassesFilters(string message)
        {
            lock (_lock)
            {
                if (_filters.Count == 0)
                {
                    return true;
                }
                foreach (var filter in _filters)
                {
                    if (message.Contains(filter))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private static string Prefix(string level)
        {
            return string.Format(CultureInfo.InvariantCulture, "#### [{0} {1:yyyy-MM-dd HH:mm:ss.fffff}] ", level, DateTime.Now);
        }

        /// <summary>
        /// A message without arguments is written as it is, so braces in it need no escaping.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (format == null)
            {
                return "Null";
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }
            return string.Format(format, args);
        }

        private static string ToText(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
