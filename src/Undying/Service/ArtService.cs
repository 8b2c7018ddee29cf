using System;
using UnityEngine;

namespace Undying.Service
{
    /// <summary>
    /// Art settings; the art system assigns the *Impl delegates.
    /// </summary>
    public static class ArtService
    {
        public static Func<float> GetDayNightProgressImpl;

        public static float GetDayNightProgress()
        {
            return GetDayNightProgressImpl();
        }

        private static GameObject _lightManager;

        /// <summary>
        /// The light manager of the loaded map, registered by the map itself.
        /// </summary>
        public static GameObject GetLightManager()
        {
            return _lightManager;
        }

        public static void RegisterLightManager(GameObject lightManager)
        {
            _lightManager = lightManager;
        }
    }
}
