using UnityEngine;

/// <summary>
/// A level's lighting: the realtime directional light whose intensity scenes fade; the
/// day-night system finds the level's lighting by this component.
/// </summary>
public class lightingScript : MonoBehaviour
{
    [SerializeField] private Light realtimeDirectionLight;

    private float _intensity = 1f;

    public float RealtimeDirectionLightIntensity
    {
        get => realtimeDirectionLight != null ? realtimeDirectionLight.intensity : _intensity;
        set
        {
            _intensity = value;
            if (realtimeDirectionLight != null)
            {
                realtimeDirectionLight.intensity = value;
            }
        }
    }
}
