/*
 * Imitates Unity.Collections buffers and several small engine APIs with plain managed code. These
 * cover crash-report metadata, on-demand rendering, pools, assertions and Android permissions.
 * NativeArray<T> wraps a managed array, so allocators and memory options have no effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4, AudioKernel = 5 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    /// <summary>A managed stand-in for Unity's native buffer: an array with Dispose.</summary>
    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        private T[] m_Array;

        /// <summary>
        /// Allocator and options are ignored, so the buffer is always a zeroed managed array. Unity
        /// rejects Allocator.None and Invalid here.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { m_Array = new T[length]; }
        public NativeArray(T[] array, Allocator allocator) { m_Array = (T[])(array ?? throw new ArgumentNullException(nameof(array))).Clone(); }
        public NativeArray(NativeArray<T> array, Allocator allocator) { m_Array = (T[])array.m_Array.Clone(); }

        public int Length => m_Array?.Length ?? 0;
        public bool IsCreated => m_Array != null;

        public T this[int index]
        {
            get => m_Array[index];
            set => m_Array[index] = value;
        }

        /// <summary>
        /// A second Dispose does nothing, and a later index access throws NullReferenceException.
        /// Unity's collection checks report a disposed array instead.
        /// </summary>
        public void Dispose() { m_Array = null; }
        public T[] ToArray() => m_Array == null ? new T[0] : (T[])m_Array.Clone();
        /// <summary>
        /// Copies Length elements without comparing lengths, so a longer source is cut short
        /// silently. Unity's CopyFrom throws when the lengths differ.
        /// </summary>
        public void CopyFrom(T[] array) => Array.Copy(array, m_Array, Length);
        public void CopyFrom(NativeArray<T> array) => Array.Copy(array.m_Array, m_Array, Length);
        public void CopyTo(T[] array) => Array.Copy(m_Array, array, Length);
        public void CopyTo(NativeArray<T> array) => Array.Copy(m_Array, array.m_Array, Length);
        public static void Copy(NativeArray<T> src, NativeArray<T> dst) => Array.Copy(src.m_Array, dst.m_Array, src.Length);
        public static void Copy(T[] src, NativeArray<T> dst) => Array.Copy(src, dst.m_Array, src.Length);
        public static void Copy(NativeArray<T> src, T[] dst) => Array.Copy(src.m_Array, dst, src.Length);
        /// <summary>
        /// Returns a copy of the bytes, so writes through the result never reach this array.
        /// Unity's Reinterpret gives a view over the same memory.
        /// </summary>
        public NativeArray<U> Reinterpret<U>() where U : struct => new NativeArray<U>(MemoryMarshal.Cast<T, U>(m_Array.AsSpan()).ToArray(), Allocator.None);
        /// <summary>
        /// expectedTypeSize is ignored, whereas Unity throws when it differs from the element size.
        /// </summary>
        public NativeArray<U> Reinterpret<U>(int expectedTypeSize) where U : struct => Reinterpret<U>();
        /// <summary>
        /// Copies the range into a new array, whereas Unity's GetSubArray returns a view sharing
        /// this array's memory.
        /// </summary>
        public NativeArray<T> GetSubArray(int start, int length)
        {
            var a = new T[length];
            Array.Copy(m_Array, start, a, 0, length);
            return new NativeArray<T>(a, Allocator.None);
        }
        public Span<T> AsSpan() => m_Array.AsSpan();

        internal byte[] ToByteArray() => m_Array == null ? new byte[0] : MemoryMarshal.AsBytes(m_Array.AsSpan()).ToArray();

        internal static byte[] StructArrayToBytes(Array array)
        {
            int size = Marshal.SizeOf(array.GetType().GetElementType());
            var bytes = new byte[size * array.Length];
            var handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try { Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, bytes.Length); }
            finally { handle.Free(); }
            return bytes;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(m_Array ?? new T[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Equals(NativeArray<T> other) => ReferenceEquals(m_Array, other.m_Array);
        public override bool Equals(object obj) => obj is NativeArray<T> o && Equals(o);
        public override int GetHashCode() => m_Array?.GetHashCode() ?? 0;
        public static bool operator ==(NativeArray<T> a, NativeArray<T> b) => a.Equals(b);
        public static bool operator !=(NativeArray<T> a, NativeArray<T> b) => !a.Equals(b);
    }
}

namespace AOT
{
    /// <summary>Marks a static method that native code calls back (IL2CPP); no effect here.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        private static readonly Dictionary<string, string> s_Metadata = new Dictionary<string, string>();
        public static bool enableCaptureExceptions { get; set; } = true;
        public static uint logBufferSize { get; set; } = 10;
        public static string GetUserMetadata(string key) { lock (s_Metadata) return s_Metadata.TryGetValue(key, out var v) ? v : null; }
        public static void SetUserMetadata(string key, string value) { lock (s_Metadata) { if (value == null) s_Metadata.Remove(key); else s_Metadata[key] = value; } }
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum StencilOp { Keep = 0, Zero = 1, Replace = 2, IncrementSaturate = 3, DecrementSaturate = 4, Invert = 5, IncrementWrap = 6, DecrementWrap = 7 }
    public enum ColorWriteMask { Alpha = 1, Blue = 2, Green = 4, Red = 8, All = 15 }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }

    public static class OnDemandRendering
    {
        private static int s_Interval = 1;
        public static int renderFrameInterval { get => s_Interval; set => s_Interval = Math.Max(1, value); }
        public static bool willCurrentFrameRender => Time.frameCount % s_Interval == 0;
        public static int effectiveRenderFrameRate => Application.targetFrameRate <= 0 ? 60 / s_Interval : Application.targetFrameRate / s_Interval;
    }
}

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        int CountInactive { get; }
        T Get();
        PooledObject<T> Get(out T v);
        void Release(T element);
        void Clear();
    }

    public struct PooledObject<T> : IDisposable where T : class
    {
        private readonly T m_ToReturn;
        private readonly IObjectPool<T> m_Pool;
        internal PooledObject(T value, IObjectPool<T> pool) { m_ToReturn = value; m_Pool = pool; }
        void IDisposable.Dispose() => m_Pool.Release(m_ToReturn);
    }

    /// <summary>Unity's stack-based pool (same callbacks, collection check and max size).</summary>
    public class ObjectPool<T> : IDisposable, IObjectPool<T> where T : class
    {
        internal readonly List<T> m_List;
        private readonly Func<T> m_CreateFunc;
        private readonly Action<T> m_ActionOnGet;
        private readonly Action<T> m_ActionOnRelease;
        private readonly Action<T> m_ActionOnDestroy;
        private readonly int m_MaxSize;
        internal bool m_CollectionCheck;

        public int CountAll { get; private set; }
        public int CountActive => CountAll - CountInactive;
        public int CountInactive => m_List.Count;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            m_List = new List<T>(defaultCapacity);
            m_CreateFunc = createFunc;
            m_MaxSize = maxSize;
            m_ActionOnGet = actionOnGet;
            m_ActionOnRelease = actionOnRelease;
            m_ActionOnDestroy = actionOnDestroy;
            m_CollectionCheck = collectionCheck;
        }

        public T Get()
        {
            T element;
            if (m_List.Count == 0)
            {
                element = m_CreateFunc();
                CountAll++;
            }
            else
            {
                int index = m_List.Count - 1;
                element = m_List[index];
                m_List.RemoveAt(index);
            }
            m_ActionOnGet?.Invoke(element);
            return element;
        }

        public PooledObject<T> Get(out T v) => new PooledObject<T>(v = Get(), this);

        public void Release(T element)
        {
            if (m_CollectionCheck && m_List.Count > 0)
                for (int i = 0; i < m_List.Count; i++)
                    if (ReferenceEquals(element, m_List[i]))
                        throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            m_ActionOnRelease?.Invoke(element);
            if (CountInactive < m_MaxSize) m_List.Add(element);
            else
            {
                CountAll--;
                m_ActionOnDestroy?.Invoke(element);
            }
        }

        public void Clear()
        {
            if (m_ActionOnDestroy != null) foreach (var item in m_List) m_ActionOnDestroy(item);
            m_List.Clear();
            CountAll = 0;
        }

        public void Dispose() => Clear();
    }

    public static class ListPool<T>
    {
        private static readonly ObjectPool<List<T>> s_Pool = new ObjectPool<List<T>>(() => new List<T>(), null, l => l.Clear());
        public static List<T> Get() => s_Pool.Get();
        public static PooledObject<List<T>> Get(out List<T> value) => s_Pool.Get(out value);
        public static void Release(List<T> toRelease) => s_Pool.Release(toRelease);
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(message + (userMessage != null ? "\n" + userMessage : "")) { }
    }

    /// <summary>Assertions compiled only with UNITY_ASSERTIONS, as in a release player.</summary>
    public static class Assert
    {
        public static bool raiseExceptions = true;
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")] public static void IsTrue(bool condition) { if (!condition) Fail("Value was False", null); }
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")] public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")] public static void IsFalse(bool condition) { if (condition) Fail("Value was True", null); }
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")] public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")] public static void IsNull(object value, string message = null) { if (value != null && !(value is Object o && o == null)) Fail("Value was not Null", message); }
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")] public static void IsNotNull(object value, string message = null) { if (value == null || (value is Object o && o == null)) Fail("Value was Null", message); }
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")] public static void AreEqual<T>(T expected, T actual, string message = null) { if (!EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message); }
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")] public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are equal.", message); }
        private static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(message + (userMessage != null ? "\n" + userMessage : ""));
        }
    }
}

namespace UnityEngine.Assertions.Must
{
    public static class MustExtensions
    {
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")] public static void MustBeTrue(this bool value) => Assert.IsTrue(value);
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")] public static void MustBeFalse(this bool value) => Assert.IsFalse(value);
    }
}

namespace UnityEngine.UIElements
{
    /// <summary>UI Toolkit is not used by the code (the namespace is only imported).</summary>
    public abstract class VisualElement { }
}

namespace UnityEngine.Android
{
    /// <summary>Android runtime permissions; on this desktop stand-in every permission counts as granted.</summary>
    public struct Permission
    {
        public const string Camera = "android.permission.CAMERA";
        public const string Microphone = "android.permission.RECORD_AUDIO";
        public const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";
        public const string CoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        public const string ExternalStorageRead = "android.permission.READ_EXTERNAL_STORAGE";
        public const string ExternalStorageWrite = "android.permission.WRITE_EXTERNAL_STORAGE";
        public static bool HasUserAuthorizedPermission(string permission) => true;
        /// <summary>
        /// Does nothing and shows no prompt, whereas Unity on Android opens the system permission
        /// dialog.
        /// </summary>
        public static void RequestUserPermission(string permission) { }
        public static void RequestUserPermissions(string[] permissions) { }
    }
}
