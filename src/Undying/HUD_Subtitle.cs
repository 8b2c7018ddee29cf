/*
 * Displays one subtitle line with optional auto-hide. It installs the UIService subtitle callback,
 * which builds a three-second subtitle through the builder. While the subtitle is visible, the
 * timer counts down in unscaled time. The subtitle hides on the pre-scene-change event, or
 * instantly during a fade.
 */
using UnityEngine;
using UnityEngine.UI;
using Undying.Service;

namespace Undying
{
    public class HUD_Subtitle : HUDBase
    {
        public static HUD_Subtitle Instance;
        [SerializeField] private Text contentText;
        [SerializeField] private bool instance;
        public GameObject root;

        private bool _autoHide;
        private float _fadeInTime;
        private float _timer = -1;

        protected override void OnAwake()
        {
            // Only the object flagged as instance becomes the static Instance.
            if (instance)
            {
                Instance = this;
            }

            RegisterServiceImpl();
        }

        private void RegisterServiceImpl()
        {
            // While an unfinished performance is current, the callback is not installed and any
            // earlier one stays in place.
            if (PerformanceService.CurrentPerformance != null &&
                !PerformanceService.CurrentPerformance.Completed)
            {
                return;
            }
            
            UIService.ShowSubtitleImpl = (content) =>
            {
                // Subtitles from the callback are dropped while a dialog is open, a performance is
                // running or the game is fading.
                if (GameUI.Instance.Dialog.ShowingDialogCount == 0 && !PerformanceService.InPerformance && GameStateService.CurrentGameState!= GameState.Fade)
                {
                    UIService.GetSubtitleBuilder().WithContent(content).WithTimer(3).Build();
                }
            };
        }

        private void OnEnable()
        {
            EventService.Register("Change_Scene_Pre", OnPreChangeScene);
        }

        private void OnDisable()
        {
            EventService.UnRegister("Change_Scene_Pre", OnPreChangeScene);
        }

        private void Update()
        {
            if (UIView.visibilityState == VisibilityState.Visible)
            {
                if (_autoHide)
                {
                    // Unscaled time keeps the countdown running while the game is paused or
                    // slowed.
                    _timer -= Time.unscaledDeltaTime;
                    if (_timer <= 0f)
                    {
                        Hide();
                    }
                }
            }

            //进入黑幕暴力隐藏字幕
            if(GameStateService.CurrentGameState == GameState.Fade && IsVisible())
            {
                InstantHide();
            }
        }

        public void Setup(string content, int size, bool IsBlack, float timer, float fadeTime)
        {
            contentText.text = content;
            contentText.fontSize = size;
            contentText.color = IsBlack ? Color.black : Color.white;
            
            // A timer of zero or less disables auto-hide, so the subtitle stays until it is hidden
            // elsewhere; the builder's reset value of -1 gives this behaviour.
            if (timer > 0)
            {
                _autoHide = true;
                _timer = timer;
            }
            else
            {
                _autoHide = false;
            }

            this._fadeInTime = fadeTime;
        }

        private void OnPreChangeScene(object[] args)
        {
            Hide();
        }
    }
}
