// Stand-in for the Input System's controls, devices and control paths: values kept per control, set by the host or a test through StandIn.InputDriver.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal readonly List<InputControl> children = new List<InputControl>();

        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public InputControl parent { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => parent == null ? "/" + name : parent.path + "/" + name;
        public string layout { get; internal set; }

        internal abstract object Value { get; set; }
        internal abstract object DefaultValue { get; }

        internal T Add<T>(string controlName, string shown = null) where T : InputControl, new()
        {
            var c = new T { name = controlName, displayName = shown ?? controlName, parent = this, device = device };
            children.Add(c);
            return c;
        }

        internal IEnumerable<InputControl> Descendants()
        {
            foreach (var c in children)
            {
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }

        public override string ToString() => layout + ":" + path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue value;

        internal override object Value
        {
            get => value;
            set
            {
                this.value = value == null ? default : (TValue)Convert(value);
            }
        }

        internal override object DefaultValue => default(TValue);

        static object Convert(object v)
        {
            if (v is TValue) return v;
            if (typeof(TValue) == typeof(float)) return System.Convert.ToSingle(v is bool b ? (b ? 1f : 0f) : v);
            return v;
        }

        public TValue ReadValue() => value;

        // The value the event carries for this control, or the current one if it carries none.
        public TValue ReadValueFromEvent(InputEventPtr eventPtr)
            => eventPtr.values != null && eventPtr.values.TryGetValue(this, out var v) ? (TValue)Convert(v) : value;
    }

    public abstract class InputDevice : InputControl
    {
        protected InputDevice()
        {
            device = this;
        }

        internal override object Value
        {
            get => null;
            set { }
        }

        internal override object DefaultValue => null;

        public ReadOnlyArray<InputControl> allControls => new ReadOnlyArray<InputControl>(Descendants().ToArray());

        protected ButtonControl Button(string controlName, string shown = null)
        {
            var b = Add<ButtonControl>(controlName, shown);
            b.layout = "Button";
            return b;
        }

        protected Vector2Control Stick(string controlName, string shown = null)
        {
            var v = Add<Vector2Control>(controlName, shown);
            v.layout = "Vector2";
            return v;
        }
    }

    public class Keyboard : InputDevice
    {
        static Keyboard current_;

        public static Keyboard current
        {
            get
            {
                InputSystem.Init();
                return current_;
            }
            internal set => current_ = value;
        }

        // The keys a desktop keyboard has, by control name and shown name.
        static readonly string[] keys =
        {
            "space:Space", "enter:Enter", "tab:Tab", "backspace:Backspace", "escape:Escape", "leftShift:Left Shift", "rightShift:Right Shift",
            "leftCtrl:Left Control", "rightCtrl:Right Control", "leftAlt:Left Alt", "rightAlt:Right Alt", "upArrow:Up Arrow", "downArrow:Down Arrow",
            "leftArrow:Left Arrow", "rightArrow:Right Arrow", "backquote:`", "minus:-", "equals:=", "comma:,", "period:.", "slash:/", "semicolon:;",
            "quote:'", "leftBracket:[", "rightBracket:]", "backslash:\\", "delete:Delete", "insert:Insert", "home:Home", "end:End",
            "pageUp:Page Up", "pageDown:Page Down", "capsLock:Caps Lock"
        };

        readonly Dictionary<string, ButtonControl> byName = new Dictionary<string, ButtonControl>();

        public Keyboard()
        {
            name = displayName = layout = "Keyboard";
            Button("anyKey", "Any Key");
            var all = keys.Select(k => k.Split(new[] { ':' }, 2))
                .Concat("abcdefghijklmnopqrstuvwxyz".Select(c => new[] { c.ToString(), char.ToUpperInvariant(c).ToString() }))
                .Concat(Enumerable.Range(0, 10).Select(i => new[] { i.ToString(), i.ToString() }))
                .Concat(Enumerable.Range(1, 12).Select(i => new[] { "f" + i, "F" + i }));
            foreach (var k in all) byName[k[0]] = Button(k[0], k[1]);
        }

        public ButtonControl spaceKey => byName["space"];
        public ButtonControl bKey => byName["b"];
        public ButtonControl cKey => byName["c"];
        public ButtonControl eKey => byName["e"];
        public ButtonControl fKey => byName["f"];
        public ButtonControl rKey => byName["r"];
    }

    public class Mouse : InputDevice
    {
        static Mouse current_;

        public static Mouse current
        {
            get
            {
                InputSystem.Init();
                return current_;
            }
            internal set => current_ = value;
        }

        public Mouse()
        {
            name = displayName = layout = "Mouse";
            position = Stick("position", "Position");
            delta = Stick("delta", "Delta");
            scroll = Stick("scroll", "Scroll");
            leftButton = Button("leftButton", "Left Button");
            rightButton = Button("rightButton", "Right Button");
            Button("middleButton", "Middle Button");
        }

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
    }

    public class Gamepad : InputDevice
    {
        static Gamepad current_;

        public static Gamepad current
        {
            get
            {
                InputSystem.Init();
                return current_;
            }
            internal set => current_ = value;
        }

        public Gamepad()
        {
            name = layout = "Gamepad";
            displayName = "Gamepad";
            buttonSouth = Button("buttonSouth", "A");
            buttonEast = Button("buttonEast", "B");
            buttonWest = Button("buttonWest", "X");
            buttonNorth = Button("buttonNorth", "Y");
            leftShoulder = Button("leftShoulder", "LB");
            rightShoulder = Button("rightShoulder", "RB");
            leftTrigger = Button("leftTrigger", "LT");
            rightTrigger = Button("rightTrigger", "RT");
            Button("leftStickPress", "LS");
            Button("rightStickPress", "RS");
            Button("start", "Start");
            Button("select", "Select");
            // Both sticks and the d-pad are plain Vector2 controls with no children here, so paths
            // such as "<Gamepad>/leftStick/x" or "<Gamepad>/dpad/up" match nothing; the Input
            // System gives sticks and the d-pad up, down, left, right, x and y controls.
            Stick("leftStick", "Left Stick");
            rightStick = Stick("rightStick", "Right Stick");
            Stick("dpad", "D-Pad");
        }

        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public Vector2Control rightStick { get; }
    }

    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled,
        UsageChanged,
        ConfigurationChanged,
        SoftReset,
        HardReset
    }

    public class InputSettings : ScriptableObject
    {
        public float defaultButtonPressPoint { get; set; } = 0.5f;
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> devices = new List<InputDevice>();
        static bool initialized;

        // A desktop player starts with a keyboard and a mouse.
        internal static void Init()
        {
            if (initialized) return;
            initialized = true;
            AddDevice(new Keyboard());
            AddDevice(new Mouse());
        }

        public static InputSettings settings { get; set; } = ScriptableObject.CreateInstance<InputSettings>();

        public static event Action<InputEventPtr, InputDevice> onEvent;
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        internal static void RaiseEvent(InputEventPtr e, InputDevice device) => onEvent?.Invoke(e, device);

        public static void AddDevice(InputDevice device)
        {
            // Adding any device first adds the keyboard and mouse from Init, so a gamepad added
            // first becomes the third device here; the Input System's AddDevice adds only the
            // device it is given.
            Init();
            if (devices.Contains(device)) return;
            devices.Add(device);
            switch (device)
            {
                case Keyboard k: Keyboard.current = k; break;
                case Mouse m: Mouse.current = m; break;
                case Gamepad g: Gamepad.current = g; break;
            }
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
        }

        // The control at a path such as "/Keyboard/space" or "<Gamepad>/buttonSouth".
        internal static InputControl FindControl(string path)
        {
            Init();
            foreach (var d in devices)
            {
                foreach (var c in d.Descendants())
                {
                    if (InputBinding.Matches(path, c)) return c;
                }
            }
            return null;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
    }

    public class ButtonControl : AxisControl
    {
        float PressPoint => InputSystem.settings.defaultButtonPressPoint;
        public bool isPressed => value >= PressPoint;
    }

    public class Vector2Control : InputControl<Vector2>
    {
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad
    {
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public interface IInputEventTypeInfo
    {
    }

    public struct StateEvent : IInputEventTypeInfo
    {
    }

    public struct DeltaStateEvent : IInputEventTypeInfo
    {
    }

    // One input event: the controls it sets with their values.
    public struct InputEventPtr
    {
        internal Dictionary<InputControl, object> values;
        internal Type type;

        public bool IsA<TOtherEvent>() where TOtherEvent : struct, IInputEventTypeInfo => type == typeof(TOtherEvent);
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class InputControlAttribute : Attribute
    {
        public string layout { get; set; }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;

        public ReadOnlyArray(TValue[] array)
        {
            this.array = array;
        }

        public int Count => array?.Length ?? 0;
        public TValue this[int index] => array[index];
        public TValue[] ToArray() => array == null ? new TValue[0] : (TValue[])array.Clone();
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? new TValue[0])).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem
{
    public static class InputControlPath
    {
        [System.Flags]
        public enum HumanReadableStringOptions
        {
            None = 0,
            OmitDevice = 2,
            UseShortNames = 4
        }

        // "<Keyboard>/space" reads "Space [Keyboard]", or "Space" without the device.
        public static string ToHumanReadableString(string path, out string deviceLayoutName, out string controlPath,
            HumanReadableStringOptions options = HumanReadableStringOptions.None, InputControl control = null)
        {
            deviceLayoutName = null;
            controlPath = null;
            if (string.IsNullOrEmpty(path)) return "";
            var parts = path.TrimStart('/').Split(new[] { '/' }, 2);
            deviceLayoutName = parts[0].Trim('<', '>');
            controlPath = parts.Length > 1 ? parts[1] : "";
            // The mouse buttons come out as "LMB", "RMB" or "MMB" whether or not UseShortNames is
            // set, and the control argument is not read; without that flag the Input System gives
            // the full name, such as "Left Button [Mouse]".
            var shown = new InputBinding { path = path }.ToDisplayString();
            return (options & HumanReadableStringOptions.OmitDevice) != 0 ? shown : $"{shown} [{deviceLayoutName}]";
        }
    }
}
