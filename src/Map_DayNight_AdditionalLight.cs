/*
 * Fades and toggles one light by the player's distance and blends it between day and night. Each
 * Update first sets the color and intensity from the global progress when blending is on. Then, in
 * play mode and unless Override is set, it reads the player position and applies the chosen
 * quality: Low switches the light on or off at disableDistance, and High scales the intensity by a
 * distance factor. Map_Switcher's Lerp_Light sets Override while it fades the light, and the NaN
 * reset in the else branch makes the next High pass take the faded value as its new base.
 */
using Undying.Art;
using UnityEngine;

/// <summary>
/// 在动态光影配置里附加在动态光的物体上，辅助动态光变化
/// </summary>
[ExecuteInEditMode]
public class Map_DayNight_AdditionalLight : MonoBehaviour
{
    public enum DistanceQuality {None, Low, High}
    public DistanceQuality quality = DistanceQuality.Low;
    [Range(0, 30)] public float disableDistance = 5f;
    [Range(0,30)] public float maxDis = 10f;
    [Range(0,30)] public float minDis = 5f;

    public float progressBar;

    [Space(5)] public bool UseMainLightColor;
    public bool UseBlending;
    public Gradient color;
    public float dayIntensity;
    public float nightIntensity;

    private Vector3 PlayerPosition;
    private Light thisLight;
    private float baseIntensity;
    /// <summary>
    /// NaN never equals a float, so the first High pass always copies the light's own intensity
    /// into baseIntensity.
    /// </summary>
    private float appliedIntensity = float.NaN;

    private Color GetBarColor(float value)
    {
        return Color.Lerp(thisLight.color, Color.black, Mathf.Pow(value / 1f, 2));
    }

    public bool Override { get; set; }

    private void Awake()
    {
        thisLight = transform.GetComponent<Light>();
    }

    /// <summary>
    /// Distance factor from High mode, kept between frames and starting at 1; it also scales the
    /// blended intensity above, so it keeps its last value after the quality leaves High.
    /// </summary>
    private float lerp = 1;
    private void Update()
    {
        // Runs before PlayerPosition is refreshed below, so it uses last frame's position; it
        // gives 0 at 2 units or closer and 1 at disableDistance or farther.
        progressBar = (Mathf.InverseLerp(2f, disableDistance, Vector3.Distance(PlayerPosition, transform.position)));
        //In Editor
        if(thisLight.enabled && UseBlending)
        {
            thisLight.color = UseMainLightColor ? Lighting.GetMainLight().color : color.Evaluate(Utilities.GetProgress);
            thisLight.intensity = Mathf.Lerp(dayIntensity, nightIntensity, Utilities.GetProgress) * lerp;
        }

        //In GameMode
        if (Application.isPlaying && !Override) 
        {
            PlayerPosition = Utilities.GetPlayerPosition();
        
            switch (quality)
            {
                case DistanceQuality.None:
                    break;
                case DistanceQuality.Low:
                    if (Vector3.Distance(transform.position, PlayerPosition) < disableDistance)
                    {
                        thisLight.enabled = true;
                    }
                    else
                    {
                        thisLight.enabled = false;
                    }
                    break;
                case DistanceQuality.High:
                    // maxDis maps to 0 and minDis to 1: with 10 and 5, a distance of 7.5 gives
                    // 0.5, 12 gives 0 and 3 gives 1.
                    lerp = Mathf.InverseLerp(maxDis, minDis, Vector3.Distance(transform.position, PlayerPosition));
                    // Scales the unfaded intensity by the factor: the blended value, or else the
                    // value last set on the light by anything but this fade (e.g. Map_Switcher).
                    if (thisLight.intensity != appliedIntensity) baseIntensity = thisLight.intensity;
                    thisLight.intensity = appliedIntensity = (UseBlending ? Mathf.Lerp(dayIntensity, nightIntensity, Utilities.GetProgress) : baseIntensity) * lerp;

                    break;
                default:
                    break;
            }
        }
        else
        {
            // While overridden the light is driven elsewhere; its value then is taken as the new
            // unfaded intensity.
            appliedIntensity = float.NaN;
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(thisLight.color.r, thisLight.color.g, thisLight.color.b, 0.05f);
        // The radius matches the Low-mode cutoff.
        Gizmos.DrawSphere(transform.position, disableDistance);
        Gizmos.DrawWireSphere(transform.position, disableDistance);
    }
}
