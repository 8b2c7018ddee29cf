using UnityEngine;

namespace SF
{
    /// <summary>
    /// Scene singleton component: the live instance registers itself on Awake and clears itself
    /// on destroy. Subclasses hook SingletonAwake and SingletonDestroy.
    /// </summary>
    public abstract class SSingleton<T> : MonoBehaviour where T : SSingleton<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning($"[{typeof(T).Name}] another instance exists, destroying {name}");
                Destroy(gameObject);
                return;
            }

            Instance = (T)this;
            SingletonAwake();
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
            {
                SingletonDestroy();
                Instance = null;
            }
        }

        protected virtual void SingletonAwake()
        {
        }

        protected virtual void SingletonDestroy()
        {
        }
    }
}
