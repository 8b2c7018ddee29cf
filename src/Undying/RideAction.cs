/*
 * Keeps the agent in a running action for as long as the partner rides on a carrier. It is usable
 * only while the partner is an ICarrierUser with IsRideOnCarrier true. Perform returns Success as
 * soon as that flag turns false.
 */
using SGoap;
using Undying.GameCharacter.Player;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class RideAction : Action
    {
        public override bool IsUsable()
        {
            if (CheckPartnerRideOnCart())
            {
                return true;
            }

            return false;
        }

        public override bool PrePerform()
        {
            return true;
        }

        public override EActionStatus Perform()
        {
            if (!CheckPartnerRideOnCart())
            {
                return EActionStatus.Success;
            }
            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            return true;
        }

        /// <summary>
        /// Returns false for any partner that does not implement ICarrierUser.
        /// </summary>
        private bool CheckPartnerRideOnCart()
        {
            if (CharacterService.GetPartnerPlayer() is ICarrierUser { IsRideOnCarrier: true })
            {
                return true;
            }

            return false;
        
        }
    }
}
