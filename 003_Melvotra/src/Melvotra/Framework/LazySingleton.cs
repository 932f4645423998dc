using System;

namespace Melvotra.Framework
{
    /// <summary>
    /// Plain (non-MonoBehaviour) singleton, created on the first read of Instance.
    /// </summary>
    public class LazySingleton<T> where T : new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance => instance.Value;
    }
}
