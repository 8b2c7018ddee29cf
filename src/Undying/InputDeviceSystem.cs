/*
 * Game system that tracks which input device family is active, switches it from raw Input System
 * events and device changes, and maps button names or definitions to sprites for each device.
 * OnLoad sets the static Instance, subscribes to events, registers its methods as InputService and
 * PlatformInputService implementations, and builds the sprite maps from serialized lists. The
 * static InputDevice setter notifies registered listeners and locks or unlocks the cursor. Reload
 * resets that static state at subsystem registration.
 */
using System.Collections.Generic;
using Undying;
using Undying.GameSystem;
using Undying.Service;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Switch;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem.Utilities;
using ButtonControl = UnityEngine.InputSystem.Controls.ButtonControl;

namespace Undying
{
	[CreateAssetMenu(menuName = "Undying/Systems/InputDeviceSystem")]
	public class InputDeviceSystem : GameSystemBase
	{
		public static InputDeviceSystem Instance;
		static bool InputDeviceInitialized = false;
		/// <summary>
		/// The flag guard unhooks onDeviceChange only if OnLoad hooked it; the device then falls
		/// back to Keyboard and all listeners are cleared.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		public static void Reload()
		{
			if (InputDeviceInitialized)
			{
				if (Instance != null) InputSystem.onDeviceChange -= Instance.OnDeviceChange;
				InputDeviceInitialized = false;
			}
			_inputDevice = InputDeviceModel.Keyboard;
			DisposeListener();
		}
		static InputDeviceModel _inputDevice = InputDeviceModel.Keyboard;
		public static InputDeviceModel InputDevice
		{
			get
			{
				// With forceSetControllerInputDevice on, any controller reads as inputDeviceToSet
				// (NS by default), while Keyboard is reported unchanged; an Xbox pad, for example,
				// reads as NS.
				if (_inputDevice != InputDeviceModel.Keyboard && Instance != null && Instance.forceSetControllerInputDevice)
					return Instance.inputDeviceToSet;

				return _inputDevice;
			}
			set
			{
				// Assigning the current value does nothing, so listeners and the cursor are
				// touched only on a real change.
				if (value == _inputDevice)
					return;

				_inputDevice = value;
				Debug.Log($"输入设备切换为:{_inputDevice}");
				foreach (var item in _listeners)
					item.OnSwitchInputDevice(_inputDevice);

				// Keyboard frees the cursor, and any controller locks it.
				if (_inputDevice == InputDeviceModel.Keyboard)
				{
					Cursor.lockState = CursorLockMode.None;
				}
				else
				{
					Cursor.lockState = CursorLockMode.Locked;
				}
			}
		}

		[SerializeField]
		InputDeviceModel inputDeviceToSet = InputDeviceModel.NS;

		[SerializeField]
		LegacyInputButton[] legacyKeyboardButtons;
		[SerializeField]
		LegacyInputButton[] legacyXboxButtons;
		[SerializeField]
		LegacyInputButton[] legacyPsButtons;
		[SerializeField]
		LegacyInputButton[] legacyNsButtons;

		[SerializeField]
		List<InputButton> keyboardButtons;
		[SerializeField]
		List<InputButton> xboxButtons;
		[SerializeField]
		List<InputButton> psButtons;
		[SerializeField]
		List<InputButton> nsButtons;

		[SerializeField]
		List<InputButton> keyboardHoldButtons;
		[SerializeField]
		List<InputButton> xboxHoldButtons;
		[SerializeField]
		List<InputButton> psHoldButtons;
		[SerializeField]
		List<InputButton> nsHoldButtons;

		/// <summary>
		/// 是否强制改变控制器按键图片
		/// </summary>
		[SerializeField]
		bool forceSetControllerInputDevice;

		/// <summary>
		/// Per-device lookup tables built in OnLoad; a later entry with a repeated key overwrites
		/// the earlier one.
		/// </summary>
		Dictionary<InputDeviceModel, Dictionary<ButtonDefine, LegacyInputButton>> _legacyButtonSpriteMap;
		Dictionary<InputDeviceModel, Dictionary<string, Sprite>> _buttonSpriteMap;
		Dictionary<InputDeviceModel, Dictionary<string, Sprite>> _holdButtonSpriteMap;

