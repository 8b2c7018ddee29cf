/*
 * Drives a partner character that the AI agent and the main player both steer: it moves along
 * NavMesh paths, takes and cancels commands, uses the shared inventory for tools and food, keeps
 * HP, hunger, thirst and buffs on the underlying Character, and handles dying and rescue. Most
 * state checks read the GOAP agent's current action or the hierarchical state machine's active
 * state by name ("Normal", "Crouch", "OpenLock", "HoldHands"). Subclasses must call
 * HoldHandsStateSetup and HurtStateSetup on the state machine before those states can be entered.
 * Awake has to run before any pathing or help-timer call, because it allocates the path buffers
 * and the stopwatch those members use.
 */
using System;
using Cysharp.Threading.Tasks;
using Undying.Actors;
using Undying.GameData;
using Undying.Service;

using UnityEngine.AI;
using Undying.CharacterAttributes;
using System.Threading;
using System.Linq;
using Undying.Buff;
using Undying.GameCharacter;
using Undying.AI;
using Undying.GameCharacter.Buff;
using Undying.HFSM;
using Undying.Inventory;
using Undying.Utils;
using Undying.World;
using UnityAtoms.BaseAtoms;
using Undying.Item;
using SF;

namespace Undying
{
    using System.Diagnostics;
    using SGoap;
    using Undying.GameCharacter.Player;
    using UnityEngine;
    using Debug = UnityEngine.Debug;

