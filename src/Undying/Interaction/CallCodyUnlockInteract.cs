/*
 * Lets the player ask the partner Cody to open a lock. CheckInteract rejects locks that are
 * already open, already being opened, or that Cody cannot open. For an accepted lock it caches the
 * lock and configures the tip generator that Description reads. OnCodyInteract, reached through
 * the base class, first checks whatever cost the lock asks for, either an item count or tool
 * endurance. Only if that cost can be met does it hand the lock's game object to Cody. Start must
 * run before CheckInteract, because the tip generator is created there.
 */
using System.Threading;
using Undying.Actor;
using Lock = Undying.Actor.Lock;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using UnityEngine;

namespace Undying.Interaction
{
    public class CallCodyUnlockInteract : CallCodyInteractBase
    {
        /// <summary>
        /// Lock accepted by the most recent successful CheckInteract.
        /// </summary>
        private Lock _lockCache;
        private InteractTipGenerator _tipGenerator;

        /// <summary>
        /// Reflects the lock most recently accepted by CheckInteract, because that call sets the
        /// generator's member type and term.
        /// </summary>
        public override string Description => _tipGenerator.Result;

        void Start()
        {
            _tipGenerator = new InteractTipGenerator();
        }

        public override string GetButtonString(IInteractTarget interactTarget)
        {
            // Non-lock targets fall back to the generic "FirstAction" button.
            if (interactTarget.TryCast(out ILock champion))
            {
                return InteractService.GetPartnerInteractButton(champion.InteractId);
            }

            return "FirstAction";
        }

        public override bool CheckInteract(IInteractTarget interactTarget)
        {
            // The checks run in order: unlocked, then unlocking, then not openable by Cody. A
            // refusal leaves the cache and tip text from an earlier accepted lock unchanged.
            if (interactTarget.TryCast(out Lock champion))
            {
                if (champion.Unlocked)
                {
                    return false;
                }

                if (champion.Unlocking)
                {
                    return false;
                }

                if (!champion.CodyCanUnlock)
                {
                    return false;
                }

                _lockCache = champion;

                _tipGenerator.MemberType = MemberType.CODY;
                _tipGenerator.Term = InteractService.GetInteractDescriptionTerm(_lockCache.InteractId);
                return true;
            }

            return false;
        }

        protected override void OnCodyInteract(IInteractTarget interactTarget,
            CancellationTokenSource tokenSource)
        {
            IPartner codyPlayer = CharacterService.GetPartnerPlayer();

            if (interactTarget.TryCast(out Lock lockReq))
            {
                // 确认库存道具数量是否足够
                if (lockReq.WillCostItemCount)
                {
                    // For a group requirement, every item of the group in the common inventory is
                    // counted; otherwise only the exact item id is counted. Example: with
                    // UnlockCostItemCount 2 and one item in stock, the bubble asks for "2" of the
                    // item and Cody is not called.
                    var itemCount = lockReq.NeedItemIsGroup
                        ? InventoryService.GetCommonInventoryItemCountWithGroupId(lockReq.UnlockNeedItemIdOrGroupId)
                        : InventoryService.GetInventoryItemCount(lockReq.UnlockNeedItemIdOrGroupId);
                    if (itemCount < lockReq.UnlockCostItemCount)
                    {
                        DialogueService.ShowNeedItemBubble(codyPlayer.GetMemberType(),
                            lockReq.UnlockCostItemCount.ToString(),
                            ItemService.GetItemName(lockReq.UnlockNeedItemIdOrGroupId));
                        return;
                    }
                }
                // 确认库存道具耐久是否足够
                else if (lockReq.WillCostItemEndurance)
                {
                    // The endurance check is reached only when the lock does not cost an item
                    // count. The tool is searched on the main player, not on Cody, using
                    // UnlockCostItemEndurance as the required endurance.
                    var mainPlayer = CharacterService.GetMainPlayer();
                    var success = false;
                    ItemReference tool;
                    if (lockReq.NeedItemIsGroup)
                    {
                        success = mainPlayer.FindToolWithGroupId(lockReq.UnlockNeedItemIdOrGroupId,
                            lockReq.UnlockCostItemEndurance, out tool);
                    }
                    else
                    {
                        success = mainPlayer.FindToolWithItemId(lockReq.UnlockNeedItemIdOrGroupId,
                            lockReq.UnlockCostItemEndurance, out tool);
                    }

                    if (!success)
                    {
                        // The bubble depends on whether the lock has an AimableAttackTarget child.
                        // Without one, the main player asks for one of the needed item; with one,
                        // the crowbar bubble is shown instead.
                        if (lockReq.transform.GetComponentInChildren<AimableAttackTarget>() == null)
                        {
                            DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), "1",
                                ItemService.GetItemName(lockReq.UnlockNeedItemIdOrGroupId));
                        }
                        else
                        {
                            DialogueService.ShowNeedCrowbarBubble(mainPlayer.GetMemberType());
                        }

                        return;
                    }
                }

                // Cody is called only when the partner implements IPartnerCody; otherwise the
                // interaction ends without feedback.
                if (CharacterService.GetPartnerPlayer() is IPartnerCody cody)
                {
                    cody.BeCallToOpenLock(lockReq.gameObject);
                }
            }
        }
    }
}
