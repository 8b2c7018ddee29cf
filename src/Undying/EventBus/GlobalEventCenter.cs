using UnityEngine;

namespace Undying.EventBus
{
    /// <summary>
    /// The object that carries the game's global events, made on first use and kept across
    /// scenes.
    /// </summary>
    public static class GlobalEventCenter
    {
        private static GameObject _instance;

        public static GameObject Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("GlobalEventCenter");
                    Object.DontDestroyOnLoad(_instance);
                }

                return _instance;
            }
        }
    }
}
