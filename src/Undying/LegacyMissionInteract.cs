/*
 * Supplies a give-to-NPC option with its own button and label. Its availability check and action
 * come unchanged from InteractOptionProvider, through overrides that only call base.
 */
using System.Threading;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class LegacyMissionInteract : InteractOptionProvider
    {
        protected override string ButtonString =>
            InteractService.GetMainPlayerInteractButton("InteractData_Common_NPC_Give");

        public override string Description => LanguageService.GetTranslation("UI/Inventory/Give");

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            return base.CheckInteract(interactTarget);
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            base.OnInteract(interactTarget, tokenSource);
        }
    }
}
