/*
 * Keeps the button glyphs in one tutorial hint matched to the current input device. Each
 * TutorialAction pairs an Image with a ButtonDefine. Unless the platform is Mobile, OnEnable draws
 * glyphs for the current device and registers as a device-change listener, and OnDisable
 * unregisters. OnSwitchInputDevice maps each button type to a MainPlayer input action and asks
 * InputService for that binding's display string. For keyboard and mouse it looks up a sprite by
 * that string. Other devices, and button types with no mapped action, use the platform sprite for
 * the ButtonDefine.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Undying.Service;
using static UnityEngine.InputSystem.InputActionRebindingExtensions;

namespace Undying
{
    public class HUD_TutorialComponent : MonoBehaviour, IInputDeviceChangeListener
    {
        public HUD_Tutorial.TutorialType _tutorialType;
        [SerializeField]
        private TutorialAction[] _actions;
        [System.Serializable]
        public class TutorialAction
        {
            public Image btnSprite;
            public ButtonDefine ButtonType;
        }

        public UI_Platform UIPlatform = UI_Platform.PC;
        private void Awake()
        {
            // Awake overwrites any inspector value with PC, so OnEnable sees Mobile only if other
            // code sets UIPlatform after Awake.
            UIPlatform = UI_Platform.PC;
        }

        private void OnEnable()
        {
            if (UIPlatform != UI_Platform.Mobile)
            {
                // The glyphs are drawn right away, so they are correct before any device change
                // arrives.
                OnSwitchInputDevice(InputService.CurrentInputDevice);
                InputService.RegisterInputDeviceChangeListener(this);
            }
        }

        private void OnDisable()
        {
            if (UIPlatform != UI_Platform.Mobile)
            {
                InputService.UnregisterInputDeviceChangeListener(this);
            }

            // OnDisable also runs when a parent is disabled. Deactivating this object then keeps
            // the hint hidden when the parent is re-enabled, until HUD_Tutorial activates it
            // again.
            gameObject.SetActive(false);
        }
        public void OnSwitchInputDevice(InputDeviceModel deviceModel)
        {
            for (int i = 0; i < _actions.Length; i++)
            {
                string buttonString = string.Empty;
                var playerInput = InputService.PlayerInput;
                InputAction inputAction = null;
                   // canSwitch starts true only for keyboard and mouse, and the default case
                   // clears it for unmapped button types.
                   bool canSwitch = deviceModel == InputDeviceModel.KeyboardMouse;
                switch (_actions[i].ButtonType)
                {
                    case ButtonDefine.Interact:
                        inputAction = playerInput.MainPlayer.FirstAction;
                        break;
                    case ButtonDefine.Attack:
                        inputAction = playerInput.MainPlayer.SecondAction;
                        break;
                    case ButtonDefine.Cancel:
                        inputAction = playerInput.MainPlayer.Cancel;
                        break;
                    case ButtonDefine.Shoot:
                        inputAction = playerInput.MainPlayer.Shoot;
                        break;
                    case ButtonDefine.Dog:
                        inputAction = playerInput.MainPlayer.ThirdAction;
                        break;
                    case ButtonDefine.LockTarget:
                        inputAction = playerInput.MainPlayer.AimSwitchTarget;
                        break;
                    case ButtonDefine.DogCall:
                        inputAction = playerInput.MainPlayer.CallPartnerHelp;
                        break;
                    case ButtonDefine.Bag:
                        inputAction = playerInput.MainPlayer.Bag;
                        break;
                    default:
                        canSwitch = false;
                        // Unmapped types keep the enum name as their string. canSwitch is false
                        // for them, so the sprite still comes from PlatformInputService.
                        buttonString = _actions[i].ButtonType.ToString();
                        break;
                }

                if (inputAction != null)
                {
                    buttonString = InputService.GetActionButtonDisplayString(inputAction, deviceModel);
                }

                if (_actions[i].ButtonType == ButtonDefine.Shoot)
                {
                    // The "Press " prefix is stripped from the Shoot string before the sprite
                    // lookup by name, so "Press Space" becomes "Space".
                    buttonString = buttonString.Replace("Press ", "");
                }

                if (canSwitch)
                {
                    // The sprite is looked up by the binding's display string for the given
                    // device.
                    var sprite = InputService.GetButtonSpriteByName(buttonString, deviceModel);
                    _actions[i].btnSprite.sprite = sprite;
                    continue;
                }
                
                // Non-keyboard devices and unmapped buttons fall through to here and get the
                // platform sprite for the ButtonDefine, with false as the second argument.
                _actions[i].btnSprite.sprite = PlatformInputService.GetButtonSprite(_actions[i].ButtonType, false);
                continue;
            }
        }

    }
}