		InputActionRebindingExtensions.RebindingOperation m_RebindOperation;

		protected override void OnUnload()
		{
			base.OnUnload();
			InputSystem.onEvent -= Instance.OnEvent;
		}

		protected override void OnUpdate()
		{
			// While a controller is active, mouse motion of at least 0.01 on either axis unlocks
			// the cursor without switching the device back to Keyboard.
			if (InputDevice != InputDeviceModel.Keyboard)
			{
				var mouseX = Input.GetAxis("Mouse X");
				var mouseY = Input.GetAxis("Mouse Y");
				if (Mathf.Abs(mouseX) >= 0.01f || Mathf.Abs(mouseY) >= 0.01f)
					Cursor.lockState = CursorLockMode.None;
			}
		}

		protected override void OnLoad()
		{
			Instance = this;
			InputSystem.onEvent += OnEvent;
			// onDeviceChange is hooked once, guarded by the static flag, whereas onEvent is added
			// on every load.
			if (!InputDeviceInitialized)
			{
				InputSystem.onDeviceChange += OnDeviceChange;
				InputDeviceInitialized = true;
				RefreshCurrentDevice();
			}

			RegisterServiceImpl();

			//初始化普通按键按键映射
			_legacyButtonSpriteMap = new Dictionary<InputDeviceModel, Dictionary<ButtonDefine, LegacyInputButton>>();
			InitLegacyMap(_legacyButtonSpriteMap, InputDeviceModel.Keyboard, legacyKeyboardButtons);
			InitLegacyMap(_legacyButtonSpriteMap, InputDeviceModel.Xbox, legacyXboxButtons);
			InitLegacyMap(_legacyButtonSpriteMap, InputDeviceModel.Ps, legacyPsButtons);
			InitLegacyMap(_legacyButtonSpriteMap, InputDeviceModel.NS, legacyNsButtons);

			//初始化按键映射
			_buttonSpriteMap = new Dictionary<InputDeviceModel, Dictionary<string, Sprite>>();
			InitMap(_buttonSpriteMap, InputDeviceModel.Keyboard, keyboardButtons);
			InitMap(_buttonSpriteMap, InputDeviceModel.Xbox, xboxButtons);
			InitMap(_buttonSpriteMap, InputDeviceModel.Ps, psButtons);
			InitMap(_buttonSpriteMap, InputDeviceModel.NS, nsButtons);

			//初始化长按按键按键映射
			_holdButtonSpriteMap = new Dictionary<InputDeviceModel, Dictionary<string, Sprite>>();
			InitMap(_holdButtonSpriteMap, InputDeviceModel.Keyboard, keyboardHoldButtons);
			InitMap(_holdButtonSpriteMap, InputDeviceModel.Xbox, xboxHoldButtons);
			InitMap(_holdButtonSpriteMap, InputDeviceModel.Ps, psHoldButtons);
			InitMap(_holdButtonSpriteMap, InputDeviceModel.NS, nsHoldButtons);

			void InitLegacyMap(Dictionary<InputDeviceModel, Dictionary<ButtonDefine, LegacyInputButton>> targetDic, InputDeviceModel device, LegacyInputButton[] buttons)
			{
				var map = new Dictionary<ButtonDefine, LegacyInputButton>();
				foreach (var item in buttons)
					map[item.define] = item;

				targetDic[device] = map;
			}

			void InitMap(Dictionary<InputDeviceModel, Dictionary<string, Sprite>> targetDic, InputDeviceModel device, List<InputButton> buttons)
			{
				var map = new Dictionary<string, Sprite>();
				foreach (var item in buttons)
					map[item.buttonName] = item.sprite;

				targetDic[device] = map;
			}
		}

		public static global::PlayerInput PlayerInput => InputService.PlayerInput;

