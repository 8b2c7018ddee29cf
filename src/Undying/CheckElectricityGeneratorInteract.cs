/*
 * Offers a generator option that appears only while ElectricityService.InfinitePower is set.
 * Choosing it makes the main player's member show the infinite-power dialogue bubble and changes
 * nothing on the generator.
 */
using System.Threading;
using UnityEngine;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class CheckElectricityGeneratorInteract : InteractOptionProvider
    {
        protected override string ButtonString => "FirstAction";
        public override string Description
        {
            get
            {
                return LanguageService.GetTranslation("Interact_Generator_InfiniteTitle");
            }
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is ElectricityGeneratorBehaviour)
            {
                // Any other target, or a generator without infinite power, hides this option.
                if (!ElectricityService.InfinitePower)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is ElectricityGeneratorBehaviour)
            {
                DialogueService.ShowMemberDialogueBubble(CharacterService.GetMainPlayer().GetMemberType(), "Interact_Generator_Infinite");
            }
        }
    }
}
