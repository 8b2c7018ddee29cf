/*
 * Runs the partner's disassembly at a platform taken from the "Work" goal target, either as main
 * worker ("Disassemble") or helper ("HelpDisassemble"). Setup must supply the
 * PartnerDisassembleCommand before PrePerform runs. PrePerform takes the item from the command,
 * starts the looping animation and joins the platform; for the main worker it also works out a
 * total time from the recipe, platform efficiency and speed rates. Perform derives the main
 * worker's progress from elapsed game seconds and copies it to the platform's reader, while a
 * helper follows the platform's own progress. Either finishes at 1 or when the platform stops
 * disassembling. PostPerform grants items, bonus rolls and power costs (or, for a helper, only
 * help events), and OnFailed leaves the platform. Both reset Progress to -1 and clear the work
 * target and work info.
 */
using Cysharp.Threading.Tasks;
using FMODUnity;
using SGoap;
using UnityEngine;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.Service;
using UnityEngine.Playables;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Undying
{
    public class DisassembleAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>,IProgressSource, IPerformingAction
    {
        [SerializeField] private TimelineAnimationPlayerV2 disassembleAnimationPlayer;
        
        private  ObstacleAvoidanceAgent avoidanceAgent;
        private IDisassemblePlatform disassemblePlatform;
        private IProgressReader _reader;
        private uint disassembleStartTimeStamp;
        /// <summary>
        /// Decides each later branch: a helper has no reader, no timing and no item rewards.
        /// </summary>
        private bool _isHelp = false;
        private ItemInfo providedItem;
        private PartnerDisassembleCommand _disassembleCommand;

        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                var target = Agent.GetGoalTarget("Work") as GameObject;
                if (target == null)
                {
                    var position = transform;
                    return ( position.position, position.forward, 0.5f );
                }
                
                if (!target.TryGetComponent(out IWorkTarget disassempleablePlatform))
                {
                    return ( target.transform.position, target.transform.forward, 0.5f );
                }

                return ( disassempleablePlatform.CodyAnchor.position, disassempleablePlatform.CodyAnchor.forward,
                        0.5f );
            }
        }

        public float MoveSpeed => 3;

        public bool SetDestinationContinuously => false;
        
        /// <summary>
        /// -1 when idle; otherwise the main worker's elapsed fraction of totalTime.
        /// </summary>
        public float Progress { get; set; }

        public void Setup(PartnerDisassembleCommand disassembleCommand)
        {
            _disassembleCommand = disassembleCommand;
        }
        
        private void Start()
        {
            Progress = -1;
        }

        public void Bind(ObstacleAvoidanceAgent context)
        {
            avoidanceAgent = context;
        }

        public override bool IsUsable()
        {
            var target = Agent.GetGoalTarget("Work") as GameObject;
            if (target == null)
            {
                return false;
            }
            if (!target.TryGetComponent(out IDisassemblePlatform disassemblePlatform))
            {
                return false;
            }
            var workInfo = CharacterService.GetPartnerPlayer().GetWorkInfo();
            if (workInfo != "Disassemble" && workInfo != "HelpDisassemble")
            {
                return false;
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var partner = CharacterService.GetPartnerPlayer();
            providedItem = _disassembleCommand.WorkingItem;
            disassembleAnimationPlayer.Play(default, partner);
            disassembleAnimationPlayer.GetComponent<TimelineLooper>().StartLoop();
            //从平台看工作情况
            var platform = (Agent.GetGoalTarget("Work") as GameObject);
            disassemblePlatform = platform.GetComponent<IDisassemblePlatform>();
            _reader = platform.GetComponent<IProgressReader>();
            var workInfo = partner.GetWorkInfo();
            if (workInfo == "HelpDisassemble")
            {
                _isHelp = true;
                disassemblePlatform.HelpWorkerJoin(partner.Entity);
                // A helper drops the reader, so only the main worker writes progress to the
                // platform.
                _reader = null;
            }
            else if (workInfo == "Disassemble")
            {
                _isHelp = false;
                disassemblePlatform.MainWorkerJoin(partner.Entity);
                Progress = 0;
                disassembleStartTimeStamp = TimeService.GetGameTotalSeconds();
                var recipe = disassemblePlatform.GetRecipe(disassemblePlatform.DisassemblingItem.itemId);
                // The recipe time is multiplied by 60. Example: a recipe time of 2 gives 120; at
                // efficiency level 1 with rate 0.5 that becomes 60; a combined speed rate of 1.5
                // then gives 40.
                float time = recipe.GetDisassembleTime() * 60;
                if (disassemblePlatform is DisassemblePlatformBehaviour b)
                {
                    time *= b.GetEfficencyLevel() == 1 ? b.GetDisassembleEfficencyRate() : 1;
                }
                var speedRate = partner.GetActionSpeedRate() * CodyService.DisassembleMendEnhanceSpeedScale;
                time /= speedRate;
                // Truncated to whole seconds. Perform divides elapsed game seconds by this value.
                totalTime = (uint)time;
                disassemblePlatform.PlayUpgradeSound(true, disassemblePlatform.Entity.transform.position,1);
            }
            return base.PrePerform();
        }

        private uint totalTime;
        public override EActionStatus Perform()
        {
            float progress = 0;
            if (_reader is not null)
            {
                _reader._Progress = Progress;
            }
            var cody = CharacterService.GetCody();
            if (!_isHelp)
            {
                // Elapsed seconds over totalTime; for example, 30 of 40 seconds gives 0.75.
                progress = (TimeService.GetGameTotalSeconds() - disassembleStartTimeStamp) / (float)totalTime;
                Progress = progress;
                if (_reader is not null)
                {
                    _reader._Progress = Progress;
                }
            }
            else
            {
                progress = disassemblePlatform.DisassembleProgress;
            }
            // Stays Running while progress is below 1 and the platform is still disassembling.
            // Reaching 1, or the platform stopping, ends the action with Success.
            if (!(progress >= 1) && disassemblePlatform.Disassembling)
            {
                return EActionStatus.Running;
            }
            return EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            _disassembleCommand.SetComplete();
            disassembleAnimationPlayer.GetComponent<TimelineLooper>().StopLoop().Forget();;
            Progress = -1;
            if (_reader is not null)
            {
                _reader._Progress = Progress;
            }
            _reader = null;
            var cody = CharacterService.GetCody();
            if (cody is ICody && !_isHelp)
            {
                string itemID = providedItem.itemId;
                // Cost per item, as adjusted by CodyService, times DisassembleItemCount. If the
                // adjusted cost is 4 and 3 items are queued, 12 is charged.
                var costPower = CodyService.ModifyDisassemblePowerCost(disassemblePlatform.GetDisassemblePowerCost(itemID)) * disassemblePlatform.DisassembleItemCount;
                ((IDevice)disassemblePlatform).CostPower(costPower);
                int bonusItemCount = 0;
                // The bonus set is fetched once, and the same set is offered on every successful
                // roll.
                var bonusItems = disassemblePlatform.GetBonusItem(providedItem);
                for (int i = 0; i < disassemblePlatform.DisassembleItemCount; i++)
                {
                    disassemblePlatform.GivePlayerItem(providedItem);
                    // Each item rolls on its own. Random.Range(0f, 1) returns a value in [0, 1],
                    // so a possibility of 0.25 succeeds about a quarter of the time.
                    if (Random.Range(0f, 1) < CodyService.DisassembleExtraItemPossibility)
                    {
                        bonusItemCount++;
                        foreach (var bonusItem in bonusItems)
                        {
                            // Bonus items that do not fit in the team inventory are dropped around
                            // Cody.
                            if (!InventoryService.TryReceiveTeamItem(bonusItem))
                            {
                                ItemService.DropItemAtCircleRandom(bonusItem, cody.Position);
                            }
                        }
                    }

                    EventService.TriggerInteract("InteractData_Op_Plat_Disassemble", cody.GetMemberType().ToString());
                }
                // The bubble text uses bonusItems[0], and the UI count is the number of successful
                // rolls, not the size of the bonus set.
                if (bonusItemCount > 0)
                {

                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.DisassembleBonus, "Disassemble", $"{Language.GetTheTranslation("Item/" + bonusItems[0].itemId)}");
                    UIService.ShowBonusItem(bonusItems,bonusItemCount);
                }
                disassemblePlatform.MainWorkerExit();
                disassemblePlatform.DisassemblingItem = ItemInfo.Null;
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Disassemble, "Success");
                disassemblePlatform.PlayUpgradeSound(true, disassemblePlatform.Entity.transform.position,0);
            }
            else
            {
                // Reached by a helper or by a character that is not ICody. It only leaves the
                // platform and fires one help event per queued item.
                disassemblePlatform.HelpWorkerExit();
                for (int i = 0; i < disassemblePlatform.DisassembleItemCount; i++)
                {
                    EventService.TriggerInteract("InteractData_Disassemble_CodyHelp", cody.GetMemberType().ToString());
                }
            }
            // Runs on both the main and help paths, before the platform reference and work
            // assignment are cleared.
            disassemblePlatform.WorkSuccess();
            disassemblePlatform = null;
            Agent.SetGoalTarget("Work", null);
            CharacterService.GetPartnerPlayer().SetWorkInfo(null);
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            _disassembleCommand.SetAborted();
            var cody = CharacterService.GetCody();
            disassembleAnimationPlayer.GetComponent<TimelineLooper>().StopLoop().Forget();;
            // The main worker stops the sound, leaves and clears the platform's item; a helper
            // only leaves.
            if (!_isHelp)
            {
                disassemblePlatform.PlayUpgradeSound(false, disassemblePlatform.Entity.transform.position,0);
                disassemblePlatform.MainWorkerExit();
                disassemblePlatform.DisassemblingItem = ItemInfo.Null;
            }
            else
            {
                disassemblePlatform.HelpWorkerExit();
            }
            Progress = -1;
            if (_reader is not null)
            {
                _reader._Progress = Progress;
            }
            _reader = null;
            disassemblePlatform = null;
            Agent.SetGoalTarget("Work", null);
            CharacterService.GetPartnerPlayer().SetWorkInfo(null);
        }
    }
}
