/*
 * Reads one stored value by string key; subclasses must assign _get and _set, and Value passes the
 * key and default to _get.
 */
using System;

namespace Melvotra.DataStorage
{
    public class KeyBasedStorageBase<T>
    {
        private readonly string _key;
        private readonly T _defaultValue;

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action<T> ValueChanged = _ => { };

        protected Func<string, T, T> _get;
        protected Action<string, T> _set;

        protected KeyBasedStorageBase(string key, T defaultValue = default)
        {
            _key = key;
            _defaultValue = defaultValue;
        }

        public T Value => _get(_key, _defaultValue);
    }
}
