/*
 * Every key maps to one typed value in a lock-guarded dictionary, and a Get returns its default
 * when the key is missing or holds another type. Unity keeps preferences in a platform store such
 * as the Windows registry; here they live in one JSON file, and Save writes it to a .tmp file
 * first and then moves that over the real file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    /// <summary>
    /// Real storage in &lt;persistentDataPath&gt;/PlayerPrefs.txt (JSON: key -> {"int"|"float"|"string": value}).
    /// Loaded lazily on first use, re-loaded when the root folder changes; Set keeps values in memory and
    /// Save writes the file (as Unity, the loop also saves on Application.Quit).
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly object s_Lock = new object();
        private static Dictionary<string, object> s_Data;
        private static string s_LoadedPath;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, object> Data
        {
            get
            {
                string path = FilePath;
                if (s_Data == null || s_LoadedPath != path) Load(path);
                return s_Data;
            }
        }

        private static void Load(string path)
        {
            var data = new Dictionary<string, object>();
            try
            {
                if (File.Exists(path))
                {
                    using var doc = JsonDocument.Parse(File.ReadAllText(path, Encoding.UTF8));
                    foreach (var prop in doc.RootElement.EnumerateObject())
                    {
                        if (prop.Value.ValueKind != JsonValueKind.Object) continue;
                        foreach (var inner in prop.Value.EnumerateObject())
                        {
                            switch (inner.Name)
                            {
                                case "int": data[prop.Name] = inner.Value.GetInt32(); break;
                                case "float": data[prop.Name] = inner.Value.GetSingle(); break;
                                case "string": data[prop.Name] = inner.Value.GetString() ?? ""; break;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A missing, unreadable or malformed file gives empty data after a warning, so the
                // next Save replaces the file with only the values set since then.
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
            s_Data = data;
            s_LoadedPath = path;
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                var data = Data;
                string path = s_LoadedPath;
                using var ms = new MemoryStream();
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
                {
                    w.WriteStartObject();
                    foreach (var kv in data)
                    {
                        w.WriteStartObject(kv.Key);
                        switch (kv.Value)
                        {
                            case int i: w.WriteNumber("int", i); break;
                            case float f: w.WriteNumber("float", f); break;
                            default: w.WriteString("string", kv.Value as string ?? ""); break;
                        }
                        w.WriteEndObject();
                    }
                    w.WriteEndObject();
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string tmp = path + ".tmp";
                File.WriteAllBytes(tmp, ms.ToArray());
                File.Move(tmp, path, true);
            }
        }

        public static void SetInt(string key, int value) { lock (s_Lock) Data[key] = value; }
        public static void SetFloat(string key, float value) { lock (s_Lock) Data[key] = value; }
        public static void SetString(string key, string value) { lock (s_Lock) Data[key] = value ?? ""; }

        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock) return Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        }
        public static int GetInt(string key) => GetInt(key, 0);

        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock) return Data.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        }
        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) return Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }
        public static string GetString(string key) => GetString(key, "");

        public static bool HasKey(string key) { lock (s_Lock) return key != null && Data.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) if (key != null) Data.Remove(key); }
        public static void DeleteAll() { lock (s_Lock) Data.Clear(); }

        /// <summary>Forgets the in-memory values; the next use reloads the file.</summary>
        internal static void ResetCache()
        {
            lock (s_Lock) { s_Data = null; s_LoadedPath = null; }
        }
    }
}
