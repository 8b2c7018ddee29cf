/*
 * Lets the main player send the partner to gather from an IGatherableObject. GetButtonString
 * builds the button text from the target's InteractId, or uses the branch-breaking button while
 * the current focus is a TreeRootBehaviour. CheckInteract filters out targets the partner may not
 * gather and fills the tip generator. OnCodyInteract repeats that check before handing the target
 * to an IPartnerGatherer.
 */
using System.Threading;
using Undying.Actor;

namespace Undying.Interaction
{
    using CharService = Undying.Service.CharacterService;

    public class CallCodyGatherInteract : CallCodyInteractBase
    {
        public override string Description => _tipGenerator.Result;

        private InteractTipGenerator _tipGenerator;

        private void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            if(interactTarget is IGatherableObject gObject)
            {
                var id = gObject.InteractId;
                // A null focus and any focus other than a tree root both fall through to the
                // target's own id; only a tree-root focus changes the text.
                if (InteractSystem.Instance.CurrentFocus == null)
                {
                    return InteractService.GetPartnerInteractButton(id);
                }
                
                if (InteractSystem.Instance.CurrentFocus is TreeRootBehaviour)
                {
                    return InteractService.GetPartnerInteractButton("InteractData_BreakBranch");
                }
                
                return InteractService.GetPartnerInteractButton(id);
            }
            
            // Fallback text for targets that are not gatherable.
            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            if (interactTarget is IGatherableObject gObject)
            {
                // The checks run in order: the partner-gather flag, then CanGather (skipped for
                // water sources), then no current Worker, then fixed if the target is fixable. Any
                // failure returns false before the tip generator is touched.
                if (!gObject.CodyCanGather)
                {
                    return false;
                }

                // 除去水源
                if (!(gObject is WaterSourceBehaviour) && gObject.CanGather.Item1 == false)
                {
                    return false;
                }

                if (gObject.Worker != null)
                {
                    return false;
                }
                
                if (gObject is IFixableObjectBehaviour fixA && !fixA.HasFixed)
                {
                    return false;
                }
                
                if (gObject is TreeRootBehaviour treeRoot && treeRoot.CanGather.Item1 == false)
                {
                    // 专门判断一下CanGather，不搞一起了
                    return false;
                }
                
                _tipGenerator.MemberType = GetPartnerMemberType();
                var data = SingletonData.InteractDatabase.GetData(gObject.InteractId);
                // When the interact database has no entry for the id, a literal term is used
                // instead of a localization key.
                _tipGenerator.Term = data != null ? data.Loclizationkey : "采集";
                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
        {
            // Re-running the check means a target that gained a worker or became ungatherable
            // after the prompt was shown is ignored. It also rewrites the tip generator.
            if (!CheckInteract(interactTarget))
            {
                return;
            }

            if (interactTarget is IGatherableObject gObject)
            {
                // Partners that do not implement IPartnerGatherer are skipped silently.
                if (CharService.GetPartnerPlayer() is IPartnerGatherer gPlayer)
                {
                    gPlayer.BeCallToGather(gObject);
                }
            }
        }
        
        /// <summary>
        /// Always returns Undead, whatever the partner is.
        /// </summary>
        private MemberType GetPartnerMemberType()
        {
            return MemberType.Undead;
        }
    }
}
