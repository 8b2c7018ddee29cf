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
            if (action.bindingsList.Any(b => !b.isComposite && InputBinding.Matches(b.effectivePath, control))) action.Drive(control.Value, control);
        }
    }
}
