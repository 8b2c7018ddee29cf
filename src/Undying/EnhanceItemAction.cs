/*
 * Runs a timed item enhancement at a platform for the partner. Setup stores the command and option
 * key and marks the action requested, which IsUsable requires. PrePerform takes materials from the
 * platform on the "Work" goal target, records the start game time and computes a duration. Perform
 * compares elapsed game seconds against that duration and mirrors the progress into the target's
 * progress reader. PostPerform charges power, applies the enhancement, delivers the item and
 * clears the work target, while OnFailed returns the consumed materials to the main player
 * instead.
 */
using System.Collections.Generic;
using System.Threading;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Profiling;

namespace Undying
{
    public class EnhanceItemAction : AIBasicAction, IPerformingAction
    {
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;

        private bool _requested;
        private uint _startTimeStamp;
        private uint _totalTime;
        private IProgressReader _reader;
        private string enhanceOptionKey;
        private PartnerDisassembleCommand _disassembleCommand;
        
        /// <summary>
        /// Position, facing and a 0.5 value. It falls back to this object's own transform when
        /// there is no work target, uses the target's CodyAnchor when the target implements
        /// IWorkTarget, and otherwise uses the target's transform.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                GameObject gameObject = Agent.GetGoalTarget("Work") as GameObject;
                if (gameObject == null)
                {
                    Transform self = this.transform;
                    return (self.position, self.forward, 0.5f);
                }
                
                else if (gameObject.TryGetComponent(out IWorkTarget workTarget))
                {
                    Vector3 pos = workTarget.CodyAnchor.position;
                    Vector3 forward = workTarget.CodyAnchor.forward;
                    return (pos, forward, 0.5f);
                }
            
                else
                {
                    Vector3 pos2 = gameObject.transform.position;
                    Vector3 forward2 = gameObject.transform.forward;
                    return (pos2, forward2, 0.5f);
                }
            }
        } 
        
        public float MoveSpeed => 3f;
        
        public bool SetDestinationContinuously => false;
        
        public void Setup(PartnerDisassembleCommand command, string optionKey)
        {
            _disassembleCommand = command;
            _requested = true;
            enhanceOptionKey = optionKey;
        }
        public override bool IsUsable()
        {
            if (!_requested)
            {
                return false;
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            GameObject gameObject = Agent.GetGoalTarget("Work") as GameObject;
            if (gameObject == null)
            {
                return false;
            }
            IDisassemblePlatform platform = gameObject.GetComponent<IDisassemblePlatform>();
            ItemInfo enhanceItem = _disassembleCommand.WorkingItem; 
            // Kept in providedItems so OnFailed can return what this run consumed.
            providedItems = platform.CostMaterial(enhanceItem, enhanceOptionKey);
            
            IPartner partner = CharacterService.GetPartnerPlayer();
            _startTimeStamp = TimeService.GetGameTotalSeconds();
            // Base duration in game minutes; a platform at efficiency level 1 scales it by its
            // disassemble rate, and any other level keeps 10.
            float minute = 10f;
            if (platform is DisassemblePlatformBehaviour disassemblePlatform)
            {
                minute *= disassemblePlatform.GetEfficencyLevel() == 1 ? disassemblePlatform.GetDisassembleEfficencyRate() : 1;
            }
       
            float ratio = partner.GetActionSpeedRate() * CodyService.DisassembleMendEnhanceSpeedScale;
            // Converted to game seconds and divided by the speed ratio; for example, 10 minutes
            // with a ratio of 2 gives 600 / 2 = 300 seconds.
            _totalTime = (uint)(minute * 60f / ratio);
            animationPlayer.Play(CancellationToken.None, partner);
            animationPlayer.StartLoop();
            platform.PlayUpgradeSound(true, platform.Entity.transform.position, 1);
            if (gameObject != null)
            {
                _reader = gameObject.GetComponent<IProgressReader>();
            }
            return base.PrePerform();
        }

        public override SGoap.EActionStatus Perform()
        {
            float spendTime = TimeService.GetGameTotalSeconds() - _startTimeStamp;
            // Fraction of the duration elapsed; it can pass 1, and the action succeeds only once
            // it is strictly above 1.
            float progress = spendTime / _totalTime;
            if(_reader != null)
            {
                _reader._Progress = progress;
            }
            
            if(progress <= 1f)
            {
                return SGoap.EActionStatus.Running;
            }
            return SGoap.EActionStatus.Success;
        }
        
        public override bool PostPerform()
        {
            GameObject gameObject = Agent.GetGoalTarget("Work") as GameObject;
            IDisassemblePlatform platform = gameObject.GetComponent<IDisassemblePlatform>();
            string id = _disassembleCommand.WorkingItem.itemId;
            float powerCost = platform.GetEnhanceItemPowerCost(id);
            (platform as IDevice)?.CostPower(powerCost);
            ItemInfo item = _disassembleCommand.WorkingItem;
            // DoEnhance receives the local copy by ref, and the value it leaves there is what gets
            // delivered to the team inventory or dropped.
            platform.DoEnhance(ref item, enhanceOptionKey);
            platform.EnhancingItem = ItemReference.Null;
            if (!InventoryService.TryReceiveTeamItem(item))
            {
                ItemService.DropItemAtCircleRandom(item, this.transform.position);
            }
            animationPlayer.StopLoop(true);
            _disassembleCommand.SetComplete();
            Agent.SetGoalTarget("Work", null);
            CharacterService.GetPartnerPlayer().SetWorkInfo(null);
            // Makes IsUsable false until the next Setup.
            _requested = false;
            if (_reader != null)
            {
                // -1 is written on both finish and failure, marking the reader as idle.
                _reader._Progress = -1f;
            }
            EventService.TriggerInteract("InteractData_Op_Plat_Enhance", "Cody");
            platform.PlayUpgradeSound(true, platform.Entity.transform.position, 0);
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            GameObject gameObject = Agent.GetGoalTarget("Work") as GameObject;
            IDisassemblePlatform platform = gameObject.GetComponent<IDisassemblePlatform>();
            platform.EnhancingItem = ItemReference.Null;
            platform.PlayUpgradeSound(false, platform.Entity.transform.position, 0);
            IMainPlayer mainPlayer = CharacterService.GetMainPlayer();
            foreach (var item in providedItems)
            {
                ItemService.ReturnItem(item, mainPlayer);
            }
            if (_reader != null)
            {
                _reader._Progress = -1f;
            }
            animationPlayer.StopLoop(true);
            Agent.SetGoalTarget("Work", null);
            CharacterService.GetPartnerPlayer().SetWorkInfo(null);
            _requested = false;
            base.OnFailed();
        }

        /// <summary>
        /// Materials consumed by the latest PrePerform; each run replaces the list.
        /// </summary>
        private List<ItemInfo> providedItems = new();
    }
}
