using UnityEngine;

namespace Melvotra.Framework
{
    /// <summary>
    /// App-wide singleton kept across scene loads. Instance takes the live T, or creates one on a
    /// new GameObject named after T when none exists; a second instance destroys its GameObject.
    /// </summary>
    public class PersistentSingletonPrefab<T> : SingletonMonoBehaviorInstance where T : PersistentSingletonPrefab<T>
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    T existing = FindObjectOfType<T>();
                    if (existing == null)
                    {
                        // AddComponent runs Awake at once, which registers the new instance.
                        existing = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                    // A scene object asked for before its own Awake is registered here, and its
                    // Awake then finds it already initialized.
                    if (instance == null)
                    {
                        existing.Register();
                    }
                }
                return instance;
            }
        }

        protected void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            if (instance == this)
            {
                return;
            }
            Register();
        }

        private void Register()
        {
            instance = (T)this;
            DontDestroyOnLoad(gameObject);
            InitializeSingleton();
        }

        protected override void CustomInitializeSingleton()
        {
            CustomAwake();
        }

        protected virtual void CustomAwake()
        {
        }

        protected void OnDestroy()
        {
            // A destroyed duplicate leaves the registered instance alone.
            if (instance == this)
            {
                instance = null;
                CustomOnDestroy();
            }
        }

        protected virtual void CustomOnDestroy()
        {
        }
    }
}
