/*
 * Drives a goal-planner action for the partner's dying state. It is usable only while the partner
 * reports dying. PrePerform starts the looping dying animation and the dying controller, then
 * resets per-run state, and Perform is ticked until the partner either recovers or dies. Recovery
 * plays a separate animation and succeeds once it finishes, while death stops the loop and
 * succeeds at once. PostPerform and OnFailed both call ExitDying on the controller.
 */
using System.Threading;
using Undying.GameCharacter;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    public class DyingAction : AIBasicAction
    {
        [FormerlySerializedAs("animationPlayer")] [SerializeField] private TimelineAnimationPlayerV2 dyingLoopAnimationPlayer;
        [SerializeField] private TimelineAnimationPlayerV2 recoverAnimationPlayer;
        [SerializeField] private DyingController dyingController;
        /// <summary>
        /// Set when the partner leaves the dying state alive; from then on Perform only waits for
        /// the recover animation to stop.
        /// </summary>
        private bool _recovering;
        private bool _bubbleTriggered;
        /// <summary>
        /// Accumulates fixedDeltaTime, so it assumes Perform runs once per physics step; after 2
        /// seconds of that, the bubble talk fires once per run.
        /// </summary>
        private float _bubbleTimer;

        public override bool IsUsable()
        {
            IPartner partner = CharacterService.GetPartnerPlayer();
            if (!partner.IsDying)
            {
                return false;
            }
            
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            IPartner partner = CharacterService.GetPartnerPlayer();
            dyingLoopAnimationPlayer.Play(CancellationToken.None, partner);
            dyingLoopAnimationPlayer.StartLoop();
            dyingController.EnterDying();
            UIService.ShowEnterDyingInform(partner.GetMemberType());
            _recovering = false;
            _bubbleTriggered = false;
            _bubbleTimer = 0f;
            return true;
        }

        public override SGoap.EActionStatus Perform()
        {
            if (_recovering)
            {
                if (!recoverAnimationPlayer.Playing)
                {
                    return SGoap.EActionStatus.Success;
                }

                return SGoap.EActionStatus.Running;
            }
            if (!_bubbleTriggered)
            {
                _bubbleTimer += Time.fixedDeltaTime;
                if (_bubbleTimer >= 2f)
                {
                    // Picks the line key by whether the shared inventory can provide at least one
                    // of this item; a count of 0 selects the "Cant" key.
                    string text = InventoryService.CommonInventory.GetCanProvideCount("Item_Medicine_External_T01") > 0
                        ? "CanSaveLife_Anling"
                        : "CantSaveLife_Anling";
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CodyDied, text,
                        null);
                    _bubbleTriggered = true;
                }
            }
            IPartner partner = CharacterService.GetPartnerPlayer();
            // Without the Dead check, a partner who died would be treated as recovered.
            if (!partner.IsDying && !partner.Dead)
            {
                _recovering = true;
                recoverAnimationPlayer.Play();
                dyingLoopAnimationPlayer.Stop();
                UIService.ShowExitDyingInform(MemberType.Anling);
            }
            // Checked after the recovery branch in the same tick; a dead partner never starts a
            // recovery.
            if (partner.Dead)
            {
                dyingLoopAnimationPlayer.StopLoop();
                dyingLoopAnimationPlayer.Stop();
                UIService.ShowDyingToDeadInform(MemberType.Anling);
                return SGoap.EActionStatus.Success;
            }
            // Reached while the partner is still dying, and also on the tick recovery begins; it
            // feeds the partner's progress into the controller.
            dyingController.UpdateDyingProgress(partner.DyingProgress);
            return SGoap.EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            dyingController.ExitDying();
            return true;
        }

        public override void OnFailed()
        {
            dyingController.ExitDying();
            dyingLoopAnimationPlayer.Stop();
        }
    }
}
