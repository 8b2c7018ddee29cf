/*
 * Blends the attached light's color and intensity between day and night values by the global
 * progress. In play mode it writes only when the progress has changed since the last write; in
 * edit mode it writes every frame.
 */
using Undying.Art;
using UnityEngine;

[RequireComponent(typeof(Light))]
[ExecuteInEditMode]
public class UD_AdditionalLight : MonoBehaviour
{
    public bool UseMainLightColor;

    public Color dayColor;
    public Color nightColor;
    public float dayIntensity;
    public float nightIntensity;
    Light light;
    float progress;

    public void Start()
    {
        // NaN never compares approximately equal, so the first play-mode Update always applies.
        progress = float.NaN; 
        light = transform.GetComponent<Light>();
    }

    // Called when the component is first added or reset from the inspector.
    void Reset()
    {
        // Seeds both ends from the light's current settings, so adding the component leaves its
        // look unchanged.
        light = transform.GetComponent<Light>();
        dayColor = light.color;
        nightColor = light.color;
        dayIntensity = light.intensity;
        nightIntensity = light.intensity;
    }

    public void Update()
    {
        if (TimeIsChanging())
        {
            light.color = UseMainLightColor ? Lighting.GetMainLight().color : Color.Lerp(dayColor, nightColor, progress);
            light.intensity = Mathf.Lerp(dayIntensity, nightIntensity, progress);
        }
    }

    public bool TimeIsChanging()
    {
        if (Application.isPlaying)
        {
            if (Mathf.Approximately(progress, Utilities.GetProgress))
            {
                return false;
            }
            progress = Utilities.GetProgress;
            return true;
        }
        else
        {
            progress = Utilities.GetProgress;
            return true;
        }       
    }
}
