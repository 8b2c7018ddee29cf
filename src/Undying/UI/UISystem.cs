/*
 * Routes UI input actions from the player input service to static C# events and plays a confirm or
 * error sound when a listener remains. Each action is first filtered by window focus,
 * screen-translation state and, for most, whether any dialog is showing. OnLoad stores the
 * instance, enables the UI action asset and plugs its methods into UIService; OnStartRunning
 * subscribes the input callbacks and OnUnload removes them. Each update toggles input with focus,
 * and each late update keeps the EventSystem selection on an allowed object and reports changes
 * through SelectionChanged.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using Undying.EventBus;
using Undying.Service;
using Undying.GameSystem;

namespace Undying.UI
{
    [CreateAssetMenu(menuName = "Undying/Systems/UI Input System")]
    public class UISystem : GameSystemBase  
    {
        /// <summary>
        /// Set in OnLoad; the static WorldPositionToUIPosition reads it, so it needs a loaded
        /// system.
        /// </summary>
        static UISystem Instance;

        /// <summary>
        /// Optional atom events, raised alongside the matching static events in OnSubmit, OnSubmit2
        /// and OnCancel.
        /// </summary>
        [SerializeField] VoidEvent SubmitEventAtom;
        [SerializeField] VoidEvent Submit2EventAtom;
        [SerializeField] VoidEvent CancelEventAtom;

        public static event Action SubmitEvent;
        public static event Action Submit2Event;
        public static event Action Submit3Event;
        public static event Action CancelEvent;

        public static event Action<Vector2> NavigateEvent;
        public static event Action<Vector2> ArrowButtonEvent;
        public static event Action<Vector2> NavigateBtnEvent;
        public static event Action<Vector2> NavigatePressReleaseEvent;

        public static event Action PageLeftEvent;
        public static event Action PageRightEvent;
        
        public static event Action PageLeft2Event;
        public static event Action PageRight2Event;
        public static event Action Submit_Sort;
        public static event Action UpgradeEvent;
        public static event Action TrackEvent;
        
        /// <summary>
        /// While true, every input callback returns before raising anything.
        /// </summary>
        [SerializeField] BoolReference inScreenTranslation;
        [SerializeField] InputActionAsset uiInputActionAsset;
        [SerializeField] Material defaultImageControlMipmapLevelsMaterial;

        readonly int itemIconsSize = 160;

        /// <summary>
        /// True while the ComboInput_01 action reads above zero; it is polled on demand rather than
        /// raised through a callback.
        /// </summary>
        public static bool ComboInput_01 => Service.InputService.PlayerInput.UI.ComboInput_01.ReadValue<float>() > 0;

        /// <summary>
        /// Runs before the first scene loads and clears the instance and every static event, so
        /// subscribers from an earlier play session are dropped even when the domain is not
        /// reloaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Reload()
        {
            Instance = null;

            SubmitEvent = null;
            Submit2Event = null;
            Submit3Event = null;
            CancelEvent = null;
            NavigateEvent = null;
            ArrowButtonEvent = null;
            NavigateBtnEvent = null;
            NavigatePressReleaseEvent = null;
            SelectionChanged = null;
            PageLeftEvent = null;
            PageRightEvent = null;
            PageLeft2Event = null;
            PageRight2Event = null;
            Submit_Sort = null;
            UpgradeEvent = null;
            TrackEvent = null;
        }
        
        CancellationTokenSource _systemTokenSource;
        CancellationTokenSource _codyAIWheelTokenSource;

        protected override void OnLoad()
        {
            Instance = this;
            
            _systemTokenSource = new CancellationTokenSource();
            
            // The asset is enabled once here; afterwards focus changes turn it on and off.
            uiInputActionAsset.Enable();

            RegisterServiceImpl();
        }
        
        /// <summary>
        /// Hands these private methods to UIService as delegates, so other code reaches this
        /// instance through the service; they are only in place once OnLoad has run.
        /// </summary>
        void RegisterServiceImpl()
        {
            UIService.CheckViewVisibleImpl = CheckViewVisible;
            UIService.EnableUIInputActionsImpl = EnableUIInputActions;
            UIService.DisableUIInputActionsImpl = DisableUIInputActions;
            UIService.SetMipmapLevelsImpl = SetMipmapLevels;
        }

        /// <summary>
        /// Each handler is added once per start and OnUnload removes the same set; a second start
        /// without an unload would add each handler again and raise its event twice.
        /// </summary>
        protected override void OnStartRunning()
        {
            var input = Service.InputService.PlayerInput;
            input.UI.Submit.performed += OnSubmit;
            input.UI.Cancel.performed += OnCancel;
            input.UI.Navigate.performed += OnNavigate;
            input.UI.NavigateButton.performed += OnNavigateBtn;
            input.UI.NavigatePressRelease.performed += OnNavigatePressReleaseBtn;
            input.UI.Submit2.performed += OnSubmit2;
            input.UI.ArrowButton.performed += OnArrowButton;
            input.UI.PageLeft.performed += OnPageLeft;
            input.UI.PageRight.performed += OnPageRight;
            input.UI.PageLeft2.performed += OnPageLeft2;
            input.UI.PageRight2.performed += OnPageRight2;
            input.UI.Submit3.performed += OnSubmit3;
            input.UI.Submit_Sort.performed += OnSubmit_Sort;
            input.UI.Upgrade.performed += OnUpgrade;
            input.UI.Track.performed += OnTrack;
        }

        protected override void OnUnload()
        {
            var input = Service.InputService.PlayerInput;
            // With no player input nothing is unsubscribed, and the token source is left
            // uncancelled too.
            if (input == null)  return;   
            input.UI.Submit.performed -= OnSubmit;
            input.UI.Cancel.performed -= OnCancel;
            input.UI.Navigate.performed -= OnNavigate;
            input.UI.NavigateButton.performed -= OnNavigateBtn;
            input.UI.NavigatePressRelease.performed -= OnNavigatePressReleaseBtn;
            input.UI.Submit2.performed -= OnSubmit2;
            input.UI.ArrowButton.performed -= OnArrowButton;
            input.UI.PageLeft.performed -= OnPageLeft;
            input.UI.PageRight.performed -= OnPageRight;
            input.UI.PageLeft2.performed -= OnPageLeft2;
            input.UI.PageRight2.performed -= OnPageRight2;
            input.UI.Submit3.performed -= OnSubmit3;
            input.UI.Submit_Sort.performed -= OnSubmit_Sort;
            input.UI.Upgrade.performed -= OnUpgrade;
            input.UI.Track.performed -= OnTrack;
            _systemTokenSource?.Cancel();
        }
        
        
        /// <summary>
        /// Each frame, focus decides whether the UI input actions (through UIService) and the
        /// player input are enabled; losing focus disables both until focus returns.
        /// </summary>
        protected override void OnUpdate() 
        {
            if (Service.InputService.PlayerInput == null)  return;
            
            if(Application.isFocused) {
                UIService.EnableUiInputActions();
                Service.InputService.PlayerInput.Enable();
                return;
            }
            UIService.DisableUIInputActions();
            Service.InputService.PlayerInput.Disable();
        }
        
        GameObject _selection;
        /// <summary>
        /// Keeps a remembered selection. A new selection carrying DontSelectThis is cleared; any
        /// other new one is stored and reported with the old and new objects; an empty selection is
        /// set back to the stored one. For example, clicking a DontSelectThis button clears the
        /// selection this frame, and the next frame restores the previous object.
        /// </summary>
        protected override void OnLateUpdate()
        {
            if (EventSystem.current == null)
            {
                return;
            }
            // 如果开启了面向朝上朝下操作那么不要限制交互对象
            if (GamePanel._isFaceDownFaceUpOn)
            {
                return;
            }
            if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != _selection)
            {
                if (EventSystem.current.currentSelectedGameObject.TryGetComponent(out DontSelectThis dontselect))
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                else
                {
                    var old = _selection;
                    _selection = EventSystem.current.currentSelectedGameObject;
                    SelectionChanged?.Invoke(old, _selection);
                }
            }
            else if (_selection != null && EventSystem.current.currentSelectedGameObject == null)
            {
                EventSystem.current.SetSelectedGameObject(_selection);
            }
        }
        
        /// <summary>
        /// Forwards through Instance to UIService.WorldToUIPoint, so it depends on OnLoad having
        /// set Instance.
        /// </summary>
        public static Vector3 WorldPositionToUIPosition(Vector3 worldPosition)
        {
            return Instance.WorlPositionToUIPositionInstanced(worldPosition);
        }
        
        
        Vector3 WorlPositionToUIPositionInstanced(Vector3 worldPosition)
        {
            return Service.UIService.WorldToUIPoint(worldPosition);
        }
        
        
        public static event Action<GameObject, GameObject> SelectionChanged;

        // ---------------------------------------  Callback Input

        void OnSubmit(InputAction.CallbackContext context)
        {
            // Submit fires the static event and the atom. It then plays the confirm sound only if
            // listeners remain, no Dialog_YarnConversation dialog is showing and the game is not
            // in the Dialog state.
            if (!Application.isFocused)  return;
            if(inScreenTranslation.Value) return;
            SubmitEvent?.Invoke();
            SubmitEventAtom?.Raise();
            // This is checked after Invoke, so a handler that unsubscribes itself during the call
            // also suppresses the sound.
            if (SubmitEvent != null)
            {
                if (GameUI.Instance != null && GameUI.Instance.Dialog.IsShow("Dialog_YarnConversation"))
                {
                    return;
                }
                if (GameStateService.CurrentGameState != GameState.Dialog)
                {
                    Service.SoundService.PlaySFX2D("event:/SFX Rowan/UI/Confirm");
                }
            }
        }

        void OnSubmit2(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            // Unlike Submit, Submit2 is ignored when GameUI exists but shows no dialog; if
            // GameUI.Instance is null, this check passes.
            if(GameUI.Instance!=null && GameUI.Instance.Dialog.ShowingDialogCount==0) return;
            if(inScreenTranslation.Value) return;
            Submit2Event?.Invoke();
            Submit2EventAtom?.Raise();
            if (Submit2Event != null && GameStateService.CurrentGameState != GameState.Dialog)
            {
                Service.SoundService.PlaySFX2D("event:/SFX Rowan/UI/Confirm");
            }
        }
        void OnSubmit3(InputAction.CallbackContext context)
        {
            if (GameUI.Instance != null && GameUI.Instance.Dialog.ShowingDialogCount==0) return;
           
            if(inScreenTranslation.Value) return;
            Submit3Event?.Invoke();
            // The confirm sound needs a remaining listener and a game state other than Dialog.
            if(Submit3Event!=null && GameStateService.CurrentGameState != GameState.Dialog)
            {
                Service.SoundService.PlaySFX2D("event:/SFX Rowan/UI/Confirm");
            }
        }
        
        void OnCancel(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            if(inScreenTranslation.Value) return;
           
            CancelEvent?.Invoke();
            CancelEventAtom?.Raise();
            // Cancel plays the error sound instead of confirm, under the same listener and state
            // rule.
            if (CancelEvent != null && GameStateService.CurrentGameState != GameState.Dialog)
            {
                Service.SoundService.PlaySFX2D("event:/SFX Rowan/UI/Error");
            }
			
			// The Back trigger fires whenever the focus and translation guards pass, even with no
			// CancelEvent listener.
			EventService.Trigger("Back");
        }

        void OnNavigate(InputAction.CallbackContext context)
        {
            // Navigate logs why it drops input and needs GameUI and its Dialog to exist. Unlike
            // the button variants, it does not require a showing dialog.
            if (!Application.isFocused)
            {
                Debug.Log("丢失焦点导致导航失效");
                return;
            }
            if(GameUI.Instance == null || GameUI.Instance.Dialog == null) 
            {
                Debug.Log("GameUI单例为空");
                return;
            }
            if(inScreenTranslation.Value) 
            {
                Debug.Log("切屏的时候不允许UI输入");
                return;
            }
            
            Vector2 inputVec = context.ReadValue<Vector2>();
            NavigateEvent?.Invoke(inputVec);
        }
        void OnNavigateBtn(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            // The button variants need GameUI and its Dialog to exist and at least one dialog
            // showing, so a null GameUI blocks them. The page, upgrade and track handlers let
            // input through when GameUI is null.
            if(GameUI.Instance == null || GameUI.Instance.Dialog == null) return;
            if(GameUI.Instance.Dialog.ShowingDialogCount==0) return;
            if(inScreenTranslation.Value) return;
            
            Vector2 inputVec = context.ReadValue<Vector2>();
            NavigateBtnEvent?.Invoke(inputVec);
        }
        void OnNavigatePressReleaseBtn(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            if(GameUI.Instance == null || GameUI.Instance.Dialog == null) return;
            if(GameUI.Instance.Dialog.ShowingDialogCount==0) return;
            if(inScreenTranslation.Value) return;
            
            Vector2 inputVec = context.ReadValue<Vector2>();
            NavigatePressReleaseEvent?.Invoke(inputVec);
        }

        void OnArrowButton(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            if(GameUI.Instance == null || GameUI.Instance.Dialog == null) return;
            if(GameUI.Instance.Dialog.ShowingDialogCount==0) return;
            if(inScreenTranslation.Value) return;
            
            Vector2 inputVec = context.ReadValue<Vector2>();
            ArrowButtonEvent?.Invoke(inputVec);
        }

        void OnPageLeft(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            // The page handlers only forward to their events and play no sound.
            if(GameUI.Instance != null && GameUI.Instance.Dialog.ShowingDialogCount==0) return;
            if(inScreenTranslation.Value) return;

            PageLeftEvent?.Invoke();
        }

        void OnPageRight(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            if(GameUI.Instance != null && GameUI.Instance.Dialog.ShowingDialogCount==0) return;
            if(inScreenTranslation.Value) return;

            PageRightEvent?.Invoke();
        }
        void OnPageLeft2(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            if(GameUI.Instance != null && GameUI.Instance.Dialog.ShowingDialogCount==0) return;
            if(inScreenTranslation.Value) return;

            PageLeft2Event?.Invoke();
        }

        void OnPageRight2(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            if(GameUI.Instance != null && GameUI.Instance.Dialog.ShowingDialogCount==0) return;
           
            if(inScreenTranslation.Value) return;
            PageRight2Event?.Invoke();
        }

        void OnSubmit_Sort(InputAction.CallbackContext context)
        {
			// Each reference is checked separately, so a missing GameUI or Dialog drops the input.
			if (!Application.isFocused) return;
            if (GameUI.Instance == null) return;
            if (GameUI.Instance.Dialog == null) return;
            if (GameUI.Instance.Dialog.ShowingDialogCount == 0) return;
            if (inScreenTranslation.Value) return;
			
            Submit_Sort?.Invoke();
            // The sound follows the same rule as the other confirm actions.
            if (Submit_Sort != null && GameStateService.CurrentGameState != GameState.Dialog)
            {
                Service.SoundService.PlaySFX2D("event:/SFX Rowan/UI/Confirm");
            }
        }
        void OnUpgrade(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            if(GameUI.Instance != null && GameUI.Instance.Dialog.ShowingDialogCount==0) return;
            if(inScreenTranslation.Value) return;
            UpgradeEvent?.Invoke();
            if (UpgradeEvent != null && GameStateService.CurrentGameState != GameState.Dialog)
            {
                Service.SoundService.PlaySFX2D("event:/SFX Rowan/UI/Confirm");
            }
        }
        void OnTrack(InputAction.CallbackContext context)
        {
            if (!Application.isFocused)  return;
            if(GameUI.Instance != null && GameUI.Instance.Dialog.ShowingDialogCount==0) return;
            if(inScreenTranslation.Value) return;
            TrackEvent?.Invoke();
            if (TrackEvent != null && GameStateService.CurrentGameState != GameState.Dialog)
            {
                Service.SoundService.PlaySFX2D("event:/SFX Rowan/UI/Confirm");
            }
        }

        /// <summary>
        /// True while ModalContainer holds any view.
        /// </summary>
        public static bool CheckAnyModalWindowShowed()
        {
            return ModalContainer.Views.Count > 0;
        }
        
        /// <summary>
        /// Scans UIView.database in order and answers from the first view whose category and name
        /// both match: true only if its state is Show. No match gives false.
        /// </summary>
        bool CheckViewVisible(string category, string name)
        {
            foreach(var view in UIView.database)
            {
                if(view.Id.Category == category && view.Id.Name == name)
                {
                    return view.visibilityState == VisibilityState.Show;    
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Logs a missing asset, then toggles only when the enabled state differs, so repeated
        /// calls leave a matching state unchanged.
        /// </summary>
        void EnableUIInputActions()
        {
            if (uiInputActionAsset == null)
            {
                Debug.Log("uiInputActionAsset  Missing!!!!!");
            }
            if(!uiInputActionAsset.enabled)
                uiInputActionAsset.Enable();   
        }
        void DisableUIInputActions()
        {
            if (uiInputActionAsset == null)
            {
                Debug.Log("uiInputActionAsset  Missing!!!!!");
            }
            if(uiInputActionAsset.enabled)
                uiInputActionAsset.Disable();
        }
        /// <summary>
        /// Picks a mip level for the image's material from how far the display size falls below the
        /// sprite's height. The loop halves the height until the size is at least 65% of it.
        /// Example: height 640 and size 160 give 1 then 2 (at 320, then 160, where the loop stops),
        /// and the clamp limits this to 1. Size 500 breaks at once, since 500 &gt; 416, giving 0.
        /// </summary>
        void SetMipmapLevels(Image image, float imageSize)
        {
            // A fresh Material copy per call keeps SetInt from changing the shared default
            // material that other images use.
            image.material = new Material(defaultImageControlMipmapLevelsMaterial);

            var multiSize = 0;
            var totalSize = image.sprite.rect.height;
            while (imageSize < totalSize)
            {
                if (imageSize > 0.65 * totalSize)
                    break;

                multiSize++;
                totalSize /= 2;
            }

            multiSize = Mathf.Clamp(multiSize, 0, 1);
            image.material.SetInt("_MipMapLevel", multiSize);
        }
    }
}
