/*
 * Has the partner place a trap on the nest that is the agent's "Work" goal target. IsUsable checks
 * that the target has a NestBehaviour and that the partner's work info is "PlaceTrap", and caches
 * the nest, so it must run before PrePerform. PrePerform takes one trap item from the inventory
 * and plays the animation. PostPerform places the trap at the partner's position and clears the
 * goal target, while OnFailed gives back an item that was taken.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using SGoap;
using Undying.Animal;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class PlaceTrapOnNestAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>, IPerformingAction
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;

        /// <summary>
        /// Falls back to this component's transform when there is no target, and to the target's
        /// own transform when it has no NestBehaviour. The 0.1 range means the partner gets closer
        /// than for the 0.5-range actions.
        /// </summary>
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                GameObject bed = Agent.GetGoalTarget("Work") as GameObject;
                if (bed == null)
                {
                    return (transform.position, transform.forward, 0.1f);
                }

                if (!bed.TryGetComponent(out NestBehaviour anchor))
                {
                    return (bed.transform.position, bed.transform.forward, 0.1f);
                }

                return (anchor.Anchor.position, anchor.Anchor.forward, 0.1f);
            }
        }

        public float MoveSpeed => 3f;

        public bool SetDestinationContinuously => false;

        private NestBehaviour nestCache;

        private ObstacleAvoidanceAgent obstacleAvoidanceAgent;

        /// <summary>
        /// Holds the trap item taken in PrePerform until it is placed or returned; ItemInfo.Null
        /// means nothing is held.
        /// </summary>
        private ItemInfo providedItem;

        public void Bind(ObstacleAvoidanceAgent context)
        {
            obstacleAvoidanceAgent = context;
        }

        public override bool IsUsable()
        {
            GameObject target = Agent.GetGoalTarget("Work") as GameObject;
            if (target == null)
            {
                return false;
            }

            if (target.TryGetComponent(out NestBehaviour nest))
            {
                if (CharacterService.GetPartnerPlayer().GetWorkInfo() != "PlaceTrap")
                {
                    return false;
                }
                // The cached nest is what PrePerform and PostPerform use, so they act on the nest
                // found by the last IsUsable call.
                nestCache = nest;
                return base.IsUsable();
            }
            return false;
        }

        public override bool PrePerform()
        {
            if (Agent.GetGoalTarget("Work") == null)
            {
                return false;
            }

            IPartner partner = CharacterService.GetPartnerPlayer();
            
            // The count is checked before taking the item, so the action fails with an error log
            // instead of starting without a trap.
            if (InventoryService.GetInventoryItemCount(nestCache.TrapItemId) < 1)
            {
                Debug.LogError("放置陷阱消耗材料失败");
                return false;
            }
            
            InventoryService.TryProvideInventoryItem(nestCache.TrapItemId, 1, null, out ItemInfo item);
            providedItem = item;
            
            animationPlayer.Play(CancellationToken.None, partner);
            return true;
        }
        public override EActionStatus Perform()
        {
            if (!animationPlayer.Playing)
            {
                return EActionStatus.Success;
            }

            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            IPartner partner = CharacterService.GetPartnerPlayer();
            nestCache.PlaceTrap(providedItem, partner.Position);
            // Reset so that a later OnFailed does not return an item that has already been placed.
            providedItem = ItemInfo.Null;
            
            EventService.TriggerInteract($"InteractData_Place_SimpleTrap",partner.GetMemberType().ToString());
            nestCache = null;
            Agent.SetCurrentGoalTarget(null);
            return true;
        }

        public override void OnFailed()
        {
            animationPlayer.Stop();
            IPartner partner = CharacterService.GetPartnerPlayer();
            // Only an item that was actually taken is returned, so a failure before PrePerform
            // took one gives nothing back.
            if (!providedItem.Equals(ItemInfo.Null))
            {
                ItemService.ReturnItem(providedItem, partner);
                providedItem = ItemInfo.Null;
            }
            
            base.OnFailed();
        }
    }
}
