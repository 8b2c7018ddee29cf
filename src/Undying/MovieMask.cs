/*
 * Cinematic overlay that keeps a shared BoolVariable movie-mode flag in step with its animator.
 * Each frame it counts any base-layer state other than "Hiden" as shown, brings the HUD back when
 * the mask goes away, and raises MovieModeChange whenever the flag flips. Show hides the HUD and
 * plays "Show", and Hide plays "Hide". While the continue tip is visible, FirstAction or
 * OnContinue resumes the timeline. It also registers as the world service's movie-mode check and
 * as an input device listener.
 */
using Undying;
using UnityEngine;
using UnityEngine.InputSystem;
using Undying.Service;
using UnityAtomsCustom;

namespace Undying
{
    public class MovieMask : MonoBehaviour, IInputDeviceChangeListener
    {
        public static MovieMask Instance;
        public bool IsMovieMode => isMoveMode.Value;
        [SerializeField] private Animator animator;
        [SerializeField] private GameObject continueTip;
        [SerializeField] private BoolVariable isMoveMode;
        /// <summary>
        /// Forcing the flag to false raises MovieModeChange(false) if the asset was still true from
        /// before.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            RegisterServiceImpl();
            
            SetMovieModeValue(false); // 初始安全值
        }

        private void RegisterServiceImpl()
        {
            WorldService.CheckIsMovieModeImpl = CheckIsMovieMode;
        }

        private void Start() {
            OnInitInputDeviceListen();
        }

        // 销毁时取消监听
        private void OnDestroy() {
            InputService.UnregisterInputDeviceChangeListener(this);
        }

        private void Update()
        {
            if (isMoveMode == null) {
                return;
            }
            // "Hiden" is a different string from the "Hide" state played by Hide, so the mask
            // still counts as shown while "Hide" plays, and only reaches false once the animator
            // enters "Hiden".
            bool isShow = !animator.GetCurrentAnimatorStateInfo(0).IsName("Hiden");
            if (isShow != isMoveMode.Value) {
                // Only the shown-to-hidden change restores the HUD; Show hides the HUD itself.
                if (!isShow) {
                    GameUI.Instance.ShowHUD();
                }
                SetMovieModeValue(isShow);
            }
            // Writes the same value again; SetMovieModeValue raises the event only on a change, so
            // this adds no second event.
            SetMovieModeValue(!animator.GetCurrentAnimatorStateInfo(0).IsName("Hiden"));
        }

        void OnInitInputDeviceListen()
        {
            OnSwitchInputDevice(InputService.CurrentInputDevice);
            // 监听设备变化
            InputService.RegisterInputDeviceChangeListener(this);
        }

        private void OnEnable() {
            // The subscription is made only if PlayerInput exists when the object is enabled;
            // otherwise no subscription is made until the next enable.
            if (InputService.PlayerInput != null) {
                InputService.PlayerInput.MainPlayer.FirstAction.performed += OnFirstAction;
            }
        }

        private void OnDisable()
        {
            if (InputService.PlayerInput != null) {
                InputService.PlayerInput.MainPlayer.FirstAction.performed -= OnFirstAction;
            }
        }

        private void OnFirstAction(InputAction.CallbackContext context)
        {
            OnContinue();
        }

        public void OnContinue()
        {
            // Input is ignored unless the tip is visible, so pressing the action mid-scene does
            // not resume the timeline.
            if (continueTip.activeSelf)
            {
                CutsceneService.ResumeTimelineDirector();
            }
        }

        public void Show()
        {
            GameUI.Instance.HideHUD();
            animator.Play("Show");
        }

        public void Hide()
        {
            animator.Play("Hide");
        }

        public void ShowContinueTip()
        {
            continueTip.SetActive(true);
        }

        public void HideContinueTip()
        {
            continueTip.SetActive(false);
        }

        // 切换控制类型
        public void OnSwitchInputDevice(InputDeviceModel InputDevice) {
        }

        private bool CheckIsMovieMode()
        {
            return isMoveMode.Value;
        }

        private void SetMovieModeValue(bool toValue)
        {
            // The previous value is read before the write so the event fires once per real change
            // and carries the new value.
            bool preValue = isMoveMode.Value;

            isMoveMode.Value = toValue;
            
            if (preValue != toValue) {
               EventService.Trigger("MovieModeChange", toValue);
            }
        }
    }
}
