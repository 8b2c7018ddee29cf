/*
 * Offers and runs a gather action on an IGatherableObject for the main player. CheckInteract
 * checks the target and caches it, then fills the tip generator and the have-count cache.
 * OnInteract repeats that check, applies the buff, bottle and Cody skill gates, and pushes a
 * command whose lazy task is GatherAsync. GatherAsync takes a bottle for water, picks a timeline
 * through SetAnimation, and polls GetAnimationProgress every frame until 0.98 or cancellation. It
 * then hands the item to the team inventory or drops it, and fires the gather events. The cached
 * target, worker and progress reader are shared with Exit, HoldCancel, InteractEffectSend and the
 * item-provider properties.
 */
using System;
using System.Threading;
using Bolt;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.Actor;
using Undying.Interaction;
using Undying.Item;
using Undying.Service;
using Activator = System.Activator;
using Time = UnityEngine.Time;
using System.Threading.Tasks;
using Undying.GameCharacter;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using AnimationType = Undying.Actor.GatherAnimationType;
using InteractData = Undying.InteractData;
using Random = UnityEngine.Random;
using Tasks = System.Threading.Tasks;

namespace Undying.Interaction
{
public class GatherInteract : InteractOptionProvider , IProgressSource, Actor.IInteractEffectSender, IInteractItemProvider
{
    [SerializeField]
    private TimelineAnimationPlayerV2 commonAnimationPlayer;        //采集动画播放器

    [SerializeField]
    private PlayableDirector gatherGasolineDirector;                //抽取汽油动画Director

    [SerializeField]
    private PlayableDirector gatherMushroomDirector;                //采集蘑菇动画Director

    [SerializeField]
    private PlayableDirector gatherWaterDirector;                   //采集水动画Director

    [SerializeField]
    private PlayableDirector gatherWoodDirector;                    //采集木头动画Director
    
    [SerializeField]
    private PlayableDirector gatherBrokenCarDirector;               //采集报废汽车动画Director
    
    [SerializeField]
    private PlayableDirector shortGatherGasolineDirector;                //抽取汽油动画Director

    [SerializeField]
    private PlayableDirector shortGatherMushroomDirector;                //采集蘑菇动画Director

    [SerializeField]
    private PlayableDirector shortGatherWaterDirector;                   //采集水动画Director

    [SerializeField]
    private PlayableDirector shortGatherWoodDirector;                    //采集木头动画Director

    [SerializeField]
    private PlayableDirector shortGatherBrokenCarDirector;               //采集报废汽车动画Director

    [SerializeField] private PlayableDirector peelingDirector;          //剥树皮动画Director

    private InteractTipGenerator _tipGenerator;

    private TreeRootBehaviour treeCache;

    private IGatherableObject _gatherObjectCache;
    
    private Undying.IWorker mainPlayerCache;
    
    private IProgressReader readerCache;

    /// <summary>
    /// Reads the cached target's interact id, so it only has a meaning once CheckInteract or
    /// GatherAsync has set _gatherObjectCache.
    /// </summary>
    public override bool IsHold => SingletonData.InteractDatabase.GetData(_gatherObjectCache.InteractId).Progresstype == "hold";
    
    public override string Description => _tipGenerator.Result;
    
    /// <summary>
    /// Every assignment is mirrored to the worker's WorkProgress, and for hold interactions to the
    /// target's progress reader. GatherAsync sets mainPlayerCache before its first assignment.
    /// Negative values are markers: -1 idle, -2 set by Exit, -3 set by HoldCancel.
    /// </summary>
    public float Progress
    {
        get => progress;
        private set
        {
            progress = value;
            mainPlayerCache.WorkProgress = progress;
            if (IsHold && readerCache != null)
            {
                readerCache._Progress = progress;
            }
        }
    }

    /// <summary>
    /// -1 means no gather is running; GatherAsync writes it back when its loop ends.
    /// </summary>
    private float progress = -1;

    

    private void Start()
    {
        _tipGenerator = new InteractTipGenerator();
    }


