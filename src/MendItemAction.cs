/*
 * Runs the partner's item-mending job at a disassemble platform as a planner action, in one of two
 * modes that IsUsable picks from the partner's work info. As main worker it takes materials up
 * front, times the work against game time, and finally repairs the item and pays power. As helper
 * it only joins the platform and waits for the main player's command to finish. IsUsable must run
 * before PrePerform, since it sets the mode flag and the progress reader, and Setup must supply
 * the command before PostPerform or OnFailed report completion or abort. Progress is copied to the
 * target's reader: 0 to 1 while working, -1 after success and -3 after failure.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using SGoap;
using Undying;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;

public class MendItemAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>, IProgressSource, IPerformingAction
{
    /// <summary>
    /// Where the agent stands and faces for this work: the target's CodyAnchor when the Work target
    /// has an IWorkTarget, the target's own transform when it has none, and the agent's own pose
    /// when no Work target is set.
    /// </summary>
    public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
    {
        get
        {
            GameObject workTarget = Agent.GetGoalTarget("Work") as GameObject;
            if (workTarget == null)
                return (transform.position, transform.forward, 0.5f);

            if (!workTarget.TryGetComponent(out IWorkTarget workingTarget))
                return (workTarget.transform.position, workTarget.transform.forward, 0.5f);

            return (workingTarget.CodyAnchor.position, workingTarget.CodyAnchor.forward, 0.5f);
        }
    }

    public float MoveSpeed => 3f;

    public bool SetDestinationContinuously => false;

    public float Progress { get; private set; }

    [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
    [SerializeField] private StringConstant craftSuccessEvent;
    [SerializeField] private StringConstant craftFailedEvent;

    private ObstacleAvoidanceAgent avoidanceAgent;
    private IDisassemblePlatform platform;
    private IProgressReader reader;
    /// <summary>
    /// Items actually taken from the inventory by a main-worker PrePerform; OnFailed hands each of
    /// these back to the main player.
    /// </summary>
    private List<ItemInfo> providedItems = new List<ItemInfo>();
    /// <summary>
    /// Game seconds at which the timed work began; Perform measures elapsed time from here and
    /// divides it by totalTime.
    /// </summary>
    private float startTime;
    private float totalTime;
    private bool _isHelp;
    private string _mendingItemId;
    private PartnerDisassembleCommand _disassembleCommand;

    public void Setup(PartnerDisassembleCommand disassembleCommand)
    {
        _disassembleCommand = disassembleCommand;
    }

    public void Bind(ObstacleAvoidanceAgent context)
    {
        avoidanceAgent = context;
    }

    /// <summary>
    /// Besides gating, this sets _isHelp and reader for PrePerform. The Work target must carry an
    /// IDisassemblePlatform, and the partner's work info must be MendItem (main worker) or
    /// HelpMendItem (helper); any other value refuses the action.
    /// </summary>
    public override bool IsUsable()
    {
        GameObject goalTarget = Agent.GetGoalTarget("Work") as GameObject;
        if (goalTarget == null)
        {
            return false;
        }
        if (!goalTarget.TryGetComponent(out IDisassemblePlatform platform))
        {
            return false;
        }
        var cody = CharacterService.GetPartnerPlayer();
        var workInfo = cody.GetWorkInfo();
        if (workInfo != "MendItem")
        {
            if (workInfo != "HelpMendItem")
            {
                return false;
            }
            _isHelp = true;
        }
        else
        {
            _isHelp = false;
        }
        reader = goalTarget.GetComponent<IProgressReader>();
        return base.IsUsable();
    }

    public override bool PrePerform()
    {
        var cody = CharacterService.GetPartnerPlayer();

        // The base length is 600 game seconds divided by the speed rate. For example, a rate of
        // 1.2 times an enhance scale of 1.25 gives 1.5, so 400 seconds; an efficiency-level-1
        // platform with a rate of 0.5 would then cut that to 200.
        totalTime = 600f;
        float actionSpeedRate = cody.GetActionSpeedRate() * CodyService.DisassembleMendEnhanceSpeedScale;
        totalTime /= actionSpeedRate;

        animationPlayer.Play(new System.Threading.CancellationToken(), cody);
        animationPlayer.GetComponent<TimelineLooper>().StartLoop();
        var workTarget = Agent.GetGoalTarget("Work") as GameObject;
        platform = workTarget.GetComponent<IDisassemblePlatform>();

        // The efficiency calls exist only on the concrete DisassemblePlatformBehaviour, so this
        // expects the platform to be that type.
        var platformBehaviour = platform as DisassemblePlatformBehaviour;
        totalTime *= platformBehaviour.GetEfficencyLevel() == 1 ? platformBehaviour.GetDisassembleEfficencyRate() : 1;
        _mendingItemId = platform.MendingItem.itemId;
        if (_isHelp == false)
        {
            // Emptied first, so a run that fails the checks below gives back nothing of an
            // earlier run.
            providedItems = new List<ItemInfo>();
            var maxEndurance = ItemService.GetMaxEndurance(platform.MendingItem);
            var costs = platform.GetMendItemMaterialCost(_mendingItemId, platform.MendingItem.endurance, maxEndurance);
            // With chance ReduceMendMaterialPossibility the cost list goes through
            // RandomReduceMendMaterial first, so the stock check and the taking below both see the
            // list after that call.
            if (Random.Range(0f, 1f) < CodyService.ReduceMendMaterialPossibility)
            {
                CodyService.RandomReduceMendMaterial(in costs);
            }
            // Every cost is checked against the current level's stock before anything is taken. A
            // shortfall therefore returns false with the inventory untouched and the platform not
            // yet joined.
            foreach (var cost in costs)
            {
                if (InventoryService.GetInventoryItemCount(cost.itemId, new[] { LevelService.GetCurrentLevelId() }) < cost.count)
                {
                    Debug.LogError("材料不足");
                    return false;
                }
            }
            platform.MainWorkerJoin(cody.Entity);
            // Only costs that the inventory actually provides are recorded, and these are what
            // OnFailed returns.
            foreach (var cost in costs)
            {
                if (InventoryService.TryProvideInventoryItem(cost, new[] { LevelService.GetCurrentLevelId() }, out var itemInfo))
                {
                    providedItems.Add(itemInfo);
                }
            }
            this.Progress = 0;
            if (reader != null)
            {
                reader._Progress = Progress;
            }
            // The clock starts only after joining and paying, so the timer covers just the work
            // itself.
            startTime = TimeService.GetGameTotalSeconds();
            platform.PlayUpgradeSound(true, platform.Entity.transform.position, 1);
        }
        else
        {
            platform.HelpWorkerJoin(cody.Entity);
        }
        return base.PrePerform();
    }

    public override EActionStatus Perform()
    {
        // Helper mode has no timer of its own. It keeps running while the main player's current
        // command runs, and it succeeds once there is no command or that command has stopped.
        if (_isHelp == true)
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            if (mainPlayer.CurrentCommand != null && mainPlayer.CurrentCommand.Running)
            {
                return EActionStatus.Running;
            }
            return EActionStatus.Success;
        }
        else
        {
            // For example, 100 seconds after a start with totalTime 400, p is 0.25. The action
            // also ends early as soon as the platform stops mending.
            var p = (TimeService.GetGameTotalSeconds() - startTime) / totalTime;
            this.Progress = p;
            if (reader != null)
            {
                reader._Progress = Progress;
            }
            if (p >= 1f || platform.IsMendingItem == false)
            {
                return EActionStatus.Success;
            }
            return EActionStatus.Running;
        }
    }

    public override bool PostPerform()
    {
        // Reports completion to the command given in Setup; this happens in both modes.
        _disassembleCommand.SetComplete();
        var cody = CharacterService.GetPartnerPlayer();
        animationPlayer.GetComponent<TimelineLooper>().StopLoop(true).Forget();
        Progress = -1;
        if (reader != null)
        {
            reader._Progress = Progress;
        }
        if (_isHelp == false)
        {
            // The mended item comes from the command's WorkingItem. Power is charged from its
            // endurance before DoMend changes that endurance.
            var itemInfo = _disassembleCommand.WorkingItem;
            var maxEndurance = ItemService.GetMaxEndurance(itemInfo);
            var costPower = platform.GetMendPowerCost(itemInfo.itemId, itemInfo.endurance, maxEndurance);
            (platform as IDevice).CostPower(costPower);
            // This is read before DoMend, so only an item that had zero endurance going in gets
            // the extra max endurance from reinforcement after mending.
            var reachFullEndurance = itemInfo.endurance == 0f;
            platform.DoMend(ref itemInfo);
            if (reachFullEndurance)
            {
                CodyService.AddAdditionalMaxEnduranceFromReinforce(ref itemInfo);
            }
            // When the team inventory won't take the item, it is dropped instead in a circle of
            // radius 1 around this action.
            if (!InventoryService.TryReceiveTeamItem(itemInfo))
            {
                ItemService.DropItemAtCircleRandom(itemInfo, transform.position, 1f);
            }
            platform.MainWorkerExit();
            platform.WorkSuccess();
            EventService.TriggerInteract("InteractData_Repair_Plat_Disassemble", cody.GetMemberType().ToString());
            platform.PlayUpgradeSound(true, platform.Entity.transform.position, 0);
        }
        else
        {
            platform.HelpWorkerExit();
            EventService.TriggerInteract("InteractData_Fix_CodyHelp", "Both");
        }
        EventService.Trigger(craftSuccessEvent.Value, "Cody", 1, _mendingItemId);
        EventService.TriggerMendItemEvent(cody.GetMemberType(), _mendingItemId);
        DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.OnUnlockSuccessful);
        // Clearing the references, the Work target and the work info ends this job, so IsUsable
        // fails until a new Work target is set.
        reader = null;
        platform = null;
        Agent.SetGoalTarget("Work", null);
        cody.SetWorkInfo(null);
        return base.PostPerform();
    }

    /// <summary>
    /// On abort the command is marked aborted and the reader gets -3. A main worker leaves the
    /// platform and has each recorded material returned to the main player, while a helper only
    /// leaves.
    /// </summary>
    public override void OnFailed()
    {
        _disassembleCommand.SetAborted();
        animationPlayer.GetComponent<TimelineLooper>().StopLoop(true).Forget();
        Progress = -3f;
        if (reader != null)
        {
            reader._Progress = Progress;
        }
        if (_isHelp == false)
        {
            platform.MainWorkerExit();
            var mainPlayer = CharacterService.GetMainPlayer();
            foreach (var itemInfo in providedItems)
            {
                ItemService.ReturnItem(itemInfo, mainPlayer);
            }
            platform.PlayUpgradeSound(false, platform.Entity.transform.position, 0);
        }
        else
        {
            platform.HelpWorkerExit();
        }
        EventService.Trigger(craftFailedEvent.Value, "Cody");
        reader = null;
        platform = null;
        Agent.SetGoalTarget("Work", null);
        var cody = CharacterService.GetPartnerPlayer();
        cody.SetWorkInfo(null);
    }
}