    public abstract class PartnerCharacterController<T> : MotherAndSonCharacterController<T>, IPartner
        where T : PlayerCharacter
    {
        /// <summary>
        /// Supplies the anchor that the hold-hands Move sub-state follows on each entry.
        /// </summary>
        [SerializeField] private HoldHandService holdHandService;
        /// <summary>
        /// Shared distance between the two characters; the hold-hands transitions compare it
        /// against 5 to enter and 1.5 to drop back from Hold to Move.
        /// </summary>
        [SerializeField] protected FloatVariable anlingCodyDistance;
        [SerializeField] private BoolReference inDream;

        [SerializeField] protected NavMeshAgent navMeshAgent;
        [SerializeField] protected Animator animator;
        [SerializeField] protected Agent aiAgent;
        [SerializeField] protected SearchTargetController searchTargetCtrl;
        /// <summary>
        /// Point the main player's hand reaches for, exposed through HandPosition.
        /// </summary>
        [SerializeField] private Transform otherHoldHandsAnchor;
        [SerializeField] private StringPairEvent receiveItemEvent;
        /// <summary>
        /// Seconds after the help stopwatch starts during which NeedHelp stays true.
        /// </summary>
        [SerializeField] protected FloatReference helpWindowTime;
        [SerializeField] protected DyingController dyingController;
        [SerializeField] private HoldHandCommandState holdHandCommandState;
        [SerializeField] private MoveState holdHandMoveState;
        [SerializeField] protected HoldHandState holdHandState;
        [SerializeField] protected HurtState hurtState;
        /// <summary>
        /// When set, NeedHelp is true regardless of the timer or dying state.
        /// </summary>
        [SerializeField] private bool forceNeedHelp;
        /// <summary>
        /// HP granted by RecoverFromDying after a completed rescue; it passes through
        /// AddAttributeValue, so LockHP blocks it.
        /// </summary>
        [SerializeField] private FloatReference rescueRecoverHp;
        [SerializeField] protected HoldHandsController holdHandsController;

        public override CharacterType CharacterType => CharacterType.Cody;

        public override Vector3 Position
        {
            get => this.transform.position;
            // Routed through SetPosition so the NavMeshAgent's internal position follows the
            // transform whenever the agent is enabled.
            set => SetPosition(value);
        }

        public bool LockHP { get; set; }
        public Animator Animator => this.animator;

        /// <summary>
        /// Items are blocked while stunned, dead or dying.
        /// </summary>
        public virtual bool CanUseItem => !IsStun && !Dead && !IsDying;

        public Vector3 CommandDestination { get; set; }

        public bool CommandMode { get; private set; }

        public float CommandMoveSpeed
        {
            // Fixed at 3; the setter discards every value.
            get => 3;
            set { }
        }

        public Vector3 HandPosition => otherHoldHandsAnchor.position;

        public virtual bool InDanger { get; }

        public bool IsActive => this.gameObject.activeSelf;

        public bool IsIdle => aiAgent.CurrentAction is IdleAction;

        public bool IsRunning => aiAgent.CurrentAction is FollowAction;

        public bool IsCrafting => aiAgent.CurrentAction is CraftAction;

        public bool IsPoisoned { get; protected set; }

        public virtual bool IsSickness => false;

        public bool IsSneaking { get; protected set; }

        public bool IsStinky { get; protected set; }

        public virtual bool IsWeak => false;

        public GameObject LastAttacker { get; protected set; }

        /// <summary>
        /// HP is stored as a float attribute and rounded to the nearest int for display, so 49.5
        /// reads as 50 (Mathf.RoundToInt rounds halves to even).
        /// </summary>
        public override int Hp => Mathf.RoundToInt(GetAttributeValue(AttributeId.Hp));
        /// <summary>
        /// The limit is read from CodyService's range, not from this Character's own range that
        /// RefreshHpRange writes.
        /// </summary>
        public override int HpUpperLimit => (int)CodyService.GetAttributeRange(AttributeId.Hp).y;

        public virtual bool AllowMove => true;

        public virtual Vector3 Velocity { get; } = Vector3.zero;


        public void PreSofaPlay()
        {
            // Replans unless the agent is already in one of the two sofa-sitting actions, so a sit
            // already underway is not interrupted.
            if (aiAgent.CurrentAction is not CodySitOnSofaAction && aiAgent.CurrentAction is not AnlingSitOnSofaActon)
            {
                ForceRePlan();
            }

            // The second argument forces the switch back to "Normal" even from states that would
            // otherwise hold it.
            if (_stateMachine.ActiveState.name != "Normal")
            {
                _stateMachine.RequestStateChange("Normal", true);
            }
        }

        public void AfterSofaPlay(GameObject sofaGo)
        {
            // Runs only when the agent is not sitting; it snaps the character onto the sofa. dir
            // lies one unit behind the sofa along its forward axis, so RotateTo turns the
            // character to face against the sofa's forward direction.
            if (this.aiAgent.CurrentAction is not CodySitOnSofaAction && this.aiAgent.CurrentAction is not AnlingSitOnSofaActon)
            {
                var sb = sofaGo.GetComponent<SofaBehaviour>();
                var pos = sb.transform.position;
                SetPosition(pos);
                var dir = pos - sb.transform.forward;
                RotateTo(dir);
            }
        }

        public void ClearNeedHelp()
        {
            // Stopping the stopwatch makes NeedHelp depend only on forceNeedHelp and the
            // dying/rescue state.
            this._needHelpTimer.Stop();
        }

        public virtual bool CanBeCheck { get; }

        /// <summary>
        /// Counts as following both during FollowAction itself and while walking to an action
        /// anchor whose next action is FollowAction.
        /// </summary>
        public bool IsFollow => aiAgent.CurrentAction is MoveAndRotateToNextActionAnchorAction { NextAction: FollowAction }
                                || aiAgent.CurrentAction is FollowAction;


        public virtual bool IsInHidePoint { get; }

        public virtual bool IsSitOnSofa => false;

        protected PartnerCharacterController()
        {
        }

        /// <summary>
        /// Shared result instances, so each command check returns one of these two objects and
        /// allocates nothing.
        /// </summary>
        private CanPushCommand _canPushCommand = new CanPushCommand();
        private BusyCantPushCommand _busyCantPushCommand = new BusyCantPushCommand();

        /// <summary>
        /// Checked in order: the forced flag, then a running stopwatch younger than helpWindowTime,
        /// then dying with no rescue underway. For example, with a window of 10 seconds, the timer
        /// at 4 seconds gives true, and at 12 seconds the result falls through to the dying check.
        /// </summary>
        public bool NeedHelp =>
            this.forceNeedHelp 
                ? true 
                : this._needHelpTimer.IsRunning
                  && this._needHelpTimer.Elapsed.TotalSeconds < this.helpWindowTime
                    ? true
                    : NeedBeRescued && !BeRescuing;

        /// <summary>
        /// Holds the current destination, reusable path and 16-slot corner buffer for MoveToward.
        /// It is filled in Awake.
        /// </summary>
        private PathInfo _pathInfo;
        /// <summary>
        /// Separate path used only by CheckCanArrive, so reachability queries leave the path that
        /// MoveToward is following untouched.
        /// </summary>
        NavMeshPath _queryPath;
        protected Stopwatch _needHelpTimer;
        private RescueContext _rescueTargetContext;

        public override bool MoveToward(Vector3 destination, float speed, float deltaTime, float stopDistance)
        {
            // With the agent disabled the character does not move, and the caller sees "not
            // arrived".
            if (!this.navMeshAgent.isActiveAndEnabled)
            {
                return false;
            }

            navMeshAgent.speed = speed;

            // Repaths when the agent has no path or the target moved more than 0.1 units. If
            // CalculatePath fails, the previous path and destination are kept.
            if (!navMeshAgent.hasPath || (Vector3.Distance(destination, _pathInfo.Destination) > 0.1f))
            {
                if (CalculatePath(destination, _pathInfo.Path))
                {
                    navMeshAgent.ResetPath();
                    _pathInfo.Destination = destination;
                    // GetCornersNonAlloc stores at most the 16 corners that fit the buffer and
                    // returns how many it wrote.
                    _pathInfo.CornerCount = _pathInfo.Path.GetCornersNonAlloc(_pathInfo.Corners);
                    navMeshAgent.SetPath(_pathInfo.Path);
                }
            }

            var currPos = this.transform.position;
            Vector3 steerTargetOffset = this.navMeshAgent.steeringTarget - currPos;
            var steerTargetDir = steerTargetOffset.normalized;
            // A zero offset, meaning the agent is already at its steering target, would make
            // LookRotation degenerate, so rotation is skipped.
            if (steerTargetDir.magnitude > 0)
            {
                steerTargetDir.y = 0;
                // Turns at up to 360 degrees per second toward the flattened steering direction,
                // so a 90 degree turn takes a quarter second.
                this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation,
                    Quaternion.LookRotation(steerTargetDir, Vector3.up), 360 * deltaTime);
            }

            Debug.DrawLine(currPos, currPos + steerTargetDir);

            // Arrival is measured against the end of the path recorded in _pathInfo rather than
            // the requested destination, which can differ when the path ends short of it.
            return Vector3.Distance(transform.position, _pathInfo.PathEndPos) < stopDistance;
        }

