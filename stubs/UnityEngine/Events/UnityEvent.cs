// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with real listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate call)
        {
            if (call != null) listeners.Add(call);
        }

        /// <summary>
        /// Only the first matching entry is removed, so a listener added twice still runs once;
        /// Unity's RemoveListener drops every runtime entry with the same target and method.
        /// </summary>
        protected void Remove(Delegate call) => listeners.Remove(call);

        public void RemoveAllListeners() => listeners.Clear();

        protected IEnumerable<T> Listeners<T>() where T : Delegate
        {
            foreach (var d in listeners.ToArray()) yield return (T)d;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (var d in Listeners<UnityAction>()) d();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var d in Listeners<UnityAction<T0>>()) d(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var d in Listeners<UnityAction<T0, T1>>()) d(arg0, arg1);
        }
    }
}
