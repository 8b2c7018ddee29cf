/*
 * Has the partner open a storage spot that was queued through Request, running as the performing
 * action that the move action walks toward. The anchor gives the requested position and a
 * direction toward the spot. PrePerform starts the spot's opening animation and the partner's
 * timeline at a scaled speed, and Perform copies the timeline progress into the spot until the
 * timeline stops. PostPerform opens the spot, moves its items to the partner, drops any that
 * remain, fires events and a speech bubble, and clears the request and the "Work" goal target;
 * OnFailed clears the same state without opening anything.
 */
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using SGoap;
using Undying.Actor;
using UnityEngine;
using UnityEngine.Playables;
using UnityAtoms.BaseAtoms;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    public class OpenStorageSpotAction : AIBasicAction, IPerformingAction, IMoveActionFailedHandler
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;

        [SerializeField] private PlayableDirector normalDirector;

        [SerializeField] private PlayableDirector shortDirector;
        
        [SerializeField] private StringConstant openStorageSpotEvent;
        
        /// <summary>
        /// Null means no pending request: IsUsable then returns false. It is cleared by both
        /// PostPerform and OnFailed.
        /// </summary>
        private RequestPack _requestPack;

        private class RequestPack
        {
            public IStorageSpot target;
            public Vector3 position;
        }
        
        /// <summary>
        /// The forward points from this component toward the spot, so the move action ends with the
        /// partner facing it.
        /// </summary>
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                if (_requestPack == null)
                {
                    return (transform.position, transform.forward, 0.5f);
                }
                
                IStorageSpot storageSpot = _requestPack.target;
                Vector3 lookDirection = (storageSpot.GetTransform().position - transform.position).normalized;
                return (_requestPack.position, lookDirection, 0.5f);
            }
        }

        public float MoveSpeed => 3f;

        /// <summary>
        /// False means the move action builds a new path only when this anchor moves more than 1
        /// unit.
        /// </summary>
        public bool SetDestinationContinuously => false;
        
        /// <summary>
        /// Called by the move action when the approach fails, so a failed walk also fails this
        /// action and releases its request.
        /// </summary>
        public void OnMoveActionFailed(IPerformingAction nextAction)
        {
            OnFailed();
        }
        
        /// <summary>
        /// A new request replaces any earlier one that is still pending.
        /// </summary>
        public void Request(IStorageSpot target, Vector3 position)
        {
            RequestPack request = new RequestPack()
            {
                target = target,
                position = position
            };
            _requestPack = request;
        }

        public override bool IsUsable()
        {
            if (_requestPack == null)
            {
                return false;
            }

            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            IStorageSpot targetStorageSpot = _requestPack.target;
            IPartner partner = CharacterService.GetPartnerPlayer();

            if (targetStorageSpot is IOpeningPerformance openingPerformance)
            {
                openingPerformance.PlayOpeningAnimation();
            }

            // With this flag set to false, the normal director is always the one played.
            bool useShortDirector = false;
            animationPlayer.SetDirector(useShortDirector ? shortDirector : normalDirector);
            animationPlayer.Play(CancellationToken.None, partner);
            // Playback speed is the partner's action speed rate multiplied by the service's unlock
            // scale.
            float animationSpeedRate = partner.GetActionSpeedRate() * CodyService.OpenStorageSpotUnlockSpeedScale;
            animationPlayer.SetSpeed(animationSpeedRate);
            
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            // Progress is written before the status check, so the spot sees the final value of the
            // last tick.
            SetTargetProgress(GetAnimationProgress());
            
            if (!animationPlayer.Playing)
            {
                return EActionStatus.Success;
            }
            
            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            IStorageSpot storageSpot = _requestPack.target;
            storageSpot.Open();

            // The highest-value item is chosen before any items are taken, so the bubble names it
            // even if it later gets dropped.
            string targetItemId = ItemService.GetHighestValueItemId(storageSpot.GetAllItem());
            
            IPartner partner = CharacterService.GetPartnerPlayer();
            IItemProvider provider = storageSpot as IItemProvider;
            ItemReference[] mainPlayerBagItemReferenceArray = provider.GetAllItemReference().ToArray();
            // First pass: each item is offered to the partner. Anything the second query still
            // finds stayed in the spot, so it is dropped around the partner and the bag-full
            // bubble is shown instead of the get-item bubble.
            foreach (var item in mainPlayerBagItemReferenceArray)
            {
                partner.TakeItemFromStorageSpot(storageSpot.GetTransform().gameObject, item);
            }
            
            bool dropItem = false;
            ItemReference[] playerBagItemReferenceArray = provider.GetAllItemReference().ToArray();
            if (playerBagItemReferenceArray.Length > 0)
            {
                foreach (var itemReference in playerBagItemReferenceArray)
                {
                    dropItem = true;
                    provider.TryProvideItem(itemReference, out ItemInfo itemInfo);
                    ItemService.DropItemAtCircleRandom(itemInfo, partner.Position);
                }
            }
            
            EventService.TriggerInteract($"InteractData_Open_StoragePoint", "Cody");
            EventService.Trigger(openStorageSpotEvent.Value);
            EventService.TriggerCodyOpenStorageSpot();
            string itemName = ItemService.GetItemName(targetItemId);
            if (dropItem)
            {
                DialogueService.ShowBagFullBubble(partner.GetMemberType());
            }
            else
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.GetItem, null, itemName);
            }
            
            // Writing -1 to the spot's progress reader ends the progress display.
            SetTargetProgress(-1);//进度条
            _requestPack = null;//工作条目
            Agent.SetGoalTarget("Work", null);
            
            if (storageSpot is IOpeningPerformance openingPerformance)
            {
                openingPerformance.StopPlayOpeningAnimation();
            }
            
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            animationPlayer.Stop();

            if (_requestPack.target is IOpeningPerformance openingPerformance)
            {
                openingPerformance.StopPlayOpeningAnimation();
            }
            
            SetTargetProgress(-1);//进度条
            _requestPack = null;//工作条目
            Agent.SetGoalTarget("Work", null);
            
            base.OnFailed();
        }
        
        /// <summary>
        /// Example: with a duration of 2 s and a time of 0.9 s, the result is 0.9 / 1.8 = 0.5.
        /// </summary>
        private float GetAnimationProgress()
        {
            //直接0.9是TimelintAnimationPlayer会让Timeline在前90%才播放
            return (float) (animationPlayer.Director.time / (animationPlayer.Director.duration * 0.9f));
        }

        /// <summary>
        /// Writes only when the target spot implements IProgressReader; other spots are left alone.
        /// </summary>
        private void SetTargetProgress(float progress)
        {
            if (_requestPack.target is IProgressReader progressReader)
            {
                progressReader._Progress = progress;
            }
        }
    }
}