        public virtual void SetPosition(Vector3 targetPos)
        {
            if (this.navMeshAgent.isActiveAndEnabled)
            {
                // Warp moves the agent and clears its path. Setting the transform while the agent
                // is enabled would be undone by the agent.
                navMeshAgent.Warp(targetPos);
            }
            else
            {
                this.transform.position = targetPos;
            }
        }

        public void Move(Vector3 offset)
        {
            this.navMeshAgent.Move(offset);
        }

        public void AddAttributeValue(string attributeId, float deltaValue, AttributeChangeType attributeChangeType = AttributeChangeType.None, string detail = null)
        {
            // Only HP is locked; every other attribute still changes.
            if (LockHP && attributeId == AttributeId.Hp)
            {
                return;
            }

            var currValue = GetAttributeValue(attributeId);
            var newValue = currValue + deltaValue;
            SetAttributeValue(attributeId, newValue);

            // Reports both the old and new value, together with the change type and detail, so
            // listeners can compute the delta themselves.
            CharacterService.HandleAttributeChange(CharacterService.PartnerMemberType, attributeId, currValue, newValue, attributeChangeType, detail);
        }

        public void AddSlot(int count) {}

        public virtual bool RottenFoodReduceHp => true;

        public virtual void ApplyFoodEffect(string itemId)
        {
            FoodData usedItem = GetFoodData(itemId);
            (float applyValue, float adjustValue) = ItemService.GetHpRecoverValue(itemId, usedItem);
            // HP changes unless the food would lower HP and this subclass opts out of rotten-food
            // damage. Healing and neutral food always apply.
            if (!(applyValue < 0) || RottenFoodReduceHp)
            {
                var hpChangeValue = applyValue + adjustValue;
                ChangeBaseAttributeValue(AttributeId.Hp, hpChangeValue, itemId);
            }

            // Only positive base recovery is shared. The shared amount includes the adjustment,
            // for example 10 + 2 = 12.
            if (applyValue > 0)
            {
                var shareRate = 0f;
                // Sums Rate across every ShareHpRecoverBuff on the world's cody; two buffs at 0.25
                // give 0.5. ToArray works on a snapshot of the buff list.
                foreach (var buff in GameWorldBase.Instance.cody.Buffs.ToArray())
                {
                    if(buff is ShareHpRecoverBuff shareHpRecoverBuff)
                        shareRate += shareHpRecoverBuff.Rate;
                }

                var player = CharacterService.GetMainPlayer();
                if (shareRate > 0 && player != null)
                {
                    CharacterService.ShareHpRecoverToPlayer(player, applyValue + adjustValue, shareRate);
                }
            }
            
            
            // Health, hunger and thirst are applied unconditionally and each is tagged as an Item
            // change with the item id.
            ChangeBaseAttributeValue(AttributeId.Health, usedItem.Health, itemId);

            (float applyHungryValue, float adjustHungryValue) = ItemService.GetHungryRecoverValue(itemId, usedItem);
            ChangeBaseAttributeValue(AttributeId.Hunger, applyHungryValue + adjustHungryValue, itemId);

            (float applyThirstyValue, float adjustThirstyValue) = ItemService.GetThirstyRecoverValue(itemId, usedItem);
            ChangeBaseAttributeValue(AttributeId.Thirsty, applyThirstyValue + adjustThirstyValue, itemId);

            // An empty BufferId means the food carries no buff.
            if (!String.IsNullOrEmpty(usedItem.BufferId))
            {
                var itemBuff = SingletonData.BuffDatabase.GetBuff(usedItem.BufferId);
                AddBuff(itemBuff);
            }
        }

        protected virtual FoodData GetFoodData(string usedItemId)
        {
            return SingletonData.FoodDatabase.GetFoodData(usedItemId);
        }

        public virtual bool CanTeleport
        {
            get
            {
                var currCommand = CurrentCommand;

                // A running command always blocks teleporting.
                if (currCommand != null && currCommand.Running)
                {
                    return false;
                }

                // Only idle-like or plain movement actions allow teleporting; any other current
                // action, such as following or crafting, returns false.
                if (aiAgent.CurrentAction is null
                    || aiAgent.CurrentAction is IdleAction
                    || aiAgent.CurrentAction is MoveAndRotateToNextActionAnchorAction
                    || aiAgent.CurrentAction is CrouchAction
                    || aiAgent.CurrentAction is CharacterMoveAndRotateAction
                    || aiAgent.CurrentAction is WanderAction)
                {
                    return true;
                }

                return false;
            }
        }

        public void CancelCurrentCommand()
        {
            var currCommand = this.CurrentCommand;
            // Does nothing when there is no command or it has already finished.
            if (currCommand == null || !currCommand.Running) return;

            if (this.CurrentCommand is CharacterCommandBase commandBase)
            {
                // Command-base commands are only marked aborted and stay assigned until
                // PushCommand replaces them. Other command types are dropped at once.
                commandBase.SetAborted();
            }
            else
            {
                this.CurrentCommand = null;
            }
        }

        public bool CheckCanArrive(Vector3 pos)
        {
            var result = navMeshAgent.CalculatePath(pos, _queryPath);
            // A partial or invalid path counts as unreachable, even if CalculatePath returned
            // true.
            return result && _queryPath.status == NavMeshPathStatus.PathComplete;
        }

