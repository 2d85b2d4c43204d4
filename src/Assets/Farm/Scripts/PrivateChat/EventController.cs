using System;
using System.Collections.Generic;

namespace Assets.Farm.Scripts.PrivateChat
{
    /// <summary>
    /// Named events between the private chat parts: a handler gets the event name and one text
    /// argument (a guid, an index, "guid,currentIndex,newIndex" or a message text).
    /// </summary>
    public class EventController
    {
        private static EventController _instance;

        private readonly Dictionary<string, Action<string, string>> _events = new Dictionary<string, Action<string, string>>();

        public static EventController GetInstance()
        {
            if (_instance == null)
            {
                _instance = new EventController();
            }
            return _instance;
        }

        public void AddEvent(string eventName, Action<string, string> handler)
        {
            Action<string, string> handlers;
            _events.TryGetValue(eventName, out handlers);
            _events[eventName] = handlers + handler;
        }

        public void RemoveEvent(string eventName, Action<string, string> handler)
        {
            Action<string, string> handlers;
            if (!_events.TryGetValue(eventName, out handlers))
            {
                return;
            }
            handlers -= handler;
            if (handlers == null)
            {
                _events.Remove(eventName);
            }
            else
            {
                _events[eventName] = handlers;
            }
        }

        /// <summary>
        /// Calls every handler of the event in the order they were added; an event nobody listens
        /// to is dropped.
        /// </summary>
        public void SendEvent(string eventName, string args = null)
        {
            Action<string, string> handlers;
            if (_events.TryGetValue(eventName, out handlers))
            {
                handlers(eventName, args);
            }
        }
    }
}