    public override string GetButtonString(IInteractTarget interactTarget)
    {
        if (interactTarget is IGatherableObject item)
        {
            var keyCode = InteractService.GetMainPlayerInteractButton(item.InteractId);
        }

        return "FirstAction";
    }

    private string[] storageLevels = Array.Empty<string>();

    /// <summary>
    /// Three slots that line up with NeedItemId, NeedItemId2 and NeedItemId3. SetHaveItemCount
    /// fills them and HaveCount exposes them.
    /// </summary>
    private int[] itemHaveCount = new int[3];  //外部脚本访问缓存点

    public override bool CheckInteract(IInteractTarget interactTarget)
    {
        if (interactTarget is not IGatherableObject gatherBehaviour)
            return false;
        // Water sources skip the CanGather test here. OnInteract still tests CanGather for every
        // target, so a water source whose check fails is offered but then refused with a bubble
        // talk.
        if (!(interactTarget is WaterSourceBehaviour))
        {
            var (giveGather, reason) = gatherBehaviour.CanGather;
            if (!giveGather)
                return false;
        }

        if (gatherBehaviour is IFixableObjectBehaviour { HasFixed: false })
        {
            return false;
        }
        // treeCache is set before the worker and animation checks, so it can point at a tree root
        // even when this method returns false.
        if (gatherBehaviour is TreeRootBehaviour treeRootBehaviour)
        {
            treeCache = treeRootBehaviour;
        }

        if (gatherBehaviour.Worker != null)
        {
            return false;
        }

        // Only one gather at a time: a target that already has a worker, or a director that is
        // still playing, blocks the option.
        if (commonAnimationPlayer.Director != null && commonAnimationPlayer.Director.state == PlayState.Playing)
        {
            return false;
        }

        // The shared cache is overwritten only after every rejection has passed.
        _gatherObjectCache = gatherBehaviour;
        
        var player = CharacterService.GetMainPlayer();
        _tipGenerator.MemberType = player.GetMemberType();  //设置Member的Index
        _tipGenerator.IsHold = IsHold;
        
        //获取交互曲线Tip
        InteractData data = SingletonData.InteractDatabase.GetData(_gatherObjectCache.InteractId);
        // Falls back to the "采集" term when the database has no entry for this interact id.
        _tipGenerator.Term = data != null ? data.Loclizationkey: "采集"; //相对于Json里边的交互类型

        //添加物品地点设置
        UseHomeResources useHomeResources = gatherBehaviour.GameObject.GetComponent<UseHomeResources>();
        storageLevels = useHomeResources != null ? useHomeResources.GetStoragesLevel() : Array.Empty<string>();
        // Refreshes HaveCount each time the option is checked, from this target's storage levels.
        SetHaveItemCount(storageLevels);

        return true;
    }

