/*
 * Plays a frame animation on a UI Image. Frames are sprites in one SpriteLibrary category, looked
 * up by the frame number as a string, from frameRangeMin to frameRangeMax.
 */
using UnityEngine;
using UnityEngine.Experimental.U2D.Animation;
using UnityEngine.UI;

namespace Undying
{
    public class UIFrameAnimation : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private SpriteLibrary spriteLibrary;
        [SerializeField] private float frameInterval;
        [SerializeField] private string category;
        [SerializeField] private bool autoPlay;
        [SerializeField] private int frameRangeMin;
        [SerializeField] private int frameRangeMax;
        [SerializeField] private bool loop = true;
        private int _currentFrame;
        private float _deltaTime;
        private bool _playing;
        void Start()
        {
            if (autoPlay)
            {
                Play();
            }
        }

        void Update()
        {
            if (_playing)
            {
                // Unscaled time keeps the animation running while the time scale is zero.
                _deltaTime += Time.unscaledDeltaTime;
                // Timer resets to zero instead of subtracting the interval, so leftover time is
                // dropped and at most one frame advances per Update.
                if (_deltaTime > frameInterval)
                {
                    SetFrame(_currentFrame + 1);
                    _deltaTime = 0f;
                }
            }
        }

        public void Play()
        {
            _playing = true;
            _currentFrame = frameRangeMin;
            _deltaTime = 0f;
            SetFrame(_currentFrame);
        }

        public void Stop()
        {
            _playing = false;
            // Resets to frame 0, not frameRangeMin; Play sets the start frame again.
            _currentFrame = 0;
            _deltaTime = 0f;
            // Stopping shows the category's "Default" sprite.
            SetFrameSprite(spriteLibrary.GetSprite(category, "Default"));
        }

        private void SetFrame(int newFrame)
        {
            // Past the last frame, a looping animation wraps to the first; for example, with min 1
            // and max 3 it shows 1, 2, 3, 1. Without looping it stops instead.
            if (newFrame > frameRangeMax)
            {
                if (loop)
                {
                    newFrame = frameRangeMin;
                }
                else
                {
                    Stop();
                    return;
                }
            }
            _currentFrame = newFrame;
            var sprite = spriteLibrary.GetSprite(category, newFrame.ToString());
            SetFrameSprite(sprite);
        }

        private void SetFrameSprite(Sprite sprite)
        {
            image.sprite = sprite;
        }
    }
}
