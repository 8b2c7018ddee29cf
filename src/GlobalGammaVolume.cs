/*
 * Keeps a single persistent instance that controls the post-exposure of a URP Volume's
 * ColorAdjustments as the brightness setting. Start reads the "gamma_percent" PlayerPrefs value,
 * which defaults to 50, and applies it. SetGamma maps a 0 to 1 fraction onto an exposure from -2
 * to 2.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class GlobalGammaVolume : MonoBehaviour
{
    private static GlobalGammaVolume s_instance;
    
    public float gammaValueMin = -0.5f;
    public float gammaValueMax = 1.0f;
    public Volume GammaVolume;
    private VolumeProfile _profile;
    private ColorAdjustments _colorAdjustments;
    
    public static GlobalGammaVolume Instance => s_instance;
    
    private void Awake()
    {
        // A second instance destroys its own GameObject, so the first one survives scene loads and
        // stays as Instance.
        if (s_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        s_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        if (_profile == null)
        {
            // Reading Volume.profile gives an instantiated copy of the profile, which is why
            // OnDestroy destroys it.
            _profile = GammaVolume.profile;
            _profile.TryGet(out _colorAdjustments);
        }
        
        var gamma = PlayerPrefs.GetInt("gamma_percent", 50);
        // The stored percent is divided by 100. The default of 50 becomes 0.5.
        SetGamma(gamma / 100f);
    }

    private void OnDestroy()
    {
        if (_profile != null)
        {
            Destroy(_profile);
            _profile = null;
        }
    }

    public void SetGamma(float percent)
    {
        if (_colorAdjustments != null)
        {
            // Mathf.Lerp clamps its input: 0.5 gives 0, 0.75 gives 1, and values outside 0 to 1
            // stay between -2 and 2.
            var postExp = Mathf.Lerp(-2, 2f, percent);
            _colorAdjustments.postExposure.Override(postExp);
        }
    }
}
