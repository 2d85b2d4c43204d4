// Stand-in for Unity Analytics (engine replaced by a plain .NET stand-in; events are kept in memory, nothing is sent).
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        private static readonly List<KeyValuePair<string, IDictionary<string, object>>> _events =
            new List<KeyValuePair<string, IDictionary<string, object>>>();

        /// <summary>
        /// Stand-in only: a copy of every custom event sent so far, oldest first, for tests.
        /// </summary>
        public static List<KeyValuePair<string, IDictionary<string, object>>> SentEvents
        {
            get
            {
                lock (_events)
                {
                    return new List<KeyValuePair<string, IDictionary<string, object>>>(_events);
                }
            }
        }

        /// <summary>
        /// Stand-in only: forgets the recorded events.
        /// </summary>
        public static void ClearSentEvents()
        {
            lock (_events)
            {
                _events.Clear();
            }
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName))
            {
                return AnalyticsResult.InvalidData;
            }
            // The data is copied, so later changes by the caller do not alter what was sent.
            var copy = eventData == null
                ? new Dictionary<string, object>()
                : new Dictionary<string, object>(eventData);
            lock (_events)
            {
                _events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, copy));
            }
            return AnalyticsResult.Ok;
        }
    }
}
