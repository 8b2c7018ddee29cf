/*
 * Pushes values into Unity global shader properties so every shader reading those names sees them.
 * The values are ambient-occlusion parameters, a progress value from Utilities.GetProgress, a
 * skybox colour sampled from a gradient at that progress, and brightness. LightData is a
 * serializable bundle of lighting, fog and saturation settings with inspector slider ranges.
 */
using Undying;
using UnityEngine;

namespace Undying.Art
{
    public class UShader
    {
        public static void SetCharacterAO(float intensity, float radius, float smoothness)
        {
            Shader.SetGlobalFloat("_AO_Radius", radius);
            Shader.SetGlobalFloat("_AO_Intensity", intensity);
            Shader.SetGlobalFloat("_AO_Smoothness", smoothness);
        }

        public static void SetShaderProgress(string name)
        {
            Shader.SetGlobalFloat(name, Utilities.GetProgress);
        }

        public static void SetSkyboxColor(Gradient gradient)
        {
            // The colour is read from the gradient using the current progress as the gradient
            // time.
            Shader.SetGlobalColor("_SkyBoxColor", gradient.Evaluate(Utilities.GetProgress));
        }

        internal static void SetBrightness(float result)
        {
            Shader.SetGlobalFloat("_Brightness", result);
        }
    }

    [System.Serializable]
    public class LightData
    {
        [Range(0f, 2f)]
        public float overall = 1;
        [Range(0f, 10f)]
        [Space(15)]
        public float lightIntensity = 2;
        [Range(0f, 1f)]
        [Space(15)]
        public float shadowIntensity = .4f;
        [Range(-20f, 100f)]
        public float fogStart = 15;
        [Range(-20f, 100f)]
        [Space(15)]
        public float fogEnd = 60;
        [Range(0f, 2f)] public float saturation = 1;
        public Vector4 lightProbe = new Vector4(1, 1, 1, 1);
    }
}