    public override void OnInteract(IInteractTarget interactTarget, CancellationTokenSource tokenSource)
    {
        // Repeats the full check, because the target and animation state may have changed since
        // the option was shown.
        if (!CheckInteract(interactTarget))
            return;
        if (interactTarget is not IGatherableObject gatherObject)
            return;

        var mainPlayer = CharacterService.GetMainPlayer();
        
        if (mainPlayer is Undying.GameCharacter.IMainPlayerAnling)
        {
            // Only an Anling-type main player is checked for a "CantGather" buff. If it is
            // present, the ban notice is shown with the buff source's level and no command is
            // pushed.
            var buff = mainPlayer.GetBuff("CantGather");
            if (buff != null)
            {
                var level = AnlingService.GetBuffSourceLevel(buff);
                UIService.ShowBanBehaviorInform(buff.BuffSource, level);
                return;
            }
        }

        var openingPerformance = interactTarget as IOpeningPerformance;
        // A failed CanGather turns its reason into a common dialogue term for the bubble talk,
        // then returns.
        var (giveGather, reason) = gatherObject.CanGather;
        if (!giveGather)
        {
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CheckOtherRealityTalk,
                    DialogueService.GetCommonTerms(reason,CharacterService.MainPlayerMemberType));
            return;
        }
            //如果汲水需要塑料瓶做判断
        if (gatherObject.AnimationType == AnimationType.WaterGather)
        {
            var objectTransform = gatherObject.GameObject;
            var useHomeResources = objectTransform.GetComponent<UseHomeResources>();
            string[] storageLevels;
            if (useHomeResources != null)
            {
                storageLevels = useHomeResources.GetStoragesLevel();  
            }
            else
            {
                var currentLevelId = LevelService.GetCurrentLevelId();
                storageLevels = new[] { currentLevelId };
            }
            
            // Looks for an empty bottle in the target's storage levels, or in the current level
            // when the target has no UseHomeResources. A count of 0 shows the need-item bubble for
            // 1 bottle.
            var bottleAmount = InventoryService.GetInventoryItemCount("Item_Material_EmptyBottle_T01", storageLevels);
            if (bottleAmount == 0)
            {
                var needCount = 1.ToString();
                var needItemName = ItemService.GetItemName("Item_Material_EmptyBottle_T01");
                DialogueService.ShowNeedItemBubble(mainPlayer.GetMemberType(), needCount, needItemName);
                return;
            }
        }
        // Cody must have unlocked the skill that matches the animation type. RefillFuel and
        // Peeling need none, and any other type throws.
        if (mainPlayer.GetMemberType() == MemberType.Cody)
        {
            switch (gatherObject.AnimationType)
            {
                case AnimationType.MushroomGather:
                    if(!CodyService.CheckSkillUnlockedOrShowTip(CodyService.IndependentlyGatherPlantSkillLimit))
                        return;
                    break;
                case AnimationType.WaterGather:
                    if(!CodyService.CheckSkillUnlockedOrShowTip(CodyService.IndependentlyGatherWaterSkillLimit))
                        return;
                    break;
                case AnimationType.Wood:
                    if(!CodyService.CheckSkillUnlockedOrShowTip(CodyService.IndependentlyGatherWoodAndMiningSkillLimit))
                        return;
                    break;
                case AnimationType.PumpGasoline:
                    if(!CodyService.CheckSkillUnlockedOrShowTip(CodyService.IndependentlyGatherGasolineSkillLimit))
                        return;
                    break;
                case AnimationType.BrokenCar:
                    if(!CodyService.CheckSkillUnlockedOrShowTip(CodyService.IndependentlyGatherBrokenCarSkillLimit))
                        return;
                    break;
                case AnimationType.RefillFuel:
                case AnimationType.Peeling:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        var commandType = gatherObject.InteractId;
        var token = tokenSource.Token;
        // GatherAsync is wrapped lazily, so it starts only when the player runs the command. The
        // same tokenSource is used, so cancelling the command ends the gather loop.
        var command = new LearnableGeneralCommand(mainPlayer, gatherObject.GameObject)
        {
            CommandType = commandType,
            LazyTask = UniTask.Lazy(() => GatherAsync(mainPlayer, gatherObject, token, openingPerformance)),
            CancelTokenSource = tokenSource
        };
        if (mainPlayer.CheckCanPushCommand(command))
        {
            mainPlayer.PushCommand(command);
        }
    }

    /// <summary>
    /// Runs in this order: take the bottle, register the worker, pick the timeline, turn to face
    /// the target, play and poll until done, then either roll back on cancellation or give the item
    /// and fire events.
    /// </summary>
    private async UniTask GatherAsync(IMainPlayer mainPlayer, IGatherableObject gatherObject, CancellationToken token, IOpeningPerformance openingPerformance = null)
    {
        mainPlayerCache = mainPlayer as Undying.IWorker;
        _gatherObjectCache = gatherObject;
        readerCache = gatherObject as IProgressReader;

        UseHomeResources useHomeResources = gatherObject.GameObject.GetComponent<UseHomeResources>();
        string[] storageLevels;
        if (useHomeResources != null)
        {
            storageLevels = useHomeResources.GetStoragesLevel();
        }
        else
        {
            var currentLevelId = LevelService.GetCurrentLevelId();
            storageLevels = new[] { currentLevelId };
        }
        // Stays ItemInfo.Null unless a bottle is taken, which lets the cancel path know whether to
        // return one.
        var removedItemInfo = ItemInfo.Null;
        if (gatherObject.AnimationType == AnimationType.WaterGather)
        {
            InventoryService.TryProvideInventoryItem("Item_Material_EmptyBottle_T01", 1, storageLevels, out removedItemInfo);
        }
        // Paired later with WorkerGatherFail on cancellation or WorkerGatherFinish on success.
        gatherObject.WorkerGatherStart(mainPlayerCache);
        openingPerformance?.PlayOpeningAnimation();
        
        //播放采集FinalIK动画
        bool useShortAnim = false;
        // useShortAnim is false here, so SetAnimation picks the long directors.
        SetAnimation(gatherObject, useShortAnim);

        await mainPlayer.RotateToAsync(gatherObject.GameObject.transform.position, token);

        // RefillFuel plays no animation, so its progress starts complete.
        Progress = gatherObject.AnimationType == AnimationType.RefillFuel ? 1 : 0;
        if (gatherObject.AnimationType != AnimationType.RefillFuel)
            commonAnimationPlayer.Play(token, mainPlayer);

        // The player's action speed rate, scaled for Cody. For example, a rate of 1.2 with a scale
        // of 0.5 plays the timeline at 0.6 speed.
        var speedRatio = mainPlayer.GetActionSpeedRate();
        if (mainPlayer is ICody)
        {
            speedRatio *= CodyService.GatherSpeedScale;
        }
        
        commonAnimationPlayer.SetSpeed(speedRatio);
        // Polls once per frame. Because GetAnimationProgress divides by 90% of the duration, 0.98
        // is reached at about 88% of the timeline (0.98 × 0.9 = 0.882).
        while (Progress < 0.98f)
        {
            if (token.IsCancellationRequested)
            {
                Exit();
                openingPerformance?.StopPlayOpeningAnimation();
                break;
            }
            Progress = GetAnimationProgress();
            await Task.Yield();
        }

        // After the cancellation break, Exit has left Progress at -2, so this branch also runs on
        // that path.
        if (Progress < 0.98f)
        {
            openingPerformance?.StopPlayOpeningAnimation();
            Exit();
        }
        Progress = -1;

        // On cancellation nothing is given: the target is told the gather failed, the timeline
        // stops, and a bottle taken for water is handed back to the player.
        if (token.IsCancellationRequested)
        {
            gatherObject.WorkerGatherFail();
            commonAnimationPlayer.Stop();
            if (!removedItemInfo.Equals(ItemInfo.Null))
            {
                ItemService.ReturnItem(removedItemInfo, mainPlayer);
            }
            return;
        }
        
        // A Cody water gather can leave the source unconsumed when GatherWaterDontCostWater is
        // set. The gather is recorded in either case.
        bool needConsume = true;
        if (mainPlayer is ICody && gatherObject is WaterSourceBehaviour)
        {
            if (CodyService.GatherWaterDontCostWater)
            {
                needConsume = false;
            }
            
            CodyService.RecordGatherWater();
        }

        var itemInfo = gatherObject.GiveGatherItem(needConsume);

        // A count of 0 means the target gave nothing. For gasoline pumping this plays the
        // no-gasoline bubble.
        if (itemInfo.count == 0)
        {
            if (gatherObject.AnimationType == AnimationType.PumpGasoline)
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CheckOtherRealityTalk,
                    DialogueService.GetCommonTerms("BrokenCar_NoGasoline",mainPlayer.GetMemberType()));
            }
        }
        else
        {
            // Items that the team inventory cannot take are dropped at random points around the
            // target's DropPosition.
            if (!InventoryService.TryReceiveTeamItem(itemInfo))
            {
                //这个则是直接把物品丢向地面了
                ItemService.DropItemAtCircleRandom(itemInfo, gatherObject.DropPosition);
            }
        }
        
