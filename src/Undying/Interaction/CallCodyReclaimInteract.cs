/*
 * Lets the main player send the partner to reclaim a plant platform, and exposes a Progress value
 * through IProgressSource. CheckInteract accepts platforms with CanReclaim and takes the tip term
 * from ReclaimInteractId. OnCodyInteract asks the partner to find a tool matching the platform's
 * tool id and endurance cost. If none is found it shows a need-item bubble; otherwise it calls
 * BeCallToReclaim.
 */
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;

namespace Undying.Interaction
{
    using CharService = Undying.Service.CharacterService;
    using ItemService = Undying.Service.ItemService;
    using DialogueService = Undying.DialogueService;

    public class CallCodyReclaimInteract : CallCodyInteractBase, IProgressSource
    {
        
        public override string Description => _tipGenerator.Result;
        
        private InteractTipGenerator _tipGenerator;

        public float Progress { get; private set; }

        private void Start()
        {
            // Progress has a private setter, and this is the only assignment to it in the class.
            Progress = -1;
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if(interactTarget is IPlantPlatformBehaviour plant)
            {
                return InteractService.GetPartnerInteractButton(plant.ReclaimInteractId);
            }
            
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if(interactTarget is IPlantPlatformBehaviour plat)
            {
                if (!plat.CanReclaim)
                {
                    return false;
                }

                _tipGenerator.MemberType = MemberType.Undead;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(plat.ReclaimInteractId);
                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            if(interactTarget is IPlantPlatformBehaviour plant)
            {
                var player = CharService.GetPartnerPlayer();
                if (player is IPartnerCody pCody)
                {
                    // The found tool is discarded; only the returned flag decides whether the
                    // partner is sent.
                    if (!player.FindToolWithItemId(plant.ToolItemId, plant.ToolEnduranceCost, out _))
                    {
                        string tool = ItemService.GetItemName(plant.ToolItemId);
                        DialogueService.ShowNeedItemBubble(MemberType.Undead, tool);
                        return;
                    }
                    
                    pCody.BeCallToReclaim(plant.Entity);
                }
            }
        }
    }
}
