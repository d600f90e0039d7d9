// Stand-in for the Unity engine: UnityEvent and UnityAction (UnityEngine.Events).
// Listeners run in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added in code are kept; Unity's UnityEvent also invokes persistent
        /// listeners set in the inspector.
        /// </summary>
        internal readonly List<Delegate> listeners = new List<Delegate>();

        internal void Add(Delegate d)
        {
            if (d != null)
                listeners.Add(d);
        }

        internal void Call(Action<Delegate> call)
        {
            foreach (Delegate d in listeners.ToArray())
                call(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void Invoke()
        {
            Call(d => ((UnityAction)d)());
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void Invoke(T0 arg0)
        {
            Call(d => ((UnityAction<T0>)d)(arg0));
        }
    }
}
