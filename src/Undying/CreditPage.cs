/*
 * Scrolling credits page that opens at scrollbar value 1 and shows an arrow image while the value
 * is above 0. Up/down navigation and the mouse wheel both step the scrollbar by a fixed amount
 * with a 0.5 s tween on unscaled time. The wheel handler is subscribed in OnInit and unsubscribed
 * in OnDestroy unless PlayerInput is gone.
 */
using DG.Tweening;
using MiniUI;
using UnityEngine;
using Undying.Service;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Undying
{
    public class CreditPage : UIPage
    {
        public override void OnInit()
        {
            InputService.PlayerInput.UI.ScrollWheel.performed += OnScrowWheel;
            _scrollBar.onValueChanged.AddListener(this.OnScrollViewChanged);
        }

        private void OnDestroy()
        {
            if (InputService.PlayerInput == null)
                return;
            InputService.PlayerInput.UI.ScrollWheel.performed -= OnScrowWheel;
        }

        public override void OnOpen()
        {
            _animator?.Play("open");

            _scrollBar.value = 1;
        }

        public void OnOpenAnimationFinish()
        {
            this.IsOpened = true;
        }

        private void OnScrollViewChanged(float value)
        {
            // The arrow hides once the scrollbar reaches 0.
            _arrow.enabled = value > 0;
        }


        /// <summary>
        /// Fraction of the scrollbar range moved per navigation step.
        /// </summary>
        [SerializeField] private float _updownKeyScrollSpeed = 0.05f;
        public override void OnNavigateButton(int dirx, int diry)
        {
            if (diry != 0)
            {
                // Positive diry lowers the value; for example, value 1 with diry 1 and speed 0.05
                // tweens to 0.95, and results are clamped to 0..1.
                float value = _scrollBar.value - diry * _updownKeyScrollSpeed;
                value = Mathf.Clamp(value, -0f, 1f);

                DOTween.To(() => _scrollBar.value, x => _scrollBar.value = x, value, 0.5f).SetUpdate(true).Play();
            }
        }

        public override void OnCancelButton()
        {
            this.Close();
        }

        private void OnScrowWheel(InputAction.CallbackContext context)
        {
            var delta = InputService.PlayerInput.UI.ScrollWheel.ReadValue<Vector2>();
            // Deltas below 1 in size are ignored; wheel up (positive y) maps to diry -1, which
            // raises the scrollbar value.
            if ((int)delta.y != 0)
            {
                OnNavigateButton(0, delta.y > 0 ? -1 : 1);
            }
        }

        #region private veribales

        [SerializeField] private Animator _animator = null;

        [SerializeField] private Scrollbar _scrollBar = null;
        [SerializeField] private Image _arrow = null;

        #endregion
    }
}