        public virtual bool CheckCanEatFood(ItemReference itemRef)
        {
            return true;
        }

        public virtual bool CheckCanEquipItem(ItemReference itemRef)
        {
            return false;
        }

        public bool CheckCanPushCommand(ICharacterCommand command)
        {
            var result = this.CheckCanPushCommandInternal(command);
            // Only the CanPushCommand result means yes; any other result type, including the busy
            // one, means no.
            return result is CanPushCommand;
        }

        protected virtual CheckCanPushCommandResult CheckCanPushCommandInternal(ICharacterCommand command)
        {
            var currCommand = CurrentCommand;
            // Busy while a command is running or while the state machine is outside "Normal", for
            // example holding hands or hurt.
            if (currCommand is { Running: true } || _stateMachine.ActiveState.name != "Normal")
            {
                return _busyCantPushCommand;
            }

            return _canPushCommand;
        }
        /// <summary>
        /// Result base type, so overrides can return reasons other than the two shown while
        /// CheckCanPushCommand still collapses them to a bool.
        /// </summary>
        public abstract class CheckCanPushCommandResult
        {
        }

        public class CanPushCommand : CheckCanPushCommandResult
        {
        }
        
        public class BusyCantPushCommand : CheckCanPushCommandResult
        {
        }
        
        public virtual void PushCommand(ICharacterCommand command)
        {
            // Cancels before replacing, so a running command is aborted before the new one is
            // accepted.
            this.CancelCurrentCommand();

            CurrentCommand = command;

            if (this.CurrentCommand is CharacterCommandBase commandBase)
            {
                commandBase.SetAccept();
            }
        }

        public bool CheckItemEnough(string itemId, int count)
        {
            var cnt = this.GetCanProvideCount(itemId);
            return cnt >= count;
        }

        public void Destroy()
        {
            GameObject.Destroy(this.gameObject);
        }

        public void EnterCommandMode()
        {
            // The destination starts at the current spot, so command mode begins by standing
            // still.
            this.CommandMode = true;
            this.CommandDestination = transform.position;
            var commandGoal = this.aiAgent.Goals.Find(x => x.Key == "CommandMode");
            // Priority 100 lifts the CommandMode goal above the others, and ForceRePlan makes the
            // agent act on it at once. A goal keyed "CommandMode" must exist in aiAgent.Goals.
            commandGoal.Priority = 100;
            this.ForceRePlan();
        }

        public void ExitCommandMode()
        {
            this.CommandMode = false;
            var commandGoal = this.aiAgent.Goals.Find(x => x.Key == "CommandMode");
            // Priority -1 takes the goal out of contention, and replanning returns the agent to
            // its normal goals.
            commandGoal.Priority = -1;
            this.ForceRePlan();
        }


        public bool FindToolWithItemId(string itemId, float endurance, out ItemReference itemRef)
        {
            itemRef = ItemReference.Null;

            ItemReference equipmentItemRef = this.GetEquipment(EquipmentSlotType.Hand);

            // The hand equipment is checked first and is charged its endurance right here. itemRef
            // is left as ItemReference.Null in that case.
            if (equipmentItemRef.ItemId == itemId && equipmentItemRef.Endurance >= endurance)
            {
                equipmentItemRef.ChangeEndurance(-endurance);
                return true;
            }

            // Inventory candidates must be unlocked, match the id and have enough endurance.
            // CommonInventory may be null, which yields no result.
            var itemRefs = InventoryService.CommonInventory?.BeginQuery()
                .Where(x => !x.IsTempLocked)
                .Where(x => x.GetItemId() == itemId && x.Item.endurance >= endurance).EndQuery();

            if (itemRefs == null || !itemRefs.Any())
            {
                return false;
            }

            // Picks the most worn item that still suffices. For example, with endurance needs of 5
            // and candidates at 8, 20 and 6, the one with 6 is returned. Its endurance is not
            // charged here.
            itemRefs.Sort((x, y) => x.Endurance.CompareTo(y.Endurance));
            itemRef = itemRefs[0];
            SEventManager.Instance.TriggerEvent("Refresh_Status");
            return true;
        }

        public bool FindToolWithGroupId(string groupId, float endurance, out ItemReference itemRef)
        {
            itemRef = ItemReference.Null;
            var groupItems = SingletonData.ItemGroupDatabase.GetGroupItems(groupId).ToList();
            var preferredItem = ItemService.GetGroupPreferredItem(groupId);

            // Moves the preferred item to the front, so it is tried before the rest of the group.
            groupItems.Sort(ComparePreferredFirst);

            int ComparePreferredFirst(string a, string b)
            {
                return a == preferredItem ? -1 : 1;
            }

            foreach (var itemId in groupItems)
            {
                // The first item that yields a tool wins; later group items are not examined.
                if (FindToolWithItemId(itemId, endurance, out itemRef))
                {
                    return true;
                }
            }

            return false;
        }

        public int GetCanReceiveCount(string itemId)
        {
            return InventoryService.CommonInventory.GetCanReceiveCount(itemId);
        }

        public Transform GetEnemyTarget()
        {
            return this.GetEnemyTargetInternal();
        }

        public virtual float GetFoodEffectAdjustPercent(string itemId, string attributeId)
        {
            return 0;
        }

