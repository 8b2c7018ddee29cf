/*
 * Runs the partner's crafting at a craft platform taken from the "Work" goal target, either as
 * main crafter (work info "Craft") or as helper ("HelpCraft"). Setup must supply a CraftCommand
 * before PrePerform runs. PrePerform picks a timeline by the platform's animation type, joins the
 * platform, takes the recipe's materials and starts an async loop that raises Progress by
 * game-time ticks over the command's duration and copies it to the platform's progress reader.
 * Perform finishes a main craft once Progress leaves 0..1, and a helped craft once the platform
 * reports crafting has stopped. PostPerform hands out output and fires events for a main craft,
 * while OnFailed returns the taken materials. Both reset Progress to -1 and clear the work target
 * and work info.
 */
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using FMODUnity;
using SGoap;
using Sirenix.OdinInspector;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Playables;
using Undying.Actor;
using Undying.EventBus;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using Object = UnityEngine.Object;

namespace Undying
{
    public class CraftAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>, IProgressSource, IPerformingAction, IInteractEffectSender
    {
        [SerializeField]
        private TimelineAnimationPlayerV2  animationPlayer;
        
        [SerializeField]
        private StringConstant craftSuccessEvent;
        
        [SerializeField] private PlayableDirector craftToolDirector;
        [SerializeField] private PlayableDirector craftMedicineDirector;
        [SerializeField] private PlayableDirector craftFoodDirector;
        [SerializeField] private PlayableDirector useMachineDirector;
        private ICraftPlatform      _craftPlatform;
        private IProgressReader _reader;

        private ObstacleAvoidanceAgent _avoidanceAgent;
        private uint _craftStartTime;
        private float _duration;
        private CraftCommand        _craftCommand;
        
        private ItemInfo[] _providedItems;

        /// <summary>
        /// -1 means no craft is running; 0 to 1 is the fraction of _duration elapsed. For a main
        /// crafter, Perform treats any negative value as finished.
        /// </summary>
        public float Progress { get; private set; }

        /// <summary>
        /// Gives the spot the agent walks to: the platform's CodyAnchor when the "Work" target has
        /// an ICraftPlatform, else the target's own transform, else this component's transform. The
        /// offset range is 0.5 in every case.
        /// </summary>
        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                var target = Agent.GetGoalTarget("Work");
                if (target is not GameObject gameObject)
                {
                    var position = transform;
                    return ( position.position, position.forward, 0.5f );
                }
                if (!gameObject.TryGetComponent(out ICraftPlatform craftPlatform))
                {
                    return ( gameObject.transform.position, gameObject.transform.forward, 0.5f );
                }

