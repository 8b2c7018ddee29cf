/*
 * Toggles a forklift between lifted and lowered. The button and description choose the up or down
 * wording from HasLiftUp. CheckInteract accepts only a forklift in the NotMove state and caches
 * it. OnInteract then calls LiftDown or LiftUp on that cached forklift. Description reads the
 * cache, so it needs CheckInteract to have accepted a forklift first.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Entity;
using Undying.GameCharacter;
using ForkliftBehaviour = Undying.Entity.ForkliftBehaviour;

namespace Undying.Interaction
{
    public class ForkLiftControlInteract : InteractOptionProvider
    {
        private ForkliftBehaviour _forkLiftCache = null;

        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm(GetInteractId()));

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is ForkliftBehaviour forkliftBehaviour)
            {
                return forkliftBehaviour.HasLiftUp
                    ? InteractService.GetMainPlayerInteractButton("InteractData_Common_ForkliftDown")
                    : InteractService.GetMainPlayerInteractButton("InteractData_Common_ForkliftUp");
            }

            // Any non-forklift target gets the literal "FirstAction".
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is ForkliftBehaviour forkLift)
            {
                // A forklift that is moving is rejected, and the previously cached forklift is
                // kept.
                if (forkLift.State != ForkliftBehaviour.LiftingState.NotMove) return false;
                _forkLiftCache = forkLift;
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is ForkliftBehaviour forkLift)
            {
                // The direction comes from the target's state. The call goes to the cache, which
                // CheckInteract set to this forklift when it accepted it.
                if (forkLift.HasLiftUp)
                {
                    _forkLiftCache.LiftDown();
                }
                else
                {
                    _forkLiftCache.LiftUp();
                }
            }
        }

        private string GetInteractId()
        {
            return !_forkLiftCache.HasLiftUp ? "InteractData_Common_ForkliftUp" : "InteractData_Common_ForkliftDown";
        }
    }
}