        public bool InSneakHideArea()
        {
            return CharacterService.GetMainPlayer().InSneakHideArea();
        }

        public bool CanChangeEquipment
        {
            get
            {
                if (IsAttacking())
                {
                    return false;
                }

                return true;
            }
        }

        public void HpRestoreToFull()
        {
            // Fills HP to the upper bound of the Character's own range, the one RefreshHpRange
            // sets.
            var hpMaxValue = this.Character.GetAttributeRange(AttributeId.Hp).y;
            this.SetAttributeValue(AttributeId.Hp, hpMaxValue);
        }

        public void RefreshHpRange()
        {
            // Only a partner implementing IAnling can be mad; every other partner skips the
            // symptom branch.
            var isAnlingMad = (this as IAnling)?.IsMad ?? false;

            // The maximum starts at 100, and buff values are added or subtracted as flat points.
            var baseHpMax = 100f;
            var hpUpperBuffEffectValue = 0f;

            foreach (var characterBuff in this.Character.Buffs)
            {
                if (characterBuff is ReduceHpUpperLimitBuff reduceHpUpperLimitBuff)
                {
                    hpUpperBuffEffectValue -= reduceHpUpperLimitBuff.value;
                }

                if (characterBuff is IncreaseHpUpperLimitBuff increaseHpUpperLimitBuff)
                {
                    hpUpperBuffEffectValue += increaseHpUpperLimitBuff.value;
                }

                //特殊逻辑：精神状态异常降低生命值上限
                if (isAnlingMad && characterBuff.GetBuffId() == BuffId.ReduceHpUpperLimitWhenMad)
                {
                    // The symptom config returns a fraction that becomes points on the 100 base;
                    // for example, 0.2 gives 20 points.
                    var value = (float) AnlingService.GetSymptomConfigValue(((CharacterBuffBase)characterBuff).BuffSource,
                        "生命值上限降低百分比");
                    var percent = 100 * value;
                    hpUpperBuffEffectValue -= percent;
                }
            }

            // For example, a reduce buff of 30, an increase buff of 10 and a mad fraction of 0.2
            // give 100 - 30 + 10 - 20 = 60. A total of 10 would be raised to the floor of 20.
            baseHpMax += hpUpperBuffEffectValue;
            if (baseHpMax < 20)
            {
                baseHpMax = 20;
            }

            var currHpMax = this.Character.GetAttributeRange(AttributeId.Hp).y;

            // The range is rewritten only when it differs by more than half a point, so repeated
            // refreshes with an unchanged result cause no writes.
            if (Math.Abs(currHpMax - baseHpMax) > 0.5f)
            {
                this.Character.SetAttributeRange(AttributeId.Hp,
                    new Vector2(0f, baseHpMax));
            }
        }

        public virtual void InvokeUseItemAnimation(string itemId)
        {
        }

        public float GetActionSpeedRate()
        {
            return this.Character.GetActionSpeedScale();
        }

        public virtual void PreSleep()
        {
        }

        public float GetMovementSpeedAdjustPercent()
        {
            return 0;
        }

        public void RecoverHp(float value)
        {
            string attributeId = AttributeId.Hp;
            // Unlike CostHp, this ignores LockHP and reports no attribute change to
            // CharacterService.
            var currValue = GetAttributeValue(attributeId) + value;

            SetAttributeValue(attributeId, currValue);
        }

        public void CostHp(float value)
        {
            // A locked HP takes no cost at all.
            if (LockHP)
            {
                return;
            }

            string attributeId = AttributeId.Hp;
            var currValue = GetAttributeValue(attributeId) - value;

            SetAttributeValue(attributeId, currValue);
        }

        public void Teleport(Vector3 position)
        {
            // A replan is forced first, so an action planned at the old location does not carry on
            // after the jump.
            if (this.aiAgent.CurrentAction != null)
            {
                this.aiAgent.ForceReplan();
            }

            this.SetPosition(position);
        }

        public UniTask MoveTo(Vector3 targetPosition, float moveSpeed, float stopDistance, CancellationToken token)
        {
            return UniTask.CompletedTask;
        }

        public void OnAddBuff(ICharacterBuff buff)
        {
        }

        public virtual void PostChangeLevel(bool isFromWorldMap)
        {
        }

        public virtual void PreChangeLevel()
        {
        }

        public void ReceiveItemAsMuchAsPossible(ItemInfo item, out ItemInfo restItem)
        {
            int i;
            // Moves one unit at a time and stops at the first unit the inventory rejects; i ends
            // as the number received.
            for (i = 0; i < item.count; i++)
            {
                // Each unit is built anew, so it gets its own guid.
                ItemInfo restItemTotal = ItemService.CreateItemInfo(item.itemId, 1, item.endurance);
                if (!InventoryService.CommonInventory.TryReceiveItem(restItemTotal, out var lastRef))
                {
                    break;
                }
            }

            // When nothing was accepted the caller gets the original item back, and no events
            // fire.
            if (i == 0)
            {
                restItem = item;
                return;
            }

            // For example, with a count of 5 and 3 accepted, the rest is a new item with count 2
            // and the same endurance. When all 5 are accepted the rest is ItemInfo.Null.
            restItem = i == item.count
                ? ItemInfo.Null
                : ItemService.CreateItemInfo(item.itemId, item.count - i, item.endurance);

            SEventManager.Instance.TriggerEvent("Bag_Change");
            // Reports the number actually received, not the requested count.
            receiveItemEvent.Raise(new StringPair
            {
                Item1 = item.itemId, Item2 = i.ToString()
            });
        }

