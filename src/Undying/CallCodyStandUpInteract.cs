/*
 * Lets a main player who is not Cody call Cody off the small sofa. CheckInteract requires that
 * Cody is not sick, has not left, is staying home and is on this sofa. OnCodyInteract asks the
 * partner Cody to stand up and fires the CodySmallSofa GetOff event only when that call succeeds.
 */
using System.Threading;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class CallCodyStandUpInteract : CallCodyInteractBase
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_CodyFollow");

        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_CodyFollow"));

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is SmallSofaBehaviour sofa)
            {
                if (CharacterService.GetMainPlayer() is ICody)
                {
                    return false;
                }

                if (CodyService.IsSickness)
                {
                    return false;
                }

                if (CodyService.HasLeave)
                {
                    return false;
                }

                // Here StayHome must be true, the reverse of the sit option, and the sofa must
                // also report that Cody is on it.
                if (!CodyService.StayHome)
                {
                    return false;
                }

                if (!sofa.CodyOnSofa)
                {
                    return false;
                }
                
                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is SmallSofaBehaviour)
            {
                var player = CharacterService.GetPartnerPlayer();
                if (player is IPartnerCody cody)
                {
                    // BeCallToStandUp takes no target, so the sofa is used only to select this
                    // option.
                    var callResult = cody.BeCallToStandUp();
                    if (callResult)
                    {
                        EventService.Trigger("CodySmallSofa", "CodySmallSofa", "GetOff");
                    }
                }
            }
        }
    }
}
