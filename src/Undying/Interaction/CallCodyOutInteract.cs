/*
 * Lets the main player call the partner out of a HidePointBehaviour. CheckInteract requires the
 * hide point to hold a hidden player and the partner to be in a hide point, then fills the tip.
 * OnCodyInteract calls BeCallToOut and uses the target only for its type test.
 */
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;

namespace Undying.Interaction
{
    using CharService = Undying.Service.CharacterService;
    
    public class CallCodyOutInteract : CallCodyInteractBase
    {
        protected override string ButtonString => InteractService.GetMainPlayerInteractButton("InteractData_Commont_Hide_Out");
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
                // When there is no partner, both state checks are skipped and the check succeeds.
                if (partner != null)
                {
                    // 没人躲在里面
                    if (!hidePoint.WithHiddenPlayer)
                    {
                        return false;
                    }
                    
                    // 没有隐藏中
                    if (!partner.IsInHidePoint)
                    {
                        return false;
                    }
                }

                _tipGenerator.MemberType = MemberType.Undead;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Commont_Hide_Out");
                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is HidePointBehaviour)
            {
                IPartnerCody player = CharService.GetPartnerPlayer() as IPartnerCody;
                player?.BeCallToOut();
            }
        }
    }
}
