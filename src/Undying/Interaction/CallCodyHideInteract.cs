/*
 * Lets the main player send the partner into a HidePointBehaviour. CheckInteract rejects a hide
 * point that is already occupied, or a partner that is neither following nor idle, and then fills
 * the tip. OnCodyInteract calls BeCallToHide with the hide point's GameObject.
 */
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;
using UnityEngine;

namespace Undying.Interaction
{
    using CharService = Undying.Service.CharacterService;
    
    public class CallCodyHideInteract : CallCodyInteractBase
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Common_Hide");
        public override string Description => _tipGenerator.Result;
        
        private InteractTipGenerator _tipGenerator;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is HidePointBehaviour hidePoint)
            {
                var partner = CharService.GetPartnerPlayer();
                // When there is no partner, both state checks are skipped and the check still
                // succeeds.
                if (partner != null)
                {
                    // 已经有人躲在里面了
                    if (hidePoint.WithHiddenPlayer)
                    {
                        return false;
                    }

                    // 不在待战或者跟随状态
                    if (!(partner.IsFollow || partner.IsIdle))
                    {
                        return false;
                    }
                }

                _tipGenerator.MemberType = MemberType.Undead;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Common_Hide");
                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is HidePointBehaviour hidePoint)
            {
                IPartnerCody player = CharService.GetPartnerPlayer() as IPartnerCody;
                // No call is made when the partner does not implement IPartnerCody.
                player?.BeCallToHide(hidePoint.gameObject);
            }
        }
    }
}