        //调用交互事件
        EventService.TriggerInteract(InteractService.GetGatherInteractId(gatherObject),mainPlayer.GetMemberType().ToString());
        // The interact event above fires even when nothing was given. The per-character gather
        // events fire only for a non-zero count, and only for Anling or Cody.
        if (itemInfo.count != 0)
        {
            if (mainPlayer is IAnling)
            {
                EventService.TriggerAnlingGatherEvent(itemInfo.itemId, itemInfo.count);
            }else if (mainPlayer is ICody)
            {
                EventService.TriggerCodyGatherEvent(itemInfo.itemId, itemInfo.count);
            }
        }
        //结束交互点
        commonAnimationPlayer.SetAnchor(null);
        openingPerformance?.StopPlayOpeningAnimation();
        // Clearing the cache afterwards makes NeedItemId and Active report no water cost.
        _gatherObjectCache.WorkerGatherFinish();
        _gatherObjectCache = null;
    }
    
    /// <summary>
    /// Points the shared player at the director for the target's type. Peeling has one director
    /// whatever useShortAnim is, RefillFuel leaves the director unchanged, and any other type
    /// throws.
    /// </summary>
    private void SetAnimation(IGatherableObject gatherObject, bool useShortAnim)
    {
        switch (gatherObject.AnimationType)
        {
            case AnimationType.PumpGasoline:
                commonAnimationPlayer.SetDirector(useShortAnim ? shortGatherGasolineDirector : gatherGasolineDirector);
                break;
            case AnimationType.WaterGather:
                commonAnimationPlayer.SetDirector(useShortAnim ? shortGatherWaterDirector : gatherWaterDirector);
                break;
            case AnimationType.Wood:
                commonAnimationPlayer.SetDirector(useShortAnim ? shortGatherWoodDirector : gatherWoodDirector);
                break;
            case AnimationType.BrokenCar:
                commonAnimationPlayer.SetDirector(useShortAnim ? shortGatherBrokenCarDirector : gatherBrokenCarDirector);
                break;
            case AnimationType.MushroomGather:
                commonAnimationPlayer.SetDirector(useShortAnim ? shortGatherMushroomDirector : gatherMushroomDirector);
                break;
            case AnimationType.Peeling:
                commonAnimationPlayer.SetDirector(peelingDirector);
                break;
            default:
                throw new ArgumentOutOfRangeException();
            case AnimationType.RefillFuel:
                //不需要播放动画
                return;
        }
    }

