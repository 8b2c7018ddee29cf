// Stand-in for the hardware input the engine reads: the host or a test sets controls or triggers actions through StandIn.InputDriver.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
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
            var suppressed = false;
            foreach (var op in InputActionRebindingExtensions.RebindingOperation.active.ToArray()) suppressed |= op.OnControl(control);
            if (suppressed) return;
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
            var i = action.GetBindingIndexForControl(control);
            if (i < 0) return;
            if (!bindings[i].isPartOfComposite)
            {
                action.Drive(control.Value, control);
                return;
            }
            // A part of a 2D vector composite: the action reads the composite's up, down, left and right parts as one vector.
            var value = Vector2.zero;
            for (var p = bindings.FindLastIndex(i, b => b.isComposite) + 1; p < bindings.Count && bindings[p].isPartOfComposite; p++)
            {
                if (!(InputSystem.FindControl(bindings[p].effectivePath) is ButtonControl part) || !part.isPressed) continue;
                switch (bindings[p].name)
                {
                    case "up": value.y += 1f; break;
                    case "down": value.y -= 1f; break;
                    case "left": value.x -= 1f; break;
                    case "right": value.x += 1f; break;
                }
            }
            action.Drive(value, control);
        }
    }
}
