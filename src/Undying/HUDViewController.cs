/*
 * Keeps the HUD in step with game and UI state. Events from EventService only mark the controller
 * dirty, and Update runs one Refresh on the next frame however many events arrived. Refresh checks
 * for a legacy dialog, a modal window, movie mode, the level's HUD lock, and the memory, cutscene
 * and pause states. It then hides or shows the child HUDs, the operation tip, the dialogue bubble
 * and subtitle, and the 3D UI camera, each under its own set of conditions.
 */
using System.Collections.Generic;
using Undying.Service;
using UnityEngine;
using EventService = Undying.Service.EventService;

namespace Undying
{
    /// <summary>
    /// 控制HUD界面的显示/隐藏
    /// </summary>
    public class HUDViewController : MonoBehaviour
    {
        /// <summary>
        /// Filled once in Awake with the direct children that carry a HUDBase; grandchildren and
        /// HUDs added later are not managed.
        /// </summary>
        private readonly List<HUDBase> _childrenHuds = new();
        
        [SerializeField] 
        private UIView hudOperationTip;
        
        [SerializeField] 
        private UIView hudDialogueBubble;
        [SerializeField] 
        private UIView hudSubtitle;

private bool _dirty;
        
        private bool _firstFrameExecuted;
        
        private bool _3dUIActive = true;
        
        private void Awake()
        {
            foreach (Transform child in transform)
            {
                if(child.TryGetComponent(out HUDBase hud))
                    _childrenHuds.Add(hud);
            }
        }

        private void Start()
        {
            EventService.Register("DialogChanged", OnLegacyDialogChangedEvent);
            EventService.Register("OnUIStateChanged", OnViewStateChangedEvent);
            EventService.Register("MovieModeChange", OnMovieMaskChanged);
            EventService.Register("InMemoryStateChanged", OnInMemoryStateChanged);
            EventService.Register("GameStateChange", OnGameStateChange);
            // Refresh is held back until the event listeners are in place, and the first Update
            // then refreshes once to set the initial state.
            _firstFrameExecuted = true;
            _dirty = true;
        }

        private void Update()
        {
            if (!_firstFrameExecuted)
                return;

            if (_dirty)
            {
                // Cleared before Refresh, so an event raised during Refresh schedules another pass
                // on the next frame.
                _dirty = false;
                Refresh();
            }
        }

        private void OnDestroy()
        {
            EventService.UnRegister("DialogChanged", OnLegacyDialogChangedEvent);
            EventService.UnRegister("OnUIStateChanged", OnViewStateChangedEvent);
            EventService.UnRegister("MovieModeChange", OnMovieMaskChanged);
            EventService.UnRegister("InMemoryStateChanged", OnInMemoryStateChanged);
            EventService.UnRegister("GameStateChange", OnGameStateChange);
        }
        
        private void OnLegacyDialogChangedEvent(object[] args) { _dirty = true; }
        private void OnViewStateChangedEvent(object[] args) { _dirty = true; }
        private void OnMovieMaskChanged(object[] args) { _dirty = true; } // 过场
        private void OnInMemoryStateChanged(object[] args) { _dirty = true; } // 突出信息
        private void OnGameStateChange(object[] args) { _dirty = true; }

        private void Refresh()
        {
            var legacyDialogOn = GameUI.Instance != null && GameUI.Instance.CheckAnyDialogShowing();
            var modalWindowOn = UI.UISystem.CheckAnyModalWindowShowed();
            var movieModeOn = MovieMask.Instance.IsMovieMode;
            var disableHudOn = LevelBase.Instance.DisableHud;
            var inMemoryOn = GameStateService.CurrentGameState == GameState.InMemory;
            var inCutsceneOn = GameStateService.CurrentGameState == GameState.InCutscene;
            var gamePausedOn = GameStateService.CurrentGameState == GameState.Pause;
            
            // Any one of the seven states instantly hides every visible child HUD; a child is
            // shown only when all the states are off and its CheckShowCondition agrees.
            if (legacyDialogOn || modalWindowOn || movieModeOn || disableHudOn || inMemoryOn || inCutsceneOn || gamePausedOn)
            {
                foreach (var child in _childrenHuds)
                {
                    if (child.IsVisible())
                        child.InstantHide();
                }
            }
            else
            {
                foreach (var child in _childrenHuds)
                {
                    if (child.CheckShowCondition() && !child.IsVisible())
                        child.Show();
                }
            }
            
            // OperationTip
            if (legacyDialogOn || modalWindowOn || movieModeOn || inMemoryOn || inCutsceneOn)
            {
                // The tip ignores DisableHud and pause, so it stays shown in those states.
                hudOperationTip.Hide();
            }
            else
            {
                hudOperationTip.Show(true);
            }
            
            // Bubble
            if (legacyDialogOn || modalWindowOn)
            {
                // The bubble and subtitle are hidden only while a dialog or modal window is up;
                // only the bubble is shown again here, and only from the Hidden state.
                if (hudDialogueBubble.visibilityState == VisibilityState.Visible)
                    hudDialogueBubble.Hide();
                
                if (hudSubtitle.visibilityState == VisibilityState.Visible)
                    hudSubtitle.Hide();
            }
            else if (hudDialogueBubble.visibilityState == VisibilityState.Hidden)
            {
                hudDialogueBubble.Show(true);
            }
            
            // 3D方向箭头
            if (legacyDialogOn || modalWindowOn || movieModeOn || inMemoryOn)
            {
                // The 3D UI follows only four of the states, so cutscene, pause and DisableHud
                // leave it on.
                Set3DUIActive(false);
            }
            else
            {
                Set3DUIActive(true);
            }
        }
        
        // 独立相机，禁掉整个3DUI
        private void Set3DUIActive(bool active)
        {
            // Returns when the state already matches, so the camera lookup runs only on a change.
            if(_3dUIActive == active)
                return;
            
            var mainCamera = Camera.main;
            // If the main camera or its 3DUICamera child is missing, _3dUIActive is left
            // unchanged, so the next Refresh tries again.
            if (mainCamera == null) 
                return;
            
            var _3DUICamera = mainCamera.transform.Find("3DUICamera");
            if (_3DUICamera == null)
                return;

            _3DUICamera.GetComponent<Camera>().enabled = active;
            _3dUIActive = active;
        }
    }
}
