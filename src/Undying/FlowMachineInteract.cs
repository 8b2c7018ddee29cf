/*
 * Interaction option for objects carrying a FlowMachineInteractObject. CheckInteract caches the
 * matched object and refreshes its held item counts. Description, IsHold and
 * ConvertToInteractOptionInstance then read that cache, so they expect a successful check to have
 * come first. OnInteract pushes a command onto the main player. The command's lazy task runs
 * InteractAsync, which rotates toward the object, signals start, optionally runs a hold loop that
 * reports progress, and then signals finish or cancel.
 */
using System;
using System.Threading;
using Bolt;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Interaction;
using Undying.Service;
using CancellationToken = System.Threading.CancellationToken;

namespace Undying
{
    public class FlowMachineInteract : InteractOptionProvider
    {
        private FlowMachineInteractObject _interactObjectCache;
        public override string Description
        {
            get
            {
                // Before any successful CheckInteract there is no cached object, so placeholder
                // text is shown.
                if (_interactObjectCache == null)
                {
                    return "Null";
                }

                return _interactObjectCache.GetDescription();
            }
        }

        public override bool IsHold
        {
            get { return _interactObjectCache.NeedHold; }
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget.TryCast(out FlowMachineInteractObject interactObject))
            {
                return interactObject.ButtonString;
            }

            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget.TryCast(out FlowMachineInteractObject interactableObject))
            {
                _interactObjectCache = interactableObject;
                // Have-counts are refreshed here so the material panel attached in
                // ConvertToInteractOptionInstance shows current inventory.
                interactableObject.SetHaveItemCount();
                return true;
            }

            return false;
        }

        public override InteractOptionInstance ConvertToInteractOptionInstance(IInteractTarget interactTarget)
        {
            var instance = base.ConvertToInteractOptionInstance(interactTarget);
            // The object is offered as item provider only after SetupMaterialPanel has run on it;
            // otherwise no material panel is attached.
            instance.InteractItemProvider = _interactObjectCache.Active ? _interactObjectCache : null;
            return instance;
        }
        
        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource inputTokenSource)
        {
            if (interactTarget.TryCast(out FlowMachineInteractObject flowMachineInteractObject))
            {
                var mainPlayer = CharacterService.GetMainPlayer();

                // Linking the input token with this provider's destroy token means either
                // releasing the input or destroying the provider stops the interaction.
                var cancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(inputTokenSource.Token,
                    gameObject.GetCancellationTokenOnDestroy());

                // The task is wrapped lazily, so it starts only when the player's command runs,
                // not when it is pushed.
                var command = new InterruptableGeneralCommand(mainPlayer, flowMachineInteractObject.gameObject)
                {
                    CommandType = "FlowMachineInteract",
                    LazyTask = UniTask.Lazy(() => { return InteractAsync(flowMachineInteractObject, cancelTokenSource.Token); }),
                    CancelTokenSource = cancelTokenSource,
                };

                mainPlayer.PushCommand(command);
            }
        }

        private async UniTask InteractAsync(FlowMachineInteractObject flowMachineInteractObject, CancellationToken cancellationToken)
        {
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            if (flowMachineInteractObject.RotateToObject)
            {
                await mainPlayer.RotateToAsync(flowMachineInteractObject.transform.position, cancellationToken);
            }


            flowMachineInteractObject.OnInteractStart();

            if (flowMachineInteractObject.NeedHold)
            {
                float timer = 0;
                float interactDuration = flowMachineInteractObject.HoldDuration;
                // The timer accumulates frame time, so with HoldDuration 3 and 0.02 s frames the
                // loop runs about 150 frames. The last tick can pass 1: 2.99 + 0.02 gives 3.01 /
                // 3, about 1.003. A duration of zero or less skips the loop and finishes at once.
                while (timer < interactDuration)
                {
                    // This is checked before each tick, so an interrupt from InterruptHold or a
                    // cancelled token stops before more progress is reported, and finish is
                    // skipped.
                    if (cancellationToken.IsCancellationRequested || flowMachineInteractObject.Interrupted)
                    {
                        flowMachineInteractObject.OnInteractCancel();
                        return;
                    }

                    timer += Time.deltaTime;

                    flowMachineInteractObject.OnInteractTick(timer / interactDuration);

                    await UniTask.Yield();
                }
            }

            flowMachineInteractObject.OnInteractFinish();
        }
    }
}
