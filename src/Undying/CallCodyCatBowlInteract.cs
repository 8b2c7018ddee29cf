/*
 * Lets the player call the partner Cody to remove cat food from a cat bowl. CheckInteract offers
 * the option only while the bowl has food and the food can be returned, and it fills the tip
 * generator that backs Description. OnCodyInteract asks the partner, when it is an IPartnerCody,
 * to go and interact with the bowl's game object.
 */
using System.Threading;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class CallCodyCatBowlInteract : CallCodyInteractBase
    {
        protected override string ButtonString => InteractService.GetPartnerInteractButton("InteractData_Common_Remove_CatFood");

        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator()
            {
                Term = InteractService.GetInteractDescriptionTerm("InteractData_Common_Remove_CatFood")
            };
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is CatBowlBehaviour)
            {
                if (!CatService.CheckHaveFood())
                {
                    return false;
                }

                if (!CatService.CheckCanReturnCatFood())
                {
                    return false;
                }

                // Written on every successful check, so Description reflects the most recently
                // accepted bowl.
                _tipGenerator.MemberType = MemberType.Cody;
                _tipGenerator.IsHold = false;

                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is CatBowlBehaviour catBowl)
            {
                var partnerPlayer = CharacterService.GetPartnerPlayer();
                if (partnerPlayer is IPartnerCody partnerCody)
                {
                    partnerCody.BeCallToCatBowlInteract(catBowl.gameObject);
                }
            }
        }
    }
}
