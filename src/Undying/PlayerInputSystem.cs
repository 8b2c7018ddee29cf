/*
 * Turns raw device input into gameplay events and owns the player's key-rebinding workflow. When
 * the system loads it enables the shared PlayerInput and attaches one callback per action. Each
 * callback checks the shared game-state flags and then raises a serialized event. A global
 * input-event hook tracks which kind of device the player last pressed a button on, and checks
 * keys during an interactive rebind. The rebind helpers resolve text paths to bindings, perform
 * and de-duplicate rebinds, and save or restore overrides as JSON in PlayerPrefs. InputService
 * reaches these helpers through delegates assigned in RegisterServiceImpl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Undying.GameSystem;
using Undying.Service;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.InputSystem.XInput;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Switch;

namespace Undying
{
    /// <summary>
    /// Asset-based game system, so OnLoad, OnUnload and OnApplicationQuit are the lifecycle entry
    /// points. Its state lives on the asset instance, and Instance points at whichever asset last
    /// ran OnLoad.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Systems/Player Input System")]
    public class PlayerInputSystem : GameSystemBase
    {
        /// <summary>
        /// Assigned in OnLoad and cleared by Reload. It is also the instance whose OnEvent is
        /// attached to and detached from InputSystem.onEvent.
        /// </summary>
        public static PlayerInputSystem Instance;

        /// <summary>
        /// Events of the UnityAtomsCustom.VoidEvent type. Some presses raise one of these and one
        /// plain VoidEvent together, for example FirstAction raises firstActionButtonEvent and
        /// firstButtonEvent.
        /// </summary>
        [SerializeField]
        private UnityAtomsCustom.VoidEvent firstActionButtonEvent;
        [SerializeField]
        private UnityAtomsCustom.VoidEvent firstActionButtonCancelEvent;
        [SerializeField]
        private UnityAtomsCustom.VoidEvent secondActionButtonEvent;
        [SerializeField]
        private UnityAtomsCustom.VoidEvent cancelActionButtonEvent;
        [SerializeField]
        private UnityAtomsCustom.VoidEvent aimActionButtonEvent;

        /// <summary>
        /// Plain Unity Atoms VoidEvents, one per action. A handler raises its event only after all
        /// of its gate checks pass.
        /// </summary>
        [SerializeField]
        private VoidEvent firstButtonEvent;
        [SerializeField]
        private VoidEvent secondButtonEvent;
        [SerializeField]
        private VoidEvent thirdButtonEvent;
        [SerializeField]
        private VoidEvent thirdButtonCancelEvent;
        [SerializeField]
        private UnityAtomsCustom.VoidEvent shootButtonEventOld;
        [SerializeField]
        private VoidEvent rescueButtonEvent;
        [SerializeField]
        private VoidEvent callPartnerHelpButtonEvent;
        [SerializeField]
        private VoidEvent callPartnerShoutButtonEvent;
        [SerializeField] 
        private VoidEvent hudMenuModifierButtonStartHoldEvent;
        [SerializeField] 
        private VoidEvent hudMenuModifierButtonCancelHoldEvent;
        
        [SerializeField]
        private VoidEvent shootButtonEvent;
        [SerializeField]
        private VoidEvent switchTargetButtonEvent;
        [SerializeField]
        private VoidEvent bagButtonEvent;
        [SerializeField]
        private VoidEvent mapButtonEvent;

        [SerializeField]
        private VoidEvent checkSkillButtonEvent;
        [SerializeField]
        private VoidEvent checkNoteButtonEvent;
        [SerializeField]
        private VoidEvent paueButtonEvent;
        [SerializeField]
        private VoidEvent checkMissionEvent;

        [SerializeField]
        private VoidEvent checkMiniMapEvent;

        /// <summary>
        /// Shared flags read by the handlers as gates. Each handler checks its own subset, so the
        /// same flag blocks some actions and not others.
        /// </summary>
        [SerializeField]
        private BoolReference gameIsPause;

        [SerializeField]
        private BoolReference isMovieMode;

        [SerializeField]
        private BoolReference anyDialogShowed;

        /// <summary>
        /// Checked only by OnFirstAction and OnFirstActionCancel.
        /// </summary>
        [SerializeField]
        private BoolReference inScreenTranslation = null;

        /// <summary>
        /// Checked by the first, second and third action handlers and their cancel handlers. Shoot,
        /// Cancel and the menu buttons ignore it.
        /// </summary>
        [SerializeField]
        private BoolReference waitShowRestResult=null;

        /// <summary>
        /// Inspector list copied into _switchActionAndButtonNameDic at the end of OnLoad. Two
        /// entries with the same actionId make Dictionary.Add throw there, which stops the rest of
        /// OnLoad.
        /// </summary>
        [SerializeField]
        private List<InputActionAndStringPair> switchActionButtonNames;

        /// <summary>
        /// Keyed by the Guid inside each SerializableGuid. It is cleared before it is refilled, so
        /// calling OnLoad again does not trip on duplicate keys from the previous fill.
        /// </summary>
        private Dictionary<System.Guid, string> _switchActionAndButtonNameDic = new Dictionary<Guid, string>();

        /// <summary>
        /// Set through InputService.SetMouseHoverHudImpl. While it is true, nearly every handler
        /// drops a press whose active control is named "Left Button", so a click on the HUD does
        /// not also reach gameplay.
        /// </summary>
        private bool mouseHoverHud = false;

        /// <summary>
        /// Runs at SubsystemRegistration, before any scene loads. This clears the static reference
        /// when the editor enters play mode without a domain reload, so no stale asset from a
        /// previous session is left behind.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Reload()
        {
            PlayerInputSystem.Instance = null;
        }

        //玩家输入类
        public static PlayerInput PlayerInput => InputService.PlayerInput;

        /// <summary>
        /// A serializable Inspector pair that maps an action id to a button name. OnLoad reads
        /// these pairs into the lookup dictionary.
        /// </summary>
        [Serializable]
        public class InputActionAndStringPair
        {
            public SerializableGuid actionId;
            public string buttonName;
        }

        /// <summary>
        /// Lists every binding path that CheckAllBindingAvailable and HandleBindingOverlap cover,
        /// written as ResolveBindingPath expects. Two-part entries resolve to the PC-group binding
        /// of the action, and four-part entries name a composite part, such as the up key of the
        /// Move "Keyboard" composite. Each read builds a new array.
        /// </summary>
        private string[] allBidingPath
        {
            get
            {
                return new string[]
                    {
                        "MainPlayer/FirstAction",
                        "MainPlayer/Move/Keyboard/up",
                        "MainPlayer/Move/Keyboard/down",
                        "MainPlayer/Move/Keyboard/left",
                        "MainPlayer/Move/Keyboard/right",
                        "MainPlayer/SecondAction",
                        "MainPlayer/ThirdAction",
                        "MainPlayer/Cancel",
                        "MainPlayer/ForceHoldHands",
                        "MainPlayer/CallPartnerHelp",
                        "MainPlayer/Bag",
                        "MainPlayer/Map",
                        "MainPlayer/CheckNote",
                        "MainPlayer/TryLockOn",
                        "MainPlayer/AimSwitchTarget",
                        "MainPlayer/Sneak",
                        "MainPlayer/Shoot",
                        "MainPlayer/AICommand",
                        "MainPlayer/CodySkill_Whistling",
                        "MainPlayer/Rescue",
                        "MainPlayer/CheckSkill",
                        "MainPlayer/Equipment1",
                        "MainPlayer/Equipment2",
                        "MainPlayer/Equipment3",
                        "MainPlayer/Equipment4",
                        "MainPlayer/Equipment5",
                        "MainPlayer/Equipment6",
                    };
            }
        }

        #region //暂时META

        /// <summary>
        /// True while the Shoot value is above zero. This matches the Shoot started/canceled
        /// callbacks, which start and cancel aiming.
        /// </summary>
        public bool Aim => PlayerInput.MainPlayer.Shoot.ReadValue<Single>() > 0;

        public Vector2 AimDirection => PlayerInput.MainPlayer.AimDirection.ReadValue<Vector2>();

        public Vector2 Move => PlayerInput.MainPlayer.Move.ReadValue<Vector2>();

        /// <summary>
        /// IsPressed compares against the action's press threshold, so this holds only while the
        /// PointerAim control stays pressed.
        /// </summary>
        public bool IsMouseRightButtonPressed => PlayerInput.MainPlayer.PointerAim.IsPressed();

        //鼠标位置
        public Vector2 MousePosition => Mouse.current.position.ReadValue();

        //鼠标移动量
        public Vector2 MousePositionDelta => Mouse.current.delta.ReadValue();

        #endregion

        //进入游戏触发此方法
        protected override void OnLoad()
        {
            // The order below matters. Rebind overrides from PlayerPrefs and the group mask are
            // applied before PlayerInput.Enable, and every callback is attached after enabling.
            Instance = this;
            // OnEvent sees every device event, not only the ones bound to actions. This is how the
            // current device model is kept up to date even for presses that no action uses.
            InputSystem.onEvent += Instance.OnEvent;
            // The service delegates must be in place before anything asks InputService for binding
            // text or sprites.
            RegisterServiceImpl();
            // Restores the overrides saved by RecordAllRebinding, so the player's custom keys take
            // effect before input is enabled.
            ApplyRecordedRebinding();
            // Limits the active bindings to the PC, PS4, Xbox and Switch groups, as described at
            // SchemeControl.
            SchemeControl();
            // Enabling here activates every map of the PlayerInput asset.
            PlayerInput.Enable();
            PlayerInput.MainPlayer.FirstAction.performed += OnFirstAction;
            PlayerInput.MainPlayer.FirstAction.canceled += OnFirstActionCancel;
            PlayerInput.MainPlayer.SecondAction.performed += OnSecondAction;
            PlayerInput.MainPlayer.ThirdAction.performed += OnThirdAction;
            PlayerInput.MainPlayer.ThirdAction.canceled += OnThridActionCancel;
            //Shoot (shot button)
            PlayerInput.MainPlayer.Shoot.started += OnAimButton;
            // Shoot drives three phases. Started begins aiming (OnAimButton), canceled ends aiming
            // (OnAimCancelButton) and performed fires the shot (OnShootButton). One
            // hold-and-release can therefore pass through all three.
            PlayerInput.MainPlayer.Shoot.canceled += OnAimCancelButton;
            PlayerInput.MainPlayer.Shoot.performed += OnShootButton;
            PlayerInput.MainPlayer.Bag.performed += OnBagButton;
            PlayerInput.MainPlayer.Map.performed += OnMapButton;

            //Check Skill
            PlayerInput.MainPlayer.CheckSkill.performed += OnCheckSkillButton;
            //Check Note
            PlayerInput.MainPlayer.CheckNote.performed += OnCheckNoteButton;

            PlayerInput.MainPlayer.Pause.performed += OnPauseButton;
            PlayerInput.MainPlayer.Cancel.performed += OnCancelButton;
            PlayerInput.MainPlayer.Rescue.performed += OnRescueButton;

            PlayerInput.MainPlayer.CallPartnerHelp.performed += OnCallPartnerHelpButton;

            PlayerInput.MainPlayer.CheckMission.performed += OnCheckMissionButton;
            PlayerInput.MainPlayer.CheckMiniMap.performed += OnCheckMiniMapButton;
            PlayerInput.MainPlayer.CodySkill_Whistling.performed += OnCodySkill_Whistling;
            PlayerInput.MainPlayer.AnlingSkill_Whistling.performed += OnAnlingSkill_Whistling;
            PlayerInput.MainPlayer.HudMenuModifier.started += OnHudMenuModifierStart;
            PlayerInput.MainPlayer.HudMenuModifier.canceled += OnHudMenuModifierEnd;

            //按键记录
            dic_mainPlayerInputAction = new Dictionary<MainPlayerInputActionType, InputAction>();
            // Built again on each load. GetButtonSpriteByInputActionType uses it to turn a
            // MainPlayerInputActionType into its InputAction. A type that is not added here gets a
            // null sprite.
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.FirstAction, PlayerInput.MainPlayer.FirstAction);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.SecondAction, PlayerInput.MainPlayer.SecondAction);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.ThirdAction, PlayerInput.MainPlayer.ThirdAction);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.Shoot, PlayerInput.MainPlayer.Shoot);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.Bag, PlayerInput.MainPlayer.Bag);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.Map, PlayerInput.MainPlayer.Map);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.CheckSkill, PlayerInput.MainPlayer.CheckSkill);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.CheckNote, PlayerInput.MainPlayer.CheckNote);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.Pause, PlayerInput.MainPlayer.Pause);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.Cancel, PlayerInput.MainPlayer.Cancel);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.AimSwitchTarget, PlayerInput.MainPlayer.AimSwitchTarget);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.Rescue, PlayerInput.MainPlayer.Rescue);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.CallPartnerHelp, PlayerInput.MainPlayer.CallPartnerHelp);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.Sneak, PlayerInput.MainPlayer.Sneak);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.CheckMission, PlayerInput.MainPlayer.CheckMission);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.CheckMiniMap, PlayerInput.MainPlayer.CheckMiniMap);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.CodySkill_Whistling, PlayerInput.MainPlayer.CodySkill_Whistling);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.AnlingSkill_Whistling, PlayerInput.MainPlayer.AnlingSkill_Whistling);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.TryLockOn, PlayerInput.MainPlayer.TryLockOn);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.AimSwitchTarget_ConsoleOnly, PlayerInput.MainPlayer.AimSwitchTarget_ConsoleOnly);
            dic_mainPlayerInputAction.Add(MainPlayerInputActionType.AICommand, PlayerInput.MainPlayer.AICommand);

            // Only the Guid is kept as the key. A later entry with a repeated id throws, as noted
            // at the field.
            _switchActionAndButtonNameDic.Clear();
            foreach (var item in switchActionButtonNames)
            {
                _switchActionAndButtonNameDic.Add(item.actionId, item.buttonName);
            }
        }

        /// <summary>
        /// Detaches exactly the callbacks that OnLoad attached. The null check protects teardown
        /// when InputService no longer holds a PlayerInput.
        /// </summary>
        protected override void OnUnload()
        {
            // Goes through Instance, which is the asset that attached the hook in OnLoad.
            InputSystem.onEvent -= Instance.OnEvent;
            // Only the callbacks are detached here. PlayerInput itself is disabled in
            // OnApplicationQuit.
            if (PlayerInput != null)
            {
                PlayerInput.MainPlayer.FirstAction.performed -= OnFirstAction;
                PlayerInput.MainPlayer.FirstAction.canceled -= OnFirstActionCancel;
                PlayerInput.MainPlayer.SecondAction.performed -= OnSecondAction;
                PlayerInput.MainPlayer.ThirdAction.performed -= OnThirdAction;
                PlayerInput.MainPlayer.ThirdAction.canceled -= OnThridActionCancel;
                PlayerInput.MainPlayer.Shoot.started -= OnAimButton;
                PlayerInput.MainPlayer.Shoot.canceled -= OnAimCancelButton;
                PlayerInput.MainPlayer.Shoot.performed -= OnShootButton;
                PlayerInput.MainPlayer.Bag.performed -= OnBagButton;
                PlayerInput.MainPlayer.Map.performed -= OnMapButton;
                PlayerInput.MainPlayer.CheckSkill.performed -= OnCheckSkillButton;
                PlayerInput.MainPlayer.CheckNote.performed -= OnCheckNoteButton;
                PlayerInput.MainPlayer.Pause.performed -= OnPauseButton;
                PlayerInput.MainPlayer.Cancel.performed -= OnCancelButton;
                PlayerInput.MainPlayer.Rescue.performed -= OnRescueButton;
                PlayerInput.MainPlayer.CallPartnerHelp.performed -= OnCallPartnerHelpButton;
                PlayerInput.MainPlayer.CheckMission.performed -= OnCheckMissionButton;
                PlayerInput.MainPlayer.CheckMiniMap.performed -= OnCheckMiniMapButton;
                PlayerInput.MainPlayer.CodySkill_Whistling.performed -= OnCodySkill_Whistling;
                PlayerInput.MainPlayer.AnlingSkill_Whistling.performed -= OnAnlingSkill_Whistling;
                PlayerInput.MainPlayer.HudMenuModifier.started -= OnHudMenuModifierStart;
                PlayerInput.MainPlayer.HudMenuModifier.canceled -= OnHudMenuModifierEnd;
            }
        }

        /// <summary>
        /// Runs for every raw input event on every device. It detects the device family from any
        /// pressed button, and while a rebind is active it checks which key was pressed.
        /// </summary>
        private void OnEvent(InputEventPtr eventPtr, InputDevice device)
        {
            // Only state and delta-state events carry control values. Other kinds, such as text or
            // device-config events, cannot be read with ReadValueFromEvent and are skipped.
            if (!eventPtr.IsA<StateEvent>() && !eventPtr.IsA<DeltaStateEvent>())
                return;
            // started is true only while a rebind operation exists and has begun. Before Start, or
            // once CleanupRebindOperation has set the field back to null, no key checking happens.
            var rebind = m_RebindOperation != null;
            var started = rebind && m_RebindOperation.started;
            var controls = device.allControls;
            // The scan runs over every control of the device, so an event with several buttons
            // held repeats the device update and the rebind check once for each button past the
            // press point.
            foreach (var control in controls)
            {
                if (control is ButtonControl buttonControl)
                {
                    // Uses the global press point rather than a per-action one. Analog buttons
                    // such as triggers count only once they pass that threshold.
                    if (buttonControl.ReadValueFromEvent(eventPtr) > InputSystem.settings.defaultButtonPressPoint)
                    {
                        // 先改变输入设备的（手柄）类型
                        InputDeviceModel deviceModel = InputDeviceModel.PC;
                        // Classification order matters. XInput maps to Xbox and DualShock to PS. A
                        // gamepad whose display name is the Switch controller string, or a Switch
                        // Pro HID, maps to Switch. Any other gamepad falls back to Xbox, and every
                        // non-gamepad device, including keyboard and mouse, counts as PC.
                        if (device is Gamepad gamepad)
                        {
                            if (gamepad is XInputController)
                                deviceModel = InputDeviceModel.Xbox;
                            else if (gamepad is DualShockGamepad)
                                deviceModel = InputDeviceModel.PS;
                            else if (gamepad.displayName == "Switch Controller (on Switch)")
                                deviceModel = InputDeviceModel.Switch;
                            else if (gamepad is SwitchProControllerHID)
                                deviceModel = InputDeviceModel.Switch;
                            else
                                deviceModel = InputDeviceModel.Xbox;
                        }
                        else
                        {
                            deviceModel = InputDeviceModel.PC;
                        }

                        // Writes only on a change, so repeated presses from the same device do not
                        // keep setting InputDeviceSystem.InputDevice.
                        if (deviceModel != InputDeviceSystem.InputDevice)
                        {
                            InputDeviceSystem.InputDevice = deviceModel;
                        }

                        // The code below runs only while a rebind is waiting for input. It decides
                        // whether the pressed key may be bound.
                        if (started)
                        {
                            var control_path = control.path;
                            // These five paths are skipped entirely. A press on any of them gives
                            // no invalid-key event and does not cancel the rebind here.
                            if (control_path != "/Keyboard/anyKey" && control_path != "/Mouse/press" && control_path != "/Keyboard/escape" && control_path != "/Keyboard/leftCtrl" && control_path != "/Keyboard/rightCtrl")
                            {
                                bool correct = false;
                                // A key is valid only if the AvailableControls action in
                                // MainPlayer lists a control with exactly this path. That action's
                                // bindings act as the whitelist of bindable keys.
                                for (int i = 0; i < PlayerInput.MainPlayer.AvailableControls.controls.Count; i++)
                                {
                                    if (PlayerInput.MainPlayer.AvailableControls.controls[i].path == control_path)
                                    {
                                        correct = true;
                                        break;
                                    }
                                }
                                // The arrow keys are refused even when the whitelist contains
                                // them.
                                if (control_path == "/Keyboard/upArrow" || control_path == "/Keyboard/leftArrow" || control_path == "/Keyboard/rightArrow" || control_path == "/Keyboard/downArrow")
                                {
                                    correct = false;
                                }

                                // Invalid keyboard and mouse keys only raise "InvalidKey" and
                                // leave the rebind waiting for another key. An invalid gamepad
                                // button cancels the operation, which runs its OnCancel callback,
                                // and then raises "InvalidKeyController".
                                if (!correct)
                                {
                                    //当探测到键盘上有按键,并且该按键不是预想输入的按键
                                    if (device is Keyboard || device is Mouse)
                                    {
                                        EventService.Trigger("InvalidKey");
                                    }
                                    else //当探测到手柄上有按键,并且该案件不是预想输入的按键
                                    {
                                        m_RebindOperation?.Cancel();
                                        EventService.Trigger("InvalidKeyController");
                                    }
                                }

                            }
                        }

                    }
                        
                }

            }
        }

        /// <summary>
        /// Backing for InputService.SetMouseHoverHudImpl and CheckMouseHoverHudImpl. Both read and
        /// write the same flag that the handlers check.
        /// </summary>
        private void SetMouseHoverHud(bool value){
            mouseHoverHud = value;
        }

        private bool CheckMouseHoverHud()
        {
            return mouseHoverHud;
        }

        /// <summary>
        /// Created in OnLoad. GetButtonSpriteByInputActionType reads it, so a call made before
        /// OnLoad would find it null.
        /// </summary>
        private Dictionary<MainPlayerInputActionType, InputAction> dic_mainPlayerInputAction;
        /// <summary>
        /// MaskByGroups lets through only bindings whose groups include one of the four scheme
        /// names. A binding in none of them, or in no group at all, is masked out and never fires.
        /// </summary>
        private static void SchemeControl()
        {
            PlayerInput.bindingMask = InputBinding.MaskByGroups(PlayerInput.PCScheme.name, PlayerInput.PS4Scheme.name, PlayerInput.XboxScheme.name, PlayerInput.SwitchScheme.name);
        }

        /// <summary>
        /// InputService exposes these helpers only through delegates, so none of them can be
        /// reached through the service until OnLoad calls this method.
        /// </summary>
        private void RegisterServiceImpl()
        {
            InputService.GetButtonSpriteByInputActionTypeImpl = GetButtonSpriteByInputActionType;
            InputService.RebindImpl = Rebind;
            InputService.GetInputBindValueImpl = GetInputBindValue;
            InputService.GetInputDefaultBindValueImpl = GetInputDefaultBindValue;
            InputService.GetLastInputBindValueImpl = GetLastInputBindValue;
            InputService.ClearAllRebindingImpl = ClearAllRebindingAndSave;
            InputService.CheckAllBindingAvailableImpl = CheckAllBindingAvailable;
            InputService.SaveCurrentRebindsImpl = RecordAllRebinding;
            InputService.AbortUnsavedRebindsImpl = AbortUnsavedRebinds;



            // This delegate gets the string overload of GetButtonSpriteByInputActionType, the one
            // that returns the display text rather than a sprite.
            InputService.GetActionButtonDisplayStringImpl = GetButtonSpriteByInputActionType;
            InputService.SetMouseHoverHudImpl = SetMouseHoverHud;
            InputService.CheckMouseHoverHudImpl = CheckMouseHoverHud;
        }

        private PlayerInput GetPlayerInput()
        {
            return PlayerInput;
        }

        //传入对象参数,根据参数的类型返回输入图标
        private Sprite GetButtonSpriteByInputActionType(MainPlayerInputActionType inputActionType, InputDeviceModel deviceModel)
        {
            InputAction action;
            // An action type that was not added to dic_mainPlayerInputAction returns null. When
            // the device model matches no case, the empty scheme string is passed on to
            // InputService.GetButtonSpriteByName.
            if (dic_mainPlayerInputAction.TryGetValue(inputActionType, out action))
            {
                string controllScheme = "";
                switch (deviceModel)
                {
                    case InputDeviceModel.PC:
                        // The second argument is the binding group. Only bindings in that group
                        // are shown, so a PS device looks up the "PS4" group.
                        controllScheme = action.GetBindingDisplayString(default(InputBinding.DisplayStringOptions), "PC");
                        break;
                    case InputDeviceModel.Xbox:
                        controllScheme = action.GetBindingDisplayString(default(InputBinding.DisplayStringOptions), "Xbox");
                        break;
                    case InputDeviceModel.PS:
                        controllScheme = action.GetBindingDisplayString(default(InputBinding.DisplayStringOptions), "PS4");
                        break;
                    case InputDeviceModel.Switch:
                        controllScheme = action.GetBindingDisplayString(default(InputBinding.DisplayStringOptions), "Switch");
                        break;
                }
                return InputService.GetButtonSpriteByName(controllScheme, deviceModel);
            }
            else
            {
                return null;
            }
        }

        //获取按键显示文本
        private string GetButtonSpriteByInputActionType(InputAction action,InputDeviceModel currentDeviceModel)
        {
            // Follows the same group choice as the sprite overload above but returns the text
            // itself. A device model outside the four cases gives string.Empty.
            string controllScheme = string.Empty;
            switch (currentDeviceModel)
            {
                case InputDeviceModel.PC:
                    controllScheme = action.GetBindingDisplayString(default(InputBinding.DisplayStringOptions), "PC");
                    break;
                case InputDeviceModel.Xbox:
                    controllScheme = action.GetBindingDisplayString(default(InputBinding.DisplayStringOptions), "Xbox");
                    break;
                case InputDeviceModel.PS:
                    controllScheme = action.GetBindingDisplayString(default(InputBinding.DisplayStringOptions), "PS4");
                    break;
                case InputDeviceModel.Switch:
                    controllScheme = action.GetBindingDisplayString(default(InputBinding.DisplayStringOptions), "Switch");
                    break;
            }
            return controllScheme;
        }

        /// <summary>
        /// PlayerInput is disabled here rather than in OnUnload.
        /// </summary>
        protected override void OnApplicationQuit()
        {
            PlayerInput.Disable();
        }


        #region Input Call Back Implemetas

        /// <summary>
        /// The gates run in order, and the first one that matches drops the release. Unlike the
        /// press handler, this one has no InGame check, so a release can still pass the gates after
        /// the game state has changed.
        /// </summary>
        private void OnFirstActionCancel(InputAction.CallbackContext context)
        {
            if (inScreenTranslation.Value) return;
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (waitShowRestResult)
            {
                return;
            }

            if (gameIsPause.Value)
            {
                return;
            }
            // activeControl is the control that triggered the callback. Its display name singles
            // out a left mouse click made while the pointer is over the HUD.
            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud == true)
            {
                return;
            }

            // Raised with ?., so the release is silently dropped when no cancel event is assigned.
            firstActionButtonCancelEvent?.Raise();
        }

        /// <summary>
        /// Handles the FirstAction press. It passes only when the game is InGame and the
        /// screen-translation, console, dialog, movie, rest-result, pause and HUD-hover gates are
        /// all clear.
        /// </summary>
        private void OnFirstAction(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            // Only this handler and its cancel handler check inScreenTranslation.
            if (inScreenTranslation.Value) return;
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (waitShowRestResult)
            {
                return;
            }


            if (gameIsPause.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud == true)
            {
                return;
            }
            //发送first action
            firstActionButtonEvent.Raise();
            // Both event types are raised for one press, so listeners of either type get the
            // action.
            firstButtonEvent.Raise();
        }

        /// <summary>
        /// Uses the same gates as OnFirstAction except inScreenTranslation.
        /// </summary>
        private void OnSecondAction(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (waitShowRestResult)
            {
                return;
            }

            if (gameIsPause.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }
            secondActionButtonEvent.Raise();
            secondButtonEvent.Raise();
        }

        /// <summary>
        /// Same gates as OnSecondAction. A press raises only thirdButtonEvent.
        /// </summary>
        private void OnThirdAction(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (waitShowRestResult)
            {
                return;
            }

            if (gameIsPause.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            thirdButtonEvent.Raise();
        }

        /// <summary>
        /// Release of ThirdAction. It has no InGame check, like OnFirstActionCancel.
        /// </summary>
        private void OnThridActionCancel(InputAction.CallbackContext context)
        {
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (waitShowRestResult)
            {
                return;
            }

            if (gameIsPause.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            thirdButtonCancelEvent?.Raise();
        }

        /// <summary>
        /// Shoot performed. Only the console, dialog, movie and HUD-hover gates apply, so a shot
        /// can pass while the game is paused or not InGame.
        /// </summary>
        private void OnShootButton(InputAction.CallbackContext context)
        {
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }
            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            //发送射击
            shootButtonEventOld?.Raise();
            // Raises the old and new shoot events together. Either one may be unassigned because
            // both calls use ?.
            shootButtonEvent?.Raise();
        }

        /// <summary>
        /// Has no pause or rest-result gate, so Cancel passes those states when it is otherwise
        /// allowed.
        /// </summary>
        private void OnCancelButton(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            cancelActionButtonEvent?.Raise();
        }

        /// <summary>
        /// Shoot started, which begins aiming. It adds a text-input gate that the shoot handler
        /// does not have.
        /// </summary>
        private void OnAimButton(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating())
            {
                return;
            }
            // When a UI InputField is selected, a key press belongs to the text field and does not
            // start aiming. EventSystem.current is checked for null first.
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.InputField>() != null)
            {
                return;
            }
            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }
            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }
            // Called without ?., so this event has to be assigned on the asset.
            aimActionButtonEvent.Raise();
        }

        /// <summary>
        /// Shoot canceled. Instead of raising an event, it passes the release to
        /// PlatformInputService.InputAimCancel. There is no InGame gate, so an aim can end even
        /// after the state has changed.
        /// </summary>
        private void OnAimCancelButton(InputAction.CallbackContext context)
        {
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            PlatformInputService.InputAimCancel();
        }

        /// <summary>
        /// Has the fewest gates: console and HUD hover only. The bag can open during dialogs,
        /// movies and pause.
        /// </summary>
        private void OnBagButton(InputAction.CallbackContext context)
        {
            if (IsCheating()) return;

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud == true)
            {
                return;
            }

            bagButtonEvent.Raise();
        }

        /// <summary>
        /// Map has two dialog gates. One reads the GameUI dialog stack count directly and the other
        /// reads the shared anyDialogShowed flag.
        /// </summary>
        private void OnMapButton(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;
            //如果dialog堆栈不为0则屏蔽操作
            if (GameUI.Instance != null && GameUI.Instance.Dialog.ShowingDialogCount != 0)
            {
                return;
            }
            if (anyDialogShowed.Value)
            {
                return;
            }
            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud == true)
            {
                return;
            }

            // Finds which binding of Map produced this press, so the next check can tell a
            // modifier key from the main key.
            var bindingIndex = PlayerInput.MainPlayer.Map.GetBindingIndexForControl(context.action.activeControl);
            // If the press came from the binding named "modifier", for example the held key of a
            // one-modifier composite, the event is not raised. Only the main key of the
            // combination opens the map.
            if (GetModifierBindingIndex(PlayerInput.MainPlayer.Map) == bindingIndex)
            {
                return;
            }
            mapButtonEvent.Raise();
        }

        /// <summary>
        /// Uses the same gate pattern and modifier filter as OnMapButton, but without the GameUI
        /// dialog-stack check.
        /// </summary>
        private void OnCheckSkillButton(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            var bindingIndex = PlayerInput.MainPlayer.CheckSkill.GetBindingIndexForControl(context.action.activeControl);
            if (GetModifierBindingIndex(PlayerInput.MainPlayer.CheckSkill) == bindingIndex)
            {
                return;
            }

            checkSkillButtonEvent.Raise();
        }

        /// <summary>
        /// Returns the index of the first binding on the action named "modifier", or -1 when there
        /// is none. For bindings [composite, modifier, button] the result is 1.
        /// </summary>
        private int GetModifierBindingIndex(InputAction action)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                if (action.bindings[i].name == "modifier")
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// CheckNote uses the same gates and modifier filter as CheckSkill.
        /// </summary>
        private void OnCheckNoteButton(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            var bindingIndex = PlayerInput.MainPlayer.CheckNote.GetBindingIndexForControl(context.action.activeControl);
            if (GetModifierBindingIndex(PlayerInput.MainPlayer.CheckNote) == bindingIndex)
            {
                return;
            }

            checkNoteButtonEvent.Raise();

        }

        /// <summary>
        /// Pause has only the InGame, console and HUD-hover gates, so it passes while a dialog is
        /// showing or a movie is playing.
        /// </summary>
        private void OnPauseButton(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            paueButtonEvent.Raise();

        }

        /// <summary>
        /// CheckMission and CheckMiniMap below follow the CheckSkill pattern, modifier filter
        /// included.
        /// </summary>
        private void OnCheckMissionButton(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            var bindingIndex = PlayerInput.MainPlayer.CheckMission.GetBindingIndexForControl(context.action.activeControl);
            if (GetModifierBindingIndex(PlayerInput.MainPlayer.CheckMission) == bindingIndex)
            {
                return;
            }

            checkMissionEvent.Raise();
        }

        private void OnCheckMiniMapButton(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }

            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            var bindingIndex = PlayerInput.MainPlayer.CheckMiniMap.GetBindingIndexForControl(context.action.activeControl);
            if (GetModifierBindingIndex(PlayerInput.MainPlayer.CheckMiniMap) == bindingIndex)
            {
                return;
            }

            checkMiniMapEvent.Raise();
        }

        /// <summary>
        /// Rescue and CallPartnerHelp below share one gate set: InGame, console, dialog, movie and
        /// HUD hover.
        /// </summary>
        private void OnRescueButton(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            //发送Rescue
            rescueButtonEvent?.Raise();
        }

        private void OnCallPartnerHelpButton(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            callPartnerHelpButtonEvent?.Raise();

        }

        /// <summary>
        /// Adds a text-input gate and a dream check to the usual gates, so whistling is blocked
        /// while DreamSystem reports dreaming or an InputField is selected.
        /// </summary>
        private void OnCodySkill_Whistling(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            // Returns when the selected UI object has an InputField, so typing the bound key into
            // a text field does not whistle.
            if(EventSystem.current.currentSelectedGameObject!=null && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
            {
                return;
            }

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (DreamSystem.CheckIsDreaming())
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }

            //发送Whistling
            if (callPartnerShoutButtonEvent != null)
                callPartnerShoutButtonEvent.Raise();
        }
        
        private void OnAnlingSkill_Whistling(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;

            if(EventSystem.current.currentSelectedGameObject!=null && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
            {
                return;
            }

            if (anyDialogShowed.Value)
            {
                return;
            }

            if (isMovieMode.Value)
            {
                return;
            }

            if (DreamSystem.CheckIsDreaming())
            {
                return;
            }

            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }
        }
        
        /// <summary>
        /// The hold start and hold end handlers share the same gates as the whistle handler. If a
        /// gate blocks only one of the two phases, listeners can see a start with no matching end,
        /// or an end with no start.
        /// </summary>
        private void OnHudMenuModifierStart(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;
        
            if(EventSystem.current.currentSelectedGameObject!=null && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
            {
                return;
            }
            if (anyDialogShowed.Value)
            {
                return;
            }
            if (isMovieMode.Value)
            {
                return;
            }
            if (DreamSystem.CheckIsDreaming())
            {
                return;
            }
            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }
            
            // The null check lets the asset leave this event unassigned.
            if (hudMenuModifierButtonStartHoldEvent != null)
                hudMenuModifierButtonStartHoldEvent.Raise();
        }
        
        private void OnHudMenuModifierEnd(InputAction.CallbackContext context)
        {
            if (GameStateService.CurrentGameState != GameState.InGame)
            {
                return;
            }
            if (IsCheating()) return;
        
            if(EventSystem.current.currentSelectedGameObject!=null && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
            {
                return;
            }
            if (anyDialogShowed.Value)
            {
                return;
            }
            if (isMovieMode.Value)
            {
                return;
            }
            if (DreamSystem.CheckIsDreaming())
            {
                return;
            }
            if (context.action.activeControl.displayName == "Left Button" && mouseHoverHud== true)
            {
                return;
            }
            
            if (hudMenuModifierButtonCancelHoldEvent != null)
                hudMenuModifierButtonCancelHoldEvent.Raise();
        }
        
        /// <summary>
        /// Every handler treats true as "ignore gameplay input". The result is whatever
        /// DebugCommandService.CheckConsoleOpened reports.
        /// </summary>
        private bool IsCheating()
        {
            if (DebugCommandService.CheckConsoleOpened())
                return true;

            return false;
        }
        #endregion

        /// <summary>
        /// The rebind in progress. PerformInteractiveRebind sets it, CleanupRebindOperation clears
        /// it to null, and OnEvent reads it to decide whether to check pressed keys.
        /// </summary>
        private InputActionRebindingExtensions.RebindingOperation m_RebindOperation;

        #region Former Input Rebind Tool

        private void TestRebind()
        {
            Rebind("MainPlayer/FirstAction").Forget();
        }

        /// <summary>
        /// Full rebind for one binding path. It resolves the path, waits for the player's key, then
        /// clears other listed bindings that now show the same key. An unresolvable path returns
        /// string.Empty without starting a rebind.
        /// </summary>
        private async UniTask<string> Rebind(string bindingPath)
        {
            //找到按键
            var (actionMap, action, bindingIndex) = ResolveBindingPath(bindingPath);
            // actionMap is null only for paths that do not have two or four parts. A two- or
            // four-part path naming a missing map or action throws inside ResolveBindingPath
            // instead.
            if (actionMap == null)
                return string.Empty;

            // Awaits until the operation completes or is canceled. Cancellation comes from the
            // player or from OnEvent rejecting a gamepad button.
            string bindingResult = await PerformInteractiveRebind(action, bindingIndex);

            // This step runs after the await, so the overlap check compares against the binding
            // text the rebind just produced.
            HandleBindingOverlap(bindingPath, bindingResult);

            return bindingResult;
        }

        /// <summary>
        /// Disables all of PlayerInput while it listens, so the key the player presses does not
        /// also fire gameplay callbacks. Both the cancel and complete callbacks dispose the
        /// operation and enable input again.
        /// </summary>
        private async Task<string> PerformInteractiveRebind(InputAction action, int bindingIndex, bool allCompositeParts = false)
        {
            Debug.Log("开始重新绑定" + $",当前按键{action.GetBindingDisplayString(bindingIndex)}");

            // Configure the rebind.
            m_RebindOperation?.Cancel();    //若m_RebindOperation未结束,强制结束

            // An earlier unfinished operation is canceled above, before input is disabled, so two
            // operations are never alive at once.
            PlayerInput.Disable();

            // Requiring ButtonControl means axes and sticks are not accepted as the new binding.
            // Only button-type controls can complete the operation.
            m_RebindOperation = action.PerformInteractiveRebindingCustom(bindingIndex)
                .OnCancel(
                    operation =>
                    {
                        //回收
                        CleanupRebindOperation();
                        PlayerInput.Enable();
                    })
                .OnComplete(operation =>
                {
                    CleanupRebindOperation();
                    PlayerInput.Enable();
                })
                .WithExpectedControlType(typeof(ButtonControl));

            //开始一个rebind
            m_RebindOperation.Start();

            //等待输入结束
            while (m_RebindOperation != null && !m_RebindOperation.completed)
            {
                // Polls once per yield. Both callbacks set m_RebindOperation to null, so the loop
                // also ends through the null check in the loop condition.
                if (m_RebindOperation.canceled)
                {
                    return string.Empty;
                }
                // Task.Yield hands control back so the input system can deliver the key between
                // checks. Without it the loop would block the thread that processes input.
                await Task.Yield();
            }

            Debug.Log("重新绑定完成");

            // DontIncludeInteractions leaves out the "Press" prefix. HandleBindingOverlap strips
            // that prefix from the other bindings' text before comparing.
            var newBinding = action.GetBindingDisplayString(bindingIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions);

            Debug.Log($"新的绑定为{newBinding}");

            // Called after each finished rebind, so no button name cached before the rebind
            // outlives it.
            InputService.ClearOperationTipButtonNameCache();

            return newBinding;
        }

        /// <summary>
        /// 获取输入绑定键
        /// </summary>
        /// <param name="bindingPath"></param>
        /// <returns></returns>
        private string GetInputBindValue(string bindingPath)
        {
            // Current display text, overrides included, for the resolved binding. A two-part path
            // reports the PC-group binding, and an unresolved part or missing binding gives
            // string.Empty.
            var (actionMap, action, bindingIndex) = ResolveBindingPath(bindingPath);
            if (action != null && bindingIndex != -1)
            {
                return action.GetBindingDisplayString(bindingIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions);
            }
            return string.Empty;
        }

        /// <summary>
        /// IgnoreBindingOverrides reports the binding as written in the asset, so the result
        /// ignores any rebind.
        /// </summary>
        private string GetInputDefaultBindValue(string bindingPath)
        {
            var (actionMap, action, bindingIndex) = ResolveBindingPath(bindingPath);
            if (action != null && bindingIndex != -1)
            {
                return action.GetBindingDisplayString(bindingIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions|InputBinding.DisplayStringOptions.IgnoreBindingOverrides);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reports the key stored in the last saved record, not the live one. Unsaved rebinds
        /// therefore do not show, and a binding with no saved entry falls back to its asset
        /// default.
        /// </summary>
        private string GetLastInputBindValue(string bindingPath)
        {
            var (actionMap, action, bindingIndex) = ResolveBindingPath(bindingPath);
            if (action == null)
                return string.Empty;

            // Nothing saved yet under "Rebinding" gives string.Empty, not the default.
            var rebindingItems = PlayerPrefs.GetString("Rebinding");
            if (string.IsNullOrEmpty(rebindingItems))
                return string.Empty;

            var items = JsonUtility.FromJson<RebindingRecord>(rebindingItems);
            foreach (var item in items.items)
            {
                // Saved entries match on action id and binding index. This differs from
                // ApplyRecordedRebinding, which matches on binding id.
                if (item.actionId == action.id && item.bindingIndex == bindingIndex)
                {
                    // Converts the raw override path into short readable text without the device
                    // name, so it looks like the other display strings.
                    return InputControlPath.ToHumanReadableString(item.overridePath, out _, out _, InputControlPath.HumanReadableStringOptions.OmitDevice | InputControlPath.HumanReadableStringOptions.UseShortNames);
                }
            }

            return GetInputDefaultBindValue(bindingPath);
        }

        /// <summary>
        /// Converts "Map/Action" or "Map/Action/Composite/Part" into the action and binding index.
        /// Any other part count gives (null, null, -1). A found action whose binding cannot be
        /// located gives index -1.
        /// </summary>
        private (InputActionMap map, InputAction action, int bindingIndex) ResolveBindingPath(string bindingPath)
        {
            // A path such as "MainPlayer/Move/Keyboard/up" has four parts: map MainPlayer, action
            // Move, composite Keyboard, part up.
            var parts = bindingPath.Split('/');
            if (parts.Length == 2 || parts.Length == 4)
            {
                var actionMapName = parts[0];
                var actionName = parts[1];

                // Passing true to FindActionMap and FindAction makes a missing map or action throw
                // instead of returning null.
                var map = PlayerInput.asset.FindActionMap(actionMapName, true);
                var action = map.FindAction(actionName, true);

                int bindingIndex = -1;

                if (parts.Length == 2)
                {
                    var controllScheme = "PC";
                    // For a two-part path the binding is the first one in the "PC" group. Gamepad
                    // bindings of the same action are never reached through this form.
                    bindingIndex = action.GetBindingIndex(controllScheme);
                }
                else if (parts.Length == 4)
                {
                    var compositeName = parts[2];
                    var compositePartName = parts[3];
                    for (int i = 0; i < action.bindings.Count; i++)
                    {
                        if (action.bindings[i].isComposite)
                        {
                            if (action.bindings[i].name == compositeName)
                            {
                                // Composite parts follow their composite directly in the bindings
                                // list. The scan starts right after it and stops at the first
                                // binding that is not a part.
                                int partIndex = i + 1;
                                while (partIndex < action.bindings.Count)
                                {
                                    // When the composite has no part with the requested name,
                                    // bindingIndex stays -1. Because the outer loop keeps going, a
                                    // later composite with the same name can still supply the
                                    // index.
                                    if (!action.bindings[partIndex].isPartOfComposite)
                                        break;

                                    if (action.bindings[partIndex].name == compositePartName)
                                    {
                                        bindingIndex = partIndex;
                                        break;
                                    }

                                    ++partIndex;
                                }
                            }
                        }
                    }
                }

                return (map, action, bindingIndex);
            }

            return (null, null, -1);
        }

        /// <summary>
        /// Saves a snapshot of every override in every map as JSON under the "Rebinding"
        /// PlayerPrefs key, replacing the previous snapshot completely.
        /// </summary>
        private void RecordAllRebinding()
        {
            var rebindings = new List<RebindingRecordItem>();
            foreach (var map in PlayerInput.asset.actionMaps)
            {
                foreach (var action in map.actions)
                {
                    for (var i = 0; i < action.bindings.Count; ++i)
                    {
                        var bind = action.bindings[i];
                        // Only bindings that currently have an override are written. Bindings left
                        // at their asset defaults, or with an empty override path, are not stored.
                        if (string.IsNullOrEmpty(bind.overridePath))
                        {
                            continue;
                        }

                        rebindings.Add(new RebindingRecordItem()
                        {
                            actionMapName = map.name,
                            actionName = action.name,
                            bindingIndex = i,
                            actionId = action.id,
                            bindingId = bind.id,
                            overridePath = bind.overridePath
                        });
                    }
                }
            }

            // With no overrides the record holds an empty array, and a load then has nothing to
            // apply.
            var record = new RebindingRecord()
            {
                items = rebindings.ToArray()
            };

            var json = JsonUtility.ToJson(record);
            Debug.Log(json);
            // PlayerPrefs.Save writes to disk right away, so the record survives even if the game
            // does not exit normally.
            PlayerPrefs.SetString("Rebinding", json);
            PlayerPrefs.Save();
            Debug.Log("记录按键绑定成功");
        }

        /// <summary>
        /// Brings the bindings back to the last saved state. Clearing first matters, because an
        /// override with no saved entry would otherwise stay in place.
        /// </summary>
        private void AbortUnsavedRebinds()
        {
            ClearAllRebinding();
            ApplyRecordedRebinding();
        }

        /// <summary>
        /// Applies each saved override to the action and binding with the same ids. Ids are used
        /// instead of names or indexes, so reordered bindings still find their entries.
        /// </summary>
        private void ApplyRecordedRebinding()
        {
            // An empty or missing record leaves the bindings exactly as they are.
            var rebindingItems = PlayerPrefs.GetString("Rebinding");
            if (string.IsNullOrEmpty(rebindingItems))
                return;

            var items = JsonUtility.FromJson<RebindingRecord>(rebindingItems);
            foreach (var item in items.items)
            {
                // Entries for actions that no longer exist in the asset are skipped.
                var action = FindAction(item.actionId);
                if (action == null) continue;

                // FindBinding returns a default binding when the saved id no longer exists. The
                // record is then skipped.
                var bind = FindBinding(action, item.bindingId);
                if (bind.id == Guid.Empty) continue;
                // InputBinding is a struct, so only this copy is changed. ApplyBindingOverride
                // then writes the override onto the matching binding of the action.
                bind.overridePath = item.overridePath;
                action.ApplyBindingOverride(bind);
            }
        }

        /// <summary>
        /// Removes overrides from every binding of every map in memory without touching
        /// PlayerPrefs. The override path is checked for null, so bindings overridden to an empty
        /// string are removed as well.
        /// </summary>
        private void ClearAllRebinding()
        {
            foreach (var map in PlayerInput.asset.actionMaps)
            {
                foreach (var action in map.actions)
                {
                    for (int i = 0; i < action.bindings.Count; i++)
                    {
                        if (action.bindings[i].overridePath != null)
                        {
                            action.RemoveBindingOverride(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear first, then save, so the stored record becomes empty and the next load also keeps
        /// the asset defaults.
        /// </summary>
        private void ClearAllRebindingAndSave()
        {
            ClearAllRebinding();
            RecordAllRebinding();
        }

        /// <summary>
        /// Returns false on the first listed path whose current binding text is empty, for example
        /// one emptied by HandleBindingOverlap. True only if every listed path shows some binding.
        /// </summary>
        private bool CheckAllBindingAvailable()
        {
            foreach (var path in allBidingPath)
            {
                if (GetInputBindValue(path) == string.Empty)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Looks the action up across the whole PlayerInput asset by id, so the map name does not
        /// need to match.
        /// </summary>
        private InputAction FindAction(SerializableGuid actionId)
        {
            return PlayerInput.asset.FindAction(actionId);
        }

        /// <summary>
        /// Compares by wrapping the binding's Guid in a SerializableGuid. When nothing matches it
        /// returns a default binding, which is what the Guid.Empty check in ApplyRecordedRebinding
        /// relies on.
        /// </summary>
        private InputBinding FindBinding(InputAction action, SerializableGuid bindingId)
        {
            foreach (var binding in action.bindings)
            {
                if (new SerializableGuid(binding.id) == bindingId)
                {
                    return binding;
                }
            }
            return default;
        }

        private void HandleBindingOverlap(string excludeBindingPath, string newBindingDisplayString)
        {
            foreach (var path in allBidingPath)
            {
                // The binding that was just rebound is excluded, so it is not compared with itself
                // and cleared.
                if (path == excludeBindingPath) continue;
                var (_, action, bindingIndex) = ResolveBindingPath(path);
                if (action != null && bindingIndex != -1)
                {
                    // Strips "Press " from the other binding's text so it matches the new text,
                    // which was read without interactions. Example: if FirstAction is rebound to
                    // "E" and another listed binding displays "Press E", that binding is cleared.
                    if (action.GetBindingDisplayString(bindingIndex).Replace("Press ","") == newBindingDisplayString)
                    {
                        // Overriding with an empty path leaves the binding with no control, so it
                        // stops firing until it is rebound or the overrides are cleared.
                        action.ApplyBindingOverride(bindingIndex, string.Empty);
                        Debug.Log($"Action {action.name}的绑定与新设置的绑定 {newBindingDisplayString}冲突,将此Action的绑定设置为空");
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Used by both the OnCancel and OnComplete callbacks. Setting the field to null also ends
        /// the polling loop and stops OnEvent from checking keys.
        /// </summary>
        private void CleanupRebindOperation()
        {
            m_RebindOperation?.Dispose();
            m_RebindOperation = null;
        }

        /// <summary>
        /// One saved override. ApplyRecordedRebinding matches on actionId and bindingId, and
        /// GetLastInputBindValue matches on actionId and bindingIndex.
        /// </summary>
        [Serializable]
        public class RebindingRecordItem
        {
            public string actionMapName;
            public string actionName;
            public SerializableGuid actionId;
            public SerializableGuid bindingId;
            public int bindingIndex;
            public string overridePath;
        }

        /// <summary>
        /// Root object for JsonUtility, which cannot serialize a bare array or list at the top
        /// level.
        /// </summary>
        [Serializable]
        public class RebindingRecord
        {
            /// <summary>
            /// Starts empty, so a record built with no items still serializes and can be iterated.
            /// </summary>
            public RebindingRecordItem[] items = new RebindingRecordItem[0];
        }
    }
}
