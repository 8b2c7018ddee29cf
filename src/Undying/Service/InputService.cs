using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Undying.Service
{
    /// <summary>
    /// Static facade over the player's input: the one input actions object of the game, the
    /// current device with its change listeners, and key rebinding. The input systems assign the
    /// *Impl delegates when they load.
    /// </summary>
    public static class InputService
    {
        private static global::PlayerInput _playerInput;

        public static Func<InputDeviceModel> GetCurrentInputDeviceImpl;
        public static Action<InputDeviceModel> SetCurrentInputDeviceImpl;
        public static Action<IInputDeviceChangeListener> RegisterInputDeviceChangeListenerImpl;
        public static Action<IInputDeviceChangeListener> UnregisterInputDeviceChangeListenerImpl;
        public static Action UnregisterAllInputDeviceChangeListenerImpl;
        public static Func<string, InputDeviceModel, Sprite> GetButtonSpriteByNameImpl;
        public static Func<MainPlayerInputActionType, InputDeviceModel, Sprite> GetButtonSpriteByInputActionTypeImpl;
        public static Func<InputAction, InputDeviceModel, string> GetActionButtonDisplayStringImpl;
        public static Func<string, UniTask<string>> RebindImpl;
        public static Func<string, string> GetInputBindValueImpl;
        public static Func<string, string> GetInputDefaultBindValueImpl;
        public static Func<string, string> GetLastInputBindValueImpl;
        public static Action ClearAllRebindingImpl;
        public static Func<bool> CheckAllBindingAvailableImpl;
        public static Action SaveCurrentRebindsImpl;
        public static Action AbortUnsavedRebindsImpl;
        public static Action<bool> SetMouseHoverHudImpl;
        public static Func<bool> CheckMouseHoverHudImpl;
        public static Action ClearOperationTipButtonNameCacheImpl;

        /// <summary>
        /// The game's input actions, made on first use.
        /// </summary>
        public static global::PlayerInput PlayerInput => _playerInput ??= new global::PlayerInput();

        public static bool Initialized => _playerInput != null;

        public static InputDeviceModel CurrentInputDevice =>
            GetCurrentInputDeviceImpl != null ? GetCurrentInputDeviceImpl() : default;

        public static void RegisterInputDeviceChangeListener(IInputDeviceChangeListener listener)
        {
            RegisterInputDeviceChangeListenerImpl?.Invoke(listener);
        }

        public static void UnregisterInputDeviceChangeListener(IInputDeviceChangeListener listener)
        {
            UnregisterInputDeviceChangeListenerImpl?.Invoke(listener);
        }

        public static Sprite GetButtonSpriteByName(string buttonName, InputDeviceModel device)
        {
            return GetButtonSpriteByNameImpl(buttonName, device);
        }

        /// <summary>
        /// The button's sprite for the device in use.
        /// </summary>
        public static Sprite GetButtonSpriteByName(string buttonName)
        {
            return GetButtonSpriteByName(buttonName, CurrentInputDevice);
        }

        /// <summary>
        /// The name of the control that the action is bound to on the device.
        /// </summary>
        public static string GetActionButtonDisplayString(InputAction action, InputDeviceModel device)
        {
            return GetActionButtonDisplayStringImpl(action, device);
        }

        /// <summary>
        /// Waits for the player to press the new control of the binding; gives its name.
        /// </summary>
        public static UniTask<string> Rebind(string bindingPath)
        {
            return RebindImpl(bindingPath);
        }

        public static string GetInputBindValue(string bindingPath)
        {
            return GetInputBindValueImpl(bindingPath);
        }

        /// <summary>
        /// The control of the binding as last saved.
        /// </summary>
        public static string GetSavedInputBindValue(string bindingPath)
        {
            return GetLastInputBindValueImpl(bindingPath);
        }

        public static void ClearAllRebinding()
        {
            ClearAllRebindingImpl?.Invoke();
        }

        public static bool CheckAllBindingAvailable()
        {
            return CheckAllBindingAvailableImpl();
        }

        public static void SaveCurrentRebinds()
        {
            SaveCurrentRebindsImpl?.Invoke();
        }

        public static void AbortUnsavedRebinds()
        {
            AbortUnsavedRebindsImpl?.Invoke();
        }

        /// <summary>
        /// Marks whether the mouse is over the HUD, where clicks are not game input.
        /// </summary>
        public static void SetMouseHoverHud(bool value)
        {
            SetMouseHoverHudImpl?.Invoke(value);
        }

        public static bool CheckMouseHoverHud()
        {
            return CheckMouseHoverHudImpl != null && CheckMouseHoverHudImpl();
        }

        public static void ClearOperationTipButtonNameCache()
        {
            ClearOperationTipButtonNameCacheImpl?.Invoke();
        }
    }
}
