/*
 * Drives the zombie Anling partner character, a Unity component that joins an AI planning agent, a
 * character state machine, buffs, special states (mad and weak) and many gameplay callbacks. Unity
 * calls Awake, then Start (which builds the state machine), then Update for animation and
 * interpolation and FixedUpdate for state logic and goal upkeep. FixedUpdate ticks the state
 * machine, retargets attack, hunt and execution goals, sets move speed and obstacle avoidance, and
 * picks a special state. External systems push events in through the rescue, care, catch, carrier,
 * injection, damage and food methods, which mostly store a context field and request a state
 * change. The state machine callbacks then read those fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Undying.AI;
using Undying.Animal;
using Undying.Enums;
using Undying.GameCharacter;
using Undying.GameCharacter.Attribute;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;
using Undying.GameData;
using Undying.GameSystem;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using Undying.Utils;
using Undying.World;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

namespace Undying
{
    public sealed class AnlingZombiePartnerController : PartnerCharacterController<Anling>, IPartnerAnling
    {
        /// <summary>
        /// Cached boxed booleans returned by IsMad_Box, so callers that need an object get a shared
        /// instance rather than a new box on each read.
        /// </summary>
        private static object TrueBox = true;
        private static object FalseBox = false;

        /// <summary>
        /// Animator damping factor for the speed parameter; Update passes 1 / lerpSpeed as damp
        /// time, so 10 gives 0.1 seconds.
        /// </summary>
        [SerializeField]
        private float lerpSpeed = 10f;

        /// <summary>
        /// Seconds an attack target is kept, counted through AttackGoal.Timer in FixedUpdate,
        /// before FixedUpdate tries to switch to another target.
        /// </summary>
        [SerializeField]
        private float switchAttackTargetTime = 5f;

        [SerializeField]
        private bool defaultConcealment = true;

        /// <summary>
        /// Knock-back distance and duration used by OnBePushed; 3 units over 1 second gives a speed
        /// of 3 units per second.
        /// </summary>
        [SerializeField]
        private float hitBackDistance = 3f;

        [SerializeField]
        private float hitBackTime = 1f;

        private CareContext _careContext;

        [SerializeField]
        private LookController lookController;

        [SerializeField]
        private bool disableUpdateAnimationSpeedParam;

        [SerializeField]
        private InterpolatedTransform interpolatedTransform;

        [SerializeField]
        private bool forceDisableInterpolatedTransform;

        [SerializeField]
        private AnimalSensor animalSensor;

        [SerializeField]
        private CharacterBuffDatabase buffDatabase;

        [SerializeField]
        private FloatVariable currentMoveSpeed;

        [SerializeField]
        private FloatReference madMoveSpeed;

        [SerializeField]
        private FloatReference normalMoveSpeed;

        [SerializeField]
        private ExecutionAction executionAction;

        [SerializeField]
        private VoidEvent beAttackEvent;

        [SerializeField]
        private BoolVariable forceHoldHands;

        [SerializeField]
        private BoolVariable inBattle;

        [SerializeField]
        private EatFoodAction eatFoodAction;

        [SerializeField]
        private MeleeWeaponBehaviour weaponInstance;

        [SerializeField]
        private ResponseCallAction responseCallAction;

        /// <summary>
        /// Throttles the search for a downed enemy for the execution goal; Awake starts it and
        /// FixedUpdate restarts it after each search.
        /// </summary>
        private Stopwatch _findZeroHpEnemyCooldown;

        [SerializeField]
        private ItemList zombieAnlingItemList;

        [SerializeField]
        private HUD_QTE evilVineCatchQteUI;

        [SerializeField]
        FoodData[] overrideFood;

        [SerializeField]
        private GeneralState normalState;

        [SerializeField]
        private BeCareState beCareState;

        private Vector3 _lastFramePos;

        /// <summary>
        /// Reused buffer filled by ZombieService.FindAroundZombies, so each search doesn't allocate
        /// a new list.
        /// </summary>
        private readonly List<IAttackTarget> _tempAttackTargets = new List<IAttackTarget>();

        private CatchContextBase _catchContext;

        private AnlingLocomotionType _currentLocomotionType;

        /// <summary>
        /// Animator parameter hashes are computed once, so Update does not hash the strings every
        /// frame.
        /// </summary>
        private static readonly int SpeedMagnitudeHash = Animator.StringToHash("SpeedMagnitude");

        private static readonly int LocomotionType = Animator.StringToHash("LocomotionType");

        /// <summary>
        /// A dying Anling is the one that needs rescue; BeRescuing is true only between
        /// OnRescueStart and OnRescueEnd.
        /// </summary>
        public bool NeedBeRescued => IsDying;

        public bool BeRescuing => _rescueTargetContext != null;
        private RescueContext _rescueContext;
        private RescueContext _rescueTargetContext;

        /// <summary>
        /// Keeps the context only if it is a RescueContext; any other IRescueContext type leaves
        /// the field null.
        /// </summary>
        public void OnRescueStart(IRescueContext context)
        {
            _rescueTargetContext = context as RescueContext;
            _character.BeRescuing = true;
        }

        /// <summary>
        /// Recovers from dying only when the rescue reached Completed; an interrupted rescue clears
        /// the context and flag but leaves the character dying.
        /// </summary>
        public void OnRescueEnd()
        {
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
        /// The BeCare state reads the context given to Setup, so Setup has to run before the state
        /// change is requested.
        /// </summary>
        public void OnCareStart(CareContext careContext)
        {
            _careContext = careContext;

            beCareState.Setup(careContext);
            _stateMachine.RequestStateChange(StateNames.BeCare);
        }

        public object HasSmellPotionBuff_Box { get; }

        public void SetRotation(Quaternion value)
        {
            transform.rotation = value;
        }

        /// <summary>
        /// Attacking means the agent's current action is an AnlingAttackAction, not merely that an
        /// attack goal exists.
        /// </summary>
        public override bool IsAttacking()
        {
            return aiAgent.CurrentAction is AnlingAttackAction;
        }

        bool IsCaught()
        {
            return CatchContext != null;
        }

        public override MemberType GetMemberType() => MemberType.Anling;

        /// <summary>
        /// Removes every active "ConcealmentBuff" instance; OnDamage calls this so taking a hit
        /// ends concealment.
        /// </summary>
        private void RemoveSmellPotionBuffIfHave()
        {
            var buffs = AnlingService.GetBuffs("ConcealmentBuff");
            if (buffs != null)
            {
                foreach (var buffInstance in buffs)
                {
                    AnlingService.RemoveBuff(buffInstance);
                }
            }
        }

        /// <summary>
        /// Only items whose equip slot is AnlingClothes can be equipped; any other slot, or no
        /// slot, is rejected.
        /// </summary>
        public override bool CheckCanEquipItem(ItemReference itemRef)
        {
            if (ItemService.GetItemEquipSlotType(itemRef.ItemId) == EquipmentSlotType.AnlingClothes)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only when the item has no equip slot; otherwise it equips, swaps or
        /// unequips and returns true.
        /// </summary>
        public override bool TryEquip(ItemReference itemRef)
        {
            EquipmentSlotType? equipmentSlotType = ItemService.GetItemEquipSlotType(itemRef.ItemId);
            if (equipmentSlotType == null)
            {
                return false;
            }

            // If the clicked item is already equipped, its slot is always cleared. It is put back
            // only when the slot held a different item, so clicking the worn item toggles it off.
            if (Character.CheckItemIsEquipped(itemRef))
            {
                var currentItemIsEquipped = Character.GetEquipment(equipmentSlotType.Value).Guid ==
                               itemRef.GetItemInfo().Guid;
                UnEquip(equipmentSlotType.Value);

                //防止玩家点击已经穿上的装备去脱装备
                if (!currentItemIsEquipped)
                {
                    Equip(itemRef, equipmentSlotType.Value);
                }
            }
            else
            {
                Equip(itemRef, equipmentSlotType.Value);
            }

            return true;
        }

        public override float GetFoodEffectAdjustPercent(string itemId, string attributeId)
        {
            return AnlingService.GetFoodEffectAdjustPercent(itemId, attributeId);
        }

        private float GetFoodEffectAdjustValue(string itemId, string attributeId)
        {
            return 0;
        }

        public override void PreChangeLevel()
        {
            base.PreChangeLevel();
            ClearDontMoveBuff();
        }

        /// <summary>
        /// Non-food items return false at once. For food, CheckFoodHaveEffect decides if eating is
        /// useful and fills canNotUseTips with reasons when it is not.
        /// </summary>
        public override bool TryEatFood(ItemReference itemRef)
        {
            var prototype = ItemService.GetItemPrototypeByItemId(itemRef.ItemId);
            if (prototype.CheckExtType(ExtType.Food))
            {
                List<string> canNotUseTips = new List<string>();
                if (ItemService.CheckFoodHaveEffect(itemRef.ItemId, GetMemberType(), canNotUseTips))
                {
                    // Builds a single-unit ItemInfo that keeps the source item's endurance. This
                    // is the portion handed to the eat action.
                    var itemInfo = ItemService.CreateItemInfo(prototype, 1,
                        itemRef.GetItemInfo().endurance);

                    // Drinkable water is consumed through the inventory water path; other food
                    // just has its stack count lowered by one.
                    if (ItemService.isDrinkableWater(itemRef.ItemId))
                    {
                        InventoryService.TryProvideWater(itemRef, 1, this);
                    }
                    else
                    {
                        itemRef.ChangeCount(-1);
                    }

                    eatFoodAction.Request(itemInfo);

                    // Aborts the current plan after the eat request, so the agent stops its
                    // running action and replans.
                    aiAgent.AbortPlan();
                    return true;
                }
                else
                {
                    if (canNotUseTips.Count > 0)
                    {
                        ShowCanNotUseTipInLoop(canNotUseTips);
                    }

                    // Fire-and-forget local function that shows each tip in turn, one second
                    // apart, so several reasons are not shown over each other.
                    async void ShowCanNotUseTipInLoop(List<string> tips)
                    {
                        foreach (var tip in tips)
                        {
                            UIService.ShowHudTip(tip);
                            await Task.Delay(TimeSpan.FromSeconds(1));
                        }
                    }
                }
            }

            return false;
        }

        public override bool CheckCanEatFood(ItemReference itemRef)
        {
            return zombieAnlingItemList.List.Contains(itemRef.ItemId);
        }

        /// <summary>
        /// Checking is allowed only while the AI is idling or wandering and the character is not
        /// stunned.
        /// </summary>
        public override bool CanBeCheck
        {
            get
            {
                var action = aiAgent.CurrentAction;
                {
                    if (action is not IdleAction && action is not WanderAction)
                        return false;
                }

                if (IsStun)
                    return false;

                return true;
            }
        }

        #region IInteractTarget

        /// <summary>
        /// Interaction target settings: always available, a 10-unit reach and priority -1. TryCast
        /// never gives a target.
        /// </summary>
        public bool Available => true;

        public float InteractDistance => 10;
        public int Priority => -1;

        public string GetDialogTitle()
        {
            return String.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        #endregion

        /// <summary>
        /// Mad is set whenever the character data carries a Mad state object, whichever subtype it
        /// is.
        /// </summary>
        public bool IsMad => Character.Mad != null;

        #region 安抚

        public void Applause()
        {
        }

        /// <summary>
        /// Calming takes three steps in order. It removes the mad buff, then ends any mad special
        /// state, then clears the attack goal's target so the Anling stops fighting. Finally it
        /// shows the comfort message.
        /// </summary>
        public void CalmDown()
        {
            ICharacterBuff madBuff = AnlingService.GetBuff("MadBuff");
            if (madBuff != null)
            {
                AnlingService.RemoveBuff(madBuff);
            }

            if (IsMad)
            {
                ForceInterruptMad();
            }

            var goal = ((CharacterAIAgent)aiAgent).GetGoalInstance("Attack") as AttackGoal;
            if (goal != null)
            {
                SetAttackTarget(goal, null);
            }

            UIService.ShowInform("AnlingMadComfort");
        }

        /// <summary>
        /// Checks the Anling fetched from CharacterService, not this instance's own flag, before
        /// changing this character's special state.
        /// </summary>
        public void ForceInterruptMad()
        {
            var anling = CharacterService.GetAnling() as IAnling;
            if (anling == null || anling.IsMad == false)
            {
                return;
            }

            if (Character.SpecialState is Mad mad)
            {
                switch (mad)
                {
                    // Night madness is replaced by a DeadWeak state that lasts for the rest of the
                    // night madness's remaining time.
                    case NightMad nightMad:
                        uint remainTime = nightMad.RemainTime;
                        var remainTimeTemp = remainTime;
                        if (remainTimeTemp == 0)
                        {
                            remainTimeTemp = 0;
                        }

                        Character.SpecialState = new DeadWeak((int)remainTimeTemp);
                        break;
                    // Potion madness is not replaced here. The potion buff is only flagged as
                    // interrupted, and the buff decides what that flag does.
                    case BuffMad buffMad:
                        if (buffMad.BuffInstance is MadnessPotionBuff madnessPotionBuff)
                        {
                            madnessPotionBuff.interrupted = true;
                        }

                        break;
                }
            }
        }

        #endregion

        #region 战斗

        /// <summary>
        /// Attack power is the weapon's damage plus the service's cause-damage adjustment. For
        /// example, 20 plus 5 gives 25.
        /// </summary>
        public float BaseAttackPower
        {
            get
            {
                float baseValue = weaponInstance.AttackDamage;
                float adjustValue = AnlingService.GetCauseDamageAdjustValue();

                return baseValue + adjustValue;
            }
        }

        /// <summary>
        /// After base handling, damage is ignored while dead or while riding the rail cart, so hits
        /// during those states change nothing.
        /// </summary>
        public override void OnDamage(IAttackDamage damage)
        {
            base.OnDamage(damage);
            if (Dead) return;
            if (_stateMachine.ActiveState.name == StateNames.DriveRailCart) return;

            LastAttacker = damage.Attacker.Entity;

            if (!LockHP && !CharacterService.CharacterImmunityToDamage)
            {
                float baseValue = damage.DamageValue;
                float anlingAdjust = AnlingService.GetDamageTakenAdjustValue();
                float percentAdjust = AnlingService.GetDamageTakenAdjustPercent();
                float difficultyAdjustPercent = DifficultyService.GetDamageTakenRate();
                // Example: base 10, flat adjustment 2, percent 0.5 and difficulty rate 1 give (10
                // + 2) * 1.5 * 1 = 18.
                float finalDamage = (baseValue + anlingAdjust) * (1 + percentAdjust) * difficultyAdjustPercent;
                // While mad, HP is set directly and clamped to at least 1, so damage cannot bring
                // a mad Anling below 1 HP. The upper bound is the world Anling's HP range.
                if (IsMad)
                {
                    float finalValue = Mathf.Clamp(GetAttributeValue(AttributeNames.Hp) - finalDamage, 1,
                        GameWorldBase.Instance.anling.GetAttributeRange(AttributeNames.Hp).y);
                    SetAttributeValue(AttributeNames.Hp, finalValue);
                }
                else
                {
                    AddAttributeValue(AttributeNames.Hp, -finalDamage,
                        AttributeChangeType.TriggerFromBattleDamageEvent);
                }
                DamageNumberService.PopupDamageNumber(((int)finalDamage), damage.HitPosition);
            }

            RemoveSmellPotionBuffIfHave();
            // Only AttackDamage carries buffs. A Stun buff is skipped if the character is already
            // stunned or being caught; all other buffs are always added.
            var notCatchOrHoldDamage = damage as AttackDamage;
            if (notCatchOrHoldDamage != null)
                foreach (var buffInstance in notCatchOrHoldDamage.Buffs)
                {
                    if (buffInstance.GetBuffId() == "Stun")
                    {
                        if (!HasBuff("Stun") && !IsCaught())
                        {
                            AddBuff(buffInstance);
                        }
                    }
                    else
                    {
                        AddBuff(buffInstance);
                    }
                }

            if (beAttackEvent != null)
            {
                beAttackEvent.Raise();
            }

            GameObject attacker = damage.Attacker.GetTransform().gameObject;
            // Broadcasts BeAttack with this object as the attacked party. OnAnyOneBeAttack hears
            // this too but ignores it unless the attacked object has an IPlayer component.
            EventService.Trigger(Enums.EventNames.BeAttack, gameObject, attacker);


            // Starts the need-help window. FixedUpdate resets the timer once it runs past
            // helpWindowTime.
            _needHelpTimer.Start();


            // Any hit cancels an injection in progress, which through its cancel event clears
            // _injectContext and lets the BeInject state exit.
            if (_injectContext != null)
            {
                _injectContext.InjectCancel();
            }

            // Goals are re-sorted only when the Anling is not caught and the damage is not itself
            // a catch.
            if (IsCaught()) return;
            if (!damage.IsCatch())
            {
                (aiAgent as CharacterAIAgent).SortGoals();
            }
        }

        public IAttackTarget AttackTarget => this;

        public Vector3 Forward => transform.forward;
        public CatchContextBase CatchContext { get; private set; }
        private bool _evilVinePushBackAnimPlayed;

        /// <summary>
        /// Every catch context is stored, but only an evil vine catch forces the CaughtByEvilVine
        /// state. The true argument is passed along with that request.
        /// </summary>
        public void OnCatchStart(CatchContextBase context)
        {
            CatchContext = context;
            if (CatchContext is EvilVineCatchContext)
            {
                _stateMachine.RequestStateChange(StateNames.CaughtByEvilVine, true);
            }
        }

        public void OnCatchStartExit()
        {
        }

        /// <summary>
        /// Clears the catch and turns navigation back on; the evil vine state's exit callback does
        /// the same.
        /// </summary>
        public void OnCatchEnd()
        {
            CatchContext = null;
            navMeshAgent.enabled = true;
        }

        #endregion

        public void OnMoveActionFailed(IPerformingAction nextAction)
        {
            if (nextAction is ResponseCallAction)
            {
                responseCallAction.OnFailed();
            }
        }

        public SearchTargetUser GetSearchTargetUser()
        {
            return searchTargetCtrl;
        }

        public void OnBePushedStart()
        {
        }

        /// <summary>
        /// Runs one step per frame through Task.Yield until hitBackTime has passed. Each step moves
        /// the character against its forward direction by speed times the frame time, so the total
        /// is about hitBackDistance.
        /// </summary>
        public async void OnBePushed()
        {
            float hitBackSpeed = hitBackDistance / hitBackTime;
            float time = 0;
            while (time < hitBackTime)
            {
                SetPosition(transform.position - GetTransform().forward * (hitBackSpeed * Time.deltaTime));
                time += Time.deltaTime;
                await Task.Yield();
            }
        }

        /// <summary>
        /// Called every sixty ticks. It first takes 60 off a timed special state, then, if the
        /// state says it can be removed, replaces it with its next state, or with null when it
        /// supplies none.
        /// </summary>
        public void PerSixtyTick()
        {
            if (Character.SpecialState is ITimeSpecialState timeSpecialState)
            {
                timeSpecialState.ReduceTime(60);
            }

            if (_character.SpecialState is IAutoRemoveSpecialState autoRemoveSpecialState)
            {
                if (autoRemoveSpecialState.CanRemove)
                {
                    SpecialState nextState = null;
                    if (Character.SpecialState is INextStateProvider provider)
                    {
                        nextState = provider.GetNextState();
                    }

                    Character.SpecialState = nextState;
                }
            }
        }

        public object IsMad_Box => IsMad switch 
        {
            true => TrueBox,
            false => FalseBox
        };
        public override bool IsSickness => AnlingService.IsSickness;
        public override bool IsWeak => Character.Weak != null;

        /// <summary>
        /// Item use needs the base conditions and is blocked while the BeInject state is active.
        /// </summary>
        public override bool CanUseItem
        {
            get
            {
                if (!base.CanUseItem)
                {
                    return false;
                }

                if (_stateMachine.ActiveState is {name: StateNames.BeInject})
                {
                    return false;
                }

                return true;
            }
        }

        public override AttackTargetType AttackTargetType => AttackTargetType.Anling;
        public override bool RottenFoodReduceHp => false;

        #region 肉体

        /// <summary>
        /// Awake sets up the timers before anything reads them, wires the Cody-looking check into
        /// AnlingService, and sets the search targets to concealment or none by defaultConcealment.
        /// It also subscribes the events that OnDestroy later unsubscribes.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            Initialize();

            _needHelpTimer = new Stopwatch();

            _findZeroHpEnemyCooldown = new Stopwatch();
            // Started at once, so the first downed-enemy search waits for the cooldown rather than
            // running on the first tick.
            _findZeroHpEnemyCooldown.Start();

            RegisterServiceImpl();

            searchTargetCtrl.InitSearchTargets(transform,
                defaultConcealment ? SearchDetectorUserType.Concealment : SearchDetectorUserType.None);

            EventService.Register(EventNames.BeAttack, OnAnyOneBeAttack);
            EventService.Register(EventNames.CodyCallAnling, OnCodyCallAnling);

            _lastFramePos = transform.position;
        }

        /// <summary>
        /// On binding, any equipped weapon is removed and ZombieFlag is set to 1.
        /// </summary>
        protected override void OnBind()
        {
            if (!GetEquipment(EquipmentSlotType.Weapon).Equals(ItemReference.Null))
            {
                UnEquip(EquipmentSlotType.Weapon);
            }

            SetAttributeValue(AttributeNames.ZombieFlag, 1);
        }


        /// <summary>
        /// The state machine is built in Start, not Awake, and Unity runs Start before the first
        /// FixedUpdate that calls _stateMachine.OnLogic.
        /// </summary>
        void Start()
        {
            StateMachineSetup();
        }

        void Update()
        {
            // Locomotion priority is Stun, then Mad, then Hunting (current goal is Hunt), then
            // Normal. The value is damped into the animator over 0.1 seconds.
            _currentLocomotionType = AnlingLocomotionType.Normal;
            bool isHunting = aiAgent.CurrentGoal?.Key == GoalNames.Hunt;
            if (IsStun)
            {
                _currentLocomotionType = AnlingLocomotionType.Stun;
            }
            else if (IsMad)
            {
                _currentLocomotionType = AnlingLocomotionType.Mad;
            }
            else if (isHunting)
            {
                _currentLocomotionType = AnlingLocomotionType.Hunting;
            }

            float deltaTime = Time.deltaTime;
            animator.SetFloat(LocomotionType, (int)_currentLocomotionType, 0.1f, deltaTime);

            if (!disableUpdateAnimationSpeedParam && deltaTime > 0)
            {
                // Speed comes from this frame's travel since _lastFramePos, so _lastFramePos has
                // to be updated only after this read.
                float speedMagnitude = Mathf.Abs(GetNormalizedSpeed(deltaTime));
                animator.SetFloat(SpeedMagnitudeHash, speedMagnitude, 1f / lerpSpeed, Time.deltaTime);
            }

            _lastFramePos = transform.position;

            // Interpolation is on only during MoveAndRotateToNextActionAnchorAction, unless it is
            // forced off. Its stored transforms are dropped on each switch so it doesn't blend
            // from a pose saved before the switch.
            if (forceDisableInterpolatedTransform)
            {
                interpolatedTransform.enabled = false;
            }
            else if (aiAgent.CurrentAction is MoveAndRotateToNextActionAnchorAction)
            {
                if (!interpolatedTransform.enabled)
                {
                    interpolatedTransform.ForgetPreviousTransforms();
                    interpolatedTransform.enabled = true;
                }
            }
            else
            {
                if (interpolatedTransform.enabled)
                {
                    interpolatedTransform.ForgetPreviousTransforms();
                    interpolatedTransform.enabled = false;
                }
            }


            UpdateHandTargetPosition(deltaTime);
        }

        /// <summary>
        /// Runs only in the Game state. The state machine ticks first, so the goal and speed logic
        /// below sees this tick's state.
        /// </summary>
        void FixedUpdate()
        {
            if (GameStateService.CurrentGameState != Service.GameState.Game)
                return;

            _stateMachine.OnLogic();

            // The mad flag is read once here and used for move speed and the sofa buff, so a state
            // change later in this tick takes effect next tick.
            var prevIsMad = IsMad;

            this.IsPoisoned = HasBuff("VenomPoolBuff");

            if (aiAgent.CurrentGoal != null)
            {
                switch (aiAgent.CurrentGoal.Key)
                {
                    case GoalNames.Attack:
                        if (CalculateShouldInterruptAttack())
                        {
                            ForceRePlan();
                        }

                        break;
                    case GoalNames.CareCody:
                        if (CalculateShouldInterruptCareCody())
                        {
                            ForceRePlan();
                        }

                        break;
                }
            }

            // Target upkeep runs only while attack is not the current goal, so an attack in
            // progress is not retargeted. Destroyed or gone targets are cleared, and the timer
            // builds up toward switchAttackTargetTime.
            if (aiAgent as CharacterAIAgent is {CurrentGoalInstance: AttackGoal})
            {
            }
            else
            {
                var attackGoal = (aiAgent as CharacterAIAgent).GetGoalInstance(GoalNames.Attack) as AttackGoal;
                if (attackGoal != null)
                {
                    if (attackGoal.AttackTarget is IDestructible {Destructed: true} || !attackGoal.AttackTarget.IsExist())
                    {
                        SetAttackTarget(attackGoal, null);
                    }

                    if (attackGoal.AttackTarget != null)
                    {
                        attackGoal.Timer += Time.fixedDeltaTime;
                        if (attackGoal.Timer > switchAttackTargetTime)
                        {
                            var newTarget = FindOtherAttackTarget(attackGoal.AttackTarget);
                            if (newTarget != null)
                                SetAttackTarget(attackGoal, newTarget);
                        }
                    }
                }
            }

            // Searches for a downed enemy only while the execution goal has no target and the
            // cooldown stopwatch's Seconds component is above 3. The stopwatch restarts after each
            // search, whether or not a target was found.
            var executionGoal = (aiAgent as CharacterAIAgent).GetGoalInstance(GoalNames.Execution) as ExecutionGoal;
            if (executionGoal != null && executionGoal.ExecutionTarget == null)
            {
                TimeSpan timeSpan = (TimeSpan)_findZeroHpEnemyCooldown.Elapsed;
                if (timeSpan.Seconds > 3)
                {
                    var enemy = FindDownEnemy();
                    if (enemy != null)
                    {
                        executionGoal.ExecutionTarget = (enemy as ILife).Entity;
                    }

                    _findZeroHpEnemyCooldown.Restart();
                }
            }

            float newValue = prevIsMad ? madMoveSpeed.Value : normalMoveSpeed.Value;

            currentMoveSpeed.Value = newValue;

            // Ends the need-help window that OnDamage started once the Seconds component of the
            // elapsed time goes past helpWindowTime.
            if (_needHelpTimer.IsRunning)
            {
                TimeSpan timeSpan = (TimeSpan)_needHelpTimer.Elapsed;
                if (timeSpan.Seconds > helpWindowTime)
                {
                    _needHelpTimer.Reset();
                    _needHelpTimer.Stop();
                }
            }

            // A hunt target is looked up from the animal sensor only while hunting is not the
            // current goal and the hunt goal has no target yet.
            if (aiAgent as CharacterAIAgent is {CurrentGoalInstance: HuntGoal})
            {
            }
            else
            {
                var huntGoal = (aiAgent as CharacterAIAgent).GetGoalInstance(GoalNames.Hunt) as HuntGoal;
                if (huntGoal != null && huntGoal.AnimalTarget == null)
                {
                    var huntTarget = animalSensor.FindAnimal();
                    if (huntTarget != null)
                    {
                        huntGoal.AnimalTarget = (huntTarget as ILife).Entity;
                    }
                }
            }

            // While mad, the sofa-play block buff is added, or its remaining time is set again
            // every tick. Its countdown only runs down after madness ends.
            if (prevIsMad)
            {
                ICharacterBuff buff = GetBuff(BuffNames.CantSofaPlayBuff);
                if (buff == null)
                {
                    AddBuff(buffDatabase.GetBuff(BuffNames.CantSofaPlayBuff));
                }
                else if (buff is CharacterBuffBase buffBase)
                {
                    buffBase.remainTime = 86400; //设定24小时后触发移除event
                }
            }

            // The avoidance type set here is overwritten by UpdateObstacleAvoidance below, which
            // sets the final value for this tick.
            if (aiAgent.CurrentGoal?.Key == GoalNames.ResponseCare)
            {
                if (navMeshAgent.obstacleAvoidanceType == ObstacleAvoidanceType.MedQualityObstacleAvoidance)
                {
                    navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
                }
            }
            else if (navMeshAgent.obstacleAvoidanceType == ObstacleAvoidanceType.NoObstacleAvoidance)
            {
                navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.MedQualityObstacleAvoidance;
            }

            UpdateSpecialState();
            UpdateObstacleAvoidance();

            //确保和cody手牵手时不再攻击
            if (_stateMachine.ActiveState.name == StateNames.HoldHands)
            {
                var attackGoal = (aiAgent as CharacterAIAgent).GetGoalInstance(GoalNames.Attack) as AttackGoal;
                if (attackGoal != null && attackGoal.AttackTarget != null)
                {
                    attackGoal.AttackTarget = null;
                }
            }
        }

        /// <summary>
        /// Unsubscribes the handlers that Awake registered.
        /// </summary>
        void OnDestroy()
        {
            EventService.UnRegister(EventNames.BeAttack, OnAnyOneBeAttack);
            EventService.UnRegister(EventNames.CodyCallAnling, OnCodyCallAnling);
        }

        /// <summary>
        /// Default data for a new Anling: 12 bag slots, the house level, and a State attribute with
        /// range 0 to 3 that starts at 0.
        /// </summary>
        public override Anling Get_NewActor()
        {
            return new Anling()
            {
                baseBagSlotCount = 12,
                CurrentLevelId = SceneIds.AnLing_House_L1,
                state = new GameUserAttribute(AttributeNames.State)
                {
                    finalMinValue = 0,
                    savedMaxValue = 3,
                    CurrentValue = 0
                }
            };
        }

        #endregion

        #region 状态机

        /// <summary>
        /// Builds every state and sets Normal as the start state. Normal turns the AI agent on when
        /// entered and, when left, aborts its plan and turns it off, so the AI runs only in Normal.
        /// </summary>
        void StateMachineSetup()
        {
            _stateMachine = new CharacterStateMachine();

            normalState.RegisterStateCallback(
                _ =>
                {
                    aiAgent.enabled = true;
                },
                null,
                _ =>
                {
                    aiAgent.AbortPlan();
                    aiAgent.enabled = false;
                }, null);
            _stateMachine.AddState(StateNames.Normal, normalState.State);

            HoldHandsStateSetup();
            _stateMachine.AddState(StateNames.BeCare, beCareState.State);
            _stateMachine.AddTransition(StateNames.BeCare, StateNames.Normal);

            // Entering the rail cart state turns off navigation, snaps the character to the
            // carrier's anchor for this member type and parents it there, then clears hatred.
            // Leaving it moves the character back under the level's player root at the carrier's
            // off-anchor position.
            _stateMachine.AddState(StateNames.DriveRailCart,
                state =>
                {
                    navMeshAgent.enabled = false;
                    Transform anchor = _carrier.GetAnchor(GetMemberType());
                    transform.SetPositionAndRotation(anchor.position, anchor.rotation);
                    transform.SetParent(anchor);
                    searchTargetCtrl.ClearAndCloseHatred();
                },
                null,
                state =>
                {
                    LevelBase level = LevelBase.Instance;
                    var transformCache = transform;
                    transformCache.SetParent(level.PlayerRoot);
                    transformCache.position = _carrier.OffAnchor.Item1;
                    searchTargetCtrl.EnableHatred();
                    navMeshAgent.enabled = true;
                }
            );

            //被治疗的状态
            _stateMachine.AddState(StateNames.BeInject, onEnter: state => { Debug.Log("开始治疗"); },
                onExit: state => { Debug.Log("治疗结束"); },
                canExit: state => _injectContext == null,
                needsExitTime: true,
                isGhostState: false);
            _stateMachine.AddTransition(StateNames.BeInject, StateNames.Normal);

            //被紫触手魔花捕获
            _stateMachine.AddState(StateNames.CaughtByEvilVine,
                state =>
                {
                    _evilVinePushBackAnimPlayed = false;
                    navMeshAgent.enabled = false;
                    animator.CrossFade("mom_normal_evilvine_caught", 0.1f);
                    evilVineCatchQteUI.Show();
                },
                state =>
                {
                    var context = CatchContext as EvilVineCatchContext;
                    if (context.PushBacked && !_evilVinePushBackAnimPlayed)
                    {
                        animator.CrossFade("mom_be_push_back", 0.1f);
                        _evilVinePushBackAnimPlayed = true;
                    }

                    evilVineCatchQteUI.SetInnerProgress(context.CatchRemainTimeNormalized);
                },
                state =>
                {
                    CatchContext = null;
                    navMeshAgent.enabled = true;
                    evilVineCatchQteUI.Hide();
                },
                state => CatchContext == null || CatchContext.Ended,
                needsExitTime: true
            );
            _stateMachine.AddTransition(StateNames.CaughtByEvilVine, StateNames.Normal);

            //濒死
            DyingStateSetup();

            _stateMachine.SetStartState(StateNames.Normal);
            _stateMachine.Init();
        }

        #endregion

        /// <summary>
        /// 计算是否应该中断攻击
        /// </summary>
        bool CalculateShouldInterruptAttack()
        {
            // An attack is interrupted while Cody is appeasing.
            var cody = CharacterService.GetCody() as ICody;
            return cody is {Appeasing: true};
        }

        /// <summary>
        /// Caring for Cody is interrupted when hand-holding is forced or a battle is on.
        /// </summary>
        bool CalculateShouldInterruptCareCody()
        {
            if (forceHoldHands.Value)
            {
                return true;
            }

            if (inBattle.Value)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hands AnlingService a delegate, so other systems can ask whether the Anling is looking
        /// at Cody without a reference to this controller.
        /// </summary>
        void RegisterServiceImpl()
        {
            AnlingService.CheckAnlingIsLookingAtCodyImpl = CheckIsLookingAtCody;
        }

        /// <summary>
        /// Speed is distance since last frame divided by deltaTime, scaled by 1/3. Moving 0.1 units
        /// in 0.02 s gives 5 units/s and a value of about 1.67.
        /// </summary>
        float GetNormalizedSpeed(float deltaTime)
        {
            if (deltaTime == 0) return 0;
            float speed = Vector3.Distance(transform.position, _lastFramePos) / deltaTime;
            return speed / 3;
        }

        bool CheckIsLookingAtCody()
        {
            return lookController.LookEnable;
        }

        /// <summary>
        /// Reacts only when a player is attacked and the Anling is not already attacking. It clears
        /// DontMove, then makes the attacker the attack target unless attack is already the current
        /// goal.
        /// </summary>
        void OnAnyOneBeAttack(object[] args)
        {
            GameObject attacked = args[0] as GameObject;
            GameObject attacker = args[1] as GameObject;
            if (attacked == null || !attacked.TryGetComponent<IPlayer>(out IPlayer player))
            {
                return;
            }

            if (aiAgent.CurrentAction is AnlingAttackAction)
            {
                return;
            }

            ClearDontMoveBuff();

            if (attacker == null || !attacker.TryGetComponent<IAttackTarget>(out var target))
            {
                return;
            }

            if (aiAgent as CharacterAIAgent is {CurrentGoalInstance: AttackGoal})
            {
            }
            else
            {
                var attackGoal = (aiAgent as CharacterAIAgent).GetGoalInstance(GoalNames.Attack) as AttackGoal;
                if (attackGoal != null)
                {
                    SetAttackTarget(attackGoal, target);
                }
            }
        }

        /// <summary>
        /// A call from Cody clears DontMove, so the Anling can move, and then marks the call
        /// response action as called.
        /// </summary>
        void OnCodyCallAnling(object[] args)
        {
            ClearDontMoveBuff();
            responseCallAction.SetBeCalled();
        }

        /// <summary>
        /// Setting any target, null included, resets the goal timer, so the switch countdown starts
        /// over.
        /// </summary>
        void SetAttackTarget(AttackGoal attackGoal, IAttackTarget target)
        {
            attackGoal.AttackTarget = target;
            attackGoal.Timer = 0;
        }


        /// <summary>
        /// The only candidate is Cody's last attacker, if it is an IAttackTarget. It is returned
        /// only when it differs from the current target and its position can be reached.
        /// </summary>
        IAttackTarget FindOtherAttackTarget(IAttackTarget currentAttackTarget)
        {
            {
                var codyAttackTargets = new List<IAttackTarget>();
                GameObject lastCodyAttacker = CharacterService.GetCody().LastAttacker;
                if (lastCodyAttacker != null && lastCodyAttacker.TryGetComponent<IAttackTarget>(out var attackTarget))
                {
                    codyAttackTargets.Add(attackTarget);
                }

                foreach (var target in codyAttackTargets)
                {
                    if (target == currentAttackTarget) continue;
                    if (!CheckCanArrive(target.Position)) continue;
                    return target;
                }
            }

            return null;
        }


        IEnemyController FindDownEnemy()
        {
            ZombieService.FindAroundZombies(transform.position, executionAction.FindRadius, _tempAttackTargets);

            return null;
        }

        #region buff

        /// <summary>
        /// Removes the "DontMove" buff only if it is present.
        /// </summary>
        private void ClearDontMoveBuff()
        {
            string dontMove = "DontMove";
            if (HasBuff(dontMove))
            {
                RemoveBuff(dontMove);
            }
        }

        #endregion

        #region 载具

        private ICarrier _carrier;

        public bool IsRideOnCarrier => _carrier != null;

        public ICarrier RidingCarrier => _carrier;

        /// <summary>
        /// The carrier is stored before the state change because the DriveRailCart entry callback
        /// reads its anchor.
        /// </summary>
        public void OnEnterCarrier(ICarrier carrier)
        {
            _carrier = carrier;
            _stateMachine.RequestStateChange(StateNames.DriveRailCart);
        }

        /// <summary>
        /// Normal is requested before the carrier is cleared, so the DriveRailCart exit callback
        /// can still read OffAnchor if the change runs at once.
        /// </summary>
        public void OnExitCarrier()
        {
            _stateMachine.RequestStateChange(StateNames.Normal);
            _carrier = null;
        }

        #endregion

        #region 被治疗

        InjectContext _injectContext;

        /// <summary>
        /// Both finish and cancel clear _injectContext, which is the condition the BeInject state
        /// needs before it can exit.
        /// </summary>
        public void OnBeInjectedStart(InjectContext injectContext)
        {
            _injectContext = injectContext;
            _injectContext.OnInjectFinish += OnBeInjectedEnd;
            _injectContext.OnInjectCancel += OnBeInjectedEnd;
            _stateMachine.RequestStateChange(StateNames.BeInject);
        }

        public void OnBeInjectedEnd(InjectContext context)
        {
            _injectContext = null;
        }

        /// <summary>
        /// Refuses when the main player is more than 3 units away, with a tip, or when the Anling
        /// is dead or dying. The onInject callback runs only on finish, not on cancel.
        /// </summary>
        public bool TryInject(ItemInfo item, Action onInject)
        {
            var cody = CharacterService.GetMainPlayer() as IMainPlayerCody;
            var anling = this;
            if (Vector3.Distance(CharacterService.GetMainPlayer().Position, anling.Position) > 3)
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("UI/Anling_CantPick_FarAway"));
                return false;
            }

            if (Dead || IsDying)
            {
                return false;
            }

            var injectContext = new InjectContext(item, cody, anling);
            injectContext.OnInjectFinish += _ => { onInject.Invoke(); };
            injectContext.InjectStart();

            return true;
        }

        #endregion

        #region 特定物品

        public override void ApplyFoodEffect(string usedItemId)
        {
            base.ApplyFoodEffect(usedItemId);
            AnlingService.ApplyAnlingFoodEffect(usedItemId);
        }

        /// <summary>
        /// Entries in overrideFood replace the base data when their FoodId matches. If several
        /// match, the last one wins.
        /// </summary>
        protected override FoodData GetFoodData(string usedItemId)
        {
            var food = base.GetFoodData(usedItemId);
            var foodId = ItemService.GetFoodIdByItemId(usedItemId);
            foreach (var data in overrideFood)
            {
                if (data.FoodId == foodId)
                {
                    food = data;
                }
            }

            return food;
        }

        /// <summary>
        /// The change is adjusted before the base applies it. For example, 10 with adjust value 0
        /// and percent 0.2 becomes (10 + 0) * 1.2 = 12.
        /// </summary>
        protected override void ChangeBaseAttributeValue(string attributeId, float changeValue, string itemId)
        {
            float adjustValue = GetFoodEffectAdjustValue(itemId, attributeId);
            float adjustPercent = GetFoodEffectAdjustPercent(itemId, attributeId);

            changeValue = (changeValue + adjustValue) * (1 + adjustPercent);

            base.ChangeBaseAttributeValue(attributeId, changeValue, itemId);
        }

        #endregion

        /// <summary>
        /// Picks a special state only when none is set; any existing state returns at once.
        /// Priority order: mad buff, then night madness, then story madness, then the weak buff.
        /// </summary>
        void UpdateSpecialState()
        {
            SpecialState specialState = Character.SpecialState;
            if (specialState is Weak || specialState is Mad || specialState != null)
            {
                return;
            }

            var madBuff = GetMadBuff();
            if (madBuff != null)
            {
                Character.SpecialState = new BuffMad(MemberType.Anling, madBuff);
                return;
            }

            var nightMadState = AnlingService.GetNightMadState();
            // When night madness is possible, this branch always returns. It sets a state only if
            // night madness has not been entered today: NightMad when some mad time remains,
            // otherwise DeadWeak.
            if (nightMadState == NightMadStateType.Able)
            {
                var (appearMad, remainMad) = Character.CalculateMadAndWeakDuration();
                if (!Character.hasEnterNightMadToday)
                {
                    if (remainMad > 0)
                    {
                        Character.SpecialState = new NightMad(remainMad, appearMad);
                    }
                    else
                    {
                        Character.SpecialState = new DeadWeak(appearMad);
                    }
                }

                return;
            }

            if (AnlingService.CheckIsStateChangeMad())
            {
                Character.SpecialState = new StoryMad();
                return;
            }

            var weakBuff = GetWeakBuff();
            if (weakBuff != null)
            {
                Character.SpecialState = new BuffWeak(MemberType.Anling, weakBuff);
                return;
            }
        }

        /// <summary>
        /// Before sleep, the daily night-mad flag is reset and the world Anling's special state is
        /// cleared, so the next night can pick one again.
        /// </summary>
        public override void PreSleep()
        {
            base.PreSleep();
            Character.hasEnterNightMadToday = false;
            GameWorldBase.Instance.anling.SpecialState = null;
        }

        private CharacterBuffBase GetMadBuff()
        {
            return AnlingService.GetBuff("MadBuff") as CharacterBuffBase;
        }

        private CharacterBuffBase GetWeakBuff()
        {
            return AnlingService.GetBuff("ZombieWeakBuff") as CharacterBuffBase;
        }


        #region 避障

        /// <summary>
        /// Uses high-quality avoidance in every state except BeCare, where avoidance is off. It
        /// writes the value only when it changes.
        /// </summary>
        private void UpdateObstacleAvoidance()
        {
            bool enable = true;
            if (_stateMachine.ActiveState is {name: StateNames.BeCare})
            {
                enable = false;
            }

            var avoidanceType = enable
                ? ObstacleAvoidanceType.HighQualityObstacleAvoidance
                : ObstacleAvoidanceType.NoObstacleAvoidance;
            if (NavAgent.obstacleAvoidanceType != avoidanceType)
            {
                NavAgent.obstacleAvoidanceType = avoidanceType;
            }
        }

        #endregion
    }
}
