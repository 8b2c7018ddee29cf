// Stand-in for the Input System's actions: actions, maps, assets, references and bindings, driven by control values or triggered directly.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            internal InputAction action_;
            internal InputControl control_;
            internal InputActionPhase phase_;
            internal object value_;
            internal double time_;

            public InputAction action => action_;
            public InputControl control => control_;
            public InputActionPhase phase => phase_;
            public bool started => phase_ == InputActionPhase.Started;
            public bool performed => phase_ == InputActionPhase.Performed;
            public bool canceled => phase_ == InputActionPhase.Canceled;
            public double time => time_;
            public double startTime => action_?.startTime ?? 0d;
            public double duration => time_ - startTime;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value_);
        }

        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal readonly List<InputBinding> bindingsList = new List<InputBinding>();
        object value;
        int performedFrame = -1;
        internal double startTime;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) bindingsList.Add(new InputBinding { path = binding, action = name });
        }

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }
        public InputActionPhase phase => enabled ? phase_ : InputActionPhase.Disabled;
        public InputControl activeControl { get; private set; }
        public bool triggered => performedFrame == StandIn.Engine.Frame;
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingsList.ToArray());

        public ReadOnlyArray<InputControl> controls
        {
            get
            {
                var found = new List<InputControl>();
                foreach (var d in InputSystem.devices)
                {
                    foreach (var c in d.Descendants())
                    {
                        if (bindingsList.Any(b => !b.isComposite && InputBinding.Matches(b.effectivePath, c)) && !found.Contains(c)) found.Add(c);
                    }
                }
                return new ReadOnlyArray<InputControl>(found.ToArray());
            }
        }

        InputActionPhase phase_ = InputActionPhase.Waiting;

        Action<CallbackContext> started_, performed_, canceled_;

        // A handler that is already subscribed is not added again: the engine keeps one.
        public event Action<CallbackContext> started { add => Subscribe(ref started_, value); remove => started_ -= value; }
        public event Action<CallbackContext> performed { add => Subscribe(ref performed_, value); remove => performed_ -= value; }
        public event Action<CallbackContext> canceled { add => Subscribe(ref canceled_, value); remove => canceled_ -= value; }

        static void Subscribe(ref Action<CallbackContext> handlers, Action<CallbackContext> handler)
        {
            if (handlers == null || Array.IndexOf(handlers.GetInvocationList(), handler) < 0) handlers += handler;
        }

        /// <summary>
        /// Enabling never raises a phase for a control that is already actuated; the Input System
        /// runs an initial state check for Value actions, which can start and perform them on the
        /// next update.
        /// </summary>
        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            enabledActions.Add(this);
            phase_ = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase_ == InputActionPhase.Started || phase_ == InputActionPhase.Performed) Raise(InputActionPhase.Canceled, activeControl);
            enabled = false;
            enabledActions.Remove(this);
            value = null;
            phase_ = InputActionPhase.Waiting;
        }

        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value);
        public bool IsPressed() => Magnitude(value) >= InputSystem.settings.defaultButtonPressPoint;
        public bool WasPerformedThisFrame() => performedFrame == StandIn.Engine.Frame;

        // Runs the action's phases for a new value: actuated starts and performs it, back to rest cancels it.
        internal void Drive(object newValue, InputControl control)
        {
            if (!enabled) return;
            value = newValue;
            activeControl = control;
            var actuated = Magnitude(newValue) > (type == InputActionType.Button ? InputSystem.settings.defaultButtonPressPoint - 1e-6f : 0f);
            if (type == InputActionType.PassThrough)
            {
                Raise(InputActionPhase.Performed, control);
                phase_ = InputActionPhase.Waiting;
                return;
            }
            if (actuated)
            {
                if (phase_ == InputActionPhase.Waiting)
                {
                    startTime = Time.realtimeSinceStartupAsDouble;
                    Raise(InputActionPhase.Started, control);
                    Raise(InputActionPhase.Performed, control);
                }
                else if (type == InputActionType.Value)
                {
                    Raise(InputActionPhase.Performed, control);
                }
            }
            else if (phase_ == InputActionPhase.Started || phase_ == InputActionPhase.Performed)
            {
                Raise(InputActionPhase.Canceled, control);
                phase_ = InputActionPhase.Waiting;
            }
        }

        void Raise(InputActionPhase p, InputControl control)
        {
            phase_ = p;
            if (p == InputActionPhase.Performed) performedFrame = StandIn.Engine.Frame;
            var ctx = new CallbackContext { action_ = this, control_ = control, phase_ = p, value_ = value, time_ = Time.realtimeSinceStartupAsDouble };
            var handlers = p == InputActionPhase.Started ? started_ : p == InputActionPhase.Performed ? performed_ : canceled_;
            handlers?.Invoke(ctx);
        }

        internal static float Magnitude(object v)
        {
            switch (v)
            {
                case null: return 0f;
                case bool b: return b ? 1f : 0f;
                case float f: return Mathf.Abs(f);
                case double d: return (float)Math.Abs(d);
                case int i: return Math.Abs(i);
                case Vector2 v2: return v2.magnitude;
                case Vector3 v3: return v3.magnitude;
                default: return 1f;
            }
        }

        internal static TValue Convert<TValue>(object v) where TValue : struct
        {
            switch (v)
            {
                case null: return default;
                case TValue t: return t;
            }
            // A float read as Vector2 becomes (f, 0) and a Vector3 drops its z here, whereas the
            // Input System's ReadValue throws InvalidOperationException when the requested type
            // differs from the control's value type.
            object r = null;
            if (typeof(TValue) == typeof(float)) r = v is bool b ? (b ? 1f : 0f) : System.Convert.ToSingle(v);
            else if (typeof(TValue) == typeof(Vector2) && v is float f) r = new Vector2(f, 0f);
            else if (typeof(TValue) == typeof(Vector2) && v is Vector3 v3) r = (Vector2)v3;
            else if (typeof(TValue) == typeof(bool)) r = Magnitude(v) >= InputSystem.settings.defaultButtonPressPoint;
            if (r == null) throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from a value of type '{v.GetType().Name}'");
            return (TValue)r;
        }

        public override string ToString() => actionMap == null ? name : actionMap.name + "/" + name;
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> actions_ = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(actions_.ToArray());
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(actions_.SelectMany(a => a.bindingsList).ToArray());
        public bool enabled => actions_.Any(a => a.enabled);

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);

        public InputAction AddAction(string name, InputActionType type = default, string binding = null)
        {
            var a = new InputAction(name, type, binding) { actionMap = this };
            actions_.Add(a);
            return a;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var a = actions_.FirstOrDefault(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)
                || x.id.ToString() == actionNameOrId.Trim('{', '}'));
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId));
            return a;
        }

        public void Enable()
        {
            foreach (var a in actions_) a.Enable();
        }

        public void Disable()
        {
            foreach (var a in actions_) a.Disable();
        }

        public override string ToString() => name;
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(maps.ToArray());
        public bool enabled => maps.Any(m => m.enabled);

        // The asset an .inputactions file holds: its maps, with their actions and the actions' bindings.
        public static InputActionAsset FromJson(string json)
        {
            var file = Newtonsoft.Json.Linq.JObject.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = (string)file["name"];
            foreach (var m in file["maps"])
            {
                // A map's id in the file is not read, so each map gets a fresh Guid, and the
                // file's control schemes are skipped; the Input System keeps both.
                var map = asset.AddActionMap((string)m["name"]);
                foreach (var a in m["actions"]) map.AddAction((string)a["name"], a["type"].ToObject<InputActionType>()).id = (Guid)a["id"];
                foreach (var b in m["bindings"]) map.FindAction((string)b["action"], true).bindingsList.Add(b.ToObject<InputBinding>());
            }
            return asset;
        }

        public InputActionMap AddActionMap(string name)
        {
            var m = new InputActionMap(name) { asset = this };
            maps.Add(m);
            return m;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var m = maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase)
                || x.id.ToString() == nameOrId.Trim('{', '}'));
            if (m == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'", nameof(nameOrId));
            return m;
        }

        // "Map/Action", an action's name or its id.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction a = null;
            var slash = actionNameOrId.IndexOf('/');
            if (slash > 0) a = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else a = maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(x => x != null);
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'", nameof(actionNameOrId));
            return a;
        }

        public void Enable()
        {
            foreach (var m in maps) m.Enable();
        }

        public void Disable()
        {
            foreach (var m in maps) m.Disable();
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.action = action;
            r.name = action?.ToString() ?? "";
            return r;
        }
    }

    [Serializable]
    public struct InputActionProperty
    {
        readonly InputAction action_;

        public InputActionProperty(InputAction action)
        {
            action_ = action;
            reference = null;
        }

        public InputActionProperty(InputActionReference reference)
        {
            action_ = null;
            this.reference = reference;
        }

        public InputActionReference reference { get; }
        public InputAction action => reference != null ? reference.action : action_;
    }

    [Serializable]
    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1,
            DontOmitDevice = 2,
            DontIncludeInteractions = 4,
            IgnoreBindingOverrides = 8
        }

        Guid id_;

        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string groups { get; set; }
        public string interactions { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public Guid id
        {
            get => id_ == Guid.Empty ? id_ = Guid.NewGuid() : id_;
            set => id_ = value;
        }

        public string effectivePath => overridePath ?? path;

        public static InputBinding MaskByGroups(params string[] groups) => new InputBinding { groups = string.Join(";", groups) };

        // A composite's path names its kind, e.g. "2DVector" or "OneModifier(...)".
        public string GetNameOfComposite() => isComposite ? path?.Split('(')[0] : null;

        public string ToDisplayString(DisplayStringOptions options = default)
        {
            var p = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? path : effectivePath;
            if (string.IsNullOrEmpty(p)) return "";
            var control = InputSystem.FindControl(p);
            var last = p.Substring(p.LastIndexOf('/') + 1);
            // The mouse buttons give their short names whatever the options say, while the Input
            // System shows the full names under DontUseShortDisplayNames; DontOmitDevice and
            // DontIncludeInteractions are not read here.
            switch (last)
            {
                case "leftButton": return "LMB";
                case "rightButton": return "RMB";
                case "middleButton": return "MMB";
            }
            if (control != null) return control.displayName;
            return last.Length == 0 ? "" : char.ToUpperInvariant(last[0]) + last.Substring(1);
        }

        public override string ToString() => string.IsNullOrEmpty(action) ? effectivePath : action + ":" + effectivePath;

        // Whether a control path such as "<Gamepad>/buttonSouth" or "/Keyboard/space" names the control.
        internal static bool Matches(string path, InputControl control)
        {
            if (string.IsNullOrEmpty(path) || control == null) return false;
            // The head is understood only as a layout in angle brackets, a device name or *, and
            // the rest must equal the control's own path; usages in braces, wildcards inside names
            // and display-name syntax are not handled the way the Input System handles them.
            var parts = path.TrimStart('/').Split('/');
            if (parts.Length < 2) return false;
            var head = parts[0];
            var device = control.device;
            if (head.StartsWith("<"))
            {
                var layout = head.Trim('<', '>');
                if (layout != "*" && !IsLayout(device, layout)) return false;
            }
            else if (head != "*" && !string.Equals(head, device.name, StringComparison.OrdinalIgnoreCase)) return false;
            var rest = string.Join("/", parts.Skip(1));
            var own = control.path.Substring(device.path.Length).TrimStart('/');
            return string.Equals(rest, own, StringComparison.OrdinalIgnoreCase);
        }

        static bool IsLayout(InputDevice device, string layout)
        {
            for (var t = device.GetType(); t != null && t != typeof(InputDevice); t = t.BaseType)
            {
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return string.Equals(device.layout, layout, StringComparison.OrdinalIgnoreCase);
        }
    }

    public abstract class InputBindingComposite
    {
        // The kind of control a part of a known composite expects.
        public static string GetExpectedControlLayoutName(string composite, string part)
        {
            switch (composite?.ToLowerInvariant())
            {
                case "1daxis":
                case "axis":
                    return part == "negative" || part == "positive" ? "Button" : null;
                case "2dvector":
                case "dpad":
                    return new[] { "up", "down", "left", "right" }.Contains(part?.ToLowerInvariant()) ? "Button" : null;
                case "buttonwithonemodifier":
                case "buttonwithtwomodifiers":
                    return "Button";
                default:
                    return null;
            }
        }
    }
}
