/*
 * Imitates Unity's event types with a plain list of delegates kept in the base class. Each generic
 * UnityEvent adds to and removes from that shared list. Invoke calls a copy of the list in order,
 * so a listener added or removed during a call only matters from the next Invoke.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined = 0, Void = 1, Object = 2, Int = 3, Float = 4, String = 5, Bool = 6 }
    public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

    /// <summary>Listeners added at run time (no persistent, inspector-wired listeners exist here).</summary>
    [Serializable]
    public abstract class UnityEventBase : ISerializationCallbackReceiver
    {
        private readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected UnityEventBase() { }

        internal void AddDelegate(Delegate d) { if (d != null) m_Listeners.Add(d); }

        internal void RemoveDelegate(Delegate d)
        {
            if (d == null) return;
            for (int i = m_Listeners.Count - 1; i >= 0; i--)
                if (m_Listeners[i].Equals(d)) { m_Listeners.RemoveAt(i); }
        }

        internal Delegate[] Snapshot() => m_Listeners.ToArray();

        internal int ListenerCount => m_Listeners.Count;

        public void RemoveAllListeners() => m_Listeners.Clear();
        /// <summary>
        /// Always 0 in this stub, because no inspector-wired listeners exist here. Unity counts the
        /// persistent listeners serialized with the event.
        /// </summary>
        public int GetPersistentEventCount() => 0;
        public Object GetPersistentTarget(int index) => null;
        public string GetPersistentMethodName(int index) => "";
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }
        public UnityEventCallState GetPersistentListenerState(int index) => UnityEventCallState.RuntimeOnly;
        public static MethodInfo GetValidMethodInfo(object obj, string functionName, Type[] argumentTypes)
            => obj?.GetType().GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, argumentTypes, null);
        public static MethodInfo GetValidMethodInfo(Type objectType, string functionName, Type[] argumentTypes)
            => objectType?.GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, argumentTypes, null);
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        void ISerializationCallbackReceiver.OnAfterDeserialize() { }
        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke()
        {
            foreach (var d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddDelegate(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveDelegate(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (var d in Snapshot()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }
    }
}