        public void RotateTo(Vector3 targetPos)
        {
            var ip = GetComponent<InterpolatedTransform>();
            // Clearing interpolation history before and after the snap makes the turn happen
            // instantly instead of being smoothed over frames. An InterpolatedTransform component
            // is required.
            ip.ForgetPreviousTransforms();

            var offset = targetPos - this.transform.position;
            // The offset is flattened so the character turns only around the vertical axis.
            offset.y = 0;
            this.transform.rotation = Quaternion.LookRotation(offset, Vector3.up);

            ip.ForgetPreviousTransforms();
        }

        public virtual void TakeItemFromStorageSpot(GameObject storageSpotObj, ItemReference itemRef)
        {
        }

        public virtual void TakeItemFromMailbox(object twitchDropData, ItemReference itemRef)
        {
        }

        public bool TryCostEndurance(string itemId, float endurance)
        {
            ItemReference equipmentItemRef = this.GetEquipment(EquipmentSlotType.Hand);

            // Same search as FindToolWithItemId, except that the chosen inventory item is charged
            // here and temp-locked items are not excluded.
            if (equipmentItemRef.ItemId == itemId && equipmentItemRef.Endurance >= endurance)
            {
                equipmentItemRef.ChangeEndurance(-endurance);
                return true;
            }

            var itemRefs = InventoryService.CommonInventory?.BeginQuery()
                .Where(x => x.GetItemId() == itemId && x.Item.endurance >= endurance).EndQuery();
            if (itemRefs == null || !itemRefs.Any()) return false;
            // Charges the least durable item that still has enough endurance.
            itemRefs.Sort((x, y) => x.Endurance.CompareTo(y.Endurance));
            itemRefs[0].ChangeEndurance(-endurance);
            SEventManager.Instance.TriggerEvent("Refresh_Status");
            return true;
        }

        public virtual bool TryEatFood(ItemReference itemRef)
        {
            return false;
        }

        public virtual bool TryEquip(ItemReference itemRef)
        {
            return false;
        }

        public virtual void TryFogCough()
        {
        }

        public bool TryProvideItem(ItemReference itemRef, out ItemInfo itemInfo)
        {
            if (InventoryService.CommonInventory.TryProvideItem(itemRef, out itemInfo))
            {
                // This overload raises "Bag_Change" on success; the item-id overload below raises
                // nothing.
                SEventManager.Instance.TriggerEvent("Bag_Change");
                return true;
            }

            return false;
        }

        public bool TryProvideItem(string itemId, int count, out ItemInfo result)
        {
            return InventoryService.CommonInventory.TryProvideItem(itemId, count, out result);
        }

        public bool TryReceiveItem(ItemInfo item, out ItemReference[] itemRef)
        {
            if (InventoryService.CommonInventory.TryReceiveItem(item, out itemRef))
            {
                // Raises the received-item event with the full requested count, and only on
                // success. This method does not raise "Bag_Change".
                receiveItemEvent.Raise(new StringPair
                {
                    Item1 = item.itemId, Item2 = item.count.ToString()
                });

                return true;
            }

            return false;
        }

        public virtual bool TryUsePlacementItem(ItemReference itemRef)
        {
            return false;
        }

        public virtual void UnEquip(EquipmentSlotType slot)
        {
            this.Character.SetEquipment(slot, ItemReference.Null);
            
            // The inventory is marked dirty because equipment references live alongside its
            // contents.
            InventoryService.CommonInventory.MarkDirty();
            if (slot == EquipmentSlotType.Hand)
            {
                UnEquipRightHand();
            }

            SEventManager.Instance.TriggerEvent("UI_WeaponUnEquip");
            SEventManager.Instance.TriggerEvent("Weapon_Change");
        }

        public void UnEquip(ItemReference itemRef)
        {
            EquipmentSlotType? FindSlotType(ItemReference reference)
            {
                // Scans every slot type and returns the first slot whose reference equals itemRef.
                // An item that is not equipped leaves the equipment unchanged.
                foreach (EquipmentSlotType type in Enum.GetValues(typeof(EquipmentSlotType)).Cast<EquipmentSlotType>())
                {
                    if (this.Character.GetEquipmentItemReference(type) == reference)
                    {
                        return type;
                    }
                }

                return null; // 如果找不到匹配的ItemReference，返回null
            }

            EquipmentSlotType? slot = FindSlotType(itemRef);

            if (slot != null)
            {
                UnEquip((EquipmentSlotType)slot);
            }
        }

        public void ForceRePlan()
        {
            this.aiAgent.ForceReplan();
        }

        public virtual string GetWorkInfo()
        {
            return string.Empty;
        }

        public virtual void SetWorkInfo(string info)
        {
        }
        
        /// <summary>
        /// Being rescuable is the same as dying; NeedHelp combines it with BeRescuing.
        /// </summary>
        public bool NeedBeRescued => IsDying;
        public bool BeRescuing => _rescueTargetContext != null;

        void IRescueTarget.OnRescueStart(IRescueContext context)
        {
            // A context that is not a RescueContext leaves the field null, so BeRescuing reads
            // false even though the Character flag is set.
            _rescueTargetContext = context as RescueContext;
            
            _character.BeRescuing = true;
        }

