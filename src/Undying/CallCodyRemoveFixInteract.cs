/*
 * Lets the player call partner Cody to undo a repair. CheckInteract accepts only fixable objects
 * that are already fixed and allow removal, and it builds the tip from the description term for
 * RemoveFixInteractId. OnCodyInteract passes the object's GameObject to the partner's remove-fix
 * call when the partner is an IPartnerCody.
 */
using System.Threading;
using Sirenix.OdinInspector;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Undying
{
    public class CallCodyRemoveFixInteract : CallCodyInteractBase
    {
        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if (interactTarget is IFixableObjectBehaviour fixableObject)
            {
                var buttonString = InteractService.GetPartnerInteractButton(fixableObject.RemoveFixInteractId);
            }

            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IFixableObjectBehaviour fixableObject)
            {
                // Both conditions must hold. An unfixed object, or one whose CanRemoveFix is
                // false, is rejected before the tip is changed.
                if (!fixableObject.HasFixed)
                {
                    return false;
                }

                if (!fixableObject.CanRemoveFix)
                {
                    return false;
                }

                _tipGenerator.MemberType = MemberType.Cody;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(fixableObject.RemoveFixInteractId);
                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IFixableObjectBehaviour fixableObj)
            {
                // The partner is looked up when the interaction happens rather than cached.
                var partnerPlayer = CharacterService.GetPartnerPlayer();
                if (partnerPlayer is IPartnerCody partnerCody)
                {
                    var callResult = partnerCody.BeCallToRemoveFix(fixableObj.GameObject);
                }
            }
        }
    }
}
