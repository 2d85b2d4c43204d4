// Stand-in for Unity's UnityEvent (engine replaced by a plain .NET stand-in).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveDelegate(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in GetListeners())
            {
                ((UnityAction)d)();
            }
        }
    }
}
