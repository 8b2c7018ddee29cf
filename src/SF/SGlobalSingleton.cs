/*
 * Keeps one instance of T for the whole process: the Instance getter finds one in the scene or
 * makes one, Awake adopts the first instance to wake and destroys later duplicates, and OnDestroy
 * clears the slot so the next read finds or makes a new one.
 */
using UnityEngine;

namespace SF
{
    /// <summary>
    /// Process-wide singleton component: the first read finds the one in the scene or makes a
    /// new one, kept across scene loads.
    /// </summary>
    public abstract class SGlobalSingleton<T> : MonoBehaviour where T : SGlobalSingleton<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        var go = new GameObject(typeof(T).Name);
                        _instance = go.AddComponent<T>();
                    }

                    // Both a found instance and a newly made one are kept across scene loads.
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = (T)this;
                DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
