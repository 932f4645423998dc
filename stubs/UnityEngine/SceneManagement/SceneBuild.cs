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
    /// - nothing, when the product's code assigns the field itself (outside constructors): it is filled at run time;
    /// - Component/GameObject types: a scene root that the builder made (not a placeholder) of that product type,
    ///   when there is one (never the behaviour itself) and no product class derives from that type; otherwise a new
    ///   GameObject of its own named after the field, holding that component (with a RectTransform, as UI objects
    ///   have). A prefab (a field named so) is shown, kept under an inactive holder ("Prefabs") as an asset is, so its copies
    ///   run. What the code opens (a PanelBase, or a field named as a panel or popup) and, outside a prefab, any
    ///   other product behaviour (it may be another scene's manager) starts closed at the scene's root. Every other
    ///   placeholder (engine parts: labels, buttons, images, layouts; a prefab's own behaviours) is a shown part
    ///   under its owner, so a prefab's copies carry their own.
    ///   An abstract type gets its one concrete product subclass (else stays null); an abstract Graphic/TMP_Text
    ///   gets an Image/TextMeshProUGUI; a Selectable's target graphic is an Image on its own object; a ScrollRect's
    ///   viewport is its child and its content the viewport's child. Placeholders are filled the same way, to depth 6.
    /// - strings: ""; List&lt;T&gt;/arrays: a new empty collection; [Serializable] classes (UnityEvents too): a new
    ///   instance, as Unity's deserialization gives.
    /// </summary>
    internal static class Placeholders
    {
        internal const int MaxDepth = 6;

        private static readonly HashSet<GameObject> s_Made = new HashSet<GameObject>();
        private static GameObject s_Assets, s_KeptAssets;
        private static List<GameObject> s_Roots = new List<GameObject>();

        internal static void Fill(List<Component> added)
        {
            // The builder's roots, taken once: testing every object's components, per field, made a scene load take seconds.
            s_Roots = Engine.s_GameObjects.FindAll(g => !g.m_Destroyed && g.transform.parent == null && !s_Made.Contains(g));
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
                if (ft == typeof(UnityEngine.UI.ToggleGroup)) continue; // a toggle belongs to no group unless the scene puts it in one
                if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
                {
                    if (!SerializedState.IsEngineType(f.DeclaringType) && AssignedByCode(f)) continue;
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
                foreach (var root in s_Roots)
                {
                    if (root.m_Destroyed || root.transform.parent != null) continue;
                    foreach (var rc in root.m_Components)
                        if (!rc.m_Destroyed && !ReferenceEquals(rc, owner) && type.IsInstanceOfType(rc)) return rc;
                }
            }
            if (owner is UnityEngine.UI.Selectable && f.Name == "m_TargetGraphic")
                return owner.GetComponent<UnityEngine.UI.Graphic>() ?? owner.gameObject.AddComponent<UnityEngine.UI.Image>();
            if (depth > MaxDepth) return null;
            if (type.IsAbstract && type.IsAssignableFrom(typeof(UnityEngine.UI.Image))) type = typeof(UnityEngine.UI.Image);
            else if (type.IsAbstract && type.IsAssignableFrom(typeof(TMPro.TextMeshProUGUI))) type = typeof(TMPro.TextMeshProUGUI);
            else if (type.IsAbstract && !SerializedState.IsEngineType(type)) type = OnlySubclass(type);
            if (type == null || (type != typeof(GameObject) && (type.IsAbstract || type.IsInterface))) return null;

            var go = new GameObject(f.Name);
            s_Made.Add(go);
            var rect = go.ConvertToRectTransform();
            string name = f.Name.ToLowerInvariant();
            bool kept = owner.m_GameObject != null && owner.m_GameObject.Root.m_DontDestroyOnLoad;
            if (owner is UnityEngine.UI.ScrollRect scroll && (f.Name == "m_Viewport" || f.Name == "m_Content"))
            {
                if (f.Name == "m_Content" && scroll.viewport == null)
                    scroll.viewport = (RectTransform)Reference(owner, typeof(UnityEngine.UI.ScrollRect).GetField("m_Viewport", BindingFlags.Instance | BindingFlags.NonPublic), typeof(RectTransform), depth);
                rect.SetParent(f.Name == "m_Content" ? scroll.viewport : scroll.transform, false);
            }
            else if (name.Contains("prefab"))
            {
                rect.SetParent(Assets(kept).transform, false);
            }
            else if (IsPanel(type) || name.Contains("panel") || name.Contains("popup")
                     || (type != typeof(GameObject) && !SerializedState.IsEngineType(type) && !InPrefab(owner)))
            {
                go.m_ActiveSelf = false;
                go.m_DontDestroyOnLoad = kept;
            }
            else if (owner.m_GameObject != null)
            {
                rect.SetParent(owner.transform, false);
            }
            if (type == typeof(GameObject)) return go;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return rect;
            var c = go.AddComponent(type);
            if (c == null) { Object.DestroyImmediate(go); return null; }
            foreach (var extra in go.m_Components.ToArray())
                if (extra is MonoBehaviour mb) FillOne(mb, depth + 1);
            return c;
        }

        /// <summary>The inactive holder of the scene's (or the kept objects') prefab placeholders.</summary>
        private static GameObject Assets(bool kept)
        {
            ref GameObject holder = ref (kept ? ref s_KeptAssets : ref s_Assets);
            if (holder == null || holder.m_Destroyed)
            {
                holder = new GameObject(kept ? "Kept prefabs" : "Prefabs") { m_ActiveSelf = false, m_DontDestroyOnLoad = kept };
                s_Made.Add(holder);
            }
            return holder;
        }

        private static bool InPrefab(Component owner)
        {
            GameObject root = owner.m_GameObject?.Root;
            return root != null && (root == s_Assets || root == s_KeptAssets || (!root.m_ActiveSelf && root.name == "Prefabs"));
        }

        private static bool IsPanel(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
                if (t.Name == "PanelBase") return true;
            return false;
        }

        private static Type OnlySubclass(Type type)
        {
            Type only = null;
            foreach (var t in AssemblyTypes(type.Assembly))
            {
                if (t == null || t.IsAbstract || !type.IsAssignableFrom(t)) continue;
                if (only != null) return null;
                only = t;
            }
            return only;
        }

        private static readonly Dictionary<Type, bool> s_HasSubclasses = new Dictionary<Type, bool>();

        private static bool HasSubclasses(Type type)
        {
            if (!s_HasSubclasses.TryGetValue(type, out bool has))
            {
                foreach (var t in AssemblyTypes(type.Assembly))
                    if (t != null && t != type && type.IsAssignableFrom(t)) { has = true; break; }
                s_HasSubclasses[type] = has;
            }
            return has;
        }

        private static Type[] AssemblyTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types; }
        }

        private static readonly Dictionary<Assembly, HashSet<FieldInfo>> s_Assigned = new Dictionary<Assembly, HashSet<FieldInfo>>();

        /// <summary>Whether a method of the product (not a constructor) stores into the field: the code fills it at run time.</summary>
        private static bool AssignedByCode(FieldInfo field)
        {
            Assembly assembly = field.DeclaringType.Assembly;
            if (!s_Assigned.TryGetValue(assembly, out var assigned))
            {
                s_Assigned[assembly] = assigned = new HashSet<FieldInfo>();
                foreach (var t in AssemblyTypes(assembly))
                {
                    if (t == null) continue;
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        foreach (var stored in StoredFields(m)) assigned.Add(stored);
                }
            }
            return assigned.Contains(field);
        }

        private static readonly Dictionary<short, System.Reflection.Emit.OpCode> s_OpCodes = new Dictionary<short, System.Reflection.Emit.OpCode>();

        private static IEnumerable<FieldInfo> StoredFields(MethodInfo method)
        {
            byte[] il;
            try { il = method.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { il = null; }
            if (il == null) yield break;
            if (s_OpCodes.Count == 0)
                foreach (var f in typeof(System.Reflection.Emit.OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (f.GetValue(null) is System.Reflection.Emit.OpCode op) s_OpCodes[op.Value] = op;
            for (int i = 0; i < il.Length;)
            {
                short value = il[i] == 0xFE && i + 1 < il.Length ? (short)(0xFE00 | il[++i]) : il[i];
                i++;
                if (!s_OpCodes.TryGetValue(value, out var code)) yield break;
                int size = code.OperandType switch
                {
                    System.Reflection.Emit.OperandType.InlineNone => 0,
                    System.Reflection.Emit.OperandType.ShortInlineBrTarget or System.Reflection.Emit.OperandType.ShortInlineI or System.Reflection.Emit.OperandType.ShortInlineVar => 1,
                    System.Reflection.Emit.OperandType.InlineVar => 2,
                    System.Reflection.Emit.OperandType.InlineI8 or System.Reflection.Emit.OperandType.InlineR => 8,
                    System.Reflection.Emit.OperandType.InlineSwitch => 4 + 4 * BitConverter.ToInt32(il, i),
                    _ => 4,
                };
                if (code.Value == System.Reflection.Emit.OpCodes.Stfld.Value)
                {
                    FieldInfo stored = null;
                    try { stored = method.Module.ResolveField(BitConverter.ToInt32(il, i), method.DeclaringType?.GetGenericArguments(), null); } catch (Exception) { }
                    if (stored != null) yield return stored;
                }
                i += size;
            }
        }
    }
}
