using System;
using UnityEngine;

namespace Undying.Service
{
    /// <summary>
    /// The game camera; the camera system assigns the *Impl delegates.
    /// </summary>
    public static class CameraService
    {
        public static Action CameraShake_CritImpl;
        public static Func<float> GetZoomOutMulti_SneakImpl;

        public static void CameraShake_Crit()
        {
            CameraShake_CritImpl?.Invoke();
        }

        public static float GetZoomOutMulti_Sneak()
        {
            return GetZoomOutMulti_SneakImpl();
        }

        /// <summary>
        /// The camera that draws the 3D UI, a direct child of the main camera.
        /// </summary>
        public static Camera Get3DUICamera()
        {
            var main = Camera.main;
            if (main == null)
            {
                return null;
            }

            var child = main.transform.Find("3DUICamera");
            return child != null ? child.GetComponent<Camera>() : null;
        }
    }
}
