// Stand-in of UnityEngine.Events: UnityAction delegates and UnityEvent (runtime listeners only).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listener list shared by the event kinds; Invoke calls a snapshot in the order added.</summary>
    public abstract partial class UnityEventBase
    {
        internal readonly List<Delegate> _listeners = new List<Delegate>();

        internal List<Delegate> Snapshot() => _listeners.ToList();
    }

    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
