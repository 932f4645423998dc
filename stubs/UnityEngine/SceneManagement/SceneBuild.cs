using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Runs a scene builder as a scene load: components added meanwhile wait for Awake/OnEnable until the
    /// builder returned and their empty serialized references got placeholders; then the active ones wake up.
    /// </summary>
    internal static class SceneBuild
    {
        internal static void Run(Action build)
        {
            var added = new List<Component>();
            var previousCapture = Engine.s_CaptureAdded;
            bool previousDefer = Engine.s_DeferActivation;
            Engine.s_CaptureAdded = added;
            Engine.s_DeferActivation = true;
            try
            {
                build?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Engine.s_CaptureAdded = previousCapture;
            }
            try
            {
                Placeholders.Fill(added);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Engine.s_DeferActivation = previousDefer;
            }
            if (previousDefer) return;
            foreach (var c in added)
            {
                if (c.m_Destroyed || c.m_GameObject == null || !c.m_GameObject.activeInHierarchy) continue;
                Engine.AwakeAndEnable(c);
            }
        }
    }

    /// <summary>
    /// Blank stand-ins for the references a scene file would have wired. For each behaviour added by a scene
    /// builder, every serialized field (public or [SerializeField], non-static) that is null gets:
    /// - Component/GameObject types: an existing instance of that product (non-engine) behaviour type in the
    ///   scene when there is one (never the behaviour itself) and no product class derives from that type (a
    ///   field of a base type such as PanelBase names one particular object); otherwise a new inactive
    ///   GameObject (with a RectTransform, as UI objects have) named after the field, holding that component
    ///   (engine types such as RectTransform, Text or GameObject always get a new one, so no two fields share a
    ///   blank by accident). An abstract Graphic/TMP_Text gets an Image/TextMeshProUGUI; a Selectable's target
    ///   graphic is an Image on its own object; a ScrollRect's viewport is its child and its content the
    ///   viewport's child. Placeholders are filled the same way, to depth 6.
    /// - strings: ""; List&lt;T&gt;/arrays: a new empty collection; [Serializable] classes (UnityEvents too): a new
    ///   instance, as Unity's deserialization gives.
    /// </summary>
    internal static class Placeholders
    {
        internal const int MaxDepth = 6;

        internal static void Fill(List<Component> added)
        {
            foreach (var c in added.ToArray())
                if (!c.m_Destroyed && c is MonoBehaviour mb) FillOne(mb, 1);
        }

        private static void FillOne(MonoBehaviour target, int depth)
        {
            foreach (var f in SerializedState.SerializedFields(target.GetType()))
            {
                if (SerializedState.IsEngineType(f.DeclaringType) && !f.IsDefined(typeof(SerializeField), false) && !f.IsPublic) continue;
                if (f.IsStatic || f.IsInitOnly) continue;
                object value;
                try { value = f.GetValue(target); } catch (Exception) { continue; }
                Type ft = f.FieldType;
                bool isNull = value == null || (value is Object uo && uo.m_Destroyed);
                if (!isNull) continue;
                object filled = null;
                if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
                {
                    filled = Reference(target, f, ft, depth);
                }
                else if (ft == typeof(string))
                {
                    filled = "";
                }
                else if (ft.IsArray)
                {
                    filled = Array.CreateInstance(ft.GetElementType(), 0);
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                {
                    filled = Activator.CreateInstance(ft);
                }
                else if (!typeof(Object).IsAssignableFrom(ft) && ft.IsClass && !ft.IsAbstract && ft != typeof(string)
                         && (ft.IsDefined(typeof(SerializableAttribute), false) || typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(ft))
                         && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    try { filled = Activator.CreateInstance(ft, true); } catch (Exception) { filled = null; }
                }
                if (filled == null) continue;
                try { f.SetValue(target, filled); } catch (Exception) { }
            }
        }

        private static object Reference(MonoBehaviour owner, FieldInfo f, Type type, int depth)
        {
            if (type != typeof(GameObject) && !SerializedState.IsEngineType(type) && !HasSubclasses(type))
            {
                foreach (var o in Engine.FindAll(type, true))
                    if (!ReferenceEquals(o, owner)) return o;
            }
            if (owner is UnityEngine.UI.Selectable && f.Name == "m_TargetGraphic")
                return owner.GetComponent<UnityEngine.UI.Graphic>() ?? owner.gameObject.AddComponent<UnityEngine.UI.Image>();
            if (depth > MaxDepth) return null;
            if (type.IsAbstract && type.IsAssignableFrom(typeof(UnityEngine.UI.Image))) type = typeof(UnityEngine.UI.Image);
            else if (type.IsAbstract && type.IsAssignableFrom(typeof(TMPro.TextMeshProUGUI))) type = typeof(TMPro.TextMeshProUGUI);
            if (type != typeof(GameObject) && (type.IsAbstract || type.IsInterface)) return null;

            var go = new GameObject(f.Name);
            go.m_ActiveSelf = false;
            if (owner.m_GameObject != null && owner.m_GameObject.Root.m_DontDestroyOnLoad) go.m_DontDestroyOnLoad = true;
            var rect = go.ConvertToRectTransform();
            if (owner is UnityEngine.UI.ScrollRect scroll && (f.Name == "m_Viewport" || f.Name == "m_Content"))
            {
                go.m_ActiveSelf = true;
                if (f.Name == "m_Content" && scroll.viewport == null)
                    scroll.viewport = (RectTransform)Reference(owner, typeof(UnityEngine.UI.ScrollRect).GetField("m_Viewport", BindingFlags.Instance | BindingFlags.NonPublic), typeof(RectTransform), depth);
                rect.SetParent(f.Name == "m_Content" ? scroll.viewport : scroll.transform, false);
            }
            if (type == typeof(GameObject)) return go;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return rect;
            var c = go.AddComponent(type);
            if (c == null) { Object.DestroyImmediate(go); return null; }
            foreach (var extra in go.m_Components.ToArray())
                if (extra is MonoBehaviour mb) FillOne(mb, depth + 1);
            return c;
        }

        private static readonly Dictionary<Type, bool> s_HasSubclasses = new Dictionary<Type, bool>();

        private static bool HasSubclasses(Type type)
        {
            if (!s_HasSubclasses.TryGetValue(type, out bool has))
            {
                Type[] types;
                try { types = type.Assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                    if (t != null && t != type && type.IsAssignableFrom(t)) { has = true; break; }
                s_HasSubclasses[type] = has;
            }
            return has;
        }
    }
}
