/*
 * Central source of the progress value that the lighting blends sample, with debug overrides held
 * in static properties. Also provides small lookups for the map manager, the light manager and the
 * player position.
 */
using Undying.Service;
using UnityEngine;

namespace Undying.Art
{
    public class Utilities
    {
        public static float DebugProgress = 0;

        public static float GetProgress
        {
            // Checks in priority order. Debug mode returns 0 when simulating and DebugProgress
            // otherwise. Next, it returns 0 without a light manager or in a static scene. Override
            // mode returns the manager's overrideProgress. Otherwise it returns 0 outside play
            // mode and the ArtService day/night progress in play mode.
            get
            {
                if (IsDebugging)
                {
                    if (IsSimulate) return 0;
                    return DebugProgress;
                }

                var manager = GetLightManager();
                if (manager == null) return 0;
                if (manager.IsStaticScene) return 0;
                if (manager.LightManagerMode == Map_LightManager.Mode.Override)
                {
                    return manager.overrideProgress;
                }
                else
                {
                    if (!Application.isPlaying) return 0;
                    return ArtService.GetDayNightProgress();
                }



            }
            // The setter writes DebugProgress, which the getter only returns while IsDebugging is
            // on and IsSimulate is off.
            set => DebugProgress = value;
        }

        public static float GetProgressRate { get; set; }

        public static bool IsDebugging { get; set; }

        public static bool IsSimulate { get; set; }

        public static void Repaint()
        {
        }

        public static void LogError(string message,bool IsAnError)
        {
            if (IsAnError)
            {
                Debug.LogError(message);
                return;
            }
            Debug.Log(message);
        }

        public static Map_Manager GetMapProfile()
        {
            return Map_Manager.Instance;
        }

        public static Map_LightManager GetLightManager()
        {
            // Returns null when ArtService has no light manager object, or when that object lacks
            // a Map_LightManager component.
            var lightManagerObject = ArtService.GetLightManager();
            if (lightManagerObject != null)
            {
                if (!lightManagerObject.TryGetComponent<Map_LightManager>(out var result)) return null;
                return result;
            }

            return null;
        }

        public static Vector3 GetPlayerPosition()
        {
            return CharacterService.MainPlayerPosition;
        }
    }
}
