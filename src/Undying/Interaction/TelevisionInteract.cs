/*
 * Offers a try action on televisions and runs the set's own interaction only when it has power.
 * Without power, it starts the shared no-power bubble talk instead.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace Undying.Interaction
{
    public class TelevisionInteract : InteractOptionProvider
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_TV_Try");
        
        public override string Description => LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_TV_Try"));

        /// <summary>
        /// Any television is accepted here, powered or not; power is checked only when the player
        /// interacts.
        /// </summary>
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is TelevisionBehaviour)
            {
                return true;
            }
            
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
        {
            if (interactTarget is TelevisionBehaviour tvInteractPoint)
            {
                // An unpowered set gets the no-power talk and the set's own handler is skipped.
                if (!tvInteractPoint.HasPower)
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Circumstance, "NoPower_Common", null);
                    return;
                }
                
                tvInteractPoint.OnInteract();
            }
        }
    }
}
