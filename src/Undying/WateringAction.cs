/*
 * GOAP action in which Cody waters the plant platform set as the "Work" goal target. IsUsable
 * requires a partner with no current work info and a planted platform that has no crop and lacks
 * water. PrePerform takes one Water-group item and plays the animation at a speed scaled by action
 * rate and farming scale. Perform mirrors the animation's progress into Progress and the
 * platform's reader, and succeeds when the animation stops. PostPerform adds water, hands back an
 * empty bottle and fires interaction and dialogue triggers. OnFailed stops the animation and
 * returns the water item. Both reset progress to -1.
 */
namespace Undying
{
    using SF;
    using Undying.GameCharacter;
    using Undying.Service;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class WateringAction : AIBasicAction, IProgressSource, IPerformingAction
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;
        /// <summary>
        /// Cached in PrePerform so that PostPerform can add water and build the interact id. It is
        /// cleared on both success and failure.
        /// </summary>
        private IPlantPlatformBehaviour plantPlatformCache;
        private IProgressReader _reader;
        /// <summary>
        /// Kept only so OnFailed can return the water. On success it is dropped, because the water
        /// has been used.
        /// </summary>
        private Item.ItemInfo[] providedItems;

        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                var goalTarget = (base.Agent.GetGoalTarget("Work") as GameObject);
                if (goalTarget == null)
                {
                    return (base.transform.position, base.transform.forward, 0.5f);
                }
                if (!goalTarget.TryGetComponent(out IPlantPlatformBehaviour plantPlatformBehaviour))
                {
                    return (goalTarget.transform.position, goalTarget.transform.forward, 0.5f);
                }
                return (plantPlatformBehaviour.Anchor.position, plantPlatformBehaviour.Anchor.forward, 0.5f);
            }
        }

        public float MoveSpeed => 3f;

        public bool SetDestinationContinuously => false;

        /// <summary>
        /// Progress is -1 when idle and follows the animation's progress while running.
        /// </summary>
        public float Progress { get; private set; }

        void Start()
        {
            this.Progress = -1;
        }

        public override bool IsUsable()
        {
            var goalTarget = (base.Agent.GetGoalTarget("Work") as GameObject);
            var partner = CharacterService.GetPartnerPlayer();
            if (partner == null)
            {
                return false;
            }
            // Non-empty work info means the partner is already busy, so watering is refused.
            if (!string.IsNullOrEmpty(partner.GetWorkInfo()))
            {
                return false;
            }

            if (goalTarget == null)
            {
                return false;
            }
            if (!goalTarget.TryGetComponent(out IPlantPlatformBehaviour plantPlatformBehaviour))
            {
                return false;
            }
            // Watering is allowed only for a planted platform that has no crop yet and reports a
            // lack of water.
            if (!plantPlatformBehaviour.Planted)
            {
                return false;
            }
            if (plantPlatformBehaviour.HasCrop)
            {
                return false;
            }
            if (!plantPlatformBehaviour.LackWater)
            {
                return false;
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var partner = CharacterService.GetCody();
            var current = (base.Agent.GetGoalTarget("Work") as GameObject);
            // The platform and its reader are cached from the same target for the later callbacks.
            plantPlatformCache = current.GetComponent<IPlantPlatformBehaviour>();
            _reader = current.GetComponent<IProgressReader>();
            // The count is checked before ProvideInventoryGroupItem, so a shortage aborts before
            // anything is removed.
            if (InventoryService.GetCommonInventoryItemCountWithGroupId("Water") < 1)
            {
                Debug.LogError("浇水消耗材料失败");
                return false;
            }

            this.providedItems = InventoryService.ProvideInventoryGroupItem("Water", 1);
            this.Progress = 0f;

            animationPlayer.Play(default, partner);
            //根据种植速度修改动画播放速率.
            float speedRate = partner.GetActionSpeedRate() * CodyService.FarmingSpeedScale;
            // With an action rate of 1 and a farming scale of 1.5, the animation plays 1.5 times
            // faster and finishes in two thirds of its length.
            this.animationPlayer.SetSpeed(speedRate);


            return base.PrePerform();
        }

        public override SGoap.EActionStatus Perform()
        {
            // Progress comes straight from the animation, so watering time is the animation length
            // divided by the speed rate.
            float progress = animationPlayer.GetProgress();
            this.Progress = progress;
            if (_reader != null)
            {
                _reader._Progress = Progress;
            }
            if (!animationPlayer.Playing)
            {
                return SGoap.EActionStatus.Success;
            }
            return SGoap.EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            var partner = CharacterService.GetCody();
            // -1 tells the reader that no watering is in progress.
            this.Progress = -1f;
            if (_reader != null)
            {
                _reader._Progress = Progress;
            }
            _reader = null;
            this.providedItems = null;
            // The platform's own WateringValue is added once per successful watering.
            plantPlatformCache.AddWater(plantPlatformCache.WateringValue);
            Item.ItemInfo emptyBottle = ItemService.CreateItemInfo("Item_Material_EmptyBottle_T01", 1);
            // One empty bottle is returned per watering. If Cody cannot receive it, it is dropped
            // on a circle one unit from the partner.
            if (!partner.TryReceiveItem(emptyBottle, out _))
            {
                ItemService.DropItemAtCircleRandom(emptyBottle, partner.Position, distance: 1f, playAnim: true);
            }

            base.Agent.SetGoalTarget("Work", null);
            EventService.TriggerInteract(InteractService.GetWateringInteractId(plantPlatformCache), partner.GetMemberType().ToString());
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.OnFinishItemUsage, "Success");
            this.plantPlatformCache = null;
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            // Only the failure path stops the animation. On success it has already stopped, since
            // that is what ends Perform.
            this.animationPlayer.Stop();
            IPartner partner = CharacterService.GetPartnerPlayer();
            if (this.providedItems != null)
            {
                foreach (var providedItem in this.providedItems)
                {
                    ItemService.ReturnItem(providedItem, partner);
                }
                this.providedItems = null;
            }
            this.Progress = -1f;
            if (_reader != null)
            {
                _reader._Progress = Progress;
            }
            _reader = null;
            this.plantPlatformCache = null;
            base.Agent.SetGoalTarget("Work", null);
        }
    }
}
