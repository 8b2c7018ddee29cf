/*
 * Builds an interactive rebinding operation for an input action. Controls are limited to the paths
 * of the main player's available bindings, and Escape cancels the rebind. When a binding index is
 * given, it is checked and made the target. For a part of a composite, the layout that the
 * composite expects for that part further narrows which controls can match. The operation is
 * returned without being started.
 */
namespace Undying
{
    public static class InputActionRebindingExtensionsCustom
    {
        public static UnityEngine.InputSystem.InputActionRebindingExtensions.RebindingOperation
            PerformInteractiveRebindingCustom(this UnityEngine.InputSystem.InputAction action, int bindingIndex = -1)
        {
            if (action == null)
                throw new System.ArgumentNullException(nameof(action));

            var operation = new UnityEngine.InputSystem.InputActionRebindingExtensions.RebindingOperation()
                .WithAction(action)
                .OnMatchWaitForAnother(0.05f)
                .WithMatchingEventsBeingSuppressed(true);

            // Each binding's path is added to the allowed set, so only a control matching one of
            // these paths can be picked up.
            var bindings = PlayerInputSystem.PlayerInput.MainPlayer.AvailableControls.bindings;
            foreach (var binding in bindings)
            {
                operation.WithControlsHavingToMatchPath(binding.path);
            }

            // 按键绑定时应该能通过此按键退出
            operation.WithCancelingThrough("<Keyboard>/escape");

            if (bindingIndex >= 0)
            {
                var readOnlyArray = action.bindings;
                if (bindingIndex >= readOnlyArray.Count)
                    throw new System.ArgumentOutOfRangeException(
                        $"Binding index {bindingIndex} is out of range for action '{action}' with {readOnlyArray.Count} bindings",
                        "bindings");
                if (readOnlyArray[bindingIndex].isComposite)
                    throw new System.InvalidOperationException(
                        $"Cannot perform rebinding on composite binding '{readOnlyArray[bindingIndex]}' of '{action}'");

                operation.WithTargetBinding(bindingIndex);

                if (readOnlyArray[bindingIndex].isPartOfComposite)
                {
                    // Walks back from the part to the nearest composite header. For example, parts
                    // at indices 3 and 4 under a composite at 2 both stop at index 2.
                    var compositeIndex = bindingIndex - 1;
                    while (compositeIndex > 0 && !readOnlyArray[compositeIndex].isComposite)
                        --compositeIndex;
                    if (compositeIndex >= 0)
                    {
                        if (readOnlyArray[compositeIndex].isComposite)
                        {
                            // Asks the composite type which control layout the named part expects,
                            // so only controls of that layout are accepted; an empty answer adds
                            // no restriction.
                            var layoutNameOfComposite =
                                UnityEngine.InputSystem.InputBindingComposite.GetExpectedControlLayoutName(readOnlyArray[compositeIndex].GetNameOfComposite(),
                                    readOnlyArray[bindingIndex].name);
                            if (!string.IsNullOrEmpty(layoutNameOfComposite))
                                operation.WithExpectedControlType(layoutNameOfComposite);
                        }
                    }
                }
            }

            return operation;
        }
    }
}
