/*
 * Lets the partner harvest the plant platform stored as the agent's Work goal target. IsUsable
 * caches that platform only if it is harvestable and the partner's work info is Harvest.
 * PrePerform starts the harvest and picks a timeline by platform type, and Perform copies the
 * timeline's progress to Reader and succeeds once it stops playing. PostPerform hands over the
 * crops, finishes the harvest and fires the interact event, and every ending path clears the Work
 * target.
 */
using System.Threading;
using SGoap;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Plants;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class HarvestAction : AIBasicAction, IPerformingAction, IMoveActionFailedHandler
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        [SerializeField] private TimelineAnimationPlayerV2 dispensaryAnimationPlayer;
        
        private IPlantPlatformBehaviour _plantPlatformCache;
        private TimelineAnimationPlayerV2 _animaPlayer;

        /// <summary>
        /// Also overwrites _plantPlatformCache, which PrePerform and PostPerform use. It falls back
        /// to the target's own transform when no platform is found, and to this object's transform
        /// when there is no target.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var workTarget = Agent.GetGoalTarget("Work") as GameObject;
                if (workTarget == null)
                {
                    return (transform.position, transform.forward, 0.5f);
                }

                if (!workTarget.TryGetComponent(out _plantPlatformCache))
                {
                    return (workTarget.transform.position, workTarget.transform.forward, 0.5f);
                }

                return (_plantPlatformCache.Anchor.position, _plantPlatformCache.Anchor.forward, 0.5f);
            }
        }

        public float MoveSpeed => 3;

        public bool SetDestinationContinuously => false;
        
        public IProgressReader Reader { get; set; }

        public override bool IsUsable()
        {
            var target = Agent.GetGoalTarget("Work") as GameObject;
            if (target == null)
            {
                return false;
            }
            if (!target.TryGetComponent(out _plantPlatformCache))
            {
                return false;
            }
            if (!_plantPlatformCache.Harvestable)
            {
                return false;
            }
            
            //只能执行明确的工作类型: Harvest
            var partner = CharacterService.GetPartnerPlayer();
            var workInfo = partner.GetWorkInfo();
            if (string.IsNullOrEmpty(workInfo) || workInfo != "Harvest")
            {
                return false;
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var partner = CharacterService.GetPartnerPlayer();
            var partnerAsWorker = partner as IWorker;
            _plantPlatformCache.PlayerStartHarvest(partnerAsWorker);
            // Dispensary platforms use their own timeline; all other platform types use the
            // default one.
            _animaPlayer = _plantPlatformCache.PlatformType == PlantPlatformType.DispensaryPlat ? dispensaryAnimationPlayer : animationPlayer;
            _animaPlayer.Play(default(CancellationToken), partner);
            // Playback speed is the partner's action speed rate times the farming scale; for
            // example, 1.2 × 1.5 = 1.8.
            var speed = partner.GetActionSpeedRate() * CodyService.FarmingSpeedScale;
            _animaPlayer.SetSpeed(speed);
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            if (Reader != null)
            {
                Reader._Progress = _animaPlayer.GetProgress();
            }

            if (!_animaPlayer.Playing)
            {
                return EActionStatus.Success;
            }

            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            var partner = CharacterService.GetPartnerPlayer();
            if (Reader != null)
            {
                // -1 is written on both finish and failure, so Reader never keeps the last
                // progress of an ended run.
                Reader._Progress = -1f;
            }
            //作物拿取
            foreach (var itemInfo in _plantPlatformCache.CropItems)
            {
                // Any crop the partner cannot take is dropped at a random spot in a circle around
                // the partner.
                if (!partner.TryReceiveItem(itemInfo, out _))
                {
                    Service.ItemService.DropItemAtCircleRandom(itemInfo, partner.Position);
                }
            }
            
            _plantPlatformCache.PlayerHarvestFinish();
            //收获完成交互
            EventService.TriggerInteract(_plantPlatformCache.GetHarvestInteractId(), partner.GetMemberType().ToString());
            _plantPlatformCache = null;
            // Clearing Work makes IsUsable fail until a new target is assigned.
            Agent.SetGoalTarget("Work", null);
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            _animaPlayer.Stop();
            if (Reader != null)
            {
                Reader._Progress = -1f;
            }
            Agent.SetGoalTarget("Work", null);
            _plantPlatformCache = null;
            base.OnFailed();
        }

        public void OnMoveActionFailed(IPerformingAction nextAction)
        {
            var partner = CharacterService.GetPartnerPlayer();
            Agent.SetGoalTarget("Work", null);
            // Clearing the work info as well means IsUsable keeps failing until new work is
            // assigned, not just a new target.
            partner.SetWorkInfo(null);
        }
    }
}
