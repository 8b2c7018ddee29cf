/*
 * Offers teleport at teleport points, with a description that depends on whether the point is a
 * pipe. CheckInteract records that flag and the pipe's own term on this provider, so Description
 * reflects the last accepted target. The teleport itself runs one yield after OnInteract is
 * called.
 */
using System.Threading.Tasks;
using Undying.Actor;

namespace Undying.Interaction
{
    public class TeleportInteract : InteractOptionProvider
    {
        /// <summary>
        /// Written by CheckInteract on each accepted target; Description reads it.
        /// </summary>
        private bool isPipe;
        /// <summary>
        /// Holds the last pipe's term; a non-pipe target leaves it unchanged, but Description
        /// ignores it then.
        /// </summary>
        private string interactTerm;

        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Teleport");

        public override string Description
        {
            get
            {
                // Non-pipe points share the common teleport description; pipes use their own
                // translated term.
                if (!isPipe)
                {
                    return LanguageService.GetTranslation(InteractService.GetInteractDescriptionTerm("InteractData_Common_Teleport"));
                }
                
                return LanguageService.GetTranslation(interactTerm);
            }
        }
        
        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is TeleportBehavior point)
            {
                if (point._isPipe)
                {
                    isPipe = true;
                    interactTerm = point._interactTerm;
                }
                else
                {
                    isPipe = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// async void: the caller gets control back at the yield and cannot await the teleport or
        /// see its exceptions; the token source is unused.
        /// </summary>
        public async override void OnInteract(IInteractTarget interactTarget, System.Threading.CancellationTokenSource tokenSource)
        {
            if (interactTarget is TeleportBehavior teleportPoint)
            {
                await Task.Yield();
                teleportPoint.OnTeleport();
            }
        }
    }
}
