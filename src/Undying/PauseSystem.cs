/*
 * Each update, when no level is loading, derives one pause state from several sources: open
 * dialogs, modal views, screen translation, the debug console, authoring pause, and lost window
 * focus unless the editor is set to ignore it. That state is written to two bool atom variables
 * and sets Time.timeScale to 0 while paused and to timeScaleFactor otherwise. It also disables or
 * re-enables the main player input map. OnLoad stores the asset as the static Instance and applies
 * the frame-rate setting. The static fields are reset before the splash screen, so values from an
 * earlier play session do not carry over.
 */
using UnityEngine;
using Undying.Authoring;
using Undying.GameData;
using Undying.GameSystem;
using Undying.Service;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityAtomsCustom;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/Pause System")]
    public class PauseSystem : GameSystemBase
    {
        [SerializeField] private float timeScaleFactor = 1f;
        [SerializeField] private bool ignoreFocusChangeInEditor = true;
        [SerializeField] private bool enableAutoPause = true;
        /// <summary>
        /// Delayed makes the inspector apply the value only when editing ends, so OnValidate runs
        /// once per edit rather than on every keystroke.
        /// </summary>
        [Delayed, SerializeField] private int debugFrameRate = 60;
        
        [SerializeField] private UnityAtomsCustom.BoolVariable isPause;
        [SerializeField] private UnityAtoms.BaseAtoms.BoolVariable gameIsPause;
        [Delayed, SerializeField] private bool useDebugFrameRate;
        
        [SerializeField] private UnityAtoms.BaseAtoms.BoolVariable inScreenTranslation;

        public static PauseSystem Instance;
        
        private static bool listened;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
        private static void Reload()
        {
            Instance = null;
            listened = false;
        }

        private void OnValidate()
        {
            SetFrameRate();
        }
        
        protected override void OnLoad()
        {
            Instance = this;
            if (!listened)
            {
                Application.focusChanged += OnFocusChanged;
            }
            
            SetFrameRate();
        }

        /// <summary>
        /// Outside play mode this does nothing, so inspector edits apply only while playing; -1
        /// restores the platform's default frame rate.
        /// </summary>
        private void SetFrameRate()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            
            if (useDebugFrameRate)
            {
                Application.targetFrameRate = debugFrameRate;
                return;
            }
            
            Application.targetFrameRate = -1;
        }

        private void OnFocusChanged(bool value)
        {
            if (ignoreFocusChangeInEditor && Application.isEditor)
            {
                return;
            }
        }

        public bool IsPaused()
        {
            return gameIsPause.Value;
        }

        protected override void OnUpdate()
        {
            if (LevelService.IsLoading)
            {
                return;
            }

            bool isGamePaused = false ||
                                (GameUI.Instance != null && GameUI.Instance.Dialog != null &&
                                 GameUI.Instance.Dialog.ShowingDialogCount > 0)
                                || ModalContainer.Views.Count > 0
                                || inScreenTranslation.Value
                                || DebugCommandService.CheckConsoleOpened()
                                || AuthoringSystem.AuthoringPause;

            // Lost focus can only add a pause; it never clears one set by the checks above.
            if (!Application.isEditor || !ignoreFocusChangeInEditor)
            {
                if (!isGamePaused && !Application.isFocused)
                {
                    isGamePaused = true;
                }
            }
            
            if (isPause != null)
            {
                isPause.Value = isGamePaused;    
            }
            
            gameIsPause.Value = isGamePaused;
            
            // Example: a timeScaleFactor of 0.5 gives 0.5 while running and 0 while paused.
            var scale = isGamePaused ? 0f : 1f;
            scale *= timeScaleFactor;
            
            // Approximately tolerates float noise, so a timeScale already at the target value is
            // left alone.
            if (!Mathf.Approximately(Time.timeScale, scale))
            {
                Time.timeScale = scale;
            }

            // Input changes only when its state disagrees with the pause, so the map is re-enabled
            // whenever the game is unpaused, even if something else disabled it.
            if (InputService.Initialized)
            {
                bool playerInputEnable = InputService.PlayerInput.MainPlayer.enabled;
                if (isGamePaused && playerInputEnable)
                {
                    InputService.PlayerInput.MainPlayer.Disable();
                }
                else if (!isGamePaused && !playerInputEnable)
                {
                    InputService.PlayerInput.MainPlayer.Enable();
                }

            }
        }
    }
}
