/*
 * Runs the partner's job of opening a lock on the Work target. For single-person locks, PrePerform
 * checks that the partner has the needed materials and a tool with enough endurance; it then joins
 * the lock, sets the timed length and picks the unlock animation. Perform drives progress from
 * game time, or for two-person locks just waits until the lock reports unlocked. PostPerform
 * decides by chance whether materials and tool wear are actually spent, unlocks the lock and may
 * grant a bonus material. The tool reference is locked in PrePerform and unlocked again in
 * PostPerform or OnFailed.
 */
using Cysharp.Threading.Tasks;
using SGoap;
using Undying;
using Undying.Actor;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

public class OpenLockAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>, IProgressSource, IPerformingAction, IInteractEffectSender
{
    /// <summary>
    /// Uses the lock's CodyAnchor when there is one. It falls back to the target's own transform
    /// when the target has no ILock or the anchor is null, and to the agent's pose when there is no
    /// Work target.
    /// </summary>
    public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
    {
        get
        {
            GameObject workTarget = Agent.GetGoalTarget("Work") as GameObject;
            if (workTarget == null)
                return (transform.position, transform.forward, .5f);

            if (!workTarget.TryGetComponent(out ILock lockTarget) || lockTarget.CodyAnchor == null)
                return (workTarget.transform.position, workTarget.transform.forward, .5f);

            return (lockTarget.CodyAnchor.position, lockTarget.CodyAnchor.forward, .5f);
        }
    }

    public float MoveSpeed => 3f;

    public bool SetDestinationContinuously => false;

    [SerializeField] private TimelineAnimationPlayerV2 animationPlayer;
    [SerializeField] private PlayableDirector crowbarDirector;
    [SerializeField] private PlayableDirector lockPickDirector;
    [SerializeField] private PlayableDirector bridgeDirector;

    private ObstacleAvoidanceAgent _avoidanceAgent;
    private ILock _targetLock;
    private IProgressReader _reader;
    private uint _unlockStartTime;
    /// <summary>
    /// Stacks taken by ProvideMaterials, shown to the player as consumed items.
    /// </summary>
    private ItemInfo[] providedItems;
    private ItemReference toolItemRef;
    private bool _shouldCostItem;
    /// <summary>
    /// Unlock length in game minutes after the speed rate is applied; Perform converts it to
    /// seconds.
    /// </summary>
    private float _unlockTime;

    /// <summary>
    /// Casts the effect code to InteractEffectType and forwards it to the current lock when that
    /// lock can receive effects; otherwise nothing happens.
    /// </summary>
    public void InteractEffectSend(int type)
    {
        if (_targetLock is IInteractEffectReceiver receiver)
        {
            var effectType = (InteractEffectType)type;
            receiver.InteractEffectReceive(effectType);
        }
    }

    public float Progress { get; private set; }

    /// <summary>
    /// Starts at -1 so that readers see the idle value before any unlock.
    /// </summary>
    private void Start()
    {
        Progress = -1f;
    }

    public void Bind(ObstacleAvoidanceAgent context)
    {
        _avoidanceAgent = context;
    }

    public override bool IsUsable()
    {
        GameObject workTarget = Agent.GetGoalTarget("Work") as GameObject;
        if (workTarget == null)
        {
            return false;
        }
        if (!workTarget.TryGetComponent(out ILock lockTarget))
        {
            return false;
        }
        return base.IsUsable();
    }

