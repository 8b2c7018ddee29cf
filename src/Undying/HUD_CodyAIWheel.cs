/*
 * A four-option radial wheel that lets the player choose the partner's AI stance. The wheel opens
 * while the AI command input is held, or while the wheel-direction stick is tilted. The choice is
 * applied when the wheel closes. Update decides each frame whether the wheel should be open and
 * acts through UIService, whose delegates Awake points at Show, Hide, CheckIsShowing and
 * SetAIWheelEnable. While the root is active, FixedUpdate turns the pointer offset or stick vector
 * into a quadrant and stores the matching option in a reactive property, whose pairwise stream
 * moves the highlight and updates the description text. Hide reads that option before clearing it
 * and maps it to an AI state on the partner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Undying.GameCharacter;
using Undying.Service;
using Cysharp.Threading.Tasks;
using UnityEngine.UI;
using Cysharp.Threading.Tasks.Linq;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.XInput;
using UnityEngine.InputSystem.DualShock;

namespace Undying
{
    public class HUD_CodyAIWheel : HUDBase
    {
        /// <summary>
        /// Whether this object is active is what counts as the wheel being shown, and FixedUpdate
        /// does nothing while it is inactive.
        /// </summary>
        [SerializeField] 
        private GameObject root;
        [SerializeField] 
        private UICodyAIWheelOption stayAttack;
        [SerializeField] 
        private UICodyAIWheelOption followAttack;
        [SerializeField] 
        private UICodyAIWheelOption stayNotAttack;
        [SerializeField] 
        private UICodyAIWheelOption followNotAttack;
        [SerializeField] 
        private Text descriptionText;

        /// <summary>
        /// Either the mouse position minus the root position or the raw stick vector; only the
        /// signs of its components are used to pick a quadrant.
        /// </summary>
        private Vector2 _wheelDirection;
        /// <summary>
        /// Set in Show; it decides whether FixedUpdate reads the mouse or the wheel-direction
        /// action.
        /// </summary>
        private InputDeviceModel _openDevice;

        private readonly List<UICodyAIWheelOption> _allOptions = new();
        /// <summary>
        /// Set once in Awake by a substring match on the binding's display text; when true, Update
        /// does nothing while the mouse is over the HUD, so clicking HUD elements does not open the
        /// wheel.
        /// </summary>
        private bool _aiCommandBindToMouseLeftButton = false;
        
        /// <summary>
        /// Null means nothing is highlighted; Hide reads this to choose the AI state, so it has to
        /// hold the selection at the moment the wheel closes.
        /// </summary>
        private AsyncReactiveProperty<UICodyAIWheelOption> _highLightedOption = new(null);

        /// <summary>
        /// Changed only through UIService's SetCodyAIWheelEnable delegate; when false, Update
        /// returns before it can open or close the wheel.
        /// </summary>
        private bool _aiWheelEnable = true;
        
        private void Awake()
        {
            // Registered before the first Hide so UIService can reach this instance even though
            // the wheel starts hidden.
            RegisterServiceImpl();
            
            _allOptions.Add(stayAttack);
            _allOptions.Add(followAttack);
            _allOptions.Add(stayNotAttack);
            _allOptions.Add(followNotAttack);
            
            // Clearing first means the initial Hide finds nothing highlighted and applies no AI
            // state.
            CancelHighLight();
            
            Hide();
            
            // Pairwise yields (previous, current) pairs: a null current unlights every option,
            // otherwise only the previous option is unlit, the new one lit and its translated
            // description shown.
            _highLightedOption.Pairwise()
                .ForEachAsync(pair =>
                {
                    var (prev, cur) = pair;
                    // A null value comes from CancelHighLight or from a direction lying on an
                    // axis; the description text keeps its last value here.
                    if (cur == null)
                    {
                        foreach (var wheelOption in _allOptions)
                        {
                            wheelOption.SetHighLight(false);
                        }
                        return;
                    }
                    if (prev != null)
                    {
                        prev.SetHighLight(false);
                    }
                    cur.SetHighLight(true);
                    descriptionText.text = LanguageService.GetTranslation(cur.DescriptionTerm);
                },this.GetCancellationTokenOnDestroy());
            
            _aiCommandBindToMouseLeftButton = InputService.PlayerInput.MainPlayer.AICommand.GetBindingDisplayString().Contains("LMB");
        }

        private void Update()
        {
            var aiWheelInputKeyBind = InputService.PlayerInput.MainPlayer.AICommand;
            
            // Every early return below leaves the wheel's visibility as it is; it is only opened
            // or closed once the method reaches its end.
            if(GameStateService.CurrentGameState != GameState.Gameplay) return;

            var player = CharacterService.GetMainPlayer() as IPlayerControlledMainCharacter;
            if (player == null) return;
            if (player.GetMemberType() != MemberType.Player) return;

            // Holding the gamepad's right shoulder blocks any change to the wheel for that frame.
            if (Gamepad.current != null && Gamepad.current.rightShoulder.isPressed) return;

            if (!_aiWheelEnable) return;
            
            var needOpenWheel = false;
            var device = InputDeviceModel.KeyBoardMouse;

            if (_aiCommandBindToMouseLeftButton && InputService.CheckMouseHoverHud()) return;
            
            // If the player is not an IMainPlayerAnling, canChange is null, the wheel counts as
            // not requested and an open wheel gets hidden.
            var canChange = (CharacterService.GetMainPlayer() as IMainPlayerAnling)?.CanChangeCodyAIWheel;
            if (canChange == true)
            {
                // The command input takes priority; while it stays actuated the wheel stays open,
                // and the device that opened it picks the reading mode.
                if (aiWheelInputKeyBind.activeControl != null)
                {
                    needOpenWheel = true;
                    device = GetInputDeviceTypeByActiveControl(aiWheelInputKeyBind);
                }
                else
                {
                    // Fallback: the stick alone opens the wheel when no dialog is showing and its
                    // magnitude exceeds 0.1; for example, (0.05, 0.05) has magnitude about 0.07
                    // and is ignored.
                    var directionInput = InputService.PlayerInput.UI.AIWheelDirection;
                    if (directionInput.activeControl != null)
                    {
                        if (GameUI.Instance.Dialog.ShowingDialogCount == 0)
                        {
                            if (directionInput.ReadValue<Vector2>().magnitude > 0.1f)
                            {
                                needOpenWheel = true;
                                device = GetInputDeviceTypeByActiveControl(directionInput);
                            }
                        }
                    }
                }
            }

            // Show and Hide are called only when the state changes, so Hide, which commits the AI
            // state, runs once per close.
            if (needOpenWheel)
            {
                if (!UIService.CheckCodyAIWheelIsShowing())
                {
                    UIService.ShowCodyAIWheel(device);
                }
            }
            else
            {
                if (UIService.CheckCodyAIWheelIsShowing())
                {
                    UIService.HideCodyAIWheel();
                }
            }
        }
        
        private void FixedUpdate()
        {
            if (!root.activeSelf) return;
            
            // While in a dream, the last highlight is kept.
            if (LevelService.CheckInDream()) return;

            if (_openDevice == InputDeviceModel.KeyBoardMouse)
            {
                var mousePosition = Mouse.current.position.ReadValue();
                // Only the signs matter: for example, mouse (300,500) with root at (400,400) gives
                // (-100,100), the upper-left quadrant, which is stayAttack.
                _wheelDirection = mousePosition - (Vector2)root.transform.position;
            }
            else
            {
                _wheelDirection = InputService.PlayerInput.UI.AIWheelDirection.ReadValue<Vector2>();
            }

            UICodyAIWheelOption highLightedOption = null;
            
            // Upper-left is stayAttack, upper-right followAttack, lower-left stayNotAttack and
            // lower-right followNotAttack; a zero component on either axis leaves the result null,
            // which clears the highlight.
            if (_wheelDirection.x < 0 && _wheelDirection.y > 0)
            {
                highLightedOption = stayAttack;
            }
            else if (_wheelDirection.x > 0 && _wheelDirection.y > 0)
            {
                highLightedOption = followAttack;
            }
            else if (_wheelDirection.x < 0 && _wheelDirection.y < 0)
            {
                highLightedOption = stayNotAttack;
            }
            else if (_wheelDirection.x > 0 && _wheelDirection.y < 0)
            {
                highLightedOption = followNotAttack;
            }

            // Writing only on a change means the highlight handler runs once per switch rather
            // than every physics step.
            if (highLightedOption != _highLightedOption.Value)
            {
                _highLightedOption.Value = highLightedOption;
            }
        }

        private void OnDestroy()
        {
            UnregisterServiceImpl();
        }
        
        /// <summary>
        /// These delegates are the only way UIService reaches this instance; UnregisterServiceImpl
        /// nulls the show, hide and showing-check ones on destroy.
        /// </summary>
        private void RegisterServiceImpl()
        {
            UIService.ShowCodyAIWheelImpl = Show;
            UIService.HideCodyAiWheelImpl = Hide;
            UIService.CheckCodyAIWheelIsShowingImpl = CheckIsShowing;
            UIService.SetCodyAIWheelEnableImpl = SetAIWheelEnable;
        }

        private void UnregisterServiceImpl()
        {
            UIService.ShowCodyAIWheelImpl = null;
            UIService.HideCodyAiWheelImpl = null;
            UIService.CheckCodyAIWheelIsShowingImpl = null;
        }

        private void SetAIWheelEnable(bool value)
        {
            _aiWheelEnable = value;
        }

        /// <summary>
        /// Highlighting begins on the next FixedUpdate, once the root is active.
        /// </summary>
        private void Show(InputDeviceModel device)
        {
            root.SetActive(true);
            _openDevice = device;
        }

        /// <summary>
        /// Closing also commits the choice: the option highlighted at that moment becomes the
        /// partner's AI state, and nothing is applied if none was highlighted. The value is
        /// captured before CancelHighLight nulls it, and the selection is dropped if the partner is
        /// not an IPartnerCody.
        /// </summary>
        public override void Hide()
        {
            if (root == null) return;
            
            root.SetActive(false);
            var highLightedOption = _highLightedOption.Value;
            
            CancelHighLight();

            if (CharacterService.GetCody() is IPartnerCody partnerCody)
            {
                if (highLightedOption == stayAttack)
                {
                    partnerCody.SetAIState(AIStateType.Battle);
                }
                if (highLightedOption == followAttack)
                {
                    partnerCody.SetAIState(AIStateType.Normal);
                }
                if (highLightedOption == stayNotAttack)
                {
                    partnerCody.SetAIState(AIStateType.Restrict);
                }
                if (highLightedOption == followNotAttack)
                {
                    partnerCody.SetAIState(AIStateType.Follow);
                }
            }
        }
        
        private bool CheckIsShowing()
        {
            return root.activeSelf;
        }

        /// <summary>
        /// Lights the given option and unlights every other one in the list.
        /// </summary>
        private void HighLightOption(UICodyAIWheelOption uiOption)
        {
            foreach (var option in _allOptions)
            {
                if (option == uiOption) continue;
                option.SetHighLight(false);
            }
            uiOption.SetHighLight(true);
        }
        
        private void CancelHighLight()
        {
            _highLightedOption.Value = null;
        }

        /// <summary>
        /// XInput controllers map to Xbox and DualShock pads to PS5; any other device, including
        /// other gamepads, maps to KeyBoardMouse. The caller must make sure activeControl is
        /// non-null.
        /// </summary>
        private static InputDeviceModel GetInputDeviceTypeByActiveControl(InputAction wheelDirAction)
        {
            var type = InputDeviceModel.KeyBoardMouse;
            var device = wheelDirAction.activeControl.device;
            if (device is XInputController)
            {
                type = InputDeviceModel.Xbox;
            }
            else if (device is DualShockGamepad)
            {
                type = InputDeviceModel.PS5;
            }
            return type;
        }
    }
}
