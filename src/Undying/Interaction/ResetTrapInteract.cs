/*
 * Offers to reset a placed trap. The option shows only for a trap that is closed and whose
 * placement item still has endurance, and choosing it calls the trap's Reset directly, with no
 * command, animation or cancellation.
 */
namespace Undying.Interaction
{
    public class ResetTrapInteract : InteractOptionProvider
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Reset_Trap");

        public override string Description => LanguageService.GetTranslation(InteractService.
                                      GetInteractDescriptionTerm("InteractData_Common_Reset_Trap"));
        
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is TrapBehaviour trap)
            {
                if (!trap.Closed) return false;
                // Only an endurance of exactly zero blocks the reset; any other value allows it.
                if (trap.PlacementItem.endurance == 0) return false;
                return true;
            }

            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
        {
            if (interactTarget is TrapBehaviour trap)
            {
                trap.Reset();
            }
        }
    }
}
