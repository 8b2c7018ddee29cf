/*
 * Shows a full-version prompt, but only when the game setting's isKOL flag is on, behind a
 * background that cycles through a sprite list. Start keeps a single persistent instance across
 * scene loads. Update counts down a timer, then SwapBackGround fades the hidden Image in with the
 * next sprite before fading the shown one out, and the two Images trade roles. isSwapingPic is set
 * by the fade-in and cleared by the fade-out, and it pauses the countdown while a swap runs.
 */
using System.Collections;
using System.Collections.Generic;
using Undying;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

//加载展示背景
public class AccessFullVersionButton : MonoBehaviour
{
    static AccessFullVersionButton Instance;

    [SerializeField]
    private float interval = 5;
    [SerializeField] private float fadeIn_Time = 2;
    [SerializeField] private float fadeOut_Time = 2;
    
    
    [SerializeField]
    private GameSetting gameSetting;
    private float interval_Temp;
    [SerializeField]
    private List<Sprite> pictureGroups;
    private int curIndex_picGroup;
    bool isSwapingPic;
    [SerializeField]
    private Button btn_FullVersion;

    [SerializeField]
    private Image background1;
    [SerializeField]
    private Image background2;
    bool isBG1Shown;

    /// <summary>
    /// Clears the static instance when subsystems register, so a play session started without a
    /// domain reload doesn't find a stale, destroyed instance.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reload()
    {
        Instance = null;
    }

    void Start()
    {
        if (!gameSetting.isKOL)
        {
            gameObject.SetActive(false);
            return;
        }
        
        
        interval_Temp = interval;
        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!gameSetting.isKOL)
        {
            gameObject.SetActive(false);
            return;
        }
        AutoSwapBackground();
    }

    public void OpenSteamWeb()
    {
        PlatformService.StorePage("638990");
    }

    void AutoSwapBackground()
    {
        if (isSwapingPic)
        {
            return;
        }
        if (interval_Temp >= 0)
        {
            interval_Temp -= Time.unscaledDeltaTime;
            return;
        }
        // StartCoroutine runs SwapBackGround up to its first yield at once, so the fade-in has
        // already set isSwapingPic before the timer is reset.
        StartCoroutine(SwapBackGround());
        interval_Temp = interval;
    }

    Coroutine fadeInOutCoroutine;
    
    IEnumerator SwapBackGround()
    {
        var tempShowImage = isBG1Shown ? background2 : background1; 
        var tempHideImage = isBG1Shown ? background1 : background2; 
        
        if (pictureGroups.Count > 0)
        {
            // Advances before the first fade, so with three sprites the first swap shows index 1,
            // then 2, then 0.
            curIndex_picGroup = (curIndex_picGroup + 1) % pictureGroups.Count;
        }
        
        fadeInOutCoroutine = StartCoroutine(FadeInOrOut(true, fadeIn_Time, tempShowImage));
        // Waits for the fade-in coroutine itself, so the fade-out starts only after the fade-in
        // has finished.
        yield return fadeInOutCoroutine;
        fadeInOutCoroutine = StartCoroutine(FadeInOrOut(false, fadeOut_Time, tempHideImage));
        
        isBG1Shown = !isBG1Shown;
    }

    IEnumerator FadeInOrOut(bool fadeIn, float time, Image image)
    {
        if (fadeIn)
        {
            isSwapingPic = true;
        }
        // The fade rate is scaled from the remaining distance, so each fade lasts about time
        // seconds. Fading in from alpha 0.4 with time 2 gives sum 0.6, or 0.3 alpha per second,
        // and reaches 1 after 2 seconds.
        float sum = fadeIn ? 1f - image.color.a : image.color.a;
        float targetA = (float)(fadeIn ? 1 : 0);
        if (fadeIn)
        {
            image.sprite = pictureGroups[curIndex_picGroup];
        }
        if (time <= 0f)
        {
            image.color = new Vector4(image.color.r, image.color.g, image.color.b,
                Mathf.Clamp(targetA, 0f, 1f));
        }
        else
        {
            // Clamping makes the alpha land exactly on 0 or 1, which is what ends this loop.
            while (image.color.a != targetA)
            {
                float a = Time.unscaledDeltaTime * (sum / time);
                a = fadeIn ? a : -a;
                image.color = new Vector4(image.color.r, image.color.g, image.color.b,
                    Mathf.Clamp(image.color.a + a, 0f, 1f));
	            
                yield return null;
            }
        }
        if (!fadeIn)
        {
            isSwapingPic = false;
        }
        fadeInOutCoroutine = null;
    }
}
