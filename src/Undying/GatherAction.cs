/*
 * Runs Cody's gather step for the current GatherCommand. IsUsable admits it only while that
 * command is running. PrePerform picks a timeline by the target's animation type, reserves an
 * empty bottle for water sources and starts the clip. Perform turns elapsed time into Progress and
 * mirrors it to the target's progress reader, and PostPerform hands over the item and raises
 * events. OnFailed gives back the bottle and aborts the command. _gatherCommand, _reader and
 * _bottleItem live from PrePerform until PostPerform or OnFailed clears them. After a completed
 * gather, Cody is sent back to the same target one frame later if it can still be gathered, unless
 * a water source has no empty bottles left.
 */
using System;
using Cysharp.Threading.Tasks;
using SGoap;
using UnityEngine;
using UnityAtoms.BaseAtoms;
using UnityEngine.Playables;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;

namespace Undying
{
    public class GatherAction : AIBasicAction, IProgressSource, IPerformingAction, IInteractEffectSender
    {
        [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
        [SerializeField] private PlayableDirector gatherGasolineDirector;
        [SerializeField] private PlayableDirector gatherMushroomDirector;
        [SerializeField] private PlayableDirector gatherWaterDirector;
        [SerializeField] private PlayableDirector gatherWoodDirector;
        [SerializeField] private PlayableDirector gatherBrokenCarDirector;

        [SerializeField] private PlayableDirector peelingDirector;

        /// <summary>
        /// SetAnimation picks these short variants only when it is passed true; peeling has a
        /// single clip with no short variant.
        /// </summary>
        [SerializeField] private PlayableDirector shortGatherGasolineDirector;
        [SerializeField] private PlayableDirector shortGatherMushroomDirector;
        [SerializeField] private PlayableDirector shortGatherWaterDirector;
        [SerializeField] private PlayableDirector shortGatherWoodDirector;
        [SerializeField] private PlayableDirector shortGatherBrokenCarDirector;
        /// <summary>
        /// Event name raised with the argument "Cody" after each completed gather.
        /// </summary>
        [SerializeField] private StringConstant gatherEvent;
        /// <summary>
        /// If this is true before Progress reaches 0.95, Perform fails the gather.
        /// </summary>
        [SerializeField] private BoolReference forceHoldHandsVariable;

        private GatherCommand _gatherCommand;
        private IProgressReader _reader;
        /// <summary>
        /// Set in PrePerform; together with _duration, the clip length scaled by Cody's speed, it
        /// defines Progress.
        /// </summary>
        private float _gatherStartTime = 0f;
        private float _duration = 0f;
        /// <summary>
        /// Empty bottle taken from inventory for a water gather. OnFailed hands it back, and it is
        /// reset to Item.ItemInfo.Null once the gather completes, so a later failure returns
        /// nothing.
        /// </summary>
        private Item.ItemInfo _bottleItem;

        /// <summary>
        /// -1 while no gather is running, the elapsed fraction of _duration while one runs, and -3
        /// when a forced hold-hands stop fails the gather.
        /// </summary>
        public float Progress { get; private set; }
        /// <summary>
        /// Falls back to this object's transform when Cody is not a partner, has no gather command,
        /// or the command has no target; otherwise it uses the target's AnlingAnchor. The third
        /// element is 0.5 in every case.
        /// </summary>
        public (Vector3, Vector3, float) ActionAnchor
        {
            get
            {
                var cody = Service.CharacterService.GetCody() as IPartnerCody;
                if (cody != null)
                {
                    var currentCommand = cody.CurrentCommand as GatherCommand;
                    if (currentCommand != null)
                    {
                        var gatherableObject = currentCommand.GatherTarget;
                        if (gatherableObject == null)
                        {
                            var traTarget = this.transform;
                            return (traTarget.position, traTarget.forward, 0.5f);
                        }
                        return (gatherableObject.AnlingAnchor.position, gatherableObject.AnlingAnchor.forward, 0.5f);
                    }
                }

                return (this.transform.position, this.transform.forward, 0.5f);
            }
        }

        public float MoveSpeed => 3f;
        public bool SetDestinationContinuously => false;

        /// <summary>
        /// Casts the integer effect code to InteractEffectType and forwards it to the gather target
        /// if that target implements IInteractEffectReceiver. It reads _gatherCommand, so it needs
        /// PrePerform to have set it and nothing to have cleared it yet.
        /// </summary>
        public void InteractEffectSend(int type)
        {
            if (_gatherCommand.GatherTarget is IInteractEffectReceiver receiver)
            {
                InteractEffectType effectType = (InteractEffectType)type;
                receiver.InteractEffectReceive(effectType);
            }
        }

        private void Start()
        {
            // -1 tells readers of Progress that no gather is in progress.
            Progress = -1f;
        }

        /// <summary>
        /// The base checks are consulted only once Cody's command is a running GatherCommand; any
        /// other command makes this false.
        /// </summary>
        public override bool IsUsable()
        {
            var cody = Service.CharacterService.GetCody() as IPartnerCody;
            if (cody != null)
            {
                if (cody.CurrentCommand is GatherCommand gatherCommand)
                {
                    if (gatherCommand.Running)
                    {
                        return base.IsUsable();
                    }
                }
            }

            return false;
        }

        public override bool PrePerform()
        {
            IPlayer cody = Service.CharacterService.GetCody();

            if (cody is IPartnerCody partner)
            {
                if (partner.CurrentCommand is GatherCommand gatherCommand)
                {
                    _gatherCommand = gatherCommand;

                    IGatherableObject gatherableObject = _gatherCommand.GatherTarget;
                    // Item1 of CanGather decides whether the target accepts work now; if it does
                    // not, control falls through to the abort at the end.
                    if (gatherableObject.CanGather.Item1)
                    {
                        //寻找仓库！
                        string[] storagesLevel = null;
                        var resource = gatherableObject.GameObject.GetComponent<UseHomeResources>();
                        if (resource != null)
                        {
                            storagesLevel = resource.GetStoragesLevel();
                        }
                        
                        // Storage levels come from the target's UseHomeResources; when it names
                        // none, the current level is used on its own.
                        var currentLevelId = Service.LevelService.GetCurrentLevelId();
                        storagesLevel = (storagesLevel == null || storagesLevel.Length == 0)? new[]{ Service.LevelService.GetCurrentLevelId() }: storagesLevel;
                        //判断是不是在家
                        var inHome = currentLevelId is "AnLing_House_L1" or "AnLing_House_L2" || storagesLevel.Length > 0;
                        
                        if (gatherableObject.AnimationType == GatherAnimationType.WaterSource)
                        {
                            // Water needs an empty bottle, searched in the storage levels when
                            // inHome is true and with a null level list otherwise. Without a
                            // bottle Cody shows a bubble and the command aborts before any
                            // animation starts.
                            if (!Service.InventoryService.TryProvideInventoryItem("Item_Material_EmptyBottle_T01", 1,
                                    inHome ? storagesLevel : null, out _bottleItem))
                            {
                                DialogueService.ShowNeedEmptyBottleBubble(MemberType.Cody);
                                _gatherCommand.SetAborted();
                                return false;
                            }
                        }
                        

                        // The target may have no reader; every later write to it is guarded.
                        _reader = (gatherableObject as MonoBehaviour).GetComponent<IProgressReader>();

                        IPlayer codyPlayer = Service.CharacterService.GetCody();
                        bool useShortAnim = false;
                        SetAnimation(useShortAnim);
                        _gatherStartTime = Time.time;
                        float originalDuration = (float)animationPlayer.Director.playableAsset.duration;
                        // Example: a 6 s timeline with action speed rate 1.5 and GatherSpeedScale
                        // 2 gives playRate 3 and a _duration of 2 s.
                        var playRate = cody.GetActionSpeedRate() * CodyService.GatherSpeedScale;
                        _duration = originalDuration / playRate;
                        
                        // The timeline starts before the target is told that a worker has begun.
                        animationPlayer.Play(default, codyPlayer);
                        gatherableObject.WorkerGatherStart(codyPlayer as IWorker);
                        return base.PrePerform();
                    }
                }
            }

            _gatherCommand.SetAborted();
            return false;
        }

        /// <summary>
        /// Maps the target's animation type to a director. Wood and ElectricWire share clips,
        /// Peeling ignores the short flag, and any other type throws ArgumentOutOfRangeException.
        /// </summary>
        private void SetAnimation(bool useShortAnim)
        {
            switch (_gatherCommand.GatherTarget.AnimationType)
            {
                case GatherAnimationType.Gasoline:
                    animationPlayer.SetDirector(useShortAnim ? shortGatherGasolineDirector : gatherGasolineDirector);
                    break;
                case GatherAnimationType.WaterSource:
                    animationPlayer.SetDirector(useShortAnim ? shortGatherWaterDirector : gatherWaterDirector);
                    break;
                case GatherAnimationType.Wood:
                case GatherAnimationType.ElectricWire:
                    animationPlayer.SetDirector(useShortAnim ? shortGatherWoodDirector : gatherWoodDirector);
                    break;
                case GatherAnimationType.CarWreckage:
                    animationPlayer.SetDirector(useShortAnim ? shortGatherBrokenCarDirector : gatherBrokenCarDirector);
                    break;
                case GatherAnimationType.Mushroom:
                    animationPlayer.SetDirector(useShortAnim ? shortGatherMushroomDirector : gatherMushroomDirector);
                    break;
                case GatherAnimationType.Peeling:
                    animationPlayer.SetDirector(peelingDirector);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override EActionStatus Perform()
        {
            // A command aborted elsewhere ends the action as failed.
            if (_gatherCommand.Aborted)
            {
                return EActionStatus.Failed;
            }

            // Example: with a _duration of 2 s, 1.5 s elapsed gives Progress 0.75, and from 2 s on
            // it reaches 1 and the step succeeds. Progress is not clamped, so on the last frame it
            // can exceed 1.
            Progress = (Time.time - _gatherStartTime) / _duration;
            if (_reader != null)
            {
                _reader._Progress = Progress;
            }

            // The distinct value -3 is pushed to the reader before failing, so the reader sees it
            // instead of the partial fraction. From 0.95 on, the gather is allowed to finish.
            if (forceHoldHandsVariable.Value && Progress < 0.95f)
            {
                Progress = -3f;
                if (_reader != null)
                {
                    _reader._Progress = Progress;
                }
                return EActionStatus.Failed;
            }
            
            return Progress < 1f ? EActionStatus.Running : EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            animationPlayer.Stop();

            var gatherable = _gatherCommand.GatherTarget;
            var lose = true;
            // Water sources keep their water when GatherWaterDontCostWater is on; each completed
            // water gather is recorded either way.
            if (gatherable is WaterSourceBehaviour)
            {
                if (CodyService.GatherWaterDontCostWater)
                {
                    lose = false;
                }
                
                CodyService.RecordGatherWater();
            }
            // The GiveGatherItem helper reads _gatherCommand, so it must run before the command is
            // cleared below.
            var gatherItem = gatherable.GiveGatherItem(lose);
            GiveGatherItem(gatherItem);
            // The bottle was used up by this gather, so OnFailed must not return it.
            _bottleItem = Item.ItemInfo.Null;
            Service.EventService.Trigger(gatherEvent.Value, new object[] { "Cody" });
            Service.EventService.TriggerInteract(gatherable.InteractId, MemberType.Cody.ToString(), null);
            // An item with a zero count raises no Cody gather event.
            if (gatherItem.count != 0)
            {
                Service.EventService.TriggerCodyGatherEvent(gatherItem.itemId, gatherItem.count);
            }

            Progress = -1f;
            if (_reader != null)
            {
                _reader._Progress = Progress;
            }

            // Captured before _gatherCommand is nulled, for the retry below.
            var gatherTarget = _gatherCommand.GatherTarget;
            
            _gatherCommand.SetComplete();
            _gatherCommand = null;
            _reader = null;

            // If the target can still be gathered, Cody is sent back to it next frame, unless a
            // water source now finds no empty bottle. In every other case the target is told that
            // the worker finished.
            if (gatherable.CanGather.Item1)
            {
                string[] storagesLevel = null;
                var resource = gatherable.GameObject.GetComponent<UseHomeResources>();
                if (resource != null)
                {
                    storagesLevel = resource.GetStoragesLevel();
                }

                var currentLevelId = Service.LevelService.GetCurrentLevelId();
                storagesLevel = (storagesLevel == null || storagesLevel.Length == 0)
                    ? new[] { Service.LevelService.GetCurrentLevelId() }
                    : storagesLevel;
                var inHome = currentLevelId is "AnLing_House_L1" or "AnLing_House_L2" || storagesLevel.Length > 0;

                var noBottle = false;
                if (gatherable.AnimationType == GatherAnimationType.WaterSource)
                {
                    var count = Service.InventoryService.GetInventoryItemCount("Item_Material_EmptyBottle_T01",
                        inHome ? storagesLevel : null);
                    noBottle = count < 1;
                }

                if (noBottle)
                {
                    gatherable.WorkerGatherFinish();
                }
                else
                {
                    WaitOneFrameAndTryAgain(gatherTarget).Forget();
                }
            }
            else
            {
                gatherable.WorkerGatherFinish();
            }

            return base.PostPerform();
        }

        /// <summary>
        /// Acts only when a gather was set up. It returns a reserved bottle to the partner player,
        /// stops the timeline, resets Progress for the reader and aborts the command.
        /// </summary>
        public override void OnFailed()
        {
            if (_gatherCommand != null)
            {
                IPartner partner = Service.CharacterService.GetPartnerPlayer();
                if (_gatherCommand.GatherTarget.AnimationType == GatherAnimationType.WaterSource && !_bottleItem.Equals(Item.ItemInfo.Null))
                {
                    Service.ItemService.ReturnItem(_bottleItem, partner);
                    _bottleItem = Item.ItemInfo.Null;
                }


                animationPlayer.Stop();
                Progress = -1f;
                if (_reader != null)
                {
                    _reader._Progress = Progress;
                }

                _reader = null;
                _gatherCommand.SetAborted();
                _gatherCommand = null;
            }
        }

        /// <summary>
        /// A zero count means the target gave nothing, so a bubble line is tried and no item moves.
        /// Otherwise the item goes to the team inventory, or is dropped at a random point in a
        /// circle around the target's DropPosition when the inventory refuses it.
        /// </summary>
        private void GiveGatherItem(Undying.Item.ItemInfo gatherItem)
        {
            var gatherTarget = _gatherCommand.GatherTarget;
            Vector3 gatherTargetDropPosition = gatherTarget.DropPosition;
            if (gatherItem.count == 0)
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.GatherNullGasOline,DialogueService.GetCommonTerms("BrokenCar_NoGasoline", MemberType.Cody));
                return;
            }

            if (!Service.InventoryService.TryReceiveTeamItem(gatherItem))
            {
                Service.ItemService.DropItemAtCircleRandom(gatherItem, gatherTargetDropPosition);
            }
        }

        /// <summary>
        /// Runs detached through Forget. After yielding one frame it asks Cody, if Cody is an
        /// IPartnerGatherer, to gather the same target again.
        /// </summary>
        private async UniTask WaitOneFrameAndTryAgain(IGatherableObject gatherableObject)
        {
            //避免动画没有切换完，让下一次工作先开始。
            await UniTask.Yield();
            if (gatherableObject == null)
            {
                return;
            }

            var cody = Service.CharacterService.GetCody() as IPartnerGatherer;
            if (cody != null)
            {
                cody.BeCallToGather(gatherableObject);
            }
        }
    }
}
