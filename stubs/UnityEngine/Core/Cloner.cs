/*
 * Copies engine objects the way Instantiate does. SerializedState decides which fields count as
 * serialized and copies each value. Cloner first rebuilds the GameObject hierarchy with
 * uninitialized components, recording every source-to-clone pair in a map. It then copies each
 * component's fields through that map, so references inside the copied tree point at the new
 * objects. Objects without a GameObject go through CloneAsset instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Serialization rules shared by Instantiate and the scene placeholders: which fields Unity would
    /// serialize, and how a value is copied (collections as new collections, [Serializable] classes by value,
    /// engine objects by reference, remapped into a cloned tree).
    /// </summary>
    internal static class SerializedState
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_Cache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Engine bookkeeping that is never copied.</summary>
        private static readonly HashSet<string> s_EngineState = new HashSet<string>
        {
            "m_GameObject", "m_Awoken", "m_EnabledState", "m_Started", "m_Coroutines", "m_Table", "m_Destroyed", "m_DestroyPending",
            "m_InstanceID", "m_Name", "m_Parent", "m_Children", "m_Components", "m_Transform", "m_ActiveSelf", "m_DontDestroyOnLoad",
        };

        internal static bool IsEngineType(Type t) => t.Assembly == s_EngineAssembly;

        /// <summary>The fields Unity would serialize on this type (for engine types: all their state fields).</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(InstanceFields))
                    {
                        if (f.IsLiteral) continue;
                        if (f.DeclaringType.Assembly == s_EngineAssembly)
                        {
                            if (s_EngineState.Contains(f.Name)) continue;
                            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                            list.Add(f);
                        }
                        else if (IsUserSerialized(f))
                        {
                            list.Add(f);
                        }
                    }
                }
                var arr = list.ToArray();
                s_Cache[type] = arr;
                return arr;
            }
        }

        internal static bool IsUserSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false))) return false;
            return IsSerializableType(f.FieldType, 0);
        }

        internal static bool IsSerializableType(Type t, int depth)
        {
            // Depth counts only array and List nesting, so a List<List<int>> field passes and is
            // copied, while Unity's serializer skips collections nested directly inside
            // collections.
            if (depth > 2) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            if (t.IsInterface || t.IsAbstract && !typeof(UnityEventBase).IsAssignableFrom(t)) return false;
            if (t.IsGenericTypeDefinition) return false;
            if (IsEngineType(t)) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Copies a value the way serialization would; Object references go through remap.</summary>
        internal static object Copy(object value, Func<Object, Object> remap, int depth)
        {
            switch (value)
            {
                case null: return null;
                case string _: return value;
                case Object o: return remap != null ? remap(o) : o;
                case Delegate _: return null;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType) return value;
            if (depth > 7) return null;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(Copy(arr.GetValue(i), remap, depth + 1), i);
                return copy;
            }
            if (value is UnityEventBase)
            {
                try { return Activator.CreateInstance(t, true); } catch (Exception) { return value; }
            }
            if (t.IsGenericType)
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var item in (IList)value) list.Add(Copy(item, remap, depth + 1));
                    return list;
                }
                // Entries are copied into a new dictionary with the keys kept as they are,
                // although Unity's serializer does not serialize dictionary fields at all.
                if (def == typeof(Dictionary<,>))
                {
                    var dict = (IDictionary)Activator.CreateInstance(t);
                    foreach (DictionaryEntry e in (IDictionary)value) dict[e.Key] = Copy(e.Value, remap, depth + 1);
                    return dict;
                }
                if (def == typeof(HashSet<>))
                {
                    try { return Activator.CreateInstance(t, value); } catch (Exception) { return value; }
                }
            }
            if (!IsEngineType(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy;
                try { copy = Activator.CreateInstance(t, true); } catch (Exception) { return value; }
                foreach (var f in SerializedFields(t)) f.SetValue(copy, Copy(f.GetValue(value), remap, depth + 1));
                return copy;
            }
            return value;
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (parent != null && parent.m_Destroyed) parent = null;

            GameObject sourceGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (sourceGo == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component src, Component dst)>();
            GameObject clone = CloneTree(sourceGo, null, map, pairs);
            clone.m_Name = sourceGo.m_Name + "(Clone)";

            Object Remap(Object o) => map.TryGetValue(o, out var c) ? c : o;
            foreach (var (src, dst) in pairs)
            {
                foreach (var f in SerializedState.SerializedFields(src.GetType()))
                {
                    try { f.SetValue(dst, SerializedState.Copy(f.GetValue(src), Remap, 0)); }
                    catch (Exception e) { Debug.LogWarning("Instantiate: could not copy " + f.DeclaringType.Name + "." + f.Name + ": " + e.Message); }
                }
            }

            var ct = clone.m_Transform;
            if (position.HasValue || rotation.HasValue)
            {
                if (parent != null) ct.SetParent(parent, false);
                if (position.HasValue) ct.position = position.Value;
                if (rotation.HasValue) ct.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                if (worldPositionStays)
                {
                    Vector3 wp = sourceGo.m_Transform.position;
                    Quaternion wr = sourceGo.m_Transform.rotation;
                    ct.SetParent(parent, false);
                    ct.position = wp;
                    ct.rotation = wr;
                }
                else ct.SetParent(parent, false);
            }

            if (sourceGo.m_ActiveSelf) clone.SetActive(true);

            if (original is Component oc) return map.TryGetValue(oc, out var r) ? r : null;
            return clone;
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            Type[] kinds = src.m_Transform is RectTransform ? new[] { typeof(RectTransform) } : null;
            var go = new GameObject(src.m_Name, kinds);
            go.m_ActiveSelf = parent == null ? false : src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            if (parent != null)
            {
                go.m_Transform.m_Parent = parent;
                parent.m_Children.Add(go.m_Transform);
            }
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            pairs.Add((src.m_Transform, go.m_Transform));
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed || c is Transform) continue;
                var copy = go.AttachUninitialized(c.GetType());
                if (copy == null) continue;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.m_Transform.m_Children.ToArray())
                if (!child.m_Destroyed) CloneTree(child.m_GameObject, go.m_Transform, map, pairs);
            return go;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                foreach (var f in SerializedState.SerializedFields(original.GetType()))
                    f.SetValue(copy, SerializedState.Copy(f.GetValue(original), null, 0));
            }
            else
            {
                var mc = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
                copy = (Object)mc.Invoke(original, null);
                typeof(Object).GetField("m_InstanceID", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, Object.NextInstanceId());
                for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(original);
                        if (v is Array || v is IList || v is IDictionary || (v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(HashSet<>)))
                            f.SetValue(copy, SerializedState.Copy(v, null, 0));
                    }
                }
            }
            copy.m_Destroyed = false;
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}