		private void OnEvent(InputEventPtr eventPtr, InputDevice device)
		{
			// Only state and delta-state events carry control values, so every other event type is
			// skipped.
			if (!eventPtr.IsA<StateEvent>() && !eventPtr.IsA<DeltaStateEvent>())
				return;
			// Read once per event; a rebind counts as in progress only when the operation exists
			// and has started.
			var isBeingRebound = m_RebindOperation?.started ?? false;
			var controls = device.allControls;
			foreach (var control in controls)
			{
				// Each button on the device whose value in this event exceeds the global press
				// point runs device detection, so several pressed buttons repeat it within one
				// event.
				if (control is ButtonControl button && button.ReadValueFromEvent(eventPtr) > InputSystem.settings.defaultButtonPressPoint)
				{
					//识别当前输入设备并自动切换
					InputDeviceModel deviceToSet = InputDeviceModel.Keyboard;
					// Gamepads map by type: DualShock to Ps, XInput to Xbox, Switch Pro or the
					// on-Switch controller to NS, and unknown pads to Xbox. Any non-gamepad
					// device, mouse included, selects Keyboard.
					if (device is Gamepad gamepad)
					{
						if (gamepad is UnityEngine.InputSystem.DualShock.DualShockGamepad)
						{
							deviceToSet = InputDeviceModel.Ps;
						}
						else if (gamepad is UnityEngine.InputSystem.XInput.XInputController)
						{
							deviceToSet = InputDeviceModel.Xbox;
						}
						else if (gamepad is SwitchProControllerHID ||
							gamepad?.displayName == "Switch Controller (on Switch)")
						{
							deviceToSet = InputDeviceModel.NS;
						}
						else
						{
							deviceToSet = InputDeviceModel.Xbox;
						}

						// The cursor is locked on every controller press, even when the device
						// family does not change.
						Cursor.lockState = CursorLockMode.Locked;
					}
					else
					{
						deviceToSet = InputDeviceModel.Keyboard;
					}

					if (deviceToSet != InputDevice)
					{
						InputDevice = deviceToSet;
					}

					// During a rebind, these keyboard and mouse paths are skipped before
					// validation.
					if (isBeingRebound)
					{
						switch (button.path)
						{
							case "/Keyboard/anyKey":
							case "/Mouse/press":
							case "/Keyboard/escape":
							case "/Keyboard/leftCtrl":
							case "/Keyboard/rightCtrl":
								continue;
						}

						var mapAlreadyHasKey = false;
						// The pressed path is valid only if it matches a control among the main
						// player's available controls.
						for (int i = 0; i < PlayerInput.MainPlayer.AvailableControls.controls.Count; i++)
							if (PlayerInput.MainPlayer.AvailableControls.controls[i].path == button.path)
							{
								mapAlreadyHasKey = true;
								break;
							}

						if (!mapAlreadyHasKey)
						{
							// Keyboard or mouse raises InvalidKey and leaves the rebind running,
							// while a gamepad cancels the rebind first and then raises
							// InvalidKeyController.
							if (device is Keyboard || device is Mouse)
							{
								EventService.Trigger("InvalidKey");
							}
							else
							{
								m_RebindOperation?.Cancel();
								EventService.Trigger("InvalidKeyController");
							}
						}
					}
				}
			}
		}

		private void OnDeviceChange(InputDevice device, InputDeviceChange change)
		{
			if (change == InputDeviceChange.ConfigurationChanged)
			{
				RefreshCurrentDevice();
			}
		}

		/// <summary>
		/// Picks the device family from Gamepad.current when a pad exists, otherwise Keyboard;
		/// unlike OnEvent, a Switch pad is matched only by type, not by display name.
		/// </summary>
		private void RefreshCurrentDevice()
		{
			if (Gamepad.current != null)
			{
				switch (Gamepad.current)
				{
					case UnityEngine.InputSystem.XInput.XInputController xInputController:
						InputDevice = InputDeviceModel.Xbox;
						break;
					case UnityEngine.InputSystem.DualShock.DualShockGamepad dualShockGamepad:
						InputDevice = InputDeviceModel.Ps;
						break;
					case SwitchProControllerHID switchProReinputHID:
						InputDevice = InputDeviceModel.NS;
						break;
					default:
						InputDevice = InputDeviceModel.Xbox;
						Debug.Log("无法识别Gamepad:" + Gamepad.current + ",切换为Xbox");
						break;
				}
			}
			else
			{
				InputDevice = InputDeviceModel.Keyboard;
			}
		}

