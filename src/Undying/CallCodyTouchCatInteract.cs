/*
 * Lets the player call partner Cody to pet a cat. CheckInteract accepts a CatBehaviour only while
 * its CanInteract returns true, and then sets the Cody tip term. OnCodyInteract sends the cat's
 * game object to the partner's BeCallToTouchCat when the partner is an IPartnerCody.
 */
using System.Threading;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Undying
{
    public class CallCodyTouchCatInteract : CallCodyInteractBase
    {
        protected override string ButtonString => InteractService.GetPartnerInteractButton("InteractData_Common_Touch_Cat");
        
        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is CatBehaviour cat)
            {
                // A rejected cat leaves the tip generator untouched.
                if (!cat.CanInteract())
                {
                    return false;
                }
                
                _tipGenerator.MemberType = MemberType.Cody;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Common_Touch_Cat");

                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is CatBehaviour cat)
            {
                var player = CharacterService.GetPartnerPlayer();
                if (player is IPartnerCody cody)
                {
                    var callResult = cody.BeCallToTouchCat(cat.gameObject);
                }
            }
        }
    }
}