    /// <summary>
    /// Needs _gatherObjectCache to be set. It stops the timeline, drops the anchor and reports
    /// failure to the target.
    /// </summary>
    private void Exit()
    {
        Progress = -2;
        commonAnimationPlayer.Stop();
        commonAnimationPlayer.SetAnchor(null);
        _gatherObjectCache.WorkerGatherFail();
    }

    /// <summary>
    /// If Progress is exactly 0, it exits and cancels the command at once. Otherwise it marks -3
    /// and jumps the director to 0.5 s before its end so the tail plays out. It waits while the
    /// player's GetProgress stays between 0 and 0.98, then cancels the command and fails the
    /// target.
    /// </summary>
    private async Task HoldCancel()
    {
        var player = this.mainPlayerCache as IMainPlayer;
        if(player is null)
            return;
        if (Progress == 0)
        {
            Exit();
            player.CancelCurrentCommand();
            return;
        }

        Progress = -3;
        commonAnimationPlayer.Director.time = commonAnimationPlayer.Director.duration - 0.5f;
        while (commonAnimationPlayer.GetProgress() > 0 && commonAnimationPlayer.GetProgress() < 0.98f)
        {
            await Task.Yield();
        }
        player.CancelCurrentCommand();
        _gatherObjectCache.WorkerGatherFail();
    }
    
    /// <summary>
    /// Acts on the tree root remembered by the most recent CheckInteract, which may not be the
    /// target being gathered.
    /// </summary>
    public void GatherTreeStart()
    {
        if (treeCache != null)
        {
            treeCache.PlayBranchShakeEffect();
        }
    }
    
    public InteractItemProvideType Type => InteractItemProvideType.InteractCost;

    public bool IsGroup => false;
    public string NeedItemId
    {
        get
        {
            // The only cost this provider reports is one empty bottle, and only while the cached
            // target is a water gather. Slots 2 and 3 are always empty.
            if (_gatherObjectCache == null || _gatherObjectCache.AnimationType != AnimationType.WaterGather)
            {
                return null;
            }
            return "Item_Material_EmptyBottle_T01";
        }
    }

