/*
 * Only the object queries do real work, searching the game objects and components that Engine
 * keeps. InstanceIDToObject skips destroyed ones, and UnloadAsset does nothing.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>No asset database ships with the stand-in: Load returns null (Font requests get a blank font).</summary>
    public static class Resources
    {
        public static Object Load(string path) => null;
        public static T Load<T>(string path) where T : Object => null;
        public static Object Load(string path, Type systemTypeInstance) => null;
        public static Object[] LoadAll(string path) => new Object[0];
        public static Object[] LoadAll(string path, Type systemTypeInstance) => new Object[0];
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
        public static ResourceRequest LoadAsync(string path) => new ResourceRequest();
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest();
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest();

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(Font)) return (T)(Object)new Font(System.IO.Path.GetFileNameWithoutExtension(path));
            return null;
        }

        public static Object GetBuiltinResource(Type type, string path)
            => type == typeof(Font) ? new Font(System.IO.Path.GetFileNameWithoutExtension(path)) : null;

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(true);
        public static void UnloadAsset(Object assetToUnload) { }

        public static Object[] FindObjectsOfTypeAll(Type type) => Engine.FindAll(type, true).ToArray();

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = Engine.FindAll(typeof(T), true);
            var r = new T[list.Count];
            for (int i = 0; i < r.Length; i++) r[i] = (T)list[i];
            return r;
        }

        public static Object InstanceIDToObject(int instanceID)
        {
            foreach (var go in Engine.s_GameObjects)
            {
                if (go.m_Destroyed) continue;
                if (go.GetInstanceID() == instanceID) return go;
                foreach (var c in go.m_Components) if (c.GetInstanceID() == instanceID) return c;
            }
            return null;
        }
    }
}
