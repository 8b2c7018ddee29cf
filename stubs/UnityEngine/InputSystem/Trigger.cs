// Stand-in for the hardware input the engine reads: the host or a test sets controls or triggers actions through StandIn.InputDriver.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace StandIn
{
    public static class InputDriver
    {
        // Sets a control's value as a state event would, then drives every enabled action bound to it.
        public static void Set(InputControl control, object value)
        {
            control.Value = value;
            var e = new InputEventPtr { values = new Dictionary<InputControl, object> { [control] = control.Value }, type = typeof(StateEvent) };
            InputSystem.RaiseEvent(e, control.device);
            foreach (var op in InputActionRebindingExtensions.RebindingOperation.active.ToArray()) op.OnControl(control);
            foreach (var action in InputAction.enabledActions.ToArray()) Drive(action, control);
        }

        public static void Press(InputControl control) => Set(control, 1f);
        public static void Release(InputControl control) => Set(control, 0f);

        // Runs an action's phases as if its bound control took the value (default value: pressed).
        public static void Trigger(InputAction action, object value = null) => action.Drive(value ?? 1f, null);
        public static void Release(InputAction action) => action.Drive(null, null);

        static void Drive(InputAction action, InputControl control)
        {
            var bindings = action.bindingsList;
            for (var i = 0; i < bindings.Count; i++)
            {
                var b = bindings[i];
                if (b.isComposite || !InputBinding.Matches(b.effectivePath, control) || !b.PassesMask(action.actionMap?.asset?.bindingMask)) continue;
                action.Drive(b.isPartOfComposite ? Composite(bindings, i) : control.Value, control);
                return;
            }
        }

        // The value of the composite owning part i: a vector from up/down/left/right, or the button while its modifiers are held.
        static object Composite(List<InputBinding> bindings, int i)
        {
            var head = i;
            while (head > 0 && !bindings[head].isComposite) head--;
            var parts = new List<InputBinding>();
            for (var j = head + 1; j < bindings.Count && bindings[j].isPartOfComposite; j++) parts.Add(bindings[j]);
            float Part(string n) => parts.Where(p => string.Equals(p.name, n, System.StringComparison.OrdinalIgnoreCase))
                .Select(p => InputSystem.FindControl(p.effectivePath)?.Value).Select(v => InputAction.Magnitude(v)).DefaultIfEmpty(0f).Max();
            var kind = bindings[head].GetNameOfComposite()?.ToLowerInvariant();
            if (kind == "2dvector" || kind == "dpad") return new UnityEngine.Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
            if (kind == "1daxis" || kind == "axis") return Part("positive") - Part("negative");
            var modifiers = parts.Where(p => p.name != null && p.name.StartsWith("modifier")).Select(p => p.name).Distinct().ToList();
            if (modifiers.Any(m => Part(m) < InputSystem.settings.defaultButtonPressPoint)) return 0f;
            return parts.Where(p => !modifiers.Contains(p.name)).Select(p => Part(p.name)).DefaultIfEmpty(0f).Max();
        }
    }
}
