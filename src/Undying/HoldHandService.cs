/*
 * ScriptableObject service that answers hand-holding questions. AreHoldingHands asks an assigned
 * delegate, and the partner's anchor comes from the main player when that player implements
 * IHoldHandsInitiator.
 */
using System;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Services/HoldHandService")]
    public class HoldHandService : ScriptableObject
    {
        public Func<bool> CheckAreHoldingHandsImpl;

        public Transform GetPartnerHoldHandAnchor()
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            // A main player that is null or doesn't implement the interface gives null here, and
            // the method then returns null.
            IHoldHandsInitiator initiator = mainPlayer as IHoldHandsInitiator;
            
            if (initiator != null)
                return initiator.GetHoldHandAnchor();
            return null;
        }

        public bool AreHoldingHands
        {
            get { return CheckAreHoldingHandsImpl(); }
        }
    }
}
