/*
 * Drives scene-wide lighting from the global day/night progress each frame, in edit mode too.
 * Awake registers the object with ArtService, which is how the static BeginOverrideProgress finds
 * it, and Start caches the main light and a camera. Update pushes the main light, shadows, ambient
 * color, saturation, fog and shader globals, each blended between the day and night LightData, and
 * in Override mode also applies intensityMultiplier to the main light. When ControlSkyBox is set,
 * the camera is kept on a solid-color clear whose color follows the light gradient.
 */
using UnityEngine;
using Undying.Art;
using Undying.Service;

// 天空盒绑定光照
// 阳光，环境光颜色控制
// 提供shader全局变量Progress控制(开放接口)
[ExecuteInEditMode]
[DisallowMultipleComponent]
public class Map_LightManager : MonoBehaviour
{
    public enum Mode { Defalut, Debug, Override }
    public float debugProgress; 
    public Mode LightManagerMode;

    [Range(0, 1)]
    public float progress;

    [Space(15)]
    [Range(0, 10)]
    public float rate = 3f;
    [Space(15)]
    public bool IsSimulating;

    [Space(15)]
    public float animatedProgress;
    [Range(0, 1)]
    public float overrideProgress;
    
    [Range(0, 1)]
    public float intensityMultiplier = 1;
    public bool IsStaticScene;
    public bool ControlSkyBox;
    
    public LightData day, night;
    public Gradient lightColor;
    [Space(10)]
    public Gradient ambientColor;

    /// <summary>
    /// NaN until Start sets it, so the first play-mode comparison in CalculateProgress never
    /// matches.
    /// </summary>
    float preProgress;
    Light MainLight;
    Camera currentCam;
    
    public static void BeginOverrideProgress(float prog)
    {
        // 重写阶段
        var lm = ArtService.GetLightManager().GetComponent<Map_LightManager>();
        lm.LightManagerMode = Mode.Override;
        lm.overrideProgress = prog;
    }
    
    public void EndOverrideProgress()
    {
        // 重写阶段
        LightManagerMode = Mode.Defalut;
        overrideProgress = 0f;
    }

    private void Awake()
    {
        ArtService.RegisterLightManager(gameObject);
        LightManagerMode = Mode.Defalut;
    }
    
    private void Start()
    {
        preProgress = float.NaN;
        MainLight = Lighting.GetMainLight();
        // Camera.current may be null outside rendering, in which case the main camera is used.
        currentCam = Camera.current != null ? Camera.current : Camera.main;
    }

    private void Update()
    {
        CalculateProgress();
        debugProgress = Utilities.GetProgress;
        
        if (LightManagerMode != Mode.Override)
        {
            UpdateLighting();
        }
        else
        {
            UpdateLighting(true);
        }
    }

    /// <summary>
    /// In play mode it records the progress in preProgress only when it changed; in edit mode it
    /// does nothing, and Update goes on to UpdateLighting either way.
    /// </summary>
    private void CalculateProgress()
    {
        if (Application.isPlaying)
        {
            if (Mathf.Approximately(preProgress, Utilities.GetProgress))
            {
                return;
            }
            preProgress = Utilities.GetProgress;
        }
    }

    public void UpdateLighting(bool overrideVariables = false)
    {
        if (MainLight)
        {
            if (overrideVariables)
            {
                // Only Override mode passes intensityMultiplier; the other modes pin the
                // multiplier to 1.
                Lighting.SetMainLight(MainLight, lightColor, intensityMultiplier, day, night);
            }
            else
            {
                Lighting.SetMainLight(MainLight, lightColor, 1, day, night);
            }
            Lighting.SetShadowIntensity(day, night);
        }

        Lighting.SetAmbientColor(ambientColor);
        Lighting.SetSaturation(day, night);
        Lighting.SetFog(true, lightColor, day, night);
        UShader.SetShaderProgress("_Progress");
        
        Shader.SetGlobalFloat("_Overall", Mathf.Lerp(day.overall, night.overall, Utilities.GetProgress));
        Shader.SetGlobalVector("_LightProbe", Vector4.Lerp(day.lightProbe, night.lightProbe, Utilities.GetProgress));
        
        //Sync Skybox Color
        if (currentCam && ControlSkyBox)
        {
            // Solid color is forced so the background color set next is what the camera shows.
            if(currentCam.clearFlags != CameraClearFlags.SolidColor)
                currentCam.clearFlags = CameraClearFlags.SolidColor;
            SetCameraBackgroundColor(currentCam);
        }
    }

    private void SetCameraBackgroundColor(Camera cam)
    {
        // Keeps the gradient's hue but cuts saturation to 40% and value to 30%: an HSV of (h, 0.5,
        // 1) becomes (h, 0.2, 0.3).
        Color.RGBToHSV(lightColor.Evaluate(Utilities.GetProgress), out var H, out var S, out var V);
        cam.backgroundColor = Color.HSVToRGB(H, S * 0.4f, V * 0.3f);
    }
    
    
    
    private void Refresh()
    {
        Utilities.IsSimulate = IsSimulating;

        Utilities.GetProgressRate = rate;
        // With Defalut 0, Debug 1 and Override 2, HasFlag(Debug) holds only in Debug mode.
        Utilities.IsDebugging = LightManagerMode.HasFlag(Mode.Debug);
        overrideProgress = 0f;
    }

    private void ResetAnimatedProgress()
    {
        animatedProgress = 0f;
    }

    public void SetSkyboxControl(bool controlByLightManager)
    {
        ControlSkyBox = controlByLightManager;
    }
    
    /// <summary>
    /// While ControlSkyBox is true, UpdateLighting overwrites this color on the next frame, so it
    /// lasts only when control is handed off; it needs currentCam from Start.
    /// </summary>
    public void SetSkyboxControl(bool controlByLightManager, Color color)
    {
        ControlSkyBox = controlByLightManager;
        currentCam.backgroundColor = color;
    }

}
