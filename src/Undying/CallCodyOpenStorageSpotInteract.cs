/*
 * Lets the player call partner Cody to open a storage spot. CheckInteract offers this only for a
 * spot that is not empty, needs opening and has not been opened, and it sets the Cody tip term
 * when all of these hold. OnCodyInteract hands the spot's Entity to the partner when the partner
 * is an IPartnerCody.
 */
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class CallCodyOpenStorageSpotInteract : CallCodyInteractBase
    {
        protected override string ButtonString => InteractService.GetPartnerInteractButton("InteractData_Open_StoragePoint");

        private InteractTipGenerator _tipGenerator;

        public override string Description => _tipGenerator.Result;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // The three checks run in order, and any one of them rejects the target. The tip
            // generator is touched only when all pass, so a rejected spot leaves the previous
            // Description in place.
            if (interactTarget is IStorageSpot storageSpot)
            {
                //已经无法被打开支持
                if (storageSpot.IsEmpty())
                {
                    return false;
                }
                
                if (!storageSpot.NeedOpen)
                {
                    return false;
                }
                
                //已经开启过了
                if (storageSpot.Opened)
                {
                    return false;
                }

                _tipGenerator.MemberType = MemberType.Cody;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Open_StoragePoint");

                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IStorageSpot storageSpot)
            {
                var partnerPlayer = CharacterService.GetPartnerPlayer();
                if (partnerPlayer is IPartnerCody partnerCody)
                {
                    var callResult = partnerCody.BeCallToOpenStorageSpot(storageSpot.Entity);
                }
            }
        }
    }
}