    public override bool PrePerform()
    {
        var cody = CharacterService.GetPartnerPlayer();
        // The lock comes from the agent's current goal target, not from the Work key that IsUsable
        // and ActionAnchor read.
        var workTarget = Agent.GetCurrentGoalTarget() as GameObject;
        _targetLock = workTarget.GetComponent<ILock>();
        _reader = workTarget.GetComponent<IProgressReader>();
        // Two-person locks skip all checks here. For other locks materials are only counted here;
        // they are taken in PostPerform.
        if (!_targetLock.IsTwoPersonLock)
        {
            if (_targetLock.WillCostItemCount)
            {
                if (_targetLock.NeedItemIsGroup)
                {
                    if (InventoryService.GetInventoryItemCountWithGroupId(_targetLock.UnlockNeedItemIdOrGroupId) < _targetLock.UnlockCostItemCount)
                    {
                        Debug.LogError("消耗开锁材料失败");
                        return false;
                    }
                }
                else
                {
                    if (InventoryService.GetInventoryItemCount(_targetLock.UnlockNeedItemIdOrGroupId) < _targetLock.UnlockCostItemCount)
                    {
                        Debug.LogError("消耗开锁材料失败");
                        return false;
                    }
                }
            }
            if (_targetLock.WillCostItemEndurance)
            {
                if (_targetLock.NeedItemIsGroup == true)
                {
                    // The found tool is written to toolItemRef and must have at least
                    // UnlockCostItemEndurance left.
                    if (!cody.FindToolWithGroupId(_targetLock.UnlockNeedItemIdOrGroupId, _targetLock.UnlockCostItemEndurance, out toolItemRef))
                    {
                        Debug.LogError("无法获取开锁工具");
                        return false;
                    }
                }
                else
                {
                    if (!cody.FindToolWithItemId(_targetLock.UnlockNeedItemIdOrGroupId, _targetLock.UnlockCostItemEndurance, out toolItemRef))
                    {
                        Debug.LogError("无法获取开锁工具");
                        return false;
                    }
                }
                // A found tool stays locked for the duration of the work, and PostPerform or
                // OnFailed unlock it.
                if (!toolItemRef.Equals(ItemReference.Null))
                    toolItemRef.Lock();
            }
        }
        var worker = cody as IWorker;
        _targetLock.PlayerJoin(worker, _targetLock.IsTwoPersonLock);
        // For two-person locks this action writes no progress to the reader.
        if (_targetLock.IsTwoPersonLock)
        {
            _reader = null;
        }
        _unlockStartTime = TimeService.GetGameTotalSeconds();
        // For example, a 2-minute lock with a speed rate of 1 and an unlock scale of 2 becomes 1
        // minute, which Perform treats as 60 game seconds. Fix locks use BuildSpeedScale instead
        // of the unlock scale.
        _unlockTime = _targetLock.UnLockTimeInMin;
        var rate = cody.GetActionSpeedRate();
        if (_targetLock.IsFix)
        {
            rate *= CodyService.BuildSpeedScale;
        }
        else
        {
            rate *= CodyService.OpenStorageSpotUnlockSpeedScale;
        }
        // For this one interaction the time is not shortened; the build speed scale goes to the
        // animation instead.
        if (_targetLock.InteractId == "InteractData_Repair_BrokenRamp")
        {
            animationPlayer.SetSpeed(CodyService.BuildSpeedScale);
        }
        else
        {
            _unlockTime /= rate;
        }
        Progress = 0;
        // Animation types outside these three keep whatever director the player already has.
        switch (_targetLock.AnimationType)
        {
            case UnlockAnimationType.Crowbar:
                animationPlayer.SetDirector(crowbarDirector);
                break;
            case UnlockAnimationType.LockPick:
                animationPlayer.SetDirector(lockPickDirector);
                break;
            case UnlockAnimationType.Bridge:
                animationPlayer.SetDirector(bridgeDirector);
                break;
        }
        animationPlayer.Play(new System.Threading.CancellationToken(), cody);
        animationPlayer.StartLoop();
        return base.PrePerform();
    }

    public override EActionStatus Perform()
    {
        if (_targetLock.IsTwoPersonLock)
        {
            if (_targetLock.Unlocked == true)
            {
                return EActionStatus.Success;
            }
            return EActionStatus.Running;
        }
        var current = TimeService.GetGameTotalSeconds();
        // For example, with a start of 1000 and 60 seconds in total, a current time of 1030 gives
        // 0.5. At 1060 or later progress is set to exactly 1 and the action succeeds.
        var totalSeconds = _unlockTime * 60f;
        var unlockEndTime = _unlockStartTime + totalSeconds;
        if (current < unlockEndTime)
        {
            var p = (current - _unlockStartTime) / totalSeconds;
            Progress = p;
            if (_reader != null)
            {
                _reader._Progress = Progress;
            }
        }
        else
        {
            Progress = 1f;
            if (_reader != null)
            {
                _reader._Progress = Progress;
            }
        }
        if (Progress >= 1f)
        {
            return EActionStatus.Success;
        }
        return EActionStatus.Running;
    }

    /// <summary>
    /// A two-person lock may be abandoned as soon as the main player has no running command;
    /// otherwise the base rule applies.
    /// </summary>
    public override bool CanAbort()
    {
        if (_targetLock != null && _targetLock.IsTwoPersonLock)
        {
            var mainPlayer = CharacterService.GetMainPlayer();
            if (mainPlayer.CurrentCommand == null || mainPlayer.CurrentCommand.Running == false)
            {
                return true;
            }
        }
        return base.CanAbort();
    }

