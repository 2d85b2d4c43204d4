// Stand-in for Unity's UnityEventBase (engine replaced by a plain .NET stand-in).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Holds the listeners added at run time; nothing is set in an inspector here.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> _listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        protected void AddDelegate(Delegate call)
        {
            if (call == null)
            {
                throw new ArgumentNullException("call");
            }
            _listeners.Add(call);
        }

        protected void RemoveDelegate(Delegate call)
        {
            // Removes every registration of that call, as Unity does.
            _listeners.RemoveAll(d => d.Equals(call));
        }

        /// <summary>
        /// A copy of the listeners, so a listener added or removed during Invoke takes effect next time.
        /// </summary>
        protected Delegate[] GetListeners()
        {
            return _listeners.ToArray();
        }
    }
}
