/*
 * Offers reversing the rail cart the main player is riding; both the check and the action read the
 * carrier from the main player, not from the interact target.
 */
using System.Threading;
using Undying.Interaction;
using Undying.Service;

namespace Undying
{
    public class SwitchCartDirectionInteract : InteractOptionProvider
    {
        public override string Description => LanguageService.GetTranslation("Interact_SwitchRaicart");
        
        public override string GetButtonString(IInteractTarget interactTarget)
        {
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (CharacterService.GetMainPlayer() is ICarrierUser carrierUser && 
                carrierUser.RidingCarrier is RailCartBehaviour)
            {
                return true;
            }
            
            return false;
        }

        public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (CharacterService.GetMainPlayer() is ICarrierUser carrierUser)
            {
                // The carrier is read again here, so a switch happens only if the player is still
                // on a rail cart when the interaction runs.
                if (carrierUser.RidingCarrier is RailCartBehaviour cart)
                {
                    cart.SwitchDirection();
                }
            }
        }
    }
}
