using System;
using UnityEngine;

namespace Undying.Service
{
    /// <summary>
    /// The minimap's service: the minimap behaviour and the HUD register their parts here (the
    /// shared asset holds the per-map hooks, the static hooks are global), and markers and pages
    /// reach the minimap through it.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Service/MiniMapService")]
    public class MiniMapService : ScriptableObject
    {
        public static Action SwitchToFullMapModeImpl;
        public static Action SwitchToMainPlayerModeImpl;
        public static Func<float> GetMiniMapScaleImpl;
        public static Action<Vector2> MoveMiniMapImpl;
        public static Func<float> GetDefaultVCamRotateAngleImpl;
        public static Func<float> GetMiniMapSightDistanceImpl;
        public static Func<Transform> GetIconOutOfSightImpl;
        public static Action<Transform> ReturnIconOutOfSightImpl;

        public Func<Transform> GetMarkerRootImpl;
        public Action<Sprite> SetMapTextureImpl;
        public Func<float> GetMapScaleImpl;
        public Func<Vector3> GetLeftTopImpl;
        public Func<Vector3> GetRightBottomImpl;
        public Func<Vector3> GetMinimapOriginalPosImpl;
        public Action<IMiniMapMarker> RegisterMarkerImpl;
        public Action<IMiniMapMarker> UnregisterMarkerImpl;
        public Func<float> GetScaleFactorImpl;
        public Func<float> GetMapSizeImpl;

        /// <summary>
        /// Set when something changes how far the player sees on the minimap.
        /// </summary>
        public static bool SightDistanceDirty { get; set; }

        public static float DefaultVCamRotateAngle => GetDefaultVCamRotateAngleImpl?.Invoke() ?? 0f;

        public static float MiniMapSightDistance => GetMiniMapSightDistanceImpl?.Invoke() ?? 0f;

        /// <summary>
        /// Clears the global hooks of a minimap that goes away.
        /// </summary>
        public static void Reload()
        {
            SwitchToFullMapModeImpl = null;
            SwitchToMainPlayerModeImpl = null;
            GetMiniMapScaleImpl = null;
            MoveMiniMapImpl = null;
            GetDefaultVCamRotateAngleImpl = null;
            GetMiniMapSightDistanceImpl = null;
        }

        public static void SwitchToFullMapMode()
        {
            SwitchToFullMapModeImpl?.Invoke();
        }

        public static void SwitchToMainPlayerMode()
        {
            SwitchToMainPlayerModeImpl?.Invoke();
        }

        public static Transform GetIconOutOfSight()
        {
            return GetIconOutOfSightImpl?.Invoke();
        }

        public static void ReturnIconOUtOfSight(Transform icon)
        {
            ReturnIconOutOfSightImpl?.Invoke(icon);
        }

        /// <summary>
        /// Where a marker stands on the map: its ground offset from the map's origin, scaled to
        /// map units, and turned by the yaw of what it marks.
        /// </summary>
        public static (Vector3, Quaternion) GetMarkerLocalPositionAndRotation(IMiniMapMarker marker, Vector3 targetPos,
            Vector3 originPos, float scaleFactor)
        {
            var offset = targetPos - originPos;
            var localPosition = new Vector3(offset.x, offset.z, 0f) * scaleFactor;
            var localRotation = Quaternion.Euler(0f, 0f, -marker.EulerY);
            return (localPosition, localRotation);
        }

        public void Register(IMiniMapMarker marker)
        {
            RegisterMarkerImpl?.Invoke(marker);
        }

        public void Unregister(IMiniMapMarker marker)
        {
            UnregisterMarkerImpl?.Invoke(marker);
        }

        public Transform GetMarkerRoot()
        {
            return GetMarkerRootImpl?.Invoke();
        }

        public void SetMapTexture(Sprite sprite)
        {
            SetMapTextureImpl?.Invoke(sprite);
        }

        public float GetMapScale()
        {
            return GetMapScaleImpl?.Invoke() ?? 1f;
        }

        public Vector3 GetLeftTop()
        {
            return GetLeftTopImpl?.Invoke() ?? Vector3.zero;
        }

        public Vector3 GetRightBottom()
        {
            return GetRightBottomImpl?.Invoke() ?? Vector3.zero;
        }

        public Vector3 GetMinimapOriginPos()
        {
            return GetMinimapOriginalPosImpl?.Invoke() ?? Vector3.zero;
        }

        public float GetWorldDistanceToPixel()
        {
            return GetScaleFactorImpl?.Invoke() ?? 0f;
        }

        public float GetMapSize()
        {
            return GetMapSizeImpl?.Invoke() ?? 0f;
        }
    }
}