		/// <summary>
		/// Static list shared by the InputDevice setter and the register and unregister methods;
		/// Reload empties it through DisposeListener.
		/// </summary>
		static List<IInputDeviceChangeListener> _listeners = new List<IInputDeviceChangeListener>();
		public static void DisposeListener()
		{
			_listeners?.Clear();
		}

		public static InputDeviceModel GetCurrentDevice() => InputDevice;

		private void SetCurrentDevice(InputDeviceModel device)
		{
			InputDevice = device;
		}

		/// <summary>
		/// Wires the service delegates to this instance, so calls through InputService reach the
		/// most recently loaded system.
		/// </summary>
		private void RegisterServiceImpl()
		{
			InputService.GetCurrentInputDeviceImpl = GetCurrentDevice;
			InputService.SetCurrentInputDeviceImpl = SetCurrentDevice;
			InputService.RegisterInputDeviceChangeListenerImpl = RegisterInputDeviceChangeListener;
			InputService.UnregisterInputDeviceChangeListenerImpl = UnregisterInputDeviceChangeListener;
			InputService.UnregisterAllInputDeviceChangeListenerImpl = UnregisterAllInputDeviceChangeListener;
			PlatformInputService.GetButtonSpriteImpl = GetButtonSpriteByButtonDefine;
			InputService.GetButtonSpriteByNameImpl = GetButtonSpriteByName;
		}

		private void RegisterInputDeviceChangeListener(IInputDeviceChangeListener listener)
		{
			_listeners.Add(listener);
		}

		private void UnregisterAllInputDeviceChangeListener()
		{
			_listeners.Clear();
		}

		private void UnregisterInputDeviceChangeListener(IInputDeviceChangeListener item)
		{
			_listeners.Remove(item);
		}

		Sprite GetButtonSpriteByButtonDefine(ButtonDefine define, bool isHold)
		{
			var device = GetCurrentDevice();
			// Both dictionary lookups throw KeyNotFoundException when the device or define has no
			// entry, and the device already reflects any forced controller.
			var cfg = _legacyButtonSpriteMap[device][define];
			if (!isHold)
				return cfg.normalSprite;
			else
				return cfg.holdSprite;
		}

		/// <summary>
		/// Returns null for an unbuilt map, a null name, or an unknown device or name, and logs an
		/// error in the last two cases.
		/// </summary>
		Sprite GetButtonSpriteByName(string buttonName, InputDeviceModel device)
		{
			if (_buttonSpriteMap == null)
			{
				return null;
			}
			if (buttonName == null)
			{
				return null;
			}
			if (_buttonSpriteMap.TryGetValue(device, out var deviceMap))
			{
				if (deviceMap.TryGetValue(buttonName, out var sprite))
				{
					return sprite;
				}
				else
				{
					Debug.LogError($"无法获取按钮{buttonName}");
					return null;
				}
			}
			else
			{
				Debug.LogError($"无法获取输入设备{InputDevice}");
				return null;
			}
		}

		/// <summary>
		/// A hold sprite wins when present; otherwise the lookup falls back to the normal sprite,
		/// with its null and error handling.
		/// </summary>
		Sprite GetHoldButtonSpriteByName(string buttonString, InputDeviceModel device)
		{
			if (_holdButtonSpriteMap.TryGetValue(device, out var deviceMap) &&
				deviceMap.TryGetValue(buttonString, out var sprite))
			{
				return sprite;
			}
			else
			{
				return GetButtonSpriteByName(buttonString, device);
			}
		}
	}
}
