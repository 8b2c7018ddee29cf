/*
 * Offers a check option on any IExhibit target. Checking it starts a Halloween achievement bubble
 * talk for the main player's member type, then changes the headset state.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using Undying.Actor;

namespace Undying.Interaction
{
    public class CheckExhibitInteract : InteractOptionProvider
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Check");

        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_Check"));

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IExhibit)
            {
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IExhibit exhibit)
            {
                var codyMainPlayer = Service.CharacterService.GetMainPlayer();
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.HalloweenAchievement,
                    DialogueService.GetCommonTerms("HalloweenAchievement", codyMainPlayer.GetMemberType()));
                
                // The pumpkin headset id is chosen only when the saved headset id is null or
                // empty; with one saved, string.Empty is passed to the same call.
                string headSetId = string.IsNullOrEmpty(Save.PublicSaveService.GetHeadSetId())
                    ? "HeadSet_Cody_Halloween_Pumpkin"
                    : string.Empty;
                Service.CharacterOutLookService.TryChangeHeadSetState(headSetId);
            }
        }
    }
}
