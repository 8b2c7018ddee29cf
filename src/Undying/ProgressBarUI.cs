/*
 * A slider bar that pops up when its value changes and fades out after a period of no changes.
 * SetValueAndShow shows the bar at full alpha and cancels any fade. It then plays a tween that
 * thickens and tints the bar, shrinks it back while moving to the new value, and restarts a
 * five-second auto-hide timer. When the timer ends, Hide fades the CanvasGroup over two seconds
 * and then deactivates the object. InstantHide stops both coroutines and hides at once.
 * m_VisibilityState tells later calls whether the bar is shown, fading or gone.
 */
using Undying;

using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class ProgressBarUI : MonoBehaviour
    {
        [SerializeField] private Slider slider;
        [SerializeField] private CanvasGroup canvasGroup;

        [SerializeField] private bool instantHide = true;
        //Tween animation
        [Header("SliderAnimationVariable")] [SerializeField]
        private float boldSize = 2.5f;

        [SerializeField] private Color defaultColor = Color.white;
        [SerializeField] private Color animationColor = new Color(1, 0.6f, 0.4f, 1);

        [SerializeField] private RectTransform bgTrans;
        [SerializeField] private RectTransform fillTrans;
        [SerializeField] private Image fillImage;
        
        private VisibilityState m_VisibilityState;
        private bool isHiding => m_VisibilityState == VisibilityState.IsHiding;//正在消失
        
        private Sequence _sequence;
        private Coroutine m_CoroutineIsHiding;
        private Coroutine _autoHideCoroutine;

        private float _remainLifeTime; //剩余的生命周期

        private const float fadeDuration = 2f;
        private void Start()
        {
            // Without a CanvasGroup, alpha updates are skipped and only SetActive shows or hides
            // the bar.
            if (!canvasGroup)
                TryGetComponent(out canvasGroup);
            if (instantHide)
            {
                InstantHide();
            }
        }

        //直接改变值
        public void SetValueWithoutAnimation(float value)
        {
            // Clamped to 0..1, so 1.3 becomes 1. No tween plays, the timer is not touched and
            // visibility is unchanged.
            value = Mathf.Clamp01(value);
            slider.value = value;
        }
        
        private void SetVisibility(VisibilityState state)
        {
            m_VisibilityState = state;
        }

        //用于设置值，播动画
        public void SetValueAndShow(float value)
        {
            //重启逻辑
            if (m_VisibilityState != VisibilityState.Appear) //隐藏同时在执行
            {
                // When the state is already Appear, this block is skipped and only the value and
                // the timer are updated.
                if (isHiding) //正在隐藏
                {
                    StopIsHidingCoroutine();
                }

                SetVisibility(VisibilityState.Appear);

                // Activation comes before StartCoroutine below, because Unity cannot start a
                // coroutine on an inactive object.
                gameObject.SetActive(true);
                if (canvasGroup)
                {
                    canvasGroup.alpha = 1;
                }
            }
            
            value = Mathf.Clamp01(value);

            TriggerAnimation(value);
            
            //只有调用这个方法才会发生隐藏
            if (_autoHideCoroutine != null)
                StopAutoHideCoroutine();
            // Each call restarts the countdown, so values set in steady succession keep the bar
            // visible.
            _autoHideCoroutine = StartCoroutine(AutoHiding());
        }

        //设置剩余生命周期，这个数值与自动消失时间相关
        public void SetRemainLifeTime(float value)
        {
            // Changes the running countdown only; AutoHiding resets it to 5 when it starts.
            _remainLifeTime = value;
        }

        //隐藏进度条
        public void Hide()
        {
            if (_autoHideCoroutine != null)
                StopAutoHideCoroutine();

            if (isHiding) //正在隐藏
            {
                StopIsHidingCoroutine();
            }
            
            // A fade restarted midway begins again near full alpha and runs the whole two seconds.
            m_CoroutineIsHiding = StartCoroutine(IsHiding());
        }

        //清除剩余生命周期
        public void ClearRemainLifeTime()
        {
            // A running AutoHiding sees zero on its next frame and then calls Hide.
            _remainLifeTime = 0;
        }

        public void InstantHide()
        {
            if (_autoHideCoroutine != null)
                StopAutoHideCoroutine();

            StopIsHidingCoroutine();

            SetVisibility(VisibilityState.Disappear);

            gameObject.SetActive(false);
            if (canvasGroup)
            {
                canvasGroup.alpha = 0;
            }
        }

        private void StopIsHidingCoroutine()
        {
            if (m_CoroutineIsHiding != null)
            {
                StopCoroutine(m_CoroutineIsHiding);
                m_CoroutineIsHiding = null;
            }
        }
        private void StopAutoHideCoroutine()
        {
            if (_autoHideCoroutine != null)
            {
                StopCoroutine(_autoHideCoroutine);
                _autoHideCoroutine = null;
            }
        }
        //变化伸缩缩放动画
        private void TriggerAnimation(float endValue)
        {
            // Without both transforms, no tween plays and SetValueAndShow leaves slider.value
            // unchanged.
            if (bgTrans == null || fillTrans == null)
                return;

            if (_sequence != null)
            {
                // Kill(false) stops without completing, so startValue below is read from the
                // partly tweened slider.
                _sequence.Kill(false);
                _sequence = null;
            }

            // Each phase lasts 0.17 s. f1 raises the Y scale from 1 to boldSize and tints the
            // fill. f2 reverses both while lerping the value; going from 0.8 to 0.5, the slider
            // reads 0.65 at t2 = 0.5.
            float t = 0;
            bgTrans.localScale = new Vector3(1, 1, 1);
            //尺寸变粗动画
            Tweener f1 = DOTween.To(() => t, x =>
            {
                t = x;
                bgTrans.localScale = new Vector3(1, Mathf.Lerp(1, boldSize, t), 1);
                fillImage.color = Color.Lerp(defaultColor, animationColor, t);
                fillTrans.localScale = new Vector3(1, Mathf.Lerp(1, boldSize, t), 1);
            }, 1, 0.17f);

            //尺寸变回去并改变值
            float t2 = 0;
            float startValue = slider.value;
            Tweener f2 = DOTween.To(() => t2, x =>
            {
                t2 = x;
                bgTrans.localScale = new Vector3(1, Mathf.Lerp(boldSize, 1, t2), 1);
                fillImage.color = Color.Lerp(animationColor, defaultColor, t2);
                fillTrans.localScale = new Vector3(1, Mathf.Lerp(boldSize, 1, t2), 1);
                slider.value = Mathf.Lerp(startValue, endValue, t2);
            }, 1, 0.17f);

            _sequence = DOTween.Sequence();
            _sequence.Append(f1);
            _sequence.Append(f2);
            // Clearing the field stops the next call from killing a sequence that has already
            // finished.
            _sequence.onComplete += () => { _sequence = null; };
            // Unscaled time lets the tween play while Time.timeScale is 0; the timer and the fade
            // use Time.deltaTime, so they stall then.
            _sequence.SetUpdate(true);
            _sequence.Play();
        }

        //正在消失
        private IEnumerator IsHiding()
        {
            SetVisibility(VisibilityState.IsHiding);

            float visibilityCountdown = fadeDuration;

            while (visibilityCountdown > 0)
            {
                visibilityCountdown -= Time.deltaTime;
                if (canvasGroup)
                {
                    // Alpha is the remaining time over two; after 0.5 s it is 0.75.
                    canvasGroup.alpha = visibilityCountdown / fadeDuration;
                }
                yield return null;
            }

            gameObject.SetActive(false);

            SetVisibility(VisibilityState.Disappear);
        }

        //开始计算进度条自动消失时间
        private IEnumerator AutoHiding()
        {
            // The do-while runs at least one frame even if the lifetime is later cleared.
            _remainLifeTime = 5f;
            do
            {
                _remainLifeTime -= Time.deltaTime;
                yield return null;
            } while (_remainLifeTime > 0);

            // The handle is cleared before Hide, so Hide's stop step does not stop this coroutine.
            _autoHideCoroutine = null;

            Hide();
        }

        private void Test()
        {
            SetValueAndShow(slider.value - 0.1f);
        }
    }
}
