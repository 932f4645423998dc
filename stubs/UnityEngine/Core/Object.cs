/*
 * Object gives every instance a distinct negative ID from a shared, decreasing counter and makes a
 * destroyed object compare equal to null. Destroy, find and instantiate calls forward to Engine
 * and Cloner, and the find overloads fold their options into one includeInactive flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    /// <summary>
    /// Base of every engine object. As in Unity, a destroyed object compares equal to null
    /// (== null, implicit bool), while the C# reference stays valid.
    /// </summary>
    public class Object
    {
        private static int s_NextInstanceId;
        private readonly int m_InstanceID;
        internal string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyPending;

        public Object()
        {
            m_InstanceID = NextInstanceId();
        }

        internal static int NextInstanceId() => Interlocked.Decrement(ref s_NextInstanceId);

        public string name
        {
            get => this is Component c ? (c.m_GameObject != null ? c.m_GameObject.m_Name : "") : m_Name;
            set
            {
                if (this is Component c) { if (c.m_GameObject != null) c.m_GameObject.m_Name = value ?? ""; }
                else m_Name = value ?? "";
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        internal bool IsAlive => !m_Destroyed;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            if (other is Object o) return CompareBaseObjects(this, o);
            if (other == null) return !IsAlive;
            return false;
        }

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = ReferenceEquals(lhs, null) || lhs.m_Destroyed;
            bool rhsNull = ReferenceEquals(rhs, null) || rhs.m_Destroyed;
            if (lhsNull && rhsNull) return true;
            if (lhsNull || rhsNull) return false;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // ---- destruction ----

        public static void Destroy(Object obj, float t) => Engine.ScheduleDestroy(obj, t);
        public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj, 0f);
        /// <summary>
        /// allowDestroyingAssets is ignored here, while Unity refuses to destroy an asset unless it
        /// is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DestroyObject(Object obj, float t = 0f) => Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            if (ReferenceEquals(target, null) || target.m_Destroyed) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object => (T)Engine.FindFirst(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)Engine.FindFirst(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => Engine.FindFirst(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => Engine.FindFirst(type, includeInactive);
        public static T FindFirstObjectByType<T>() where T : Object => (T)Engine.FindFirst(typeof(T), false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => (T)Engine.FindFirst(typeof(T), findObjectsInactive == FindObjectsInactive.Include);
        public static T FindAnyObjectByType<T>() where T : Object => (T)Engine.FindFirst(typeof(T), false);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => (T)Engine.FindFirst(typeof(T), findObjectsInactive == FindObjectsInactive.Include);

        public static T[] FindObjectsOfType<T>() where T : Object => ToArray<T>(Engine.FindAll(typeof(T), false));
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => ToArray<T>(Engine.FindAll(typeof(T), includeInactive));
        public static Object[] FindObjectsOfType(Type type) => Engine.FindAll(type, false).ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => Engine.FindAll(type, includeInactive).ToArray();
        /// <summary>
        /// Both FindObjectsByType overloads ignore sortMode and keep Engine.FindAll's order,
        /// whereas Unity sorts the results by instance ID when InstanceID is requested.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => ToArray<T>(Engine.FindAll(typeof(T), false));
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => ToArray<T>(Engine.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include));

        private static T[] ToArray<T>(List<Object> list)
        {
            var result = new T[list.Count];
            for (int i = 0; i < list.Count; i++) result[i] = (T)(object)list[i];
            return result;
        }

        // ---- instantiation ----

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, position, rotation);
    }
}
