/*
 * Sends the partner to place a trap at the cached nest. CheckInteract always returns false.
 * OnCodyInteract acts only when nestCache is set, calling BeCallToPlaceTrap with the nest's
 * GameObject.
 */
using System.Threading;
using Undying.Animal;
using Undying.GameCharacter;

namespace Undying.Interaction
{
    using CharService = Undying.Service.CharacterService;

    public class CallCodyPlaceTrapInteract : CallCodyInteractBase
    {
        private NestBehaviour nestCache;

        public override string Description => Language.GetTheTranslation("UI/Op/C__production");
        
        public override string GetButtonString(IInteractTarget interactTarget)
        {
            // The button string is fixed and does not depend on the target.
            return "E";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if(nestCache != null)
            {
                if (CharService.GetPartnerPlayer() is IPartnerCody pCody)
                {
                    pCody.BeCallToPlaceTrap(nestCache.gameObject);
                }
            }
        }
    }
}
