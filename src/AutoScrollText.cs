/*
 * Ping-pongs a scrollbar between 1 and 0 on unscaled time, so it keeps moving while the game is
 * paused. It waits stopTime seconds at the start and at each end before it reverses. ResetScroll
 * refits the content sizes and starts again from 1, heading toward 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoScrollText : MonoBehaviour
{
    [SerializeField]
    private Scrollbar scrollbar;
    
    [SerializeField]
    private float scrollSpeed;
    
    [SerializeField]
    private float stopTime;

    [SerializeField] private ContentSizeFitter contentSizeFitter;
    [SerializeField] private ContentSizeFitter textContentSizeFitter;
    
    private bool scrollDown = true;

    private float _scrollProgress;

    private float scrollCD;
    
    private void Start()
    {
        scrollCD = stopTime;
    }

    void Update()
    {
        if(scrollCD>0)
        {
            scrollCD-=Time.unscaledDeltaTime;
            return;
        }

        // Progress runs from 0 to 1 at scrollSpeed per second, so a speed of 0.5 makes each sweep
        // last 2 seconds. Clamping lets Lerp land exactly on 0 or 1, which the equality checks
        // below need.
        _scrollProgress = Mathf.Clamp01(_scrollProgress + (Time.unscaledDeltaTime*scrollSpeed));
        
        if (scrollDown)
        {
            scrollbar.value = Mathf.Lerp(1, 0, _scrollProgress);
        }
        
        else
        {
            scrollbar.value = Mathf.Lerp(0, 1, _scrollProgress);
        }

        if (scrollbar.value == 0)
        {
            scrollCD = stopTime;
            scrollDown = !scrollDown;
            _scrollProgress = 0;
        }
        else if (scrollbar.value == 1)
        {
            scrollCD = stopTime;
            scrollDown = !scrollDown;
            _scrollProgress = 0;
        }
    }

    public void ResetScroll()
    {
        // The text fitter runs first so that the outer fitter sizes itself to the text's new
        // height.
        textContentSizeFitter.SetLayoutVertical();
        contentSizeFitter.SetLayoutVertical();
        scrollbar.value = 1;
        scrollCD = stopTime;
        scrollDown = true;
    }
}
