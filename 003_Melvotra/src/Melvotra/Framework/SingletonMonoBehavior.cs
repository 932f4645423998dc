using UnityEngine;

namespace Melvotra.Framework
{
    /// <summary>
    /// Singleton of one scene: Instance is the scene's T, or null when the loaded scene has none
    /// (callers test it from scenes without one). It is not kept across scene loads.
    /// </summary>
    public class SingletonMonoBehavior<T> : SingletonMonoBehaviorInstance where T : SingletonMonoBehavior<T>
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    // A scene object asked for before its own Awake is registered here, and its
                    // Awake then finds it already initialized.
                    T existing = FindObjectOfType<T>();
                    if (existing != null)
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