    public int NeedCount => 1;

    public float EnduranceCost => 0;

    public string NeedItemId2 => null;

    public int NeedCount2 => 0;

    public string NeedItemId3 => null;

    public int NeedCount3 => 0;

    public bool UseHomeResource => false;

    public bool Active => _gatherObjectCache is {AnimationType: AnimationType.WaterGather};

    public int[] HaveCount => itemHaveCount;

    /// <summary>
    /// useHomeResource is true in the two named house levels, or when storage levels were given.
    /// Slot 0 counts the current level when the levels are null or empty, the given levels
    /// otherwise, and passes null when useHomeResource is false. Example: in AnLing_House_L1 with
    /// no levels, it counts the current level only. The loop stops after the first slot whose item
    /// id is null or empty, but that slot has already been queried. Since NeedItemId2 is null,
    /// slots 1 and 2 keep their old values.
    /// </summary>
    public void SetHaveItemCount(string[] storageLevels = null)
    {
        string currentLevelId = LevelService.GetCurrentLevelId();
        bool useHomeResource = (currentLevelId == "AnLing_House_L1"
                                || currentLevelId == "AnLing_House_L2"
                                || (storageLevels != null && storageLevels.Length != 0));
        for (int i = 0; i < 3; i++)
        {
            string itemId;
            switch (i)
            {
                case 0:
                    itemId = NeedItemId;
                    // IsGroup is false here, so the plain GetInventoryItemCount branch is the one
                    // taken.
                    itemHaveCount[0] = IsGroup ? 
                        InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels)
                        : InventoryService.GetInventoryItemCount
                            (itemId, true,
                             useHomeResource
                             ? storageLevels is {Length: 0} || storageLevels == null
                             // if storageLevels Null or empty, then we use current level
                             ? new[] {LevelService.GetCurrentLevelId()}
                             : storageLevels
                             // else， we use current level && Anling'Home 
                             : null);
                    break;
                case 1:
                    itemId = NeedItemId2;
                    itemHaveCount[1] = IsGroup ?
                        InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels)
                        : InventoryService.GetInventoryItemCount
                            (itemId, true,
                             useHomeResource
                             ? storageLevels is {Length: 0} || storageLevels == null
                             // if storageLevels Null or empty, then we use current level
                             ? new[] {LevelService.GetCurrentLevelId()}
                             : storageLevels
                             // else， we use current level && Anling'Home 
                             : null);
                    break;
                case 2: //炼金合成表 仅仅安灵家的物品
                    itemId = NeedItemId3;
                    itemHaveCount[2] = IsGroup ?
                        InventoryService.GetInventoryItemCountWithGroupIdConsiderEndurance(itemId, storageLevels)
                        : InventoryService.GetInventoryItemCount
                            (itemId, true,
                             useHomeResource
                             ? new[] { "AnLing_House_L1" }
                             : null);
                    break;
                default:
                    itemId = null; 
                    break;
            }
            if (string.IsNullOrEmpty(itemId))
            {
                break;
            }
        }
    }

    /// <summary>
    /// The int is cast to InteractEffectType. Nothing happens unless the cached target implements
    /// IInteractEffectReceiver.
    /// </summary>
    public void InteractEffectSend(int type)
    {
        if (_gatherObjectCache is IInteractEffectReceiver receiver)
        {
            InteractEffectType effectType = (InteractEffectType) type;
            receiver.InteractEffectReceive(effectType);
        }
    }

    /// <summary>
    /// Returns the director time divided by 90% of the playable duration, so the result can exceed
    /// 1. It returns 0 while the player is not playing. Example: a 5 s asset at 4.41 s gives 4.41 /
    /// 4.5 = 0.98.
    /// </summary>
    private float GetAnimationProgress()
    {
        var duration = commonAnimationPlayer.Director.playableAsset.duration * 0.9f;
        if (!commonAnimationPlayer.Playing)
            return 0;

        var time = commonAnimationPlayer.Director.time;
        return (float)time / (float)duration;
    }
}
}
