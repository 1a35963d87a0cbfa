// Stand-in for UnityEngine.Events.UnityEvent (Unity engine, not available here): keeps the listeners
// added at runtime and calls them in order on Invoke. The UnityAction delegates are in CoreLoop.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    [Serializable]
    public abstract class UnityEventBase {
        [NonSerialized] List<Delegate> m_calls;
        internal List<Delegate> calls { get { return m_calls ?? (m_calls = new List<Delegate>()); } }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        /// <summary>
        /// Persistent listeners set in the inspector are never called here, unlike Unity.
        /// </summary>
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase {
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
}
