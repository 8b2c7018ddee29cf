/*
 * Holds a static registry of enabled Icon3D instances, shared by all assets of this system; each
 * fixed update sets every visible or upgrade icon's forward axis opposite the camera's view
 * direction.
 */
using System.Collections.Generic;
using Undying.GameSystem;
using UnityAtomsCustom;
using UnityEngine;

namespace Undying.UI
{
    [CreateAssetMenu(menuName = "Undying/Systems/Icon3DSystem")]
    public class Icon3DSystem : GameSystemBase
    {
        private static List<Icon3D> icons = new List<Icon3D>();

        [SerializeField] private CameraVariable mainCamera;

        protected override void OnFixedUpdate()
        {
            for (int i = 0; i < icons.Count; i++)
            {
                if (icons[i].IsVisible || icons[i].isUpgradeIcon)
                {
                    LookCamera(icons[i].transform);
                }
            }
        }

        protected override void OnUnload()
        {
            // Clearing on unload drops icons that are still registered; they return only when
            // their OnEnable runs again.
            icons.Clear();
        }

        public static void RegistIcon(Icon3D icon)
        {
            icons.Add(icon);
        }

        public static void UnRegistIcon(Icon3D icon)
        {
            icons.Remove(icon);
        }

        private void LookCamera(Transform target)
        {
            var camera = mainCamera.Value;
            // Without a camera in the variable the icon is left unrotated.
            if(camera == null)
            {
                return;
            }
            Vector3 cameraForward = camera.transform.forward;
            var forward = -cameraForward.normalized;
            target.forward = forward;
        }
    }
}
