/*
 * Fades a full-screen image in to a given colour, or back out to transparent, advancing one frame
 * per step through async awaits, and calls the caller's callback when the fade ends. Show and Hide
 * share the isRunning flag, so a call made while either fade is running returns at once and its
 * callback never fires.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Undying
{
    public class HUD_ScreenCover : HUDBase
    {
        public static HUD_ScreenCover Instance;
        [SerializeField] private Image image;
        [SerializeField] private GameObject root;

        
        private bool isRunning = false;
        
        private void Awake()
        {
            Instance = this;
        }

        public async void Show(Color _baseColor, float _fadeTime, UnityAction callBack)
        {
            if (isRunning) return;
            if(!gameObject.activeSelf)
                gameObject.SetActive(true);
            
            var subtitle = HUD_Subtitle.Instance;
            // Places the cover directly below the subtitle in sibling order, so subtitles stay
            // drawn on top of it; HUD_Subtitle.Instance must already be set.
            transform.SetSiblingIndex(subtitle.transform.GetSiblingIndex()-1);
            
            isRunning = true;
            var tempColor = _baseColor;
            tempColor.a = 0;
            image.color = tempColor;
            root.SetActive(true);
            for (float t = 0; t <= _fadeTime; t += Time.deltaTime)
            {
                // Alpha grows linearly with elapsed time: with a 0.5 s fade, t = 0.25 gives alpha
                // 0.5.
                tempColor.a = t / _fadeTime;
                image.color = tempColor;
                await Task.Yield();
            }
            tempColor.a = 1;
            image.color = tempColor;
            isRunning = false;
            callBack();
        }

        public async void Hide(float _fadeTime, UnityAction callBack)
        {
            if (isRunning) return;
            isRunning = true;
            // Hide starts from the current image colour, so it fades out whatever colour the last
            // Show used.
            var tempColor = image.color;
            tempColor.a = 1;
            image.color = tempColor;
            for (float t = 0; t <= _fadeTime; t += Time.deltaTime)
            {
                tempColor.a = 1 - t / _fadeTime;
                image.color = tempColor;
                await Task.Yield();
            }
            tempColor.a = 0;
            image.color = tempColor;
            isRunning = false;
            root.SetActive(false);
            callBack();
        }
    }
}
