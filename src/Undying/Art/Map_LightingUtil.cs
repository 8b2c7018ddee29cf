/*
 * Static helpers that read and set scene rendering state. Graphic returns the first post-process
 * volume profile and the first mesh whose shader name contains "Water". Lighting finds or builds
 * the light manager and its main directional light. The setter overloads come in pairs: one takes
 * fixed values, and the other blends two LightData entries or samples a Gradient at
 * Utilities.GetProgress, so the same call gives a different result as the progress moves. Shadow
 * intensity, ambient colour and saturation are pushed as global shader properties, while fog goes
 * through RenderSettings in linear mode.
 */
using System.Linq;
using UnityEngine;

namespace Undying.Art
{
    public class Graphic
    {
        public static UnityEngine.Rendering.VolumeProfile GetPostProcessVolume()
        {
            // GetVolumes(-1) passes a mask with every layer bit set. Only the first volume
            // returned is used, and an empty result throws instead of returning null.
            UnityEngine.Rendering.Volume[] volumes = UnityEngine.Rendering.VolumeManager.instance.GetVolumes(-1);

            if(volumes.Length > 0)
            {
                return volumes[0].sharedProfile;
            }
            throw new System.Exception("未找到Volume");
        }

        public static GameObject GetWater()
        {
            // Returns the first match in FindObjectsOfType order, so which of several water meshes
            // comes back depends on that order. Returns null when none match.
            foreach (var mr in GameObject.FindObjectsOfType<MeshRenderer>())
            {
                if (mr.sharedMaterial != null && mr.sharedMaterial.shader.name.Contains("Water"))
                {
                    return mr.gameObject;
                }
            }
            
            return null;
        }
    }

    public class Lighting
    {
        public static Map_LightManager GetLightManager()
        {
            if (GameObject.FindObjectOfType<Map_LightManager>())
            {
                return GameObject.FindObjectOfType<Map_LightManager>();
            }
            
            return null;
        }

        /// <summary>
        /// Always creates a new LightManager object at the origin, even if one already exists. An
        /// existing directional light is moved under it. Otherwise a soft-shadowed directional
        /// light with intensity 2, pitched 120 degrees about X, is made as its child.
        /// </summary>
        public static Map_LightManager CreateLightManager()
        {
            GameObject go = new GameObject();
            go.AddComponent<Map_LightManager>();
            go.transform.position = Vector3.zero;
            go.name = "LightManager";

            if (GetMainLight() == null)
            {
                GameObject mainLight = new GameObject
                {
                    transform = { position = go.transform.position, rotation = Quaternion.Euler(120, 0, 0) }
                };
                mainLight.transform.SetParent(go.transform);
                mainLight.name = "MainLight";

                var light = mainLight.AddComponent<Light>();
                light.type = LightType.Directional;
                light.intensity = 2;
                light.shadows = LightShadows.Soft;
            }
            else
            {
                // SetParent with the default worldPositionStays keeps the light's world position
                // and rotation while moving it under the manager.
                GetMainLight().transform.SetParent(go.transform);
            }

            return go.GetComponent<Map_LightManager>();
        }

        public static Light GetMainLight()
        {
            // Light.GetLights is asked for directional lights with layer 0 before First is called,
            // and the result is the first directional Light that FindObjectsOfType yields.
            if (Light.GetLights(LightType.Directional, 0).Length >= 1)
            {
                return GameObject.FindObjectsOfType<Light>().First(l => l.type == LightType.Directional);
            }

            return null;
        }

        public static GameObject[] GetAdditonalLight()
        {
            // Collects the GameObjects of the spot lights that Light.GetLights reports for layer
            // 0.
            var spotLights = Light.GetLights(LightType.Spot, 0).OrderBy(l => l.type).ToArray();

            var result = spotLights.Select(light => light.gameObject).ToList();

            return result.ToArray();
        }

        public static void SetMainLight(Light MainLight, Color color, float intensity)
        {
            MainLight.color = color;
            MainLight.intensity = intensity;
        }

        /// <summary>
        /// Example: intensities 1 and 3, multiplier 2 and progress 0.25 give Lerp(2, 6, 0.25) = 3.
        /// Mathf.Lerp clamps the progress to 0..1.
        /// </summary>
        public static void SetMainLight(Light MainLight, Gradient gradient, float multiplier, LightData from, LightData to)
        {
            MainLight.color = gradient.Evaluate(Utilities.GetProgress);
            MainLight.intensity = Mathf.Lerp(from.lightIntensity * multiplier, to.lightIntensity * multiplier, Utilities.GetProgress);
        }

        public static void SetShadowIntensity(float value)
        {
            // A global property only changes the look of shaders that declare a property with this
            // name.
            Shader.SetGlobalFloat("_ShadowIntensity", value);
        }

        public static void SetShadowIntensity(LightData from, LightData to)
        {
            Shader.SetGlobalFloat("_ShadowIntensity", Mathf.Lerp(from.shadowIntensity, to.shadowIntensity, Utilities.GetProgress));
        }

        public static void SetAmbientColor(Color color)
        {
            Shader.SetGlobalColor("_AmbientColor", color);
        }

        public static void SetAmbientColor(Gradient gradient)
        {
            Shader.SetGlobalColor("_AmbientColor", gradient.Evaluate(Utilities.GetProgress));
        }

        public static void SetSaturation(float value)
        {
            Shader.SetGlobalFloat("_GlobalSaturation", value);
        }

        public static void SetSaturation(LightData from, LightData to)
        {
            Shader.SetGlobalFloat("_GlobalSaturation", Mathf.Lerp(from.saturation, to.saturation, Utilities.GetProgress));
        }

        public static void SetFog(bool useFog, Color color, float start, float end)
        {
            RenderSettings.fog = useFog;
            // Linear mode is forced so that the start and end distances set below take effect.
            RenderSettings.fogMode = UnityEngine.FogMode.Linear;
            RenderSettings.fogColor = color;
            RenderSettings.fogStartDistance = start;
            RenderSettings.fogEndDistance = end;
        }

        public static void SetFog(bool useFog, Gradient gradient, LightData from, LightData to)
        {
            RenderSettings.fog = useFog;
            RenderSettings.fogMode = UnityEngine.FogMode.Linear;
            // Multiplying a Color by 0.6 scales all four channels, alpha included, so a sampled
            // (1, 0.5, 0, 1) becomes (0.6, 0.3, 0, 0.6).
            RenderSettings.fogColor = gradient.Evaluate(Utilities.GetProgress) * 0.6f;
            RenderSettings.fogStartDistance = Mathf.Lerp(from.fogStart, to.fogStart, Utilities.GetProgress);
            RenderSettings.fogEndDistance = Mathf.Lerp(from.fogEnd, to.fogEnd, Utilities.GetProgress);
        }
    }
}
