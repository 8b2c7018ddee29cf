/*
 * Ties a player-driven main character to the shared inventory, player input, a hierarchical state
 * machine and lock-on aiming. Input callbacks registered in OnEnable change LockOnTarget or the
 * sneak flags. Gameplay commands go through PushCommand, which cancels any running command before
 * storing the new one. Catches, partner help, item use and assault each register a named state or
 * sub-state machine on _stateMachine in their Setup methods, and other code enters those states
 * with RequestStateChange by name, so the Setup methods must run before those names are requested.
 * Movement speed comes from a cached percent that RecalculateMainPlayerWalkSpeed rebuilds from the
 * weak state, the sneak state and the number of empty bag slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using Undying.AI;
using Undying.GameCharacter;
using Undying.GameCharacter.Buff;
using Undying.Service;
using Undying.HFSM;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using SF;
using Undying.GameSystem;
using Undying.Save;
using Undying.Sound;
using Undying.World;


namespace Undying
{
    ///角色逻辑总集,包含角色逻辑合理性的判断放在这
    ///CharacterController负责角色物理移动和碰撞等
    public abstract partial class MainCharacterController<T> : MotherAndSonCharacterController<T>,
        IHoldHandsInitiator,IInsectMountTarget,IFightable,ICatcherTarget,
        IPushTarget, IKnifeOwner, IPlayerControlledMainCharacter, ICarrierUser where T : PlayerCharacter
    {
        /// <summary>
        /// Interaction components that the crafting, platform upgrade, upgradable, boat,
        /// disassembly and planting methods in the interaction part of this class forward their
        /// work to.
        /// </summary>
        [SerializeField] private CraftInteract craftInteract;
        [SerializeField] private UpgradeCraftPlatformInteract upgradeCraftPlatformInteract;
        [SerializeField] private UpgradeInteract upgradeInteract;
        [SerializeField] private BoatInteract boatInteract;
        [SerializeField] private DisassembleInteract disassembleInteract;
        [SerializeField] private PlantInteract plantInteract;

        [SerializeField] private ForceHoldHandsInteract forceHoldHandsInteract;

        /// <summary>
        /// Returned by GetHoldHandAnchor as the point where the hands meet when holding hands.
        /// </summary>
        [SerializeField] private Transform holdHandAnchor;
        /// <summary>
        /// CheckInInteractDistance compares this shared value against interactDistance, which is
        /// doubled while sneaking.
        /// </summary>
        [SerializeField] private FloatReference distance;

        /// <summary>
        /// UpdateHoldHands switches this controller on and off, and UpdateHoldHandsTargetPosition
        /// feeds it the standard anchor position every tick.
        /// </summary>
        [SerializeField] private HoldHandsController holdHandsController;

        /// <summary>
        /// 直接站在地上的交互锚点(非蹲下、站在箱子上之类)
        /// 举个例子: 牵手时以该锚点为参考系,lerp位置运动,这样以免看起来很怪
        /// </summary>
        [SerializeField] private Transform standardHoldHandAnchor;

        /// <summary>
        /// Raised by TryReceiveItem after a successful receive, carrying the item id and the count
        /// as a string.
        /// </summary>
        [SerializeField] private StringPairEvent receiveItemEvent;

        /// <summary>
        /// UsePlacementItemAsync awaits this player before it takes one item from the stack and
        /// places it in the world.
        /// </summary>
        [SerializeField] private AnimationPlayer placementAnimationPlayer;

        /// <summary>
        /// 安灵推人时的逻辑武器
        /// </summary>
        [SerializeField][FormerlySerializedAs("pushWeaponInstance")] protected MeleeWeaponBehaviour helpPartnerPushWeapon;

        /// <summary>
        /// RemainMountPointCount counts from the length of this array, and GetMountPoint indexes it
        /// directly.
        /// </summary>
        [SerializeField] private Transform[] insectMountPoints;
        
        /// <summary>
        /// Played by PushCarousel and stopped by ExitPushCarousel; IsPushingCarousel reports
        /// whether it is playing.
        /// </summary>
        [SerializeField] private TimelineAnimationPlayerV2 pushCarouselAnimationPlayer;
        [SerializeField] private CarouselInteract carouselInteract;

        //电影模式下，屏蔽输入
        [SerializeField] private BoolReference movieMode;
        /// <summary>
        /// When true, GetMoveInput returns zero, just as it does in movie mode.
        /// </summary>
        [SerializeField] private BoolReference gamePause;
        
        
        /// <summary>
        /// Move forwards offsets to this agent, and ClearMoveVelocity zeroes its velocity,
        /// returning early when the agent is null.
        /// </summary>
        [SerializeField] protected NavMeshAgent _navAgent;
        /// <summary>
        /// RefreshStalkingAssaultCondition binds this weapon to the first knife found in the
        /// inventory.
        /// </summary>
        [SerializeField] protected MeleeWeaponBehaviour normalKnifeWeaponInstance;
        /// <summary>
        /// GetInteractOptions and GetAdditionalInteractOptions delegate to this handle.
        /// </summary>
        [SerializeField] protected MainPlayerInteractionHandle interactionHandle;
        
        /// <summary>
        /// Read by RecalculateMainPlayerWalkSpeed(int): the first two are subtracted while weak or
        /// sneaking, and the third is added once per empty slot when the bag level is 3 or higher.
        /// </summary>
        [SerializeField] private FloatReference weakReduceMoveSpeedRate;
        [SerializeField] private FloatReference sneakReduceMoveSpeedPercent;
        [SerializeField] private FloatReference increaseMovementSpeedPercentPerEmptyBagSlot;

        /// <summary>
        /// Catch states. OnCatchStart sets up the struggle and both push states with the zombie
        /// catch context before it requests "CaughtByZombie", so they always act on the current
        /// catch.
        /// </summary>
        [SerializeField] protected CaughtState caughtByZombieState;
        [SerializeField] protected CaughtByZombieStruggleState caughtByZombieStruggleState;
        [SerializeField] protected GeneralState caughtByZombieBePushBackState;
        [SerializeField] protected CaughtByZombiePushState caughtByZombiePushState;
        [SerializeField] private CaughtByZombiePushState caughtByZombieKnifePushState;
        [SerializeField] protected CaughtState caughtByInsectState;
        [SerializeField] protected GeneralState caughtByInsectStruggleState;
        [SerializeField][FormerlySerializedAs("caughtByInsectSuccessState")] protected GeneralState caughtByInsectStruggleFreeState;
        /// <summary>
        /// Help-partner states. HelpPartner sets up the command state, the move-to-partner state
        /// and the push state, and the MoveToCody transition sets up the move-to-enemy state once
        /// an enemy is found.
        /// </summary>
        [SerializeField] protected HelpPartnerCommandState helpCodyCommandState;
        [SerializeField] private HelpPartnerDashMoveState helpCodyMoveToCodyState;
        [SerializeField] private HelpPartnerDashMoveState helpCodyMoveToEnemyState;
        [SerializeField] private HelpCodyPushState helpCodyPushState;
        /// <summary>
        /// InvokeUseItemAnimation sets this state up with a one-count item info before it requests
        /// "UseItem".
        /// </summary>
        [SerializeField] protected UseItemState useItemState;
        /// <summary>
        /// Sub-state machine for the knife assault: Move, then Attack, then Exit. SneakingAssault
        /// points the move state at the target's foot transform.
        /// </summary>
        [SerializeField] private AssaultCommandState assaultCommandState;
        [SerializeField] private MoveState assaultMoveState;
        [SerializeField] private KnifeAttackState knifeAttackState;

        /// <summary>
        /// Base reach for CheckInInteractDistance. For example, 3 becomes 6 while sneaking.
        /// </summary>
        [SerializeField] private float interactDistance = 3f;
        /// <summary>
        /// When false, TrySneak returns at once, so the sneak button can only leave sneaking, never
        /// enter it.
        /// </summary>
        [SerializeField] private bool enableSneak = true;

        /// <summary>
        /// Handle of the coroutine that restores CanCreateSound after sneaking ends. TrySneak stops
        /// it so sound stays off when sneaking starts again within the delay.
        /// </summary>
        private Coroutine disableSneakCreatSoundTarget;

        /// <summary>
        /// Entered at the end of a successful HelpPartner call; its length is 3 seconds.
        /// </summary>
        protected readonly Cooldown _helpCodyCooldown = new Cooldown(3f);

        /// <summary>
        /// Radius of the enemy search, also used for the actor fallback when locking on by
        /// distance, and exposed as AssistAimingRadius.
        /// </summary>
        private const int LockOnDistance = 12;
        /// <summary>
        /// Enemy-layer and Actor-layer searchers built in AimModuleSetup. Each caller sets the
        /// center and radius before it searches, because the radius changes between lock-on,
        /// direction switching and assisted aiming.
        /// </summary>
        private ActorSearcher<IAimTarget> enemySearcher;
        private ActorSearcher<IAimTarget> actorSearcher;
        /// <summary>
        /// Scratch buffers shared by the target searches. The array caps one search at 50 results,
        /// and the list is cleared at the start of each search.
        /// </summary>
        private List<IAimTarget> _targetList = new List<IAimTarget>();
        private IAimTarget[] _targetArray = new IAimTarget[50];
        /// <summary>
        /// Filled by EndQueryNoAlloc with the inventory's knives. HelpPartner takes its first entry
        /// and RefreshStalkingAssaultCondition binds it, so both read the same buffer.
        /// </summary>
        private readonly List<ItemReference> _knifeQuery = new List<ItemReference>(1);

        public Vector3 Forward => transform.forward;

        /// <summary>
        /// A non-null context means the character is caught: CanBeCaught, CanUseItem,
        /// CheckCanEatFood and CanHelpPartner all test it. The caught states' exit handlers clear
        /// it back to null.
        /// </summary>
        public CatchContextBase CatchContext { get; protected set; }

        /// <summary>
        /// Stores the context first, so that the zombie setup below and the state transitions can
        /// read it. For a zombie catch the struggle and push states are bound to the context before
        /// the forced state change. For an insect catch the state change is requested directly. Any
        /// other context type is stored without a state change.
        /// </summary>
        public virtual void OnCatchStart(CatchContextBase context)
        {
            CatchContext = context;

            if (CatchContext is ZombieCatchContext zombieCatchContext)
            {
                caughtByZombieStruggleState.Setup(_stateMachine, caughtByZombieState.State, zombieCatchContext);
                caughtByZombiePushState.Setup(zombieCatchContext);
                caughtByZombieKnifePushState.Setup(zombieCatchContext);
                _stateMachine.RequestStateChange("CaughtByZombie", true);
            }
            else if (CatchContext is InsectCatchContext)
            {
                _stateMachine.RequestStateChange("CaughtByInsect", true);
            }
        }

        public void OnCatchStartExit()
        {
        }

        /// <summary>
        /// Only logs. The context is cleared by the caught states' exit handlers, not here.
        /// </summary>
        public virtual void OnCatchEnd()
        {
            Debug.Log("OnCatchEnd");
        }

        /// <summary>
        /// 是否可以牵手
        /// </summary>
        public virtual bool CanHoldHands => false;

        #region 恢复系

        /// <summary>
        /// Relies on HasBuff, which returns false in this class, so the stun checks built on it
        /// only take effect when a subclass overrides HasBuff.
        /// </summary>
        public bool IsStun => HasBuff("Stun");

        /// <summary>
        /// 吃下食物时的具体表现？？ 
        /// 由于对食物的表现其实比较多样，后续猜测可以改为虚函数，不同角色重写实现
        /// </summary>
        /// <param name="itemId"></param>
        protected virtual void ApplyFoodEffect(string itemId)
        { 
            // Each of Hp, Hunger and Thirsty gets its flat and percent values added into one
            // change. With ignoreNegative false the change always applies, even when negative.
            // With it true, only a total of zero or more applies. For example, flat -5 and percent
            // +2 gives -3, which is skipped when negatives are ignored.
            var foodData = SingletonData.FoodDatabase.GetFoodData(itemId);
            //恢复Hp
            var (hpRecoverValue, percentHpRecoverValue) = ItemService.GetHpRecoverValue(itemId, foodData);
            bool ignoreNegative = CheckShouldIgnoreNegative(itemId);
            if (!ignoreNegative || hpRecoverValue + percentHpRecoverValue >= 0)
            {
                float recover = hpRecoverValue + percentHpRecoverValue;
                ChangeBaseAttributeValue("Hp", recover, itemId);

                //琦比分享
                if (hpRecoverValue > 0)
                {
                    // Sharing starts only when the flat Hp value is positive. The Rate values of
                    // every ShareHpRecoverBuff on GameWorldBase.Instance.cody are added up, and
                    // when the sum is above zero the partner receives the combined flat and
                    // percent amount at that rate.
                    float sharedRate = 0;
                    foreach (var buff in GameWorldBase.Instance.cody.Buffs)
                    {
                        if (buff is ShareHpRecoverBuff shareHpRecoverBuff)
                        {
                            sharedRate += shareHpRecoverBuff.Rate;
                        }
                    }

                    if (sharedRate > 0)
                    {
                        IPartner partner = CharacterService.GetPartnerPlayer();
                        if (partner != null)
                        {
                            CharacterService.ShareHpRecoverToPlayer(partner, hpRecoverValue + percentHpRecoverValue,
                                sharedRate);
                        }
                    }
                }
            }

            //恢复饱腹
            var (hungerRecoverValue, percentHungerRecoverValue) = ItemService.GetHungryRecoverValue(itemId, foodData);
            // Hunger and thirst follow the same negative-skip rule as Hp, but nothing is shared
            // with the partner.
            if (!ignoreNegative || hungerRecoverValue + percentHungerRecoverValue >= 0)
            {
                float recover = hungerRecoverValue + percentHungerRecoverValue;
                ChangeBaseAttributeValue("Hunger", recover, itemId);
            }

            //恢复口渴
            var (thirstyRecoverValue, percentThirstyRecoverValue) = ItemService.GetThirstyRecoverValue(itemId, foodData);
            if (!ignoreNegative || thirstyRecoverValue + percentThirstyRecoverValue >= 0)
            {
                var recover = thirstyRecoverValue + percentThirstyRecoverValue;
                ChangeBaseAttributeValue("Thirsty", recover, itemId);
            }

            //给主角添加食物里配置的buff
            if (!string.IsNullOrEmpty(foodData.BufferId))
            {
                ICharacterBuff foodBuff = BuffService.GetBuffInstance(foodData.BufferId);
                AddBuff(foodBuff);
            }
        }

        /// <summary>
        /// Default false, so every food effect applies as configured, harmful ones included.
        /// </summary>
        protected virtual bool CheckShouldIgnoreNegative(string itemId)
        {
            return false;
        }

        /// <summary>
        /// Routes food changes through AddAttributeValue tagged as ItemCost with the item id, so
        /// the LockHP guard and the attribute change notification both apply.
        /// </summary>
        protected virtual void ChangeBaseAttributeValue(string attributeId,float changeValue, string itemId)
        {
            AddAttributeValue(attributeId,changeValue, AttributeChangeType.ItemCost, itemId);
        }

        #endregion

        #region 基础行为系

        public bool CanTeleport
        {
            get
            {
                // False while any command is running, so a running command always blocks a
                // teleport.
                return !(CurrentCommand is {Running: true}); 
            }
        }

        /// <summary>
        /// Set true by TrySneak and false by CancelSneak. It slows movement, doubles interaction
        /// reach and hides providers that do not allow sneaking.
        /// </summary>
        public bool IsSneaking { get; private set; } = false;

        /// <summary>
        /// Turned off as sneaking starts, and turned back on 0.5 real-time seconds after sneaking
        /// ends by DisableSneakCreatSoundTarget.
        /// </summary>
        public bool CanCreateSound { get; private set; } = true;

        public virtual bool IsWeak { get; }
        public virtual bool IsIdle { get; }
        public virtual bool IsRunning { get; }

        public virtual bool IsCrafting { get; }
        public virtual bool InDanger { get; }

        public virtual Vector3 HandPosition => this.transform.position;
        public bool IsStinky { get; protected set; }
        public bool IsPoisoned { get; protected set; }
        public GameObject LastAttacker { get; protected set; }

        public virtual bool IsSickness { get;  }

        public bool IsActive => gameObject.activeInHierarchy;

        public virtual Animator Animator { get; }
        
        /// <summary>
        /// Blocked while stunned, dying or caught. Subclasses can add more rules by overriding.
        /// </summary>
        public virtual bool CanUseItem
        {
            get
            {
                //被击晕的时候无法使用物品
                if (IsStun)
                {
                    return false;
                }

                if (IsDying)
                {
                    return false;
                }
                
                // 不允许在抓住的时候吃东西
                if (IsCaught())
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Refuses a new catch while stunned, dying, already holding a catch context or riding a
        /// carrier.
        /// </summary>
        public override bool CanBeCaught
        {
            get
            {
                if (IsStun)
                {
                    return false;
                }

                if (IsDying)
                {
                    return false;
                }

                if (CatchContext != null)
                {
                    return false;
                }

                if (IsRideOnCarrier)
                {
                    return false;
                }

                return true;
            }
        }

        protected bool IsCaught()
        {
            return CatchContext != null;
        }

        #region 移动接口

        /// <summary>
        /// Position's setter and Teleport both come through here, so an override changes every way
        /// the character is moved by assignment.
        /// </summary>
        public virtual void SetPosition(Vector3 targetPos)
        {
            transform.position = targetPos;
        }

        /// <summary>
        /// Moves by a relative offset through the nav agent, not through the transform as
        /// SetPosition does.
        /// </summary>
        public void Move(Vector3 offset)
        {
            _navAgent.Move(offset);
        }

        #endregion

        #region 再检查查

        #endregion

        #endregion

        #region 与物体交互以及相关操作
        #endregion

        #region 状态与动作

        /// <summary>
        /// 推车时，强制有效的指令
        /// </summary>
        public ICharacterCommand CurrentCommand { get; private set; }

        #endregion

        #region 吃喝

        #endregion

        #region 武器与动作

        /// <summary>
        /// 0共通,1放电,2炸弹,4回力镖,殿堂
        /// </summary>
        public virtual float ChargeProgress { get; protected set; } = 0;
        /// <summary>
        /// Invoked after Equip and after either UnEquip overload, so listeners see every equipment
        /// change made through this class.
        /// </summary>
        public event Action OnWeaponChanged;
        /// <summary>
        /// True whenever a catch context exists, whatever kind of catch it is.
        /// </summary>
        public virtual bool CanStruggleFromCaught { get { return CatchContext != null; } }
        public virtual bool Aiming { get { return false; } }

        #endregion

        /// <summary>
        /// Registers the player with CharacterService and subscribes the lock-on, target-switch and
        /// sneak handlers. OnDisable removes exactly the same set, so enable and disable must stay
        /// paired to avoid handlers being left behind or subscribed twice.
        /// </summary>
        protected virtual void OnEnable()
        {
            CharacterService.AddPlayer(this);
            InputService.PlayerInput.MainPlayer.TryLockOn.performed += OnLockOnBtn;
            InputService.PlayerInput.MainPlayer.AimSwitchTarget.performed += OnSwitchTargetBtn;
            InputService.PlayerInput.MainPlayer.AimSwitchTarget_ConsoleOnly.performed += OnSwitchTargetStick;
            InputService.PlayerInput.MainPlayer.AimSwitchTarget_ConsoleOnly.canceled += OnCancelSwitchTargetStick;
            InputService.PlayerInput.MainPlayer.Sneak.performed += OnSneakButton;
        }

        protected virtual void OnDisable()
        {
            CharacterService.RemovePlayer(this);
            InputService.PlayerInput.MainPlayer.TryLockOn.performed -= OnLockOnBtn;
            InputService.PlayerInput.MainPlayer.AimSwitchTarget.performed -= OnSwitchTargetBtn;
            InputService.PlayerInput.MainPlayer.AimSwitchTarget_ConsoleOnly.performed -= OnSwitchTargetStick;
            InputService.PlayerInput.MainPlayer.AimSwitchTarget_ConsoleOnly.canceled -= OnCancelSwitchTargetStick;
            InputService.PlayerInput.MainPlayer.Sneak.performed -= OnSneakButton;
        }

        /// <summary>
        /// The push weapon's owner and hit handler are wired once here, after base initialization.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            HelpPartnerPushWeaponSetup();
        }
        
        #region 背包

        /// <summary>
        /// 该方法会Raise一个事件，最终会触发特写镜头
        /// </summary>
        /// <param name="item"></param>
        /// <param name="itemRef"></param>
        /// <returns></returns>
        public bool TryReceiveItem(ItemInfo item, out ItemReference[] itemRef)
        {
            // Only a successful receive raises the item event and "Bag_Change". On failure neither
            // event fires and the method returns false.
            if (InventoryService.CommonInventory.TryReceiveItem(item, out itemRef))
            {
                receiveItemEvent.Raise(new StringPair { Item1 = item.itemId, Item2 = item.count.ToString() });
                EventService.Trigger("Bag_Change");

                return true;
            }

            return false;
        }

        /// <summary>
        /// 全量物品到的接口，只受通用背包容量影响
        /// </summary>
        /// <param name="item">要塞入的物品</param>
        /// <param name="restItem">剩余的物品</param>
        public void ReceiveItemAsMuchAsPossible(ItemInfo item,out ItemInfo restItem)
        {
            // A partial receive is allowed: whatever did not fit comes back in restItem, and no
            // event is raised here.
            InventoryService.CommonInventory.ReceiveItemAsMuchAsPossible(item, out restItem);
        }

        
        /// <summary>
        /// 提供指定ID为数量的物品
        /// </summary>
        /// <param name="itemId">物品ID</param>
        /// <param name="count">数量</param>
        /// <param name="result">使用到的物品</param>
        /// <returns>是否成功提供</returns>
        public bool TryProvideItem(string itemId, int count, out ItemInfo result)
        {
            // Both overloads raise "Bag_Change" only when the inventory actually provided the
            // items.
            if (InventoryService.CommonInventory.TryProvideItem(itemId, count, out result))
            {
                EventService.Trigger("Bag_Change");
                
                return true;
            }

            return false;
        }

        public bool TryProvideItem(ItemReference itemRef, out ItemInfo itemInfo)
        {
            if (InventoryService.CommonInventory.TryProvideItem(itemRef, out itemInfo))
            {
                EventService.Trigger("Bag_Change");
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// 检查是否有足够的数量的物品
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool CheckItemEnough(string itemId, int count)
        {
            // Compares the inventory's provide count with the request. For example, holding 3 and
            // asking for 3 returns true, asking for 4 returns false.
            return GetCanProvideCount(itemId) >= count;
        }

        public int GetCanReceiveCount(string itemId)
        {
            return InventoryService.CommonInventory.GetCanReceiveCount(itemId);
        }

        #endregion

        #region 移动
        /// <summary>
        /// Base defaults: no enemy target, and a movement that completes at once without moving.
        /// Subclasses supply the real behaviour.
        /// </summary>
        public virtual Transform GetEnemyTarget()
        {
            return null;
        }

        public virtual UniTask MoveTo(Vector3 targetPosition, float moveSpeed, float stopDistance, CancellationToken token)
        {
            return UniTask.CompletedTask;
        }
        #endregion
      
        #region 装备

        /// <summary>
        /// 尝试装备
        /// </summary>
        public virtual bool TryEquip(ItemReference itemRef)
        {
            return false;
        }

        /// <summary>
        /// Raises OnWeaponChanged only after the base equip has finished, so listeners see the new
        /// equipment.
        /// </summary>
        protected override void Equip(ItemReference itemRef, EquipmentSlotType slot)
        {
            base.Equip(itemRef, slot);
            OnWeaponChanged?.Invoke();
        }

        /// <summary>
        /// Clears the slot and marks the shared inventory dirty. The right hand also runs
        /// UnEquipRightHand. The weapon-changed callback and the two UI events then fire for any
        /// slot.
        /// </summary>
        public virtual void UnEquip(EquipmentSlotType slot)
        {
            Character.SetEquipment(slot,ItemReference.Null);
            InventoryService.CommonInventory.MarkDirty();
            if (slot == EquipmentSlotType.RightHand)
            {
                UnEquipRightHand();
            }
            OnWeaponChanged?.Invoke();
            SEventManager.Instance.TriggerEvent("UI_WeaponUnEquip");
            SEventManager.Instance.TriggerEvent("Weapon_Change");
        }

        /// <summary>
        /// Searches every EquipmentSlotType value for the slot holding this reference and unequips
        /// the first match. A reference that is not equipped does nothing.
        /// </summary>
        public void UnEquip(ItemReference itemRef)
        {
            EquipmentSlotType? FindSlotType(ItemReference reference)
            {
                foreach (EquipmentSlotType type in Enum.GetValues(typeof(EquipmentSlotType)).Cast<EquipmentSlotType>())
                {
                    if (Character.GetEquipmentItemReference(type)== reference)
                    {
                        return type;
                    }
                }

                return null;
            }

            var slotType = FindSlotType(itemRef);
            if (slotType.HasValue)
            {
                UnEquip(slotType.Value);
            }
        }
        #endregion

        #region buff
        /// <summary>
        /// Buff hooks that do nothing in this class: adds and removes are dropped, lookups return
        /// null, HasBuff returns false and the list is empty. A subclass must override them for
        /// buffs, and the stun checks, to have any effect.
        /// </summary>
        public virtual void AddBuff(ICharacterBuff buff)
        {
            
        }

        public virtual ICharacterBuff GetBuff(string buffId)
        {
            return null;
        }

        public virtual void RemoveBuff(string buffId)
        {
            
        }

        public virtual bool HasBuff(string buffId)
        {
            return false;
        }

        public virtual ICharacterBuff[] GetAllBuffs()
        {
            return Array.Empty<ICharacterBuff>();
        }
        #endregion

        /// <summary>
        /// Raises the base slot count in AnlingService and grows the current inventory by the same
        /// count; the inventory step is skipped when there is no common inventory.
        /// </summary>
        public void AddSlot(int count)
        {
            var inventory = InventoryService.CommonInventory;
            AnlingService.AddBaseSlotCount(count);
            inventory?.SetSlotCount(inventory.SlotCount+count);
        }

        /// <summary>
        /// Receives as much as fits, then removes only the amount taken from the storage spot. For
        /// example, if 5 are offered and 2 are left over, 3 are removed from the spot. If nothing
        /// fit, the spot is untouched and the bag-full tip is shown.
        /// </summary>
        public void TakeItemFromStorageSpot(GameObject storageSpotObj, ItemReference itemRef)
        {
            var itemInfo = itemRef.GetItemInfo();
            InventoryService.ReceiveInventoryItemAsMuchAsPossible(itemInfo, out var restItem);
            if (restItem.count != itemInfo.count)
            {
                storageSpotObj.GetComponent<IStorageSpot>().TryProvideItem(itemRef.ItemId, itemInfo.count-restItem.count, out var _);
            }
            else
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("BagFull"));
            }
        }
        
        /// <summary>
        /// The mailbox drop record is updated with the leftover count and the public save is
        /// written, but only when at least one item fit into the bag. Otherwise the bag-full tip is
        /// shown and the save is not touched.
        /// </summary>
        public void TakeItemFromMailbox(object dropData, ItemReference itemRef)
        {
            var data = dropData as PublicSave.TwitchDropData;
            var itemInfo = itemRef.GetItemInfo();
            InventoryService.ReceiveInventoryItemAsMuchAsPossible(itemInfo, out var restItem);
            if (restItem.count != itemInfo.count)
            {
                PublicSave.Instance.ChangeTwitchDropRewards(data,itemInfo.itemId, restItem.count);
                PublicSaveService.Save();
            }
            else
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("BagFull"));
            }
        }

        #region 基础能力

        /// <summary>
        /// The height difference is removed, so the character only turns around the vertical axis
        /// and never tilts toward targets above or below it.
        /// </summary>
        public virtual void RotateTo(Vector3 targetPosition)
        {
            Vector3 direction = targetPosition - this.transform.position;
            direction.y = 0;

            Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);
            this.transform.rotation = rotation;
        }

        public void Destroy()
        {
            UnityEngine.Object.Destroy(this.gameObject);
        }

        /// <summary>
        /// Default true. CanHelpPartner and the help sub-states call it to check that the partner
        /// and the enemy can be reached.
        /// </summary>
        public virtual bool CheckCanArrive(Vector3 pos)
        {
            return true;
        }

        public virtual UniTask RotateAlignAsync(Vector3 direction, CancellationToken token)
        {
            return UniTask.CompletedTask;
        }
        #endregion

        /// <summary>
        /// Cooks on the platform; each main character works it in its own way.
        /// </summary>
        public abstract (CraftResult, string) Cook(GameObject cookPlatformObj, bool usePower);

        /// <summary>
        /// Cleans water on the platform; each main character works it in its own way.
        /// </summary>
        public abstract (CraftResult, string) CleanWater(GameObject cookPlatformObj, bool usePower);

        /// <summary>
        /// Whether a stalking assault can start now; each main character decides by its own state.
        /// </summary>
        public abstract bool CanStalkingAssault(bool ignoreLockOn);

        /// <summary>
        /// Releases the carried cat; only a main character that carries cats has one to release.
        /// </summary>
        public virtual bool TryReleaseCat(ItemReference itemRef)
        {
            return false;
        }

        /// <summary>
        /// Coughs in poison fog; only a main character that suffers from the fog coughs.
        /// </summary>
        public virtual void TryFogCough()
        {
        }

        /// <summary>
        /// 寻找某个物品Id的工具,如果有多个目标 需要选最差的工具(低品质)
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="endurance"></param>
        /// <param name="itemRef"></param>
        /// <returns></returns>
        public bool FindToolWithItemId(string itemId, float endurance, out ItemReference itemRef)
        {
            // Candidates match the id and have at least the requested endurance. The comparer
            // ranks the currently equipped right-hand item first and sorts the rest by ascending
            // endurance, so the equipped tool is preferred and otherwise the most worn usable one
            // is chosen. "Refresh_Status" fires only when a tool is found.
            itemRef = ItemReference.Null;
            var matchingTools = InventoryService.CommonInventory?.BeginQuery()
                .Where(x => x.GetItemId() == itemId && x.Item.endurance >= endurance).EndQuery();
            if (matchingTools != null && matchingTools.Any())
            {
                ItemReference currentEquipment = GetEquipment(EquipmentSlotType.RightHand);
                matchingTools.Sort((x, y) =>
                {
                    if (x.Equals(currentEquipment))
                    {
                        return -1;
                    }
                    return x.Endurance.CompareTo(y.Endurance);
                });
                itemRef = matchingTools[0];
                SEventManager.Instance.TriggerEvent("Refresh_Status");
                return true;
            }

            return false;
        }

        public bool FindToolWithGroupId(string groupId, float endurance, out ItemReference itemRef)
        {
            itemRef = ItemReference.Null;
            List<string> groupItems = SingletonData.ItemGroupDatabase.GetGroupItems(groupId).ToList();
            var preferredItem = ItemService.GetGroupPreferredItem(groupId);
            // The comparer ranks the group's preferred item ahead of the others, so it is tried
            // first. The first id that yields a tool wins.
            groupItems.Sort( (a,b)=>  a == preferredItem ? - 1 : 1);
            
            foreach (string id in groupItems)
            {
                if (FindToolWithItemId(id, endurance, out itemRef))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// 尝试消耗耐久
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="endurance"></param>
        /// <returns></returns>
        public bool TryCostEndurance(string itemId,float endurance)
        {
            // The equipped right-hand item is used first when its id matches and it has enough
            // endurance. For example, an equipped tool with 2 endurance cannot pay a cost of 5, so
            // the search falls through to the inventory.
            ItemReference curItemRef = GetEquipment(EquipmentSlotType.RightHand);
            if (curItemRef.ItemId == itemId &&curItemRef.Endurance >= endurance)
            {
                curItemRef.ChangeEndurance(-endurance);
                return true;
            }
            
            // 以耐久最低的消耗
            var matchingItems = InventoryService.CommonInventory?.BeginQuery().Where(x =>
                x.GetItemId() == itemId && x.Item.endurance >= endurance).EndQuery();
            if (matchingItems != null && matchingItems.Any())
            {
                // Among the inventory items that can pay, the one with the lowest endurance is
                // charged.
                matchingItems.Sort((x, y) => x.Endurance.CompareTo(y.Endurance));
                matchingItems[0].ChangeEndurance(-endurance);
                EventService.Trigger("Refresh_Status");
                return true;
            }
            
            return false;
        }

        #region 指令&操作

        #region 主角命令模式

        /// <summary>
        /// Toggled only by EnterCommandMode and ExitCommandMode. The destination and speed
        /// properties are separate values that callers set.
        /// </summary>
        public bool CommandMode { get; private set;} = false;
        public virtual Vector3 CommandDestination { get; set; } = Vector3.zero;
        public virtual float CommandMoveSpeed { get; set; } = 0;

        public virtual void EnterCommandMode()
        {
            CommandMode = true;
        }

        public virtual void ExitCommandMode()
        {
            CommandMode = false;
        }
        #endregion
        #endregion

        //动态修改吃某个食物的效果
        public virtual float GetFoodEffectAdjustPercent(string itemId, string attributeId)
        {
            // Default adjustment of zero for every food and attribute.
            return 0;
        }

        //切换关卡前屏蔽某些操作
        public virtual void PreChangeLevel()
        {
            // Any running command is aborted before the level changes.
            CancelCurrentCommand();
        }

        //切换关卡后恢复某些操作
        public virtual void PostChangeLevel(bool isFromWorldMap)
        {
            
        }

        /// <summary>
        /// 尝试食用食物
        /// </summary>
        /// <param name="item"></param>
        public virtual bool TryEatFood(ItemReference itemRef)
        {
            //只有食物可以使用
            if (itemRef.Item.GetPrototype().CheckExtType(ExtType.Food))
            {
                // Collects the reasons CheckFoodHaveEffect gives when the food has no effect.
                // These are shown as tips below, one per second.
                List<string> logs = new();

                //如果没有任何效果则不能使用
                if (ItemService.CheckFoodHaveEffect(itemRef.ItemId, GetMemberType(), logs))
                {
                    string itemId = itemRef.ItemId;
                    var itemInfo = itemRef.GetItemInfo();
                    // The two water ids are taken through InventoryService.TryProvideWater instead
                    // of a plain count change. Every other food loses one from its stack.
                    if (itemId == "Item_Food_Water_Potable_T01" || itemId == "Item_Material_Water_Dirty_T01")
                    {
                        InventoryService.TryProvideWater(itemRef, 1, this);
                    }
                    else
                    {
                        itemRef.ChangeCount(-1);
                    }
                    
                    // itemId and itemInfo were read before the count changed, so the effect,
                    // animation, effects and event all use the eaten item even if the reference no
                    // longer points at it.
                    ApplyFoodEffect(itemInfo.itemId);
                    InvokeUseItemAnimation(itemId);
                    PlayUseItemVfx(itemInfo);
                    EventService.TriggerUseFoodEvent(itemId, GetMemberType().ToString());
                    return true;
                }
                if (logs.Count > 0)
                {
                    // Fire-and-forget: the method returns false at once while the tips keep
                    // appearing one second apart.
                    async void ShowDelay(IEnumerable<string> tips)
                    {
                        foreach (var tip in tips)
                        {
                            HUD_Tip.Instance.Show(tip);
                            
                            await UniTask.Delay(TimeSpan.FromSeconds(1f));
                        }
                    }

                    ShowDelay(logs);
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Only the "eat", "drink" and "heal" animation names produce a visual effect. Eat and
        /// drink also play a sound, heal plays none, and any other name plays nothing.
        /// </summary>
        private void PlayUseItemVfx(ItemInfo usingItem)
        {
            switch (usingItem.GetPrototype()._Animation)
            {
                case "eat":
                   FXService.CreateAnyFX("VFX_Gameplay_UseItem_Food",Position,GetTransform());
                   SoundPlayer.PlayOneShotAttached("event:/SFX/AnlingCody/Anling Eat", Entity);
                    break;
                case "drink":
                    FXService.CreateAnyFX("VFX_Gameplay_UseItem_Drink", Position, GetTransform());
                    SoundPlayer.PlayOneShotAttached("event:/SFX/AnlingCody/Anling Drink", Entity);
                    break;
                case "heal":
                    FXService.CreateAnyFX("VFX_Gameplay_UseItem_Med", Position, GetTransform());
                    break;  
            }
        }

        /// <summary>
        /// Food is refused while stunned or caught. TryEatFood does not call this, so callers must
        /// check it first.
        /// </summary>
        public virtual bool CheckCanEatFood(ItemReference itemRef)
        {
            if (IsStun)
            {
                return false;
            }

            if (CatchContext != null)
            {
                return false;
            }
            
            return true;
        }

        public virtual bool CheckCanEquipItem(ItemReference itemRef)
        {
            return true;
        }

        /// <summary>
        /// Wraps the placement in a lazy task with its own cancellation source and hands it to
        /// PushCommand, which aborts any running command first. It returns true whenever
        /// PushCommand does not throw.
        /// </summary>
        public bool TryUsePlacementItem(ItemReference itemRef)
        {
            var cancellationSource = new CancellationTokenSource();
            var token = cancellationSource.Token;
            var commandInstance = new InterruptableGeneralCommand(this, null)
            {
                CommandType = "PlaceTrapCommand",
                LazyTask = UniTask.Lazy(() => UsePlacementItemAsync(itemRef, token)),
                CancelTokenSource = cancellationSource,
            };

            PushCommand(commandInstance);
            return true;
        }
        
        /// <summary>
        /// Default: no path can be computed.
        /// </summary>
        public virtual bool CalculatePath(Vector3 destination, NavMeshPath path)
        {
            return false;
        }

        #region Buff
        public void OnAddBuff(ICharacterBuff buff)
        {
            
        }
        #endregion

        #region 命令接口迭代
        /// <summary>
        /// Only a stun blocks a new command in this class.
        /// </summary>
        public bool CheckCanPushCommand(ICharacterCommand command)
        {
            if (IsStun)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when a command exists and is running; a finished or aborted command left in
        /// CurrentCommand does not count.
        /// </summary>
        protected bool HasCommand()
        {
            var curCommand = CurrentCommand;
            return curCommand!=null && curCommand.Running;
        }
        
        /// <summary>
        /// Throws instead of returning false, so callers should check CheckCanPushCommand first.
        /// The previous command is cancelled and the agent velocity cleared before the new command
        /// is stored, and a CharacterCommandBase is then marked accepted.
        /// </summary>
        public void PushCommand(ICharacterCommand command)
        {
            if (!CheckCanPushCommand(command))
            {
                throw new Exception($"无法执行命令,CommandType:{command}");
            }
            BeforeAcceptCommand();
            CurrentCommand = command;

            if (CurrentCommand is CharacterCommandBase e)
                e.SetAccept();
        }

        /// <summary>
        /// The agent velocity is cleared again after cancelling, so leftover movement does not
        /// drive the animation of the new command.
        /// </summary>
        protected virtual void BeforeAcceptCommand()
        {
            CancelCurrentCommand();
            ClearMoveVelocity();
        }

        /// <summary>
        /// 清除上次移动可能会影响动画的数值
        /// </summary>
        protected void ClearMoveVelocity()
        {
            if (_navAgent == null)
                return;
            
            _navAgent.velocity = Vector3.zero;
        }
        
        /// <summary>
        /// Only a running command is touched. A CharacterCommandBase is marked aborted and stays in
        /// CurrentCommand; any other command type is simply dropped by setting it to null.
        /// </summary>
        public void CancelCurrentCommand()
        {
            ClearMoveVelocity();
            
            if (CurrentCommand is {Running:true})
            {
                if (CurrentCommand is CharacterCommandBase c)
                {
                    c.SetAborted();
                }
                else
                {
                    CurrentCommand = null; 
                }
            }
        }
        #endregion

        #region 隐藏

        /// <summary>
        /// Set by SetSneakHideArea and only read back through InSneakHideArea.
        /// </summary>
        private bool _inSneakHideArea = false;
        
        public bool InSneakHideArea()
        {
            return _inSneakHideArea;
        }

        public void SetSneakHideArea(bool inArea)
        {
            _inSneakHideArea = inArea;
        }
        #endregion

        #region 角色状态锁定
        /// <summary>
        /// 角色是否可以执行动作
        /// </summary>
        public virtual bool CanChangeEquipment
        {
            get
            {
                // Equipment can change whenever the character is not attacking.
                if(IsAttacking())
                {
                    return false;
                }

                return true;
            }
        }
        #endregion

        #region 状态恢复接口

        /// <summary>
        /// Sets Hp to the top of its current range through SetAttributeValue, which does nothing
        /// unless a subclass overrides it.
        /// </summary>
        public void HpRestoreToFull()
        {
            var max = Character.GetAttributeRange("Hp").y;
            SetAttributeValue("Hp",max);
        }

        /// <summary>
        /// 刷新生命值上限，会把当前的生命值补齐
        /// </summary>
        public void RefreshHpRange()
        {
            // Starts from 100 and adds every increase buff's value while subtracting every reduce
            // buff's value. When the character is an IAnling that is mad, a
            // "ReduceHpUpperLimitWhenMad" buff also subtracts 100 times its configured percent.
            // For example, a reduce of 30, an increase of 10 and a mad percent of 0.5 give 100 -
            // 30 + 10 - 50 = 30.
            var isAnling = this is IAnling anling && anling.IsMad;
            var max = 100f;
            var plus = 0f;
            foreach (var buff in Character.Buffs)
            {
                if (buff is ReduceHpUpperLimitBuff reduceHpUpperLimitBuff)
                {
                    plus -= reduceHpUpperLimitBuff.value;
                }
                if (buff is IncreaseHpUpperLimitBuff increaseHpUpperLimitBuff)
                {
                    plus += increaseHpUpperLimitBuff.value;
                }

                if (isAnling && buff.GetBuffId() == "ReduceHpUpperLimitWhenMad")
                {
                    var maxHpPercent = (float)AnlingService.GetSymptomConfigValue(buff.BuffSource,"生命值上限降低百分比");
                    var hpPlus = 100 * maxHpPercent;
                    plus -= hpPlus;
                }
            }

            max = 100f + plus;
            // The maximum never drops below 20; for example, a reduction of 90 would give 10,
            // which is raised to 20.
            const float minHpRange = 20;
            if (max < minHpRange)
            {
                max = minHpRange;
            }
            // The range is written only when the maximum moves by more than 0.5, so repeated
            // refreshes with the same buffs leave the range alone.
            if(Math.Abs(Character.GetAttributeRange("Hp").y - max) >0.5f)
                Character.SetAttributeRange("Hp",new Vector2(0,max));
        }
        #endregion

        /// <summary>
        /// 在普通状态下播放使用物品的动作
        /// </summary>
        public void InvokeUseItemAnimation(string itemId)
        {
            // The animation plays only when the active state is the state machine named "Normal".
            // In any other state the item is still used, just without this animation.
            if (_stateMachine.ActiveState is CharacterStateMachine activeStateMachine && activeStateMachine.name == "Normal")
            {
                // A fresh one-count item info is built from the id, so the state does not depend
                // on the eaten stack, which may already be used up.
                useItemState.Setup(this, ItemService.CreateItemInfo(itemId, 1));
                activeStateMachine.RequestStateChange("UseItem", true);
            }
        }

        #region 潜行

        public virtual void TrySneak()
        {
            if (!enableSneak)
            {
                return;
            }

            // Sneaking cannot start or stop through this method while a command runs or outside
            // the Normal state. OnSneakButton calls CancelSneak directly when already sneaking,
            // which skips this check.
            if (CurrentCommand is {Running: true} || _stateMachine.ActiveState.name != "Normal")
            {
                return;
            }

            if (IsSneaking)
            {
                CancelSneak();
                return;
            }

            // Entering sneak aborts any command. Sound creation turns off at once, and a pending
            // restore coroutine from an earlier exit is stopped so it cannot switch sound back on
            // during this sneak.
            CancelCurrentCommand();
            SoundService.PlaySFX3DOneShot("event:/SFXV2/CharBehavior/EnterIntoStealth", transform.position);
            IsSneaking = true;
            CanCreateSound = false;
            if (disableSneakCreatSoundTarget != null)
            {
                StopCoroutine(disableSneakCreatSoundTarget);
                disableSneakCreatSoundTarget = null;
            }
        }

        /// <summary>
        /// Uses real time, so the 0.5-second delay runs even while game time is scaled or paused.
        /// </summary>
        private IEnumerator DisableSneakCreatSoundTarget()
        {
            yield return new WaitForSecondsRealtime(0.5f);
            CanCreateSound = true;
        }

        #endregion

        public float GetActionSpeedRate()
        {
            return Character.GetActionSpeedScale();
        }

        public virtual void PreSleep()
        {
        }

        #region 帮助伙伴

        /// <summary>
        /// Checks in order: alive, not caught, not already helping, in the Normal state, a partner
        /// exists, and the partner's position can be reached.
        /// </summary>
        public virtual bool CanHelpPartner
        {
            get
            {
                if (Dead)
                {
                    return false;
                }

                if (IsCaught())
                {
                    return false;
                }

                if (Helping)
                {
                    return false;
                }

                if (_stateMachine.ActiveState.name != "Normal")
                {
                    return false;
                }

                IPartner partner = CharacterService.GetPartnerPlayer();
                if (partner == null)
                {
                    return false;
                }

                if (!CheckCanArrive(partner.Position))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True only while a running GeneralCommand has the type "HelpPartnerCommand"; other
        /// command kinds never count as helping.
        /// </summary>
        private bool Helping
        {
            get
            {
                if (CurrentCommand is GeneralCommand command && command.Running)
                {
                    return command.CommandType == "HelpPartnerCommand";
                }

                return false;
            }
        }

        public void HelpPartner()
        {
            if (IsCaught())
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("Tips_Character_Freeze"));
                return;
            }

            // The partner is used without a null check, so callers must make sure a partner
            // exists, as CanHelpPartner does.
            IPartner partner = CharacterService.GetPartnerPlayer();
            partner.ClearNeedHelp();
            ItemReference knifeRef = ItemReference.Null;
            // HaveKnife comes from the last RefreshStalkingAssaultCondition. The fresh query
            // supplies the knife, and the first entry is taken on the assumption that the flag
            // still matches the inventory.
            if (HaveKnife)
            {
                InventoryService.CommonInventory.BeginQuery().Where(ItemService.KnifeFilter).EndQueryNoAlloc(_knifeQuery);
                knifeRef = _knifeQuery[0];
                helpCodyCommandState.Setup(knifeRef);
            }

            helpCodyMoveToCodyState.Setup(partner.Entity.transform.position, HaveKnife);
            helpCodyPushState.Setup(HaveKnife);

            float hpCost = 0f;
            string buffSource = string.Empty;
            SymptomLevelType symptomLevel = SymptomLevelType.Normal;
            // Every HelpCodyCostHp buff adds to the cost. The source and level shown in the
            // messages come from the last matching buff. When no buff has a source, helping costs
            // nothing.
            foreach (var buff in AnlingService.GetBuffs("HelpCodyCostHp"))
            {
                if (buff is HelpCodyCostHpBuff costHpBuff)
                {
                    hpCost += costHpBuff.hpCost;
                    buffSource = buff.BuffSource;
                    symptomLevel = AnlingService.GetBuffSourceLevel(buff);
                }
            }

            if (!string.IsNullOrEmpty(buffSource))
            {
                if (GetAttributeValue("Hp") < hpCost)
                {
                    AnlingService.ShowBanBehaviourInform(buffSource, symptomLevel);
                    return;
                }

                AddAttributeValue("Hp", -hpCost);
                AnlingService.ShowReduceHpInform(buffSource, symptomLevel, hpCost);
            }

            // The help state is requested only after the HP cost is paid, so a failed cost check
            // returns without starting the help or the cooldown.
            _stateMachine.RequestStateChange("HelpPartner", true);
            // The cooldown starts only after the help state has been requested, so a refused cost
            // check leaves the cooldown untouched.
            _helpCodyCooldown.EnterCooldown();
        }

        #endregion

        #region 数值系统对接
        /// <summary>
        /// Returns 0 while no Character is bound, so the attribute math below stays safe before
        /// binding.
        /// </summary>
        public float GetAttributeValue(string attributeId)
        {
            if (Character == null)
            {
                return 0;
            }
            return Character.GetAttributeValue(attributeId);
        }

        /// <summary>
        /// Reads the old value, writes old plus delta, and reports both values to CharacterService
        /// with the change type and detail. When LockHP is set, Hp changes are dropped before
        /// anything is read or reported.
        /// </summary>
        public virtual void AddAttributeValue(string attributeId,float deltaValue, AttributeChangeType _attributeChangeType = AttributeChangeType.Default, string detail = null)
        {
            if(LockHP && attributeId == "Hp")
                return;

            var lastValue = GetAttributeValue(attributeId);
            var currentValue = lastValue + deltaValue;
            SetAttributeValue(attributeId, lastValue + deltaValue);
            CharacterService.HandleAttributeChange(CharacterService.MainPlayerMemberType,attributeId,lastValue,currentValue,_attributeChangeType,detail);
        }

        /// <summary>
        /// Does nothing in this class, so every attribute write in the base class, including food
        /// effects and HP restoring, only lands when a subclass overrides it.
        /// </summary>
        public virtual void SetAttributeValue(string attributeId, float value)
        {
            
        }

        /// <summary>
        /// 回血
        /// </summary>
        /// <param name="deltaValue"></param>
        public void RecoverHp(float deltaValue)
        {
            // Unlike AddAttributeValue, this write is not checked against LockHP and is not
            // reported to CharacterService. It only refuses while dying.
            if (IsDying)
            {
                return;
            }

            var attribute = "Hp";
            float finalValue = GetAttributeValue(attribute) + deltaValue;
            SetAttributeValue(attribute, finalValue);
        }

        /// <summary>
        /// 扣除生命
        /// </summary>
        /// <param name="deltaValue"></param>
        public void CostHp(float deltaValue)
        {
            if (LockHP)
            {
                return;
            }
        }

        /// <summary>
        /// 传送
        /// </summary>
        public void Teleport(Vector3 position)
        {
            // Goes through the virtual SetPosition, so a subclass override also applies to
            // teleports.
            SetPosition(position);
        }

        #endregion

        #region 状态机

        protected void UseItemStateSetup(CharacterStateMachine normalStateMachine)
        {
            // Two exits lead back to Normal: a forced one taken as soon as the character aims or
            // attacks, and an unconditional one.
            normalStateMachine.AddState("UseItem",useItemState.State);
            normalStateMachine.AddTransition("UseItem", "Normal", t =>
            {
                if (Aiming)
                {
                    return true;
                }

                if (IsAttacking())
                {
                    return true;
                }

                return false;
            }, true);
            normalStateMachine.AddTransition("UseItem", "Normal");
        }

        /// <summary>
        /// 被僵尸擒拿的状态机
        /// </summary>
        protected void CaughtByZombieStateSetup()
        {
            // The zombie sub-state machine is the caught state itself. Entering it aborts any
            // command, and each logic tick advances the catch by the fixed time step.
            var subStateMachine = caughtByZombieState.State;
            caughtByZombieState.onEnter = state =>
            {
                CancelCurrentCommand();
            };

            caughtByZombieState.onLogic = state =>
            {
                CatchUpdate(Time.fixedDeltaTime);
            };
            
            // On exit the catch is ended if it has not ended yet, and the context is cleared, so
            // CanBeCaught and IsCaught are open again.
            caughtByZombieState.onExit = state =>
            {
                if (!CatchContext.Ended)
                {
                    CatchContext.CatchEnd();
                }

                CatchContext = null;
            };
            
            subStateMachine.PrintLog = true;
            subStateMachine.AddState("Struggle",caughtByZombieStruggleState.State);
            subStateMachine.AddState("Push", caughtByZombiePushState.State);
            subStateMachine.AddState("KnifePush", caughtByZombieKnifePushState.State);
            subStateMachine.AddState("BePushBack", caughtByZombieBePushBackState.State);

            // Struggle is the start state; both push outcomes lead to Exit. BePushBack is
            // registered without transitions here.
            subStateMachine.AddTransition("Push", "Exit");
            subStateMachine.AddTransition("KnifePush", "Exit");
            
            subStateMachine.SetStartState("Struggle");

            _stateMachine.AddState("CaughtByZombie", subStateMachine);
            // The forced return to Normal happens when the context is gone, or when the catch has
            // ended and either has no exit animator or its exit animation has finished.
            _stateMachine.AddTransition("CaughtByZombie", "Normal", t =>
            {
                if (CatchContext == null) return true;
                if (CatchContext.Ended)
                {
                    if (CatchContext.CatchExitAnimator == null || CatchContext.CatchExitAnimator.Finished)
                    {
                        return true;
                    }
                }
                return false;
            }, true);
            _stateMachine.AddTransition("CaughtByZombie","Normal");
        }

        /// <summary>
        /// 被短吻虫抓住时的状态机
        /// </summary>
        protected void CaughtByInsectStateSetup()
        {
            // Leaving the insect sub-machine clears the context without calling CatchEnd, unlike
            // the zombie exit.
            var subStateMachine = caughtByInsectState.State;
            subStateMachine.onExit = state =>
            {
                CatchContext = null;
            };
            
            subStateMachine.PrintLog = true;
            subStateMachine.AddState("Struggle",caughtByInsectStruggleState.State);
            // StruggleFree needs exit time and may only leave once the context's exit animator has
            // finished. The context must therefore have an exit animator when this state runs.
            caughtByInsectStruggleFreeState.State.needsExitTime = true;
            subStateMachine.AddState("StruggleFree", caughtByInsectStruggleFreeState.State);
            caughtByInsectStruggleFreeState.canExit = state => CatchContext.CatchExitAnimator.Finished;

            subStateMachine.AddTransition("StruggleFree", "Exit");
            // The struggle moves on to StruggleFree as soon as the context reports that it is
            // exiting.
            subStateMachine.AddTransition("Struggle", "StruggleFree", state => CatchContext.Exiting);
            subStateMachine.AddTransition("StruggleFree", "Exit");

            subStateMachine.SetStartState("Struggle");

            _stateMachine.AddState("CaughtByInsect", subStateMachine);
            // Returns to Normal as soon as the context is gone or has ended.
            _stateMachine.AddTransition("CaughtByInsect", "Normal", t =>
            {
                if (CatchContext == null || CatchContext.Ended) return true;
                return false;
            }, true);
            _stateMachine.AddTransition("CaughtByInsect","Normal");
        }

        protected void HelpPartnerStateSetup()
        {
            // Help flow: MoveToCody is the start state. From there it goes on to MoveToEnemy when
            // there is a reachable enemy near the partner, or to Exit when there is none.
            // MoveToEnemy then leads to Push, and Push to Exit.
            var subStateMachine = helpCodyCommandState.State;
            subStateMachine.PrintLog = true;
            subStateMachine.AddState("MoveToCody",helpCodyMoveToCodyState.State);
            subStateMachine.AddState("MoveToEnemy", helpCodyMoveToEnemyState.State);
            subStateMachine.AddState("Push", helpCodyPushState.State);
            
            // Both checks wait until the move state reports that the character is around the
            // partner and facing the target. The enemy state's destination is set inside the
            // condition, just before the transition is taken.
            subStateMachine.AddTransition("MoveToCody", "MoveToEnemy", t =>
            {
                GameObject cody = CharacterService.GetPartnerPlayer().Entity;
                if (helpCodyMoveToCodyState.CheckAroundAndFaceToTarget() &&
                    HelpCodyUtils.TryGetEnemyAroundCody(cody,out var enemy) && CheckCanArrive(enemy.position))
                {
                    helpCodyMoveToEnemyState.Setup(enemy.transform.position, HaveKnife);
                    return true;
                }
                    return false;
            });
            
            subStateMachine.AddTransition("MoveToCody", "Exit", t =>
            {
                GameObject cody = CharacterService.GetPartnerPlayer().Entity;
                if (helpCodyMoveToCodyState.CheckAroundAndFaceToTarget())
                {
                    if (!HelpCodyUtils.TryGetEnemyAroundCody(cody,out var enemy) || !CheckCanArrive(enemy.position))
                    {
                        return true;
                    }
                }

                return false;
            });
            subStateMachine.AddTransition("MoveToEnemy", "Push");
            subStateMachine.AddTransition("Push","Exit");
            
            subStateMachine.SetStartState("MoveToCody");
            _stateMachine.AddState("HelpPartner", subStateMachine);
            _stateMachine.AddTransition("HelpPartner","Normal");
        }

        protected void PushCarouselStateSetup()
        {
            // Registers "PushCarousel" as a named state with no state object; the carousel methods
            // enter and leave it by name.
            _stateMachine.AddState("PushCarousel");
        }
        #endregion

        private int GetCanProvideCount(string itemId)
        {
            return InventoryService.CommonInventory.GetCanProvideCount(itemId);
        }
            
        private async UniTask UsePlacementItemAsync(ItemReference itemRef,CancellationToken token)
        {
            var itemInfo = itemRef.GetItemInfo();
            //由于耐久的隔离设计问题，这里需要重新创建物品
            var targetPlacementItem = ItemService.CreateItemInfo(ItemService.GetItemPrototypeByItemId(itemInfo.itemId),1,itemInfo.endurance);
            // The toy robot id also carries its "MaxValue" and "CurrentValue" properties over to
            // the placed copy.
            if (itemInfo.itemId == "Item_Tools_Toy_Robot_T01")
            {
                targetPlacementItem.SetMutablePropertyValue("MaxValue",itemInfo.GetMutablePropertyValue("MaxValue"));
                targetPlacementItem.SetMutablePropertyValue("CurrentValue",itemInfo.GetMutablePropertyValue("CurrentValue"));
            }

            // One item is used only once the animation has played, so cancelling it keeps the item.
            await placementAnimationPlayer.Play(token, this);
            itemRef.ChangeCount(-1);
            
            // The copy is placed at the character's current transform position.
            var dropPosition = GetTransform().transform.position;
            ItemService.PlaceItem(targetPlacementItem, dropPosition);
        }
        
        /// <summary>
        /// Plays the same stealth sound as entering, then starts the 0.5-second coroutine that
        /// turns sound creation back on.
        /// </summary>
        protected void CancelSneak()
        {
            SoundService.PlaySFX3DOneShot("event:/SFXV2/CharBehavior/EnterIntoStealth", transform.position);
            IsSneaking = false;
            disableSneakCreatSoundTarget = StartCoroutine(DisableSneakCreatSoundTarget());
        }

        /// 更新主角与祈比排队位置
        protected void UpdateHoldHandsTargetPosition(float deltaTime)
        {
            // Does nothing without a partner. Otherwise the standard ground anchor is the target,
            // so crouching or standing on boxes does not move the hold-hands target.
            if (CharacterService.GetPartnerPlayer() == null) return;
                
            Vector3 targetPos = standardHoldHandAnchor.position;
            holdHandsController.SetTargetPosition(targetPos, deltaTime);
        }
            
        protected void UpdateHoldHands()
        {
            // When holding hands is not allowed, both the wish and the controller are switched
            // off. CanHoldHands is false in this class, so this branch is taken unless a subclass
            // overrides it.
            if (!CanHoldHands)
            {
                WantHoldHands = false;
                holdHandsController.HoldHandsActive = false;
                return;
            }
                
            // The wish follows the force-hold input, but the controller becomes active only when
            // the partner reports that it is holding hands.
            bool wantHoldHands = CheckForceHoldHandsInput();
            WantHoldHands = wantHoldHands;
                
            IPartner player = CharacterService.GetPartnerPlayer();
            bool ready = player != null && player.IsHoldHands;
            holdHandsController.HoldHandsActive = ready;
        }


        private bool CheckForceHoldHandsInput()
        {
            return forceHoldHandsInteract.CheckForceHoldHandsInput();
        }
            
        /// <summary>
        /// Sneaking doubles the reach. For example, with a reach of 3 a distance of 5 counts as in
        /// range only while sneaking.
        /// </summary>
        private bool CheckInInteractDistance(bool isSneaking)
        {
            if (distance.Value < interactDistance * (isSneaking?2:1))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// True only when the item is currently equipped.
        /// </summary>
        public bool CheckCanUnEquipItem(ItemReference itemRef)
        {
            return Character.CheckItemIsEquipped(itemRef);
        }

        public void SetRotation(Quaternion value)
        {
            this.transform.rotation = value;
        }

        /// <summary>
        /// The push weapon is owned by this object, ignores the Character layer, and forwards each
        /// hit to OnWeaponHitTarget with no extra damage factor.
        /// </summary>
        private void HelpPartnerPushWeaponSetup()
        {
            helpPartnerPushWeapon.SetOwner(gameObject);
            helpPartnerPushWeapon.AddIgnoreLayer(LayerMask.NameToLayer("Character"));
            helpPartnerPushWeapon.OnHitTargetEvent += (attackTarget, hitPos) =>
            {
                float additionalDamageFactor = 0f;
                OnWeaponHitTarget(helpPartnerPushWeapon,attackTarget,hitPos,additionalDamageFactor);   
            };
        }

        /// <summary>
        /// Assault runs Move, then Attack, then Exit, and returns to Normal without a condition.
        /// </summary>
        protected void AssaultStateSetup()
        {
            var subStateMachine = assaultCommandState.State;
            subStateMachine.PrintLog = true;
            subStateMachine.AddState("Move",assaultMoveState.State);
            subStateMachine.AddState("Attack", knifeAttackState.State);
            subStateMachine.AddTransition("Move", "Attack");
            subStateMachine.AddTransition("Attack", "Exit");
            subStateMachine.SetStartState("Move");
            
            _stateMachine.AddState("Assault", subStateMachine);
            _stateMachine.AddTransition("Assault", "Normal");
        }

        /// <summary>
        /// Needs at least one knife. The first knife loses 1 endurance and sneaking ends before the
        /// target is looked up, so both happen even when no target is found. When the target has no
        /// IAttackTarget component, the move state is not set up but "Assault" is still requested.
        /// </summary>
        public void SneakingAssault()
        {
            var knives = InventoryService.CommonInventory?.BeginQuery().Where(ItemService.KnifeFilter).EndQuery();
            if (knives != null && knives.Count > 0)
            {
                knives[0].ChangeEndurance(-1);
                CancelSneak();
                GameObject target = GetSneakingAssaultTarget();
                if (target == null)
                {
                    return;
                }
                if (target.TryGetComponent<IAttackTarget>(out var attackTarget))
                {
                    assaultMoveState.SetupByTargetTransform(attackTarget.FootTransform);
                }
                _stateMachine.RequestStateChange("Assault", true);
            }
        }

        /// <summary>
        /// Default: no target, so SneakingAssault stops after spending the knife endurance.
        /// </summary>
        protected virtual GameObject GetSneakingAssaultTarget()
        {
            return null;
        }

        public virtual void OnWeaponHitTarget(MeleeWeaponBehaviour weapon, IAttackTarget attackTarget, Vector3 hitPos, float additionalDamageFactor)
        {
        }

        /// <summary>
        /// 读取移动输入，鼠标在HUD上时屏蔽鼠标左键绑定的方向
        /// </summary>
        protected Vector2 GetMoveInput()
        {
            // Movement is zero outside the InGame and InLevel states, in movie mode and while
            // paused.
            if (GameStateService.CurrentGameState != GameState.InGame && GameStateService.CurrentGameState != GameState.InLevel)
            {
                return Vector2.zero;
            }

            if (movieMode.Value)
            {
                return Vector2.zero;
            }

            if (gamePause.Value)
            {
                return Vector2.zero;
            }

            var moveAction = InputService.PlayerInput.MainPlayer.Move;
            // The input is normalized before any masking, so a masked result can be shorter than
            // 1.
            Vector2 input = moveAction.ReadValue<Vector2>().normalized;
            // While the mouse is over the HUD, each move direction bound to the left mouse button
            // is masked only on its own axis and sign. For example, with "up" bound to the left
            // button, an input of (0.6, 0.8) becomes (0.6, 0), while (0.6, -0.8) is kept.
            if (InputService.CheckMouseHoverHud())
            {
                var bindings = moveAction.bindings;
                for (int i = 0; i < bindings.Count; i++)
                {
                    if (bindings[i].effectivePath != "<Mouse>/leftButton")
                    {
                        continue;
                    }

                    switch (bindings[i].name)
                    {
                        case "up":
                            if (input.y > 0)
                            {
                                input = new Vector2(input.x, 0);
                            }
                            break;
                        case "down":
                            if (input.y < 0)
                            {
                                input = new Vector2(input.x, 0);
                            }
                            break;
                        case "left":
                            if (input.x < 0)
                            {
                                input = new Vector2(0, input.y);
                            }
                            break;
                        case "right":
                            if (input.x > 0)
                            {
                                input = new Vector2(0, input.y);
                            }
                            break;
                    }
                }
            }

            return input;
        }

        #region 玩家的锁头与瞄准辅助

        protected void AimModuleSetup()
        {
            // Both searchers keep only aimable targets that appear on screen. The actor searcher's
            // starting radius of 2 is replaced by every caller before it searches.
            enemySearcher = new ActorSearcher<IAimTarget>(LayerMask.GetMask("Enemy"), Vector3.zero, LockOnDistance);
            enemySearcher.RegisterFilter(AimableFilter);
            enemySearcher.RegisterFilter(ViewFilter);
            
            actorSearcher = new ActorSearcher<IAimTarget>(LayerMask.GetMask("Actor"), Vector3.zero, 2);
            actorSearcher.RegisterFilter(AimableFilter);
            actorSearcher.RegisterFilter(ViewFilter);
        }

        /// <summary>
        /// A lock is dropped when its target no longer exists, stops being aimable or leaves the
        /// screen. Only a lock that survives these checks gets its per-tick aimed update.
        /// </summary>
        protected void AimModuleUpdate()
        {
            if (LockOnTarget != null)
            {
                if (!LockOnTarget.IsExist())
                {
                    LockOnTarget = null;
                }
            }
            if (LockOnTarget != null)
            {
                if (!AimableFilter(null, _lockOnTarget) || !ViewFilter(null, _lockOnTarget))
                {
                    LockOnTarget = null;
                }
            }
            if (LockOnTarget != null)
            {
                LockOnTarget.OnAimedUpdate();
            }
        }

        private void OnLockOnBtn(InputAction.CallbackContext context)
        {
            // 排除鼠标操作UI的情况
            bool isLeftMouse = context.action.activeControl.displayName == "Left Button";
            bool hoverHud = InputService.CheckMouseHoverHud();

            // A left click while the mouse is over the HUD is treated as a UI click and ignored.
            if (isLeftMouse && hoverHud) return;

            // Toggles the lock: with no target the next one by distance is locked, and a press
            // while locked clears the lock.
            if (LockOnTarget == null)
            {
                var newTarget = CalculateLockOnTargetByDistance(transform.position);
                if (newTarget != null)
                {
                    LockOnTarget = newTarget;
                }
            }
            else
            {
                LockOnTarget = null;
            }
        }

        private void OnSwitchTargetBtn(InputAction.CallbackContext context)
        {
            // 排除鼠标操作UI的情况
            bool isLeftMouse = context.action.activeControl.displayName == "Left Button";
            bool hoverHud = InputService.CheckMouseHoverHud();

            if (isLeftMouse && hoverHud) return;

            var newTarget = CalculateLockOnTargetByDistance(transform.position);
            // Assigns only a different target, so the setter's aim callbacks do not fire when the
            // choice stays the same.
            if (newTarget != _lockOnTarget)
            {
                LockOnTarget = newTarget;
            }
        }

        private void OnSwitchTargetStick(InputAction.CallbackContext context)
        {
        }

        private void OnCancelSwitchTargetStick(InputAction.CallbackContext context)
        {
        }

        private void OnSneakButton(InputAction.CallbackContext context)
        {
            // 排除鼠标操作UI的情况
            bool isLeftMouse = context.action.activeControl.displayName == "Left Button";
            bool hoverHud = InputService.CheckMouseHoverHud();

            if (isLeftMouse && hoverHud) return;

            // Leaving sneak here bypasses TrySneak's state checks, while entering still goes
            // through them.
            if (IsSneaking)
            {
                CancelSneak();
            }
            else
            {
                TrySneak();
            }
        }

        /// <summary>
        /// 从场景里面搜寻距离最近的Aimable
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private IAimTarget CalculateLockOnTargetByDistance(Vector3 position)
        {
            _targetList.Clear();

            // 先找敌人
            enemySearcher.SetCenterAndRadius(position, LockOnDistance);
            // The loop bound is also capped at the array length, in case the count reported is
            // larger than the 50 slots.
            var count = enemySearcher.SearchNonAlloc(_targetArray);
            for (int i = 0, c = Mathf.Min(count, _targetArray.Length); i < c; ++i)
            {
                _targetList.Add(_targetArray[i]);
            }

            // 没有敌人找Actor
            if (count == 0)
            {
                // Actors are searched only when no enemy was found, using the same 12-unit radius.
                actorSearcher.SetCenterAndRadius(position, LockOnDistance);
                var actorCount = actorSearcher.SearchNonAlloc(_targetArray);
                for (int i = 0, c = Mathf.Min(actorCount, _targetArray.Length); i < c; ++i)
                {
                    _targetList.Add(_targetArray[i]);
                }
            }

            if (_targetList.Count > 0)
            {
                // The list is sorted by distance. With no current lock, the nearest target is
                // picked. Otherwise the target after the locked one is picked, wrapping to the
                // nearest at the end. A locked target missing from the list gives IndexOf -1,
                // which becomes 0, so the nearest is picked again.
                _targetList.Sort(PlayerLockOnService.Sort_ByDis);
                var index = 0;
                if (_lockOnTarget != null)
                {
                    index = _targetList.IndexOf(_lockOnTarget);
                    index++;
                    if (index >= _targetList.Count)
                    {
                        index = 0;
                    }
                }

                return _targetList[index];
            }

            return null;
        }

        /// <summary>
        /// Picks the target whose flattened direction from the character makes the smallest angle
        /// with the given direction.
        /// </summary>
        private IAimTarget CalculateLockOnTargetByDirection(Vector3 position, Vector3 direction)
        {
            _targetList.Clear();

            // 先找敌人
            enemySearcher.SetCenterAndRadius(position, LockOnDistance);
            var count = enemySearcher.SearchNonAlloc(_targetArray);
            for (int i = 0; i < count; ++i)
            {
                _targetList.Add(_targetArray[i]);
            }

            // 没有敌人找Actor
            if (count == 0)
            {
                // The actor fallback searches within the equipped weapon's base distance. With no
                // weapon the distance stays 0 and no actors are added.
                float distance = 0;
                if (RightHandEquipment is WeaponBehaviour w)
                {
                    distance = w.WeaponData.BaseDistance;
                }

                if (distance > 0)
                {
                    actorSearcher.SetCenterAndRadius(position, distance);
                    var actorCount = actorSearcher.SearchNonAlloc(_targetArray);
                    for (int i = 0; i < actorCount; ++i)
                    {
                        _targetList.Add(_targetArray[i]);
                    }
                }
            }

            if (_targetList.Count > 0)
            {
                _targetList.Sort((a, b) =>
                {
                    Vector3 origin = transform.position;

                    var dirA = (a.GetAimBodyPosition - origin);
                    dirA.y = 0;
                    var dirB = (b.GetAimBodyPosition - origin);
                    dirB.y = 0;
                    var dirInput = direction;
                    var angleA = Vector3.Angle(dirA, dirInput);
                    var angleB = Vector3.Angle(dirB, dirInput);
                    return angleA.CompareTo(angleB);
                });
                return _targetList[0];
            }

            return null;
        }

        /// <summary>
        /// Returns the nearest enemy within the equipped weapon's base distance. With no weapon the
        /// radius is 0, so no enemy is found and the result is null.
        /// </summary>
        protected IAimTarget CalculateAssistAimTarget(Vector3 position)
        {
            float distance = 0;
            if (RightHandEquipment is WeaponBehaviour w)
            {
                distance = w.WeaponData.BaseDistance;
            }
            
            enemySearcher.SetCenterAndRadius(position, distance);
            var count = enemySearcher.SearchNonAlloc(_targetArray);
            _targetList.Clear();
            for (int i = 0; i < count; ++i)
            {
                _targetList.Add(_targetArray[i]);
            }
            if (_targetList.Count > 0)
            {
                _targetList.Sort(PlayerLockOnService.Sort_ByDis);
                return _targetList[0];
            }
            return null;
        }

        /// <summary>
        /// A target counts as on screen when its head or body projects inside the viewport's 0 to 1
        /// range on both x and y. Targets marked IDisableViewFilter always pass.
        /// </summary>
        private bool ViewFilter(Collider c, IAimTarget target)
        {
            bool CheckViewPos(Vector3 input)
            {
                if (input.x < 0 || input.x > 1 || input.y < 0 || input.y > 1)
                {
                    return false;
                }

                return true;
            }

            if (target is IDisableViewFilter)
            {
                return true;
            }

            var cam = Camera.main;
            Vector3 viewPos = cam.WorldToViewportPoint(target.GetAimHeadPosition);
            Vector3 viewPos2 = cam.WorldToViewportPoint(target.GetAimBodyPosition);
            return CheckViewPos(viewPos) || CheckViewPos(viewPos2);
        }

        private bool AimableFilter(Collider c, IAimTarget target)
        {
            return target.Aimable;
        }
        
        protected virtual void OnPlayerControlFixedUpdate()
        {
            var aimSwitchAction = InputService.PlayerInput.MainPlayer.AimSwitchTarget_ConsoleOnly;
            var input1 = aimSwitchAction.ReadValue<Vector2>();
            // The stick switches targets only while something is locked and the switch action
            // fired this frame.
            if (_lockOnTarget != null && aimSwitchAction.WasPerformedThisFrame())
            {
                var inputVector = new Vector3(input1.x, 0, input1.y);
                Vector3 lookDir = Camera.main.transform.forward;
                lookDir.y = 0;
                lookDir = lookDir.normalized;
                // The stick is made relative to the camera's flattened yaw. For example, with the
                // camera facing world +z, pushing the stick right, (1, 0), gives a world direction
                // of +x.
                var dir = Quaternion.LookRotation(lookDir, Vector3.up) * inputVector;
                dir = dir.normalized;
                var newTarget = CalculateLockOnTargetByDirection(transform.position, dir);
                if (newTarget != null && newTarget != LockOnTarget)
                {
                    LockOnTarget = newTarget;
                }
            }
        }

        #endregion
        #region indev
        /// <summary>
        /// 刷新是否可以潜行暗杀的条件
        /// </summary>
        protected void RefreshStalkingAssaultCondition()
        {
            // Rebuilds HaveKnife from the inventory and binds the first knife to the normal knife
            // weapon when that weapon is present. HelpPartner and the stalking checks read the
            // flag this leaves behind.
            InventoryService.CommonInventory
                .BeginQuery()
                .Where(ItemService.KnifeFilter)
                .EndQueryNoAlloc(_knifeQuery);

            if (_knifeQuery.Count > 0)
            {
                HaveKnife = true;

                if (normalKnifeWeaponInstance != null)
                    normalKnifeWeaponInstance.Bind(_knifeQuery[0]);
            }
            else
            {
                HaveKnife = false;
            }
        }
        #endregion

        #region 武器造成伤害

        /// <summary>
        /// Default: every attack hits, and the weapon-attack handler does nothing.
        /// </summary>
        public virtual bool CheckAttackShouldHit(IAttackTarget attackTarget)
        {
            return true;
        }

        public virtual void HandleWeaponAttackTarget(WeaponBehaviour weapon, IAttackTarget attackTarget, Vector3 hitPos,
            float additionalDamageFactor)
        {
        }
        #endregion

        /// <summary>
        /// Null whenever the right-hand equipment is not a WeaponBehaviour.
        /// </summary>
        public WeaponBehaviour Weapon => RightHandEquipment as WeaponBehaviour;

        #region ICarrierUser
        public virtual bool IsBusy => false;
        #endregion

        /// <summary>
        /// 主角移动速度调整百分比(负数为减速)
        /// </summary>
        private float _mainPlayerMovementSpeedAdjustPercentCache = 0f;
      
        /// <summary>
        /// 获取主角移动速度减百分比
        /// _movementSpeedAdjustPercentCache不能对外只能通过这个函数获取
        /// </summary>
        public float GetMovementSpeedAdjustPercent()
        {
            // Holds the value last stored by RecalculateMainPlayerWalkSpeed(); it does not change
            // until that method runs again.
            return _mainPlayerMovementSpeedAdjustPercentCache;
        }
        
        /// <summary>
        /// Walk and run both use base 3 scaled by the cached percent. For example, a percent of
        /// -0.55 gives 3 × 0.45 = 1.35.
        /// </summary>
        public virtual float GetWalkSpeed()
        {
            return 3 * (1f+ GetMovementSpeedAdjustPercent());
        }

        public virtual float GetRunSpeed()
        {
            return 3 * (1f+ GetMovementSpeedAdjustPercent());
        }

        /// <summary>
        /// Only slots that are unlocked and empty count toward the speed bonus. Without a common
        /// inventory the count is 0.
        /// </summary>
        protected void RecalculateMainPlayerWalkSpeed()
        {
            int emptyCount = 0;
            var inventory = InventoryService.CommonInventory;
            if (inventory != null)
            {
                for (int i = 0; i < inventory.SlotCount; i++)
                {
                    var slot = inventory.GetSlot(i);
                    if (!slot.IsLocked && slot.IsEmpty())
                    {
                        emptyCount++;
                    }
                }
            }

            var speedAdjustPercent = RecalculateMainPlayerWalkSpeed(emptyCount);

            // The slowdown is capped at -0.55, so weak 0.3 plus sneak 0.3, a total of -0.6, is
            // stored as -0.55.
            if (speedAdjustPercent < -0.55f)
            {
                speedAdjustPercent = -0.55f;
            }
            _mainPlayerMovementSpeedAdjustPercentCache = speedAdjustPercent;
        }

        protected virtual float RecalculateMainPlayerWalkSpeed(int emptySlotCount)
        {
            float speedAdjustPercent = 0f;
            if (IsWeak)
            {
                //削弱状态倒地时 减速
                speedAdjustPercent -= weakReduceMoveSpeedRate;
            }
            if (IsSneaking)
            {
                //潜行时的减速
                speedAdjustPercent -= sneakReduceMoveSpeedPercent;
            }

            // From bag level 3 up, each empty slot adds its percent. For example, 4 empty slots at
            // 0.05 add 0.2, giving a speed of 3 × 1.2 = 3.6 when nothing else applies.
            if (InventoryService.GetBagLevel() >= 3)
            {
                //背包等级3增加空背包格子加速
                speedAdjustPercent += emptySlotCount * increaseMovementSpeedPercentPerEmptyBagSlot.Value;
            }

            return speedAdjustPercent;
        }
    }
}
