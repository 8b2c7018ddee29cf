/*
 * Lets the main player send the partner to pick up an IPickable. CheckInteract rejects items
 * already picked or being picked, then fills the tip generator. OnCodyInteract passes the item's
 * Entity to BeCallToPick when the partner is an IPartnerCody. SneakCanInteract is overridden to
 * true.
 */
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;

namespace Undying.Interaction
{
    using CharService = Undying.Service.CharacterService;

    public class CallCodyPickInteract : CallCodyInteractBase
    {
        protected override string ButtonString => InteractService.GetPartnerInteractButton("InteractData_Pick");
        public override string Description => _tipGenerator.Result;
        
        public override bool SneakCanInteract => true;

        private InteractTipGenerator _tipGenerator;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IPickable pObject)
            {
                // Both Picked and Picking block the prompt, so an item with a pick already in
                // progress is not offered again.
                if (pObject.Picked)
                {
                    return false;
                }

                if (pObject.Picking)
                {
                    return false;
                }

                _tipGenerator.MemberType = MemberType.Undead;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm("InteractData_Pick");
                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if (interactTarget is IPickable pObject)
            {
                if (CharService.GetPartnerPlayer() is IPartnerCody pCody)
                {
                    pCody.BeCallToPick(pObject.Entity);
                }
            }
        }
    }
}