        void IRescueTarget.OnRescueEnd()
        {
            // Only a completed rescue revives the character; an interrupted one just clears the
            // rescue state.
            if (_rescueTargetContext.CurrentState == RescueContext.RescueState.Completed)
            {
                RecoverFromDying();
            }

            _rescueTargetContext = null;
            
            _character.BeRescuing = false;
        }

        public void UpdateRescueProgress(float progress)
        {
            dyingController.UpdateRescueProgress(progress);
        }

        /// <summary>
        /// Rescue is offered only when the service allows it and no rescue of this partner is
        /// already underway.
        /// </summary>
        public bool CanRescue => CodyService.CanRescue && _rescueTargetContext == null;

        public ICharacterCommand CurrentCommand { get; protected set; }

        public bool IsStun => HasBuff(BuffId.Stun);
        public bool CanHoldHands 
        {
            get
            {
                if (Dead) return false;
                if (inDream.Value) return false;
                if (IsStun) return false;
                if (IsDying) return false;
                return true;
            }
        }

        /// <summary>
        /// True only in the HoldHands state with its inner machine at "Hold". While walking to the
        /// hand in "Move" it is false.
        /// </summary>
        public bool IsHoldHands => _stateMachine.ActiveState == holdHandCommandState.State &&
                                    holdHandCommandState.State.ActiveState.name == "Hold";
        public override bool Dead
        {
            get
            {
                // Dead and IsDying both read false before a Character is assigned.
                if (_character == null) return false;
                return _character.Dead;
            }
        }

        public override bool IsDying
        {
            get
            {
                var character = _character;
                return character != null &&  character.isDying;
            }
        }

        public NavMeshAgent NavAgent => navMeshAgent;

        protected virtual void Awake()
        {
            // Destination starts at the spawn point, so MoveToward repaths on its first call to
            // any other destination.
            _pathInfo = new PathInfo
            {
                Destination = transform.position,
                Path = new NavMeshPath(),
                Corners = new Vector3[16]
            };
            _queryPath = new NavMeshPath();
            // The stopwatch is created stopped; NeedHelp reads it only while it is running.
            _needHelpTimer = new Stopwatch();
        }

        private void OnEnable()
        {
            // Registration follows the active state, so disabling the object removes the partner
            // from CharacterService.
            CharacterService.AddPlayer(this);
        }

        private void OnDisable()
        {
            CharacterService.RemovePlayer(this);
        }
        