    public override bool PostPerform()
    {
        var cody = CharacterService.GetPartnerPlayer();
        _targetLock.PlayerExit(cody as IWorker);
        if (!_targetLock.IsTwoPersonLock)
        {
            // Costs are spent when the lock carries a CantFreeHandOpenTag or the roll is at least
            // OpenLockNotCostItemPossibility, and always for fix locks. For example, with a
            // possibility of 0.3, a roll of 0.2 spends nothing.
            var r = UnityEngine.Random.Range(0, 1f);
            _shouldCostItem = (_targetLock.GameObject.TryGetComponent(out CantFreeHandOpenTag _) == true || r >= CodyService.OpenLockNotCostItemPossibility);
            if (_targetLock.IsFix == true)
            {
                _shouldCostItem = true;
            }

            if (_targetLock.WillCostItemCount && _shouldCostItem)
            {
                // Stock is checked again here because PrePerform only counted it. On a shortfall
                // the method returns false before the lock is unlocked.
                bool provided = ProvideMaterials();

                if (!provided)
                {
                    Debug.LogError("消耗开锁材料失败");
                    return false;
                }
                UIService.ShowConsumeItems(providedItems, _targetLock.GameObject.transform.position);
            }
            if (_targetLock.WillCostItemEndurance)
            {
                // Tool wear applies only when costs are spent, but the tool is unlocked either
                // way.
                if (_shouldCostItem)
                    toolItemRef.ChangeEndurance(-_targetLock.UnlockCostItemEndurance);
                toolItemRef.Unlock();
            }
            _targetLock.Unlock();
            // A storage spot inside the unlocked content that needs opening and isn't open yet is
            // opened at once.
            var openSpot = this._targetLock.LockedContent.GetComponentInChildren<StorageSpotBehaviour>();
            if (openSpot != null && openSpot.NeedOpen && openSpot.Opened == false)
            {
                openSpot.Open();
            }
        }
        Progress = -1;
        if (_reader != null)
        {
            _reader._Progress = Progress;
        }
        _reader = null;
        animationPlayer.Stop();
        // A non-fix lock may, with chance OpenLockGetGearPossibility, grant one material picked
        // uniformly from this list. It goes to the team inventory, or is dropped nearby if the
        // inventory won't take it.
        if (!_targetLock.IsFix && UnityEngine.Random.Range(0, 1f) < CodyService.OpenLockGetGearPossibility)
        {
            string[] gearItemIds = { "Item_Material_Scrap_T01", "Item_Material_Gear_T01", "Item_Material_IronPlate_T01", "Item_Material_Steel_Bar_T01" };
            var gearItem = ItemService.CreateItemInfo(gearItemIds[Random.Range(0, gearItemIds.Length)], 1);
            if (!InventoryService.TryReceiveTeamItem(gearItem))
            {
                ItemService.DropItemAtCircleRandom(gearItem, transform.position, 1f);
            }
        }
        EventService.TriggerInteract(InteractService.GetOpenLockInteractId(_targetLock), cody.GetMemberType().ToString());
        if (!_targetLock.IsTwoPersonLock)
        {
            EventService.TriggerCodyOpenLockEvent();
        }
        DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.OnUnlockSuccessful);
        Agent.SetGoalTarget("Work", null);
        _targetLock = null;
        return base.PrePerform();
    }

    /// <summary>
    /// Returns at once when no lock is held. For single-person locks the tool is released and,
    /// unless Progress is already -3, -1 is written to the reader; both branches clear the goal and
    /// the lock.
    /// </summary>
    public override void OnFailed()
    {
        if (_targetLock == null)
        {
            return;
        }
        var cody = CharacterService.GetPartnerPlayer();
        _targetLock.PlayerExit(cody as IWorker);
        animationPlayer.StopLoop(true);
        if (!_targetLock.IsTwoPersonLock)
        {
            if (_targetLock.WillCostItemEndurance)
            {
                if (!toolItemRef.Equals(ItemReference.Null))
                {
                    toolItemRef.Unlock();
                }
            }
            _targetLock = null;
            Agent.SetGoalTarget("Work", null);
            if (Progress == -3)
            {
                _reader = null;
                return;
            }
            Progress = -1;
            if (_reader != null)
            {
                _reader._Progress = Progress;
            }
            _reader = null;
        }
        Agent.SetGoalTarget("Work", null);
        _targetLock = null;
    }

    /// <summary>
    /// Takes the lock's cost after a fresh stock check and stores the taken stacks in providedItems
    /// for the consume display. It returns false without taking anything when stock is short.
    /// </summary>
    private bool ProvideMaterials()
    {
        if (_targetLock.NeedItemIsGroup == true)
        {
            if (InventoryService.GetInventoryItemCountWithGroupId(_targetLock.UnlockNeedItemIdOrGroupId) < _targetLock.UnlockCostItemCount)
            {
                return false;
            }
            providedItems = InventoryService.ProvideInventoryGroupItem(_targetLock.UnlockNeedItemIdOrGroupId, _targetLock.UnlockCostItemCount);
            return true;
        }
        else
        {
            if (InventoryService.GetInventoryItemCount(_targetLock.UnlockNeedItemIdOrGroupId) < _targetLock.UnlockCostItemCount)
            {
                return false;
            }
            // A single item id yields one ItemInfo, which is wrapped as a one-element array so
            // that both branches fill providedItems the same way.
            InventoryService.TryProvideInventoryItem(_targetLock.UnlockNeedItemIdOrGroupId, _targetLock.UnlockCostItemCount, null, out var itemInfo);
            providedItems = new ItemInfo[] { itemInfo };
            return true;
        }
    }
}
