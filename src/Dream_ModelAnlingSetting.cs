/*
 * Sets up a model's animation and material on Awake, and on Vanish fades the model out while
 * blending the scene's directional light intensity toward a target. The faded flag lets Vanish run
 * once per component, and it may first show a Cody dialogue bubble. Pressing O also calls Vanish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using SF;
using Undying.Service;
using Undying;
using Undying.Sound;

public class Dream_ModelAnlingSetting : MonoBehaviour
{
    [Header("Animator")]
    [SerializeField] Animator _animator;
    [SerializeField] string _animationName;

    [Header("Material")]
    [SerializeField] SkinnedMeshRenderer _meshRender;
    [SerializeField] Color _defaultColor;
    [Range(0f, 1f)]
    [SerializeField] float _defaultAlpha = 1f;
    Material mat;
    const string mat_color = "Color_B5AB71E0";
    const string mat_alpha = "_Alpha";

    [Header("CrossFade")]
    [SerializeField] float time_crossFade = 1f;
    bool faded = false;

    [Header("Talk")]
    [SerializeField] string codyTalk;

    [Header("Light")]
    [SerializeField] float targetIntensity = 2.3f;
                                      
    private void Awake()
    {
        if (!string.IsNullOrEmpty(_animationName))
        {
            _animator.Play(_animationName);
        }
        // Renderer.material gives this renderer its own material instance, so the color and alpha
        // changes here and in FadeOut touch only this model.
        mat =_meshRender.material;
        mat.SetColor(mat_color, _defaultColor);
        mat.SetFloat(mat_alpha, _defaultAlpha);
    }
    public void Vanish()
    {
        if (faded)
            return;
        faded = true;
        if (!string.IsNullOrEmpty(codyTalk))
        {
            DialogueService.ShowMemberDialogueBubble(MemberType.Cody, codyTalk);
        }
        StartCoroutine(FadeOut());
    }

    private IEnumerator FadeOut()
    {
        // The lighting object is looked up by name when the fade starts and must exist then.
        var lighting = GameObject.Find("------Lighting------").GetComponent<lightingScript>();
        float startAlpha = mat.GetFloat(mat_alpha);
        float startIntensity = lighting.RealtimeDirectionLightIntensity;

        // Both values lerp over time_crossFade seconds; with a 1 s fade and start alpha 1, alpha
        // is 0.5 at 0.5 s. The end values are set after the loop because t stops short of the full
        // time.
        for (float t = 0; t < time_crossFade; t += Time.deltaTime)
        {
            float blend = Mathf.Lerp(startAlpha, 0f, t / time_crossFade);
            mat.SetFloat(mat_alpha, blend);
            float intensity = Mathf.Lerp(startIntensity, targetIntensity, t / time_crossFade);
            lighting.RealtimeDirectionLightIntensity = intensity;
            yield return null;
        }
        mat.SetFloat(mat_alpha, 0f);
        lighting.RealtimeDirectionLightIntensity = targetIntensity;
    }
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.O))
        {
            Vanish();
        }
    }
}