        protected void HoldHandsStateSetup()
        {
            // Entering hold-hands cancels whatever command was running.
            holdHandCommandState.onEnter = (state) => { CancelCurrentCommand(); };
            _stateMachine.AddState("HoldHands", holdHandCommandState.State);
            var holdHandCommandStateMachine = holdHandCommandState.State;
            holdHandCommandStateMachine.AddState("Move", holdHandMoveState.State);
            // The Move sub-state fetches the follow anchor on each entry, so it tracks whatever
            // anchor HoldHandService currently reports.
            holdHandMoveState.preOnEnter = (state) =>
            {
                holdHandMoveState.SetupByAnchorTransform(GetHoldHandsFollowAnchor());
            };
            holdHandCommandStateMachine.AddState("Hold", holdHandState.State);
            holdHandCommandStateMachine.AddTransition("Move", "Hold");
            // Hold falls back to Move once the two are more than 1.5 apart; Move goes to Hold
            // through a transition with no condition.
            holdHandCommandStateMachine.AddTransition("Hold", "Move",
                t => (anlingCodyDistance.Value > 1.5f) ? true : false);
            
            holdHandCommandStateMachine.SetStartState("Move");
            
            _stateMachine.AddTransitionFromAny("HoldHands", t =>
            {
                // Hold-hands may start only from "Normal" when not sitting on a sofa, or from
                // "Crouch" or "OpenLock".
                if ((_stateMachine.ActiveState.name == "Normal"
                     && aiAgent.CurrentAction is not AnlingSitOnSofaActon
                     && aiAgent.CurrentAction is not CodySitOnSofaAction
                    ) // not sitting on sofa
                    || (_stateMachine.ActiveState.name == "Crouch")
                    || (_stateMachine.ActiveState.name == "OpenLock")
                    )
                {
                    if (!CanHoldHands)
                    {
                        Debug.Log("CantHoldHands");
                        return false;
                    }

                    var wantHoldHands = CharacterService.GetMainPlayer() is IHoldHandsInitiator holdHandsInitiator &&
                                        holdHandsInitiator.WantHoldHands;

                    // A left-click on the HUD is ignored, so clicking UI does not start
                    // hold-hands.
                    if (PlayerInputSystem.PlayerInput.MainPlayer.ForceHoldHands.activeControl?.displayName == "Left Button" &&
                        InputService.CheckMouseHoverHud())
                    {
                        return false;
                    }

                    if (wantHoldHands == false)
                    {
                        return false;
                    }

                    // Hold-hands starts only within 5 units, which is wider than the 1.5 at which
                    // Hold switches back to Move.
                    if (anlingCodyDistance.Value > 5)
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }, true);

            // Leaves hold-hands for "Normal" as soon as the partner can no longer hold hands or
            // the main player no longer wants to. Distance alone never ends it.
            _stateMachine.AddTransition("HoldHands", "Normal", t =>
            {
                if (!CanHoldHands)
                {
                    Debug.Log("CantHoldHands");
                    return true;
                }

                if (!(CharacterService.GetMainPlayer() is IHoldHandsInitiator {WantHoldHands: true}))
                {
                    Debug.Log("Dont WantHoldHands");
                    return true;
                }

                return false;
            });
        }

        protected void HurtStateSetup()
        {
            _stateMachine.AddState("Hurt", hurtState.State);
            // This transition has no condition, so leaving Hurt depends on the state machine and
            // the hurt state itself.
            _stateMachine.AddTransition("Hurt", "Normal");
        }


        private Transform GetHoldHandsFollowAnchor()
        {
            return holdHandService.GetPartnerHoldHandAnchor();
        }

        public bool CalculatePath(Vector3 destination, NavMeshPath path)
        {
            // Off the NavMesh no path is computed, and the call reports failure instead of
            // querying the agent.
            if (navMeshAgent.isOnNavMesh == false) return false;
            return navMeshAgent.CalculatePath(destination, path);
        }

        public int GetCanProvideCount(string itemId)
        {
            return InventoryService.CommonInventory.GetCanProvideCount(itemId);
        }

        Transform GetEnemyTargetInternal()
        {
            var detectingMeList = this.searchTargetCtrl.GetDetectingMeList();

            float radius = float.MaxValue;
            Transform targetTrans = null;
            foreach (var search in detectingMeList)
            {
                // Only searchers whose current target is this partner count.
                if (search.CurrTargetTrans == this.transform)
                {
                    // A plant-giant boss targeting this partner wins immediately, however far away
                    // it is.
                    if (search.TryGetComponent<BossController_PlantGiant>(out _))
                    {
                        targetTrans = search.transform.parent;
                        break;
                    }
                    else
                    {
                        // Otherwise the nearest searcher by horizontal distance is chosen. Its
                        // parent transform is returned, and null is returned when no searcher
                        // targets this partner.
                        var distance = search.transform.parent.GetDistance_XZ(this.transform);
                        if (distance < radius)
                        {
                            radius = distance;
                            targetTrans = search.transform.parent;
                        }
                    }
                }
            }

            return targetTrans;
        }

        public bool HasBuff(string buffId)
        {
            if (_character == null) return false;
            return _character.GetBuff(buffId) != null;
        }

        public override bool CheckItemIsEquipped(ItemReference itemRef)
        {
            return Character.CheckItemIsEquipped(itemRef);
        }

        public override ItemReference GetEquipment(EquipmentSlotType slotType)
        {
            return InventorySystem.GetCharacterEquipmentItemReference(Character, slotType);
        }


        public override void RecoverFromDying()
        {
            _character.isDying = false;
            // Recovery HP is added on top of the current HP, not set; LockHP would block it.
            AddAttributeValue(AttributeId.Hp, rescueRecoverHp.Value);
        }

        public void AddBuff(ICharacterBuff buff)
        {
            BuffService.AddCharacterBuff(Character, buff);
        }

        public float GetAttributeValue(string attributeId)
        {
            return Character.GetAttributeValue(attributeId);
        }

        public bool CheckCanUnEquipItem(ItemReference itemRef)
        {
            // Any equipped item may be unequipped; unequipped items cannot.
            if (Character.CheckItemIsEquipped(itemRef))
            {
                return true;
            }

            return false;
        }


        public ICharacterBuff[] GetAllBuffs()
        {
            var buffs = CharacterBuffSystem.GetPlayerCharacterBuffs(Character);
            return buffs.Cast<ICharacterBuff>().ToArray();
        }


        public ICharacterBuff GetBuff(string buffId)
        {
            return Character.GetBuff(buffId);
        }


        public void RemoveBuff(string buffId)
        {
            BuffService.RemoveCharacterBuffByBuffId(Character, buffId);
        }

        public void SetAttributeValue(string attributeId, float value)
        {
            Character.SetAttributeValue(attributeId, value);
        }

        protected void UpdateHandTargetPosition(float deltaTime)
        {
            var main = CharacterService.GetMainPlayer();
            // Without a main player the hand target is left where it was.
            if (main == null) return;
            var handTargetPos = main.HandPosition;
            
            holdHandsController.SetTargetPosition(handTargetPos, deltaTime);
        }

        protected void PlayUseItemVFX(string type)
        {
            // Type strings other than "eat", "heal" and "drink" play no effect.
            switch (type)
            {
                case "eat":
                    FXService.CreateAnyFX("VFX_Gameplay_UseItem_Food", GetTransform().position, GetTransform());
                break;
                case "heal":
                    FXService.CreateAnyFX("VFX_Gameplay_UseItem_Med", GetTransform().position, GetTransform());
                break;
                case "drink":
                    FXService.CreateAnyFX("VFX_Gameplay_UseItem_Drink", GetTransform().position, GetTransform());
                break;
            }
        }
        
        protected virtual void ChangeBaseAttributeValue(string attributeId, float changeValue, string itemId)
        {
            // Virtual so subclasses can scale or redirect food changes. The base version tags each
            // change as an Item change with the item id.
            AddAttributeValue(attributeId, changeValue, AttributeChangeType.Item, itemId);
        }

        public bool CanCreateSound { get; protected set; } = true;
    }
}
