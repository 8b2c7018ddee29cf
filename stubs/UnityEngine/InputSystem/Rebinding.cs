// Stand-in for the Input System's InputActionRebindingExtensions: binding display strings, overrides and interactive rebinding on control presses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public static string GetBindingDisplayString(this InputAction action, InputBinding.DisplayStringOptions options = default, string group = null)
        {
            var shown = action.bindingsList
                .Where(b => !b.isComposite && (group == null || (b.groups ?? "").Split(';').Contains(group)))
                .Select(b => b.ToDisplayString(options))
                .Where(s => s.Length > 0)
                .Distinct();
            return string.Join(" | ", shown);
        }

        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default)
            => action.bindingsList[bindingIndex].ToDisplayString(options);

        public static int GetBindingIndex(this InputAction action, string group = null, string path = null)
            => action.bindingsList.FindIndex(b => (group == null || (b.groups ?? "").Split(';').Contains(group)) && (path == null || b.path == path));

        public static int GetBindingIndexForControl(this InputAction action, InputControl control)
            => control == null ? -1 : action.bindingsList.FindIndex(b => !b.isComposite && InputBinding.Matches(b.effectivePath, control));

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => action.ApplyBindingOverride(bindingIndex, null);

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            var b = action.bindingsList[bindingIndex];
            b.overridePath = path;
            action.bindingsList[bindingIndex] = b;
        }

        // Applies the override's path to the binding with the same id (or, without one, the same path).
        public static void ApplyBindingOverride(this InputAction action, InputBinding bindingOverride)
        {
            for (var i = 0; i < action.bindingsList.Count; i++)
            {
                var b = action.bindingsList[i];
                if (b.id == bindingOverride.id || (bindingOverride.path != null && b.path == bindingOverride.path))
                {
                    b.overridePath = bindingOverride.overridePath;
                    action.bindingsList[i] = b;
                }
            }
        }

        // Waits for a control press; the pressed control becomes the target binding's override.
        public sealed class RebindingOperation : IDisposable
        {
            internal static readonly List<RebindingOperation> active = new List<RebindingOperation>();
            readonly List<string> paths = new List<string>();
            string cancelPath;
            string expectedLayout;
            Type expectedType;
            int bindingIndex = -1;
            bool suppress;
            Action<RebindingOperation> onComplete;
            Action<RebindingOperation> onCancel;

            public InputAction action { get; private set; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithAction(InputAction action)
            {
                this.action = action;
                return this;
            }

            /// <summary>
            /// The seconds argument is ignored here and a match completes at once, whereas in the
            /// Input System this call makes the operation wait that long for another, better match
            /// before completing.
            /// </summary>
            public RebindingOperation OnMatchWaitForAnother(float seconds) => this;
            public RebindingOperation WithMatchingEventsBeingSuppressed(bool value = true)
            {
                suppress = value;
                return this;
            }

            public RebindingOperation WithControlsHavingToMatchPath(string path)
            {
                paths.Add(path);
                return this;
            }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                cancelPath = binding;
                return this;
            }

            public RebindingOperation WithTargetBinding(int bindingIndex)
            {
                this.bindingIndex = bindingIndex;
                return this;
            }

            public RebindingOperation WithExpectedControlType(string layoutName)
            {
                expectedLayout = layoutName;
                return this;
            }

            public RebindingOperation WithExpectedControlType(Type type)
            {
                expectedType = type;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                onCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                // Only a missing action is refused here, whereas the Input System's Start also
                // throws when the action to rebind is still enabled.
                if (action == null) throw new InvalidOperationException("Must set action to rebind with WithAction()");
                started = true;
                completed = canceled = false;
                if (!active.Contains(this)) active.Add(this);
                return this;
            }

            public void Cancel()
            {
                if (!started || completed || canceled) return;
                canceled = true;
                active.Remove(this);
                onCancel?.Invoke(this);
            }

            public void Dispose() => active.Remove(this);

            // Whether the press is kept from the actions: a matching press is, when the operation suppresses them.
            internal bool OnControl(InputControl control)
            {
                if (!started || completed || canceled) return false;
                // Only a pressed button is taken here, whereas the Input System's rebinding also
                // accepts axes and other controls once their actuation passes a threshold.
                if (!(control is ButtonControl b) || !b.isPressed) return false;
                if (cancelPath != null && InputBinding.Matches(cancelPath, control))
                {
                    Cancel();
                    return false;
                }
                if (expectedType != null && !expectedType.IsInstanceOfType(control)) return false;
                if (expectedLayout != null && !string.Equals(expectedLayout, control.layout, StringComparison.OrdinalIgnoreCase)) return false;
                if (paths.Count > 0 && !paths.Any(p => InputBinding.Matches(p, control))) return false;
                var index = bindingIndex >= 0 ? bindingIndex : action.bindingsList.FindIndex(x => !x.isComposite);
                if (index >= 0) action.ApplyBindingOverride(index, "<" + control.device.layout + ">/" + control.path.Substring(control.device.path.Length + 1));
                completed = true;
                active.Remove(this);
                onComplete?.Invoke(this);
                return suppress;
            }
        }
    }
}