                return ( craftPlatform.CodyAnchor.position, craftPlatform.CodyAnchor.forward,
                        0.5f );
            }
        }

        public float MoveSpeed => 3;

        public bool SetDestinationContinuously => false;
        
        private CancellationTokenSource _tokenSource;

        /// <summary>
        /// Reads through _craftCommand, so Setup must have run before this is used.
        /// </summary>
        private bool _costPower => _craftCommand.CostPower;

        private void Start()
        {
            // Starts at the idle value -1, which readers see before any craft begins.
            Progress = -1;
        }

        public void Setup(CraftCommand    craftCommand)
        {
            _craftCommand = craftCommand;
        }

        public void Bind(ObstacleAvoidanceAgent context)
        {
            _avoidanceAgent = context;
        }

        public override bool IsUsable()
        {
            var target = Agent.GetGoalTarget("Work") as GameObject;
            if (target == null)
            {
                return false;
            }
            if (!target.TryGetComponent(out ICraftPlatform craftPlatform))
            {
                return false;
            }
            var partner = CharacterService.GetPartnerPlayer();
            //药剂机不能辅助合成
            if (craftPlatform is ICookPlatform && partner.GetWorkInfo() == "Craft")
            {
                return false;
            }
            // Only the two crafting work states pass here. Combined with the check above, a cook
            // platform lets only HelpCraft through.
            if (partner.GetWorkInfo() != "Craft" && partner.GetWorkInfo() != "HelpCraft")
            {
                return false;
            }
            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            // Uses the current goal target, whereas IsUsable and ActionAnchor look up the "Work"
            // target by name.
            var target = Agent.GetCurrentGoalTarget() as GameObject;
            if (target is null)
            {
                return false;
            }
            _craftPlatform = target.GetComponent<ICraftPlatform>();
            _reader = target.GetComponent<IProgressReader>();

            var cody = CharacterService.GetCody();
            if (cody is not ICody)
            {
                return false;
            }

            if (cody is not IWorker worker)
            {
                return false;
            }

            string recipeID = _craftPlatform.CraftingRecipeId;
            var count = _craftPlatform.CraftingCount;

            // The director has to be chosen here, before animationPlayer.Play below starts it.
            SetAnimation();
            _craftPlatform.MainWorkerJoin(worker, count);
            _craftStartTime = TimeService.GetGameTotalSeconds();
            _duration = _craftCommand.Duration;
            Debug.Log("开始合成");
            // On success, _providedItems holds what was taken. OnFailed returns these items, and
            // PostPerform reports them and converts potable water.
            if (!_craftPlatform.ProvideMaterials(recipeID,count,out _providedItems))
            {
                Debug.LogError("消耗合成材料失败");
                return false;
            }

            // Progress leaves -1 only after materials are secured, so Perform's Progress < 0 exit
            // does not fire during a running craft.
            Progress = 0;
            animationPlayer.Play(default(CancellationToken), cody);
            animationPlayer.Director.GetComponent<TimelineLooper>().StartLoop();
            // A new token source is made for each craft. PostPerform and OnFailed cancel it to end
            // ProgressUpdateAsync.
            _tokenSource = new  CancellationTokenSource();
            ProgressUpdateAsync(_tokenSource.Token).Forget();
            return true;
        }

        /// <summary>
        /// Any animation type not listed leaves the previously set director in place.
        /// </summary>
        private void SetAnimation()
        {
            switch (_craftPlatform.CraftAnimationType)
            {
                case CraftAnimationType.Tool:
                    animationPlayer.SetDirector(craftToolDirector);
                    break;
                case CraftAnimationType.Medcine:
                    animationPlayer.SetDirector(craftMedicineDirector);
                    break;
                case CraftAnimationType.Food:
                    animationPlayer.SetDirector(craftFoodDirector);
                    break;
                case CraftAnimationType.UseMachine:
                    animationPlayer.SetDirector(useMachineDirector);
                    break;
            }
        }

        /// <summary>
        /// Example: with _duration 10 and ticks of 1, Progress reaches 1 after ten ticks and a main
        /// craft succeeds. A helper ignores Progress and waits for CraftStarted to turn false. Any
        /// other work info keeps the action Running.
        /// </summary>
        public override EActionStatus Perform()
        {
            var partner = CharacterService.GetPartnerPlayer();
            if (partner.GetWorkInfo() == "Craft")
            {
                if (Progress >= 1 || Progress < 0)
                {
                    return EActionStatus.Success;
                }
            }
            else if (partner.GetWorkInfo() == "HelpCraft")
            {
                if (!_craftPlatform.CraftStarted)
                {
                    return EActionStatus.Success;
                }
            }
            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            // The command is marked complete first, so it stays complete even if the reward steps
            // below throw.
            _craftCommand.SetComplete();
            _tokenSource?.Cancel();
            var partner = CharacterService.GetPartnerPlayer();
            try
            {
                // StopLoop is fire-and-forget; PostPerform does not wait for the loop to stop.
                animationPlayer.Director.GetComponent<TimelineLooper>().StopLoop().Forget();
                Progress = -1;
                if (_reader is not null)
                {
                    _reader._Progress = Progress;
                }
                _reader = null;
                var recipeID = _craftPlatform.CraftingRecipeId;
                int count = _craftPlatform.CraftingCount;

                // An upgrade recipe only upgrades the platform, with no power cost, output or
                // events. A helper ("HelpCraft") takes neither branch and gets only the cleanup in
                // finally.
                if (recipeID == "Upgrade") //如果recipe是升级
                {
                    ((IUpgradable)_craftPlatform).Upgrade();
                }
                else if (partner.GetWorkInfo() == "Craft")
                {
                    if (_costPower)
                    {
                        // The power charged covers the whole count, as computed by the platform
                        // from recipe and count.
                        var costPower = _craftPlatform.GetCraftPowerCost(recipeID,count);
                        _craftPlatform.CostPower(costPower);
                    }

                    foreach (var item in _providedItems)
                    {
                        // Each provided stack of this item yields the same count of empty bottles.
                        // They go to the partner if there is room and are otherwise dropped at a
                        // random spot around the partner.
                        if (item.itemId == "Item_Food_Water_Potable_T01")  //如果恢复饮用水
                        {
                            var emptyBottle =
                                ItemService.CreateItemInfo("Item_Material_EmptyBottle_T01", item.count);
                            if (!partner.TryReceiveItem(emptyBottle, out _))
                            {
                                ItemService.DropItemAtCircleRandom(emptyBottle, partner.Position);
                            }
                        }
                    }
                    
                    //自动发消耗的UI
                    UIService.ShowConsumeItems(_providedItems,_craftPlatform.GameObject.transform.position);
                    
                    var items = _craftPlatform.GetOutput(recipeID,count);
                    for (int i = 0; i < items.Length; i++)
                    {
                        // Each array element is adjusted in place by ref; a foreach variable could
                        // not be passed by ref.
                        CodyService.AddAdditionalMaxEnduranceFromDurable(ref items[i]);
                    }
                    foreach (var item in items)
                    {
                        if (!partner.TryReceiveItem(item, out _))
                        {
                            ItemService.DropItem(item, partner.Position);
                        }
                    }
                    _craftPlatform.CraftSuccess();

                    // Fires one interact event per crafted unit, so a CraftingCount of 3 fires
                    // three. The count is read before MainWorkerExit is called.
                    for (int i = 0; i < _craftPlatform.CraftingCount; i++)
                    {
                        EventService.TriggerInteract(InteractService.GetCraftInteractId(_craftPlatform),
                            partner.GetMemberType().ToString());
                    }
                    
                    _craftPlatform.MainWorkerExit();

                    //参数1，谁合成的
                    //参数2，合成了多少数量
                    //参数3，合成的物品id
                    EventBusSystem.Instance.Trigger(craftSuccessEvent.Value, "Cody",
                        items.Sum(x => x.count), items[0].itemId);
                    // items[0] needs at least one output entry. An empty array throws here and is
                    // caught below, after CraftSuccess and MainWorkerExit have already run.
                    EventService.TriggerCodyCraftEvent(items[0].itemId, items.Sum(x => x.count));
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Craft, "Success");
                }
            }
            catch (Exception e)
            {
                // Exceptions during reward handling are logged, not rethrown, and PostPerform
                // still returns true.
                Debug.LogException(e);
            }
            finally
            {
                // Runs whether or not the rewards succeeded. Clearing the work target and work
                // info keeps IsUsable false until new work is assigned.
                Agent.SetGoalTarget("Work", null);
                partner.SetWorkInfo(null);
                _craftPlatform = null;
                _providedItems = null;
            }

            return true;
        }

        public override void OnFailed()
        {
            _craftCommand.SetAborted();
            _tokenSource?.Cancel();
            var partner = CharacterService.GetPartnerPlayer();
            // Null-conditional because PrePerform may have returned before fetching the platform.
            _craftPlatform?.MainWorkerExit();
            // Items are returned only when PrePerform stored a provided set. PostPerform nulls the
            // set, so a finished craft returns nothing.
            if (_providedItems is not null)
            {
                foreach (var item in _providedItems)
                {
                    ItemService.ReturnItem(item, partner);
                }

                _providedItems = null;
            }
            animationPlayer.Director.GetComponent<TimelineLooper>().StopLoop().Forget();
            Progress = -1;
            if (_reader is not null)
            {
                _reader._Progress = Progress;
            }
            _reader = null;
            Agent.SetGoalTarget("Work", null);
            partner.SetWorkInfo(null);
            _craftPlatform = null;
            base.OnFailed();
        }

        /// <summary>
        /// Loops until the token is cancelled. Each awaited tick amount is divided by _duration and
        /// added to Progress; for example, ticks of 0.5 with _duration 5 add 0.1 each.
        /// </summary>
        private async UniTask ProgressUpdateAsync(CancellationToken token)
        {
            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                var increased = await GameTask.GameTimeTicks();
                Progress += increased / _duration;
                if (_reader is not null)
                {
                    _reader._Progress = Progress;
                }
            }
        }

        /// <summary>
        /// Forwards the int as an effect type to the current platform when it can receive effects.
        /// With no active platform the call does nothing.
        /// </summary>
        public void InteractEffectSend(int type)
        {
            if (_craftPlatform is IInteractEffectReceiver interactEffectReceiver)
            {
                interactEffectReceiver.InteractEffectReceive((InteractEffectType) type);
            }
        }
    }
}
