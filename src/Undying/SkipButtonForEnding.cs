/*
 * Counts how long the UI cancel action stays pressed and mirrors that fraction on the image. It
 * uses unscaled time, so a paused or slowed time scale does not stall it. At the threshold it
 * resets, skips the set performance and runs the callback. Any frame without the press starts the
 * count over.
 */
using System;
using Undying.GameCharacter.Performance;
using Undying.Service;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    /// <summary>
    /// Hold-to-skip for the ending: holding the cancel input fills the ring; when it is full the
    /// current performance is skipped and the progress-full event runs. Letting go empties it.
    /// </summary>
    public class SkipButtonForEnding : MonoBehaviour
    {
        [SerializeField] private Image progressImage;
        [SerializeField] private float holdSeconds = 1.5f;

        private IPerformance _currentPerformance;
        private Action _onProgressFull;
        private float _held;

        public void SetCurrentPerformance(IPerformance performance)
        {
            _currentPerformance = performance;
            // A newly set performance always starts from an empty ring.
            ResetProgress();
        }

        public void SetProgressFullEvent(Action onProgressFull)
        {
            _onProgressFull = onProgressFull;
        }

        public void ClearProgressFullEvent()
        {
            _onProgressFull = null;
        }

        private void Update()
        {
            var cancel = InputService.PlayerInput.UI.Cancel;
            if (cancel == null || !cancel.IsPressed())
            {
                ResetProgress();
                return;
            }

            _held += Time.unscaledDeltaTime;
            if (progressImage != null)
            {
                // Clamp01 keeps the fill at 1 on the frame where the hold overshoots.
                progressImage.fillAmount = Mathf.Clamp01(_held / holdSeconds);
            }

            if (_held >= holdSeconds)
            {
                // Resetting first means a continued hold must fill again from zero; with
                // holdSeconds 1.5, the next skip comes 1.5 s later at the earliest.
                ResetProgress();
                _currentPerformance?.Skip();
                _onProgressFull?.Invoke();
            }
        }

        private void ResetProgress()
        {
            _held = 0f;
            if (progressImage != null)
            {
                progressImage.fillAmount = 0f;
            }
        }
    }
}
