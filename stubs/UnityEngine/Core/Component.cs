/*
 * Imitates Unity's component classes. Component hands every component lookup and message call on
 * to its GameObject. Behaviour calls OnEnable or OnDisable when its enabled flag changes, but only
 * once the behaviour has woken and its object is active in the hierarchy. MonoBehaviour finds its
 * lifecycle methods by reflection through MessageTable, which keeps one table per type in a locked
 * cache and searches the type's base classes up to MonoBehaviour. Coroutines and delayed invokes
 * are handed to Engine, and the stop methods search m_Coroutines for a matching root enumerator,
 * owner or method name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        // lifecycle state, driven by Engine
        internal bool m_Awoken;
        internal bool m_EnabledState;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);

        /// <summary>Whether this component counts as enabled (Behaviour overrides).</summary>
        internal virtual bool Internal_Enabled => true;
        internal virtual void Internal_Awake() { }
        internal virtual void Internal_OnEnable() { }
        internal virtual void Internal_OnDisable() { }
        internal virtual void Internal_OnDestroy() { }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => m_GameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t) => m_GameObject.GetComponentInChildren(t, false);
        public Component GetComponentInChildren(Type t, bool includeInactive) => m_GameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => m_GameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t) => m_GameObject.GetComponentInParent(t, false);
        public Component GetComponentInParent(Type t, bool includeInactive) => m_GameObject.GetComponentInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInParent(includeInactive, results);

        public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => m_GameObject.SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject.SendMessageUpwards(methodName, value, options);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => m_GameObject.SendMessageUpwards(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject.BroadcastMessage(methodName, parameter, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => m_GameObject.BroadcastMessage(methodName, null, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null || !m_Awoken || !m_GameObject.activeInHierarchy) return;
                if (value && !m_EnabledState)
                {
                    m_EnabledState = true;
                    Internal_OnEnable();
                }
                else if (!value && m_EnabledState)
                {
                    m_EnabledState = false;
                    Internal_OnDisable();
                }
            }
        }

        public bool isActiveAndEnabled => !m_Destroyed && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;

        internal override bool Internal_Enabled => m_Enabled;
    }

    /// <summary>
    /// Base of the scripts. Lifecycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, FixedUpdate,
    /// OnDisable, OnDestroy, OnApplicationFocus/Pause/Quit) are found by reflection on any visibility.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        private MessageTable m_Table;

        internal MessageTable Messages => m_Table ??= MessageTable.Get(GetType());

        private System.Threading.CancellationTokenSource m_CancellationTokenSource;

        /// <summary>Cancelled when this behaviour is destroyed.</summary>
        public System.Threading.CancellationToken destroyCancellationToken
        {
            get
            {
                if (m_CancellationTokenSource == null)
                {
                    m_CancellationTokenSource = new System.Threading.CancellationTokenSource();
                    if (m_Destroyed) m_CancellationTokenSource.Cancel();
                }
                return m_CancellationTokenSource.Token;
            }
        }

        internal void CancelDestroyToken()
        {
            var cts = m_CancellationTokenSource;
            if (cts == null || cts.IsCancellationRequested) return;
            try { cts.Cancel(); }
            catch (System.Exception e) { Debug.LogException(e); }
        }

        public bool useGUILayout { get; set; } = true;
        public bool runInEditMode { get; set; }

        internal override void Internal_Awake() { if (Messages.Awake != null) Engine.InvokeMessage(this, Messages.Awake, null); }
        internal override void Internal_OnEnable() { if (Messages.OnEnable != null) Engine.InvokeMessage(this, Messages.OnEnable, null); }
        internal override void Internal_OnDisable() { if (Messages.OnDisable != null) Engine.InvokeMessage(this, Messages.OnDisable, null); }
        internal override void Internal_OnDestroy() { if (Messages.OnDestroy != null) Engine.InvokeMessage(this, Messages.OnDestroy, null); }

        internal void Internal_Start()
        {
            var m = Messages.Start;
            if (m == null) return;
            object r = Engine.InvokeMessage(this, m, null);
            if (r is IEnumerator e && !m_Destroyed) StartCoroutine(e);
        }

        public static void print(object message) => Debug.Log(message);

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (m_GameObject != null ? m_GameObject.m_Name : "") + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var methods = Messaging.FindMethods(GetType(), methodName);
            MethodInfo m = null;
            foreach (var x in methods)
            {
                int n = x.GetParameters().Length;
                if ((value == null && n == 0) || (value != null && n == 1)) { m = x; break; }
            }
            if (m == null && methods.Length > 0) m = methods[0];
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (m_GameObject != null ? m_GameObject.m_Name : "") + "' is inactive!");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
            object r = Engine.InvokeMessage(this, m, args);
            if (r is IEnumerator e) return Engine.StartCoroutine(this, e, methodName);
            return null;
        }

        [Obsolete("StartCoroutine_Auto has been deprecated. Use StartCoroutine instead (UnityUpgradable)")]
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var c in m_Coroutines.ToArray())
                if (ReferenceEquals(c.m_Root, routine)) Engine.StopCoroutine(c);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            if (routine.m_Owner == this) Engine.StopCoroutine(routine);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in m_Coroutines.ToArray())
                if (c.m_MethodName == methodName) Engine.StopCoroutine(c);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in m_Coroutines.ToArray()) Engine.StopCoroutine(c);
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            Engine.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
        public bool IsInvoking() => Engine.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);
    }

    internal sealed class MessageTable
    {
        private static readonly Dictionary<Type, MessageTable> s_Tables = new Dictionary<Type, MessageTable>();

        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, FixedUpdate, OnDisable, OnDestroy;
        public MethodInfo OnApplicationFocus, OnApplicationPause, OnApplicationQuit;

        public static MessageTable Get(Type type)
        {
            lock (s_Tables)
            {
                if (s_Tables.TryGetValue(type, out var t)) return t;
                t = new MessageTable
                {
                    Awake = Find(type, "Awake", null),
                    OnEnable = Find(type, "OnEnable", null),
                    Start = Find(type, "Start", null),
                    Update = Find(type, "Update", null),
                    LateUpdate = Find(type, "LateUpdate", null),
                    OnGUI = Find(type, "OnGUI", null),
                    FixedUpdate = Find(type, "FixedUpdate", null),
                    OnDisable = Find(type, "OnDisable", null),
                    OnDestroy = Find(type, "OnDestroy", null),
                    OnApplicationFocus = Find(type, "OnApplicationFocus", typeof(bool)),
                    OnApplicationPause = Find(type, "OnApplicationPause", typeof(bool)),
                    OnApplicationQuit = Find(type, "OnApplicationQuit", null),
                };
                s_Tables[type] = t;
                return t;
            }
        }

        private static MethodInfo Find(Type type, string name, Type param)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract) continue;
                    var ps = m.GetParameters();
                    if (param == null ? ps.Length == 0 : (ps.Length == 1 && ps[0].ParameterType == param) || ps.Length == 0)
                        return m;
                }
            }
            return null;
        }
    }

    public class UnityException : Exception
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }

    public class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException() { }
        public UnassignedReferenceException(string message) : base(message) { }
    }
}
