/*
 * Holds a game object's components and transform tree, its active flag and its tags. Adding a
 * component runs Awake and OnEnable through Engine, and changing the active state runs them or
 * OnDisable across the subtree. Component lookups skip components flagged as destroyed. Messaging
 * finds methods by name through reflection and caches them per type, and SendMessage,
 * SendMessageUpwards and BroadcastMessage all call it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;

        public GameObject() : this("New Game Object", null) { }
        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            bool rect = false;
            if (components != null)
                foreach (var t in components)
                    if (t != null && typeof(RectTransform).IsAssignableFrom(t)) rect = true;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.RegisterGameObject(this);
            if (components != null)
                foreach (var t in components)
                {
                    if (t == null || typeof(Transform).IsAssignableFrom(t)) continue;
                    AddComponent(t);
                }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, whereas Unity rejects layers outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string can be set here and compared in CompareTag, whereas Unity throws when a tag
        /// is set that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool CompareTag(string tag) => this.tag == tag;
        /// <summary>
        /// Every object that is not under DontDestroyOnLoad reports the active scene here, whereas
        /// Unity reports the scene that actually holds the object, which can differ when several
        /// scenes are loaded.
        /// </summary>
        public Scene scene => Root.m_DontDestroyOnLoad ? Scene.DontDestroyOnLoadScene : SceneManager.GetActiveScene();

        internal GameObject Root
        {
            get
            {
                Transform t = m_Transform;
                while (!ReferenceEquals(t.m_Parent, null)) t = t.m_Parent;
                return t.m_GameObject;
            }
        }

        public bool activeSelf => m_ActiveSelf;

        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active { get => activeInHierarchy; set => SetActive(value); }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                Transform t = m_Transform;
                while (!ReferenceEquals(t, null))
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                    t = t.m_Parent;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) Engine.ActivateTree(this);
            else if (was && !now) Engine.DeactivateTree(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) { Debug.LogError("Cannot add a component to a destroyed GameObject"); return null; }
            if (componentType == null) { Debug.LogError("AddComponent asking for invalid type"); return null; }
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type '" + componentType.Name + "'");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (typeof(RectTransform).IsAssignableFrom(componentType))
                {
                    if (m_Transform is RectTransform existing) return existing;
                    return ConvertToRectTransform();
                }
                Debug.LogError("Can't add component 'Transform' to " + m_Name + " because such a component is already added to the game object!");
                return null;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + m_Name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (rt == null || rt == componentType) continue;
                    if (GetComponent(rt) == null) AddComponent(rt);
                }
            }
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(componentType, nonPublic: true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
            c.m_GameObject = this;
            m_Components.Add(c);
            Engine.RegisterComponent(c);
            if (activeInHierarchy && !Engine.s_DeferActivation) Engine.AwakeAndEnable(c);
            return c;
        }

        /// <summary>Adds a component with no checks and no lifecycle (Instantiate fills it, then activates the tree).</summary>
        internal Component AttachUninitialized(Type componentType)
        {
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(componentType, nonPublic: true);
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e);
                return null;
            }
            c.m_GameObject = this;
            m_Components.Add(c);
            Engine.RegisterComponent(c);
            return c;
        }

        internal RectTransform ConvertToRectTransform()
        {
            Transform old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_Parent = old.m_Parent;
            rt.m_Children.AddRange(old.m_Children);
            foreach (var ch in rt.m_Children) ch.m_Parent = rt;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.localPosition = old.m_LocalPosition;
            if (!ReferenceEquals(old.m_Parent, null))
            {
                int idx = old.m_Parent.m_Children.IndexOf(old);
                if (idx >= 0) old.m_Parent.m_Children[idx] = rt;
            }
            int ci = m_Components.IndexOf(old);
            if (ci >= 0) m_Components[ci] = rt; else m_Components.Insert(0, rt);
            m_Transform = rt;
            old.m_Children.Clear();
            old.m_Destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            if (type == null) return null;
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in m_Components)
                if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed) results.Add(t);
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var r = GetComponentInChildren(typeof(T), includeInactive);
            return r is T t ? t : default;
        }

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            return FindInChildren(this, type, includeInactive);
        }

        private static Component FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.m_ActiveSelf) return null;
            var c = go.GetComponent(type);
            if (c != null) return c;
            foreach (var child in go.m_Transform.m_Children.ToArray())
            {
                var r = FindInChildren(child.m_GameObject, type, includeInactive);
                if (r != null) return r;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            if (!includeInactive && !activeInHierarchy) return;
            CollectInChildren(this, includeInactive, results);
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.m_ActiveSelf) return;
            foreach (var c in go.m_Components)
                if (c is T t && !c.m_Destroyed) results.Add(t);
            foreach (var child in go.m_Transform.m_Children.ToArray())
                CollectInChildren(child.m_GameObject, includeInactive, results);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var all = GetComponentsInChildren<Component>(includeInactive);
            var list = new List<Component>();
            foreach (var c in all) if (type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            var r = GetComponentInParent(typeof(T), includeInactive);
            return r is T t ? t : default;
        }

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            Transform t = m_Transform;
            while (!ReferenceEquals(t, null))
            {
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                {
                    var c = t.m_GameObject.GetComponent(type);
                    if (c != null) return c;
                }
                t = t.m_Parent;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            GetComponentsInParent(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Transform t = m_Transform;
            while (!ReferenceEquals(t, null))
            {
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                    foreach (var c in t.m_GameObject.m_Components)
                        if (c is T x && !c.m_Destroyed) results.Add(x);
                t = t.m_Parent;
            }
        }

        // ---- messages ----

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = activeInHierarchy && Messaging.Send(this, methodName, value); // an inactive object receives no message
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            Transform t = m_Transform;
            while (!ReferenceEquals(t, null))
            {
                received |= Messaging.Send(t.m_GameObject, methodName, value);
                t = t.m_Parent;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = Broadcast(this, methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        private static bool Broadcast(GameObject go, string methodName, object parameter)
        {
            if (!go.activeInHierarchy) return false;
            bool received = Messaging.Send(go, methodName, parameter);
            foreach (var child in go.m_Transform.m_Children.ToArray())
                received |= Broadcast(child.m_GameObject, methodName, parameter);
            return received;
        }

        // ---- static finding ----

        /// <summary>Finds an active GameObject by name, or by a path "A/B/C" (a leading '/' means from a root).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                bool rooted = name.StartsWith("/");
                string path = rooted ? name.Substring(1) : name;
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? null : path.Substring(slash + 1);
                foreach (var go in Engine.SnapshotGameObjects())
                {
                    if (go.m_Destroyed || !go.activeInHierarchy || go.m_Name != first) continue;
                    if (rooted && !ReferenceEquals(go.m_Transform.m_Parent, null)) continue;
                    if (rest == null) return go;
                    var t = go.m_Transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in Engine.SnapshotGameObjects())
                if (!go.m_Destroyed && go.m_Name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Engine.SnapshotGameObjects())
                if (!go.m_Destroyed && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in Engine.SnapshotGameObjects())
                if (!go.m_Destroyed && go.tag == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }

        /// <summary>
        /// Only a named, empty game object is made here, whereas Unity also adds a mesh filter, a
        /// mesh renderer and a matching collider for the primitive.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());
    }

    /// <summary>Reflection dispatch of SendMessage-style calls.</summary>
    internal static class Messaging
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

        internal static MethodInfo[] FindMethods(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out var cached)) return cached;
                var list = new List<MethodInfo>();
                var seen = new HashSet<int>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(Flags))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        int n = m.GetParameters().Length;
                        if (n > 1) continue;
                        if (seen.Add(n)) list.Add(m);
                    }
                }
                var arr = list.ToArray();
                s_Cache[(type, name)] = arr;
                return arr;
            }
        }

        /// <summary>Calls methodName on every MonoBehaviour of go; returns whether any had it.</summary>
        internal static bool Send(GameObject go, string methodName, object value)
        {
            bool received = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
                var methods = FindMethods(c.GetType(), methodName);
                if (methods.Length == 0) continue;
                MethodInfo chosen = null;
                object[] args = null;
                foreach (var m in methods)
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && (value == null ? true : ps[0].ParameterType.IsInstanceOfType(value)))
                    {
                        if (value != null || chosen == null)
                        {
                            chosen = m;
                            object arg = value;
                            if (arg == null && ps[0].ParameterType.IsValueType) arg = Activator.CreateInstance(ps[0].ParameterType);
                            args = new[] { arg };
                            if (value != null) break;
                        }
                    }
                    else if (ps.Length == 0 && (chosen == null || value == null))
                    {
                        chosen = m;
                        args = null;
                        if (value == null) break;
                    }
                }
                if (chosen == null) continue;
                received = true;
                Engine.InvokeMessage(c, chosen, args);
            }
            return received;
        }
    }
}
