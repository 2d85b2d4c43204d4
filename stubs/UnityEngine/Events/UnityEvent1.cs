// Stand-in for Unity's UnityEvent<T0> (engine replaced by a plain .NET stand-in).
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in GetListeners())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
