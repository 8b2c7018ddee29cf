/*
 * Controls the AI-driven partner character in Unity. Start builds a hierarchical state machine
 * covering normal/crouch, caught, dead, hide, sit, open-lock, rescue, mining and carrier rides.
 * FixedUpdate ticks that machine and then does the upkeep for sneaking, pressure, reloading,
 * catching and obstacle avoidance; Update only feeds animator parameters. The public BeCallTo…
 * entry points usually pass a shared refusal check first. They then either abort the running
 * command, set AI goal targets or action fields and call ForceRePlan, or wrap the work in a
 * command pushed through the base command queue. Much of the persistent state (skills, attributes,
 * equipment, pressure) is read from and written to the static CodyService rather than to fields
 * here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BehaviorDesigner.Runtime;
using Cinemachine;
using Cysharp.Threading.Tasks;
using UnityAtoms.BaseAtoms;
using Undying.Actor;
using Undying.Animal;
using Undying.GameCharacter;
using Undying.GameCharacter.Attribute;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;
using Undying.GameSystem;
using Undying.Inventory;
using Undying.Inventory.Core;
using Undying.Item;
using Undying.Service;
using Undying.UI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Undying
{
    public sealed class CodyPartnerController : PartnerCharacterController<Cody>, IPartnerCody, IPartner, IPlayer,
        ICharacter, ILife, IDestructible, ICody, IItemProvider, Interaction.IInteractTarget, ICatcherTarget,
        IExistable, IMoveActionFailedHandler, ICarrierUser, IRescuer, IWorker, IPartnerGatherer,
        IInsectMountTarget, ISearchTargetUserProvider, Interaction.ICareTarget, IPushTarget, IUpdater,
        IHurtBoxOwner
    {
        #region 动画状态名

        /// <summary>
        /// Animator state-name constants kept apart from the parameter hashes declared further
        /// down.
        /// </summary>
        private static class CodyStates
        {
            public const string Crouch = "Crouch";
        }

        #endregion

        /// <summary>
        /// Animator layer that plays the eat, heal and drink clips. UpdateAnimation blends its
        /// weight, and UseItemAsync polls it to know when a clip has returned to the "None" state.
        /// </summary>
        private const int UpperLayerIndex = 1;

        /// <summary>
        /// Multiplier for the per-frame Lerp of the Speed parameter. At 10 with a 0.016 s frame,
        /// each frame closes about 16% of the gap to the new speed.
        /// </summary>
        [SerializeField] private float animationMoveSpeedChangeSpeed = 10;

        /// <summary>
        /// Total push-back distance used by OnBePushed. It is covered at hitBackDistance /
        /// hitBackTime, so 3 m over 1 s moves at 3 m/s.
        /// </summary>
        [SerializeField] private float hitBackDistance = 3f;

        [SerializeField] private float hitBackTime = 1f;

        /// <summary>
        /// Source of the movement velocity used for the animator speed, the Afraid pose check and
        /// the sign of forward/backward motion.
        /// </summary>
        [SerializeField] private ObstacleAvoidanceAgent obstacleAvoidanceAgent;

        /// <summary>
        /// Hit detector whose Owner is set to this controller in Start.
        /// </summary>
        [FormerlySerializedAs("PlayerAT")]
        [SerializeField] private AttackDetector playerAt;

        /// <summary>
        /// Its InDanger flag is one of the conditions that selects the Afraid locomotion pose when
        /// standing still.
        /// </summary>
        [SerializeField] private EnemySensor enemySensor;

        /// <summary>
        /// IsHappy is simply the negation of this sensor's IsLowAttribute.
        /// </summary>
        [SerializeField] private LowAttributeSensor lowMoodSensor;

        /// <summary>
        /// While true, the Afraid locomotion pose is suppressed even when danger or fear would
        /// select it.
        /// </summary>
        [SerializeField] private BoolVariable forceHoldHands;

        /// <summary>
        /// Raised, together with the event-bus event named by beAttackEventBusEvent, only for hits
        /// that are not catches and only when the hurt reaction is allowed.
        /// </summary>
        [SerializeField] private VoidEvent beAttackEvent;

        [SerializeField] private StringConstant beAttackEventBusEvent;

        /// <summary>
        /// Receives already-translated text from ShowHudTip.
        /// </summary>
        [SerializeField] private StringEvent hudTipCommand;

        /// <summary>
        /// Name of the event-bus event fired when the pressure direction flips back from 1 to 0 in
        /// FixedUpdate.
        /// </summary>
        [SerializeField] private StringConstant codyRelaxEvent;

        /// <summary>
        /// Button events registered in Start: attack routes to GetShootTarget/BeCallToHelpAttack,
        /// shout routes to OnCallShoutButtonEvent.
        /// </summary>
        [SerializeField] private VoidEvent callAttackButtonEvent;

        [SerializeField] private VoidEvent callShoutButtonEvent;

        /// <summary>
        /// List of item ids that UpdateThrowableItem treats as throwable when scanning the shared
        /// inventory.
        /// </summary>
        [SerializeField] private ThrowableItemConfig throwableItemConfig;

        /// <summary>
        /// Carries (attacker, target) pairs; OnAttack keeps the target as PrimaryTarget only when
        /// the attacker is the main player's object.
        /// </summary>
        [SerializeField] private GameObjectPairEventReference attackEvent;

        /// <summary>
        /// Forced off every FixedUpdate by UpdateInterpolatedTransformEnable.
        /// </summary>
        [SerializeField] private InterpolatedTransform interpolatedTransform;

        /// <summary>
        /// Layers searched by the 5 m fallback overlap in GetShootTarget.
        /// </summary>
        [SerializeField] private LayerMask targetLayerMask;

        /// <summary>
        /// When the partner has left (CodyService.HasLeave) and this is still false, shout button
        /// presses are ignored silently.
        /// </summary>
        [SerializeField] private BoolReference foundCody;

        [SerializeField] private CharacterBuffDatabase buffDatabase;

        /// <summary>
        /// Base reload time after a shot; ShootEnterCoolDown copies it into both the reload timer
        /// and its denominator.
        /// </summary>
        [FormerlySerializedAs("shootCd")] [SerializeField] private FloatReference baseShootCd;

        /// <summary>
        /// Applied as a multiplier when fast reload is unlocked: a 3 s base with 0.5 gives 1.5 s.
        /// </summary>
        [SerializeField] private FloatReference fastReloadCdPercent;

        /// <summary>
        /// Angular speed in degrees per second above which turning alone contributes
        /// rotationContributeSpeed to the normalized animator speed.
        /// </summary>
        [SerializeField] private float rotationContributeSpeedThreshold = 10;

        [SerializeField] private float rotationContributeSpeed = 0.5f;

        /// <summary>
        /// Copied into the root, normal and hide machines; the sit and open-lock machines set
        /// PrintLog to true regardless.
        /// </summary>
        [SerializeField] private bool printStateMachineLog = true;

        /// <summary>
        /// Pressure amount CalculateSurroundingPressure returns when enemies are detecting this
        /// character.
        /// </summary>
        [SerializeField] private FloatReference dangerIncreasePressure;

        /// <summary>
        /// Above this affection, a call to attack an NPC that has not attacked first is refused
        /// with a bubble.
        /// </summary>
        [SerializeField] private float dontAttackNpcAffectionValue = 50f;

        /// <summary>
        /// Layers searched within 5 m for live EvilVineBehaviour objects, which force the
        /// surrounding pressure to 100.
        /// </summary>
        [SerializeField] private LayerMask evilVineLayerMask;

        /// <summary>
        /// CallAttack compares the target distance with this to decide whether the AI state must
        /// allow moving as well as shooting.
        /// </summary>
        [SerializeField] private FloatReference attackDistance;

        /// <summary>
        /// Maps interact ids to the experience amounts awarded in OnInteractEvent.
        /// </summary>
        [SerializeField] private InteractDatabase interactDatabase;

        /// <summary>
        /// Used by OnCodyCraft to check whether a crafted medicine that is also food carries a
        /// positive Health value.
        /// </summary>
        [SerializeField] private FoodDatabase foodDatabase;

        /// <summary>
        /// Timeline gestures played at random intervals while riding the rocket car or the
        /// carousel, and stopped on leaving those states.
        /// </summary>
        [SerializeField] private TimelineAnimationPlayerV2 handUpAnimationPlayer;
        [SerializeField] private TimelineAnimationPlayerV2 carouselCheerAnimationPlayer;
        [SerializeField] private TimelineAnimationPlayerV2 carouselWaveHandAnimationPlayer;
        
        /// <summary>
        /// Bound to the right-hand equipment reference and exposed as rightHandEquipment whenever a
        /// valid right-hand item exists.
        /// </summary>
        [SerializeField] private SlingshotBehaviour slingshot;
        /// <summary>
        /// Shown with reload progress while RemainReloadTimeNormalized is above 0, and hidden
        /// otherwise.
        /// </summary>
        [SerializeField] private ReloadProgressBar reloadProgressBar;

        /// <summary>
        /// IsSitOnSofa reads this action's current investigation target.
        /// </summary>
        [SerializeField] private InvestigateAction investigateAction;

        /// <summary>
        /// Receives call-attack targets from CallAttack; BeforeAcceptCommand clears them whenever a
        /// new work command is accepted.
        /// </summary>
        [SerializeField] private AIShootAction shootAction;
        /// <summary>
        /// Work actions below are configured by the BeCallTo methods before ForceRePlan, so the
        /// planner picks them up with their targets already set.
        /// </summary>
        [SerializeField] private RemovePartAction helpRemovePartAction;
        [SerializeField] private FixAction fixAction;

        [SerializeField] private OpenStorageSpotAction openStorageSpotAction;
        [SerializeField] private DisassembleAction disassembleAction;
        [SerializeField] private MendItemAction mendItemAction;

        [SerializeField] private PlaceTrapAction placeTrapAction;

        [SerializeField] private CookAction cookAction;
        [SerializeField] private HarvestAction harvestAction;
        [SerializeField] private ShoutAction shoutAction;

        [SerializeField] private TouchCatAction touchCatAction;

        [SerializeField] private EnhanceItemAction enhanceItemAction;

        [SerializeField] private UpgradeCraftPlatformAction upgradeCraftPlatformAction;

        [SerializeField] private CraftAction craftAction;

        /// <summary>
        /// State behaviours whose State objects StateMachineSetup wires into the root machine or
        /// into the nested command machines.
        /// </summary>
        [SerializeField] private GeneralState caughtState;

        [SerializeField] private GeneralState deadState;

        [SerializeField] private CodyBeCareState beCareState;

        [SerializeField] private CrouchState crouchState;

        /// <summary>
        /// Hide command machine: Move to the hide point's enter anchor, EnteringHide, Hidden, then
        /// ExitingHide when BeCallToOut is called.
        /// </summary>
        [SerializeField] private HideCommandState hideCommandState;
        [SerializeField] private CodyPartnerMoveState enteringHideMoveState;
        [SerializeField] private EnteringHideState enteringHideState;
        [SerializeField] private HiddenState hiddenState;
        [SerializeField] private ExitingHideState exitingHideState;

        [SerializeField] private SitOnSofaCommandState sitCommandState;
        [SerializeField] private CodyPartnerMoveState sitMoveState;
        [SerializeField] private GeneralState enteringSitState;
        [SerializeField] private SitState sitState;
        [SerializeField] private GeneralState exitingSitState;

        [SerializeField] private OpenLockCommandState openLockCommandState;
        [SerializeField] private CodyPartnerMoveState openLockMoveState;
        [SerializeField] private OpenLockState openLockState;

        [SerializeField] private StateMachineStateBehaviour rescueCommandState;
        [SerializeField] private CodyPartnerMoveState rescueMoveState;
        [SerializeField] private RescuingState rescuingState;

        [SerializeField] private StateMachineStateBehaviour miningCommandState;
        [SerializeField] private CodyPartnerMoveState miningMoveState;
        [SerializeField] private MiningState miningState;

        /// <summary>
        /// Instance service used for the man-made food and normal medicine checks in OnCodyCraft.
        /// </summary>
        [SerializeField] private ItemService itemService;

        /// <summary>
        /// Attachment points for insect catchers; RemainMountPointCount and GetMountPoint index
        /// this array.
        /// </summary>
        [SerializeField] private Transform[] insectMountPoints;

        /// <summary>
        /// When set, BeCallToOpenLock skips its skill requirement entirely.
        /// </summary>
        [SerializeField] private bool ignoreCodyAbility;
        [SerializeField] private bool drawPath;
        [SerializeField] private bool drawCommandDestination;

        /// <summary>
        /// Care context kept from the last OnCareStart call.
        /// </summary>
        private CareContext _careContext;
        /// <summary>
        /// Reused path buffer for the reachability checks in BeCallToPlant and BeCallToStudy, so no
        /// new NavMeshPath is allocated per call.
        /// </summary>
        private NavMeshPath _checkPath;

        /// <summary>
        /// Velocity is the horizontal offset from this position. GetNormalizedSpeed refreshes it
        /// only on frames where the measured velocity is not near zero.
        /// </summary>
        private Vector3 _lastFramePos;
        /// <summary>
        /// Previous forward vector; GetNormalizedSpeed turns its angle to the current forward into
        /// degrees per second.
        /// </summary>
        private Vector3 _lastFrameForward;
        /// <summary>
        /// Denominator of RemainReloadTimeNormalized. It starts at 3 so the ratio is defined before
        /// the first shot, and ShootEnterCoolDown overwrites it.
        /// </summary>
        private float _reloadTime = 3f;
        /// <summary>
        /// Counts down in UpdateCallAttack; any value above 0 means reloading, which affects the
        /// animator, the progress bar and CallAttack.
        /// </summary>
        private float _reloadTimer;

        /// <summary>
        /// Accumulates only while hiding behind the main player; the throwable scan runs when it
        /// reaches 5 seconds.
        /// </summary>
        private float _throwableCalculateTimer;

        /// <summary>
        /// Free-form work tag such as "Craft", "Upgrade" or "Plant|" followed by the plant id.
        /// </summary>
        private string _workInfo;


        /// <summary>
        /// Shared result buffer for the throwable scan and the rescue-item query.
        /// </summary>
        private List<ItemReference> _queryResult;
        /// <summary>
        /// Fixed 16-slot buffer for the 5 m fallback target search; GetShootTarget clears it before
        /// each use.
        /// </summary>
        private Collider[] _targetQueryResult;

        /// <summary>
        /// Times how long the current rain-shelter idle variant has played; _rainActionDuration,
        /// re-rolled between 5 and 10 s, sets when it switches.
        /// </summary>
        private Stopwatch _rainActionTimer;
        private float _rainActionDuration = 5;

        private CodyLocomotionType _currentLocomotionType;

        private CoughContext _coughContext;

        /// <summary>
        /// Buffer for the evil-vine overlap; only the first 8 hits within range are examined.
        /// </summary>
        private readonly Collider[] _overLapResults = new Collider[8];

        private static readonly int SpeedHash = Animator.StringToHash("Speed");
        private static readonly int SpeedMagnitudeHash = Animator.StringToHash("SpeedMagnitude");
        private static readonly int RainAction = Animator.StringToHash("RainAction");
        private static readonly int ShouldShelterRainHash = Animator.StringToHash("ShouldShelterRain");
        private static readonly int Crouch = Animator.StringToHash("Crouch");
        private static readonly int LowState = Animator.StringToHash("LowState");
        private static readonly int Sneak = Animator.StringToHash("Sneak");
        private static readonly int ReloadingHash = Animator.StringToHash("Reloading");
        private static readonly int LocomotionType1 = Animator.StringToHash("LocomotionType");

        /// <summary>
        /// Reused by RefreshPressureUpperLimit to collect bag slots without allocating.
        /// </summary>
        private List<InventoryItemSlot> _tempList = new List<InventoryItemSlot>();

        /// <summary>
        /// Carrier being ridden. ResetSetParent and ResetToNewLevelPosition read it, so it must be
        /// set before a ride state is entered and kept until that state is left.
        /// </summary>
        private ICarrier _carrier;

        /// <summary>
        /// Both start at 5 s in Awake; entering a ride state re-rolls the interval to 5–10 s.
        /// </summary>
        private Cooldown handUpCooldown;
        private Cooldown carouselActionCooldown;
        /// <summary>
        /// Single shared result that CheckCanPushCommandInternal returns when fear blocks a
        /// command; BeCallToDoCommand tests for this type to show the afraid bubble.
        /// </summary>
        private readonly AfraidCantPushCommand _afraidCantPushCommand = new AfraidCantPushCommand();
        
        /// <summary>
        /// Carries one slingshot hit from AfterSlingshotHit to OnAttackHit: the target, whether it
        /// was destroyed, and whether the shot should cost endurance and ammo.
        /// </summary>
        public struct AttackHitInfo
        {
            public IAttackTarget target;
            public bool targetIsDestroyed;

            public bool costEnduranceAndAmmo { get; set; }
        }

        /// <summary>
        /// Marker result type that tells fear-refusal apart from the other push-check outcomes.
        /// </summary>
        private class AfraidCantPushCommand : CheckCanPushCommandResult
        {
        }


        /// <summary>
        /// Runs base initialization first, then points CodyService's pressure hook at this instance
        /// and subscribes to events; OnDestroy undoes each of these registrations.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Initialize();
            _checkPath = new NavMeshPath();

            // Static hook: until OnDestroy nulls it, CodyService calls back into this particular
            // instance to add surrounding pressure.
            CodyService.AddSurroundingPressureImpl = AddSurroundingPressure;
            _queryResult = new List<ItemReference>();
            _targetQueryResult = new Collider[16];
            _rainActionTimer = new Stopwatch();

            handUpCooldown = new Cooldown(5);
            carouselActionCooldown = new Cooldown(5);

            attackEvent.Event.Register(OnAttack);
            EventService.Register("Interact", OnInteractEvent);
            EventService.Register("CodyCraft", OnCodyCraft);
            EventService.Register("CodyGather", OnCodyGather);
        }

        /// <summary>
        /// Keeps the AI off until the Normal state is entered; the Normal machine's enter callback
        /// turns it back on.
        /// </summary>
        void Start()
        {
            DisableAI();

            var _transform = transform;
            _lastFramePos = _transform.position;
            _lastFrameForward = _transform.forward;

            searchTargetCtrl.InitSearchTargets(_transform, SearchDetectorUserType.Player);
            playerAt.Owner = this;

            EventService.Register("SkillLearn", OnAbilityLearned);
            callAttackButtonEvent.Register(OnCallAttackButtonEvent);
            callShoutButtonEvent.Register(OnCallShoutButtonEvent);
            // A partner who has left starts out at the top of the pressure range.
            if (CodyService.HasLeave)
            {
                SetAttributeValue("Pressure", CodyService.GetAttributeRange("Pressure").y);
            }

            // The state machine is built after the button subscriptions and the pressure setup;
            // FixedUpdate relies on it existing.
            StateMachineSetup();

            // Keeps the animator's current state when the object is disabled, instead of resetting
            // it to the default state.
            animator.keepAnimatorStateOnDisable = true;
        }

        /// <summary>
        /// Animator parameters follow the render frame, while state logic and AI upkeep run in
        /// FixedUpdate.
        /// </summary>
        void Update()
        {
            UpdateAnimation(Time.deltaTime);
        }

        /// <summary>
        /// Nothing runs until the character data is bound; after that the state machine logic runs
        /// before the sub-updates that read its result.
        /// </summary>
        void FixedUpdate()
        {
            if (_character == null)
            {
                return;
            }

            _stateMachine.OnLogic();

            UpdateCallAttack();
            UpdateThrowableItem();
            UpdateInterpolatedTransformEnable();
            UpdateSneak();
            UpdateAICommand();

            // Smell detection radius follows sneaking. The smell potion buff turns smell detection
            // off, and standing in a hide point clears enemy hatred on every tick.
            if (searchTargetCtrl != null)
            {
                searchTargetCtrl.ChangeSize(SearchSourceType.Smell, CodyService.CalculateScentRadius(IsSneaking));
                IsStinky = CheckHasSmellPotionBuff();
                IsPoisoned = HasBuff("VenomPoolBuff");
                searchTargetCtrl.EnableSearchTarget(SearchSourceType.Smell, !IsStinky);
                if (CheckInHidePoint())
                {
                    searchTargetCtrl.ClearAndCloseHatred();
                }
            }

            // Stops and resets the need-help stopwatch, which OnDamage starts or restarts, once
            // the help window has passed.
            if (_needHelpTimer.IsRunning)
            {
                var ts = _needHelpTimer.Elapsed;
                if (ts.Seconds > helpWindowTime.Value)
                {
                    _needHelpTimer.Reset();
                    _needHelpTimer.Stop();
                }
            }

            // Pressure hysteresis. Direction 0 means rising; reaching the range maximum flips it
            // to 1, and it stays 1 until pressure drops to 0, when it returns to 0 and fires the
            // relax event. With a max of 100: 100 gives 1, 40 stays 1, 0 gives 0.
            float pressureDir = GetAttributeValue("PressureDirection");
            float pressureValue = GetAttributeValue("Pressure");
            if (pressureDir == 0 && pressureValue >= CodyService.GetAttributeRange("Pressure").y)
            {
                SetAttributeValue("PressureDirection", 1);
            }
            else if (Math.Abs(pressureDir - 1) < 0.001f && pressureValue <= 0)
            {
                SetAttributeValue("PressureDirection", 0);
                EventService.Trigger(codyRelaxEvent.Value);
            }

            // A running study command mirrors the main player's command: it completes when that
            // command completes and aborts when the player has no command or an aborted one.
            if (CurrentCommand is StudyCommand studyCommand && studyCommand.Running)
            {
                var mainPlayer = CharacterService.GetMainPlayer();
                if (mainPlayer.CurrentCommand?.Completed == true)
                {
                    studyCommand.SetComplete();
                }
                else if (mainPlayer.CurrentCommand == null || mainPlayer.CurrentCommand.Aborted)
                {
                    studyCommand.SetAborted();
                }
            }

            // Obstacle avoidance is switched off while moving to an assist anchor or during a
            // rescue, so the agent can reach the other character; the agent is only written when
            // the value changes.
            var assistMove = aiAgent.CurrentAction is MoveAndRotateToNextActionAnchorAction m &&
                             m.NextAction is AssistAction;
            
            if (Rescuing || BeRescuing) assistMove = true;
            
            var obstacleAvoidanceType = assistMove
                ? ObstacleAvoidanceType.NoObstacleAvoidance
                : ObstacleAvoidanceType.MedQualityObstacleAvoidance;
            if (navMeshAgent.obstacleAvoidanceType != obstacleAvoidanceType)
            {
                navMeshAgent.obstacleAvoidanceType = obstacleAvoidanceType;
            }

            // In Unity, a higher avoidancePriority means less important, so while holding hands
            // this agent gives way to other agents.
            if (_stateMachine.ActiveState.name == "HoldHands")
            {
                navMeshAgent.avoidancePriority = 99;
            }
            else
            {
                navMeshAgent.avoidancePriority = 50;
            }

            // Catch progress advances by the fixed step after the reload UI has been updated.
            UpdateReload();
            CatchUpdate(Time.fixedDeltaTime);
        }

        /// <summary>
        /// Mirrors Awake and Start: clears the static pressure hook and removes every subscription
        /// made there.
        /// </summary>
        void OnDestroy()
        {
            CodyService.AddSurroundingPressureImpl = null;
            attackEvent.Event.Unregister(OnAttack);
            EventService.UnRegister("SkillLearn", OnAbilityLearned);
            callAttackButtonEvent.Unregister(OnCallAttackButtonEvent);
            callShoutButtonEvent.Unregister(OnCallShoutButtonEvent);
            EventService.UnRegister("Interact", OnInteractEvent);
            EventService.UnRegister("CodyCraft", OnCodyCraft);
            EventService.UnRegister("CodyGather", OnCodyGather);
        }

        /// <summary>
        /// Destination used by Teleport.
        /// </summary>
        private Vector3 _teleportPos;

        /// <summary>
        /// Being moved directly while hiding drops the character back to Normal, because the hide
        /// machine's anchors would no longer match its position.
        /// </summary>
        public override void SetPosition(Vector3 targetPos)
        {
            base.SetPosition(targetPos);

            if (_stateMachine != null && _stateMachine.ActiveState.name == "Hide")
            {
                _stateMachine.RequestStateChange("Normal");
            }
           
        }

        /// <summary>
        /// Editor-only drawing of the agent's path corners and of the line to the command
        /// destination, each behind its own toggle.
        /// </summary>
        private void OnDrawGizmos()
        {
            // 绘制路径
            if (drawPath)
            {
                var paths = navMeshAgent.path.corners;

                for (var i = 0; i < paths.Length - 1; i++)
                {
                    Gizmos.DrawLine(paths[i], paths[i + 1]);
                }
            }

            if (drawCommandDestination)
            {
                Gizmos.DrawSphere(CommandDestination, 0.1f);
                Gizmos.DrawLine(transform.position, CommandDestination);
            }
        }

        protected override void OnBind()
        {
            base.OnBind();
            RefreshEquipment();
        }

        /// <summary>
        /// Binds the slingshot to the saved right-hand item when it is valid; otherwise clears the
        /// right-hand equipment reference.
        /// </summary>
        void RefreshEquipment()
        {
            var itemRef = CodyService.GetEquipmentItemReference(EquipmentSlotType.RightHand);
            if (itemRef.IsValid())
            {
                slingshot.Bind(itemRef);
                rightHandEquipment = slingshot;
            }
            else
            {
                rightHandEquipment = null;
            }
        }

        /// <summary>
        /// Default data for a new character: 12 bag slots, a starting level id, affection and
        /// health at 100 of 100, pressure at 0 of 100, and a 0–1 pressure direction starting at 0
        /// (rising).
        /// </summary>
        public override Cody Get_NewActor()
        {
            return new Cody()
            {
                baseBagSlotCount = 12,
                CurrentLevelId = "AnLing_House_L1",
                affection = new GameUserAttribute("Affection")
                {
                    finalMinValue = 0,
                    savedMaxValue = 100,
                    CurrentValue = 100,
                },
                health = new GameUserAttribute("Health")
                {
                    finalMinValue = 0,
                    savedMaxValue = 100,
                    CurrentValue = 100,
                },
                pressure = new GameUserAttribute("Pressure")
                {
                    finalMinValue = 0,
                    savedMaxValue = 100,
                    CurrentValue = 0,
                },
                pressureDirection = new GameUserAttribute("PressureDirection")
                {
                    finalMinValue = 0,
                    savedMaxValue = 1,
                    CurrentValue = 0,
                },
            };
        }

        public override MemberType GetMemberType()
        {
            return MemberType.Cody;
        }

        /// <summary>
        /// Every right-hand item is driven through the slingshot behaviour, whatever item it is.
        /// </summary>
        protected override void EquipRightHand(ItemReference itemRef)
        {
            slingshot.Bind(itemRef);
            rightHandEquipment = slingshot;
        }

        public override void UnEquipRightHand()
        {
            rightHandEquipment = null;
        }

        /// <summary>
        /// Builds the root machine. Each nested command machine starts at Move and leaves through
        /// "Exit"; the carrier states parent the character to a seat on enter and restore its level
        /// position on exit.
        /// </summary>
        private void StateMachineSetup()
        {
            _stateMachine = new CharacterStateMachine();
            _stateMachine.PrintLog = printStateMachineLog;


            // 普通状态
            var normalState = new CharacterStateMachine(state =>
                {
                    EnableAI();
                    Animator.Play("Locomotion");
                }, null,
                state =>
                {
                    CancelCurrentCommand();
                    DisableAI();
                },
                null, false, false);
            normalState.PrintLog = printStateMachineLog;
            normalState.AddState("Normal");
            normalState.SetStartState("Normal");
            // Crouch only toggles the animator bool; AllowMove reports false while this sub-state
            // is active.
            normalState.AddState("Crouch",
                state => { animator.SetBool(Crouch, true); },
                null,
                state => { animator.SetBool(Crouch, false); });
            // Crouch is entered only while crouching is required and the AI is not shooting, and
            // is left as soon as it is no longer required.
            normalState.AddTransition("Normal", "Crouch",
                t => CheckNeedCrouch() && aiAgent.CurrentAction is not AIShootAction);
            normalState.AddTransition("Crouch", "Normal", t => !CheckNeedCrouch());

            _stateMachine.AddState("Normal", normalState);


            // The caught pose depends on the catcher: insect catches play a struggle clip, and
            // every other catch plays "Caught".
            caughtState.RegisterStateCallback(
                state => { animator.CrossFade(CatchContext is InsectCatchContext ? "StruggleInsect" : "Caught", 0.1f); },
                null,
                state => { animator.CrossFade("Locomotion", 0.1f); });
            _stateMachine.AddState("Caught", caughtState.State);

            deadState.RegisterStateCallback(
                state =>
                {
                    animator.CrossFade("Dead", 0.1f);
                });
            _stateMachine.AddState("Dead", deadState.State);

            // Hiding proceeds Move, EnteringHide, Hidden. ExitingHide is requested externally by
            // BeCallToOut, and its exit callback returns the root machine to Normal.
            var hideMachine = hideCommandState.State;
            hideMachine.PrintLog = printStateMachineLog;
            _stateMachine.AddState("Hide", hideMachine);

            hideMachine.AddState("Move", enteringHideMoveState.State);
            hideMachine.AddState("EnteringHide", enteringHideState.State);
            hideMachine.AddState("Hidden", hiddenState.State);
            exitingHideState.RegisterStateCallback(null, null,
                x => { _stateMachine.RequestStateChange("Normal", false); }, null);
            hideMachine.AddState("ExitingHide", exitingHideState.State);
            hideMachine.AddTransition("Move", "EnteringHide");
            hideMachine.AddTransition("EnteringHide", "Hidden");
            hideMachine.AddTransition("ExitingHide", "Exit");
            hideMachine.SetStartState("Move");


            _stateMachine.AddState("BeCare", beCareState.State);

            // Sitting proceeds Move, EnteringSit, Sit, ExitingSit; BeCallToStandUp moves it from
            // Sit to ExitingSit.
            _stateMachine.AddState("SitOnSofa", sitCommandState.State);
            var sitMachine = sitCommandState.State;
            sitMachine.PrintLog = true;
            sitMachine.AddState("Move", sitMoveState.State);
            sitMachine.AddState("EnteringSit", enteringSitState.State);
            sitMachine.AddState("Sit", sitState.State);
            sitMachine.AddState("ExitingSit", exitingSitState.State);

            sitMachine.AddTransition("Move", "EnteringSit");
            sitMachine.AddTransition("EnteringSit", "Sit");
            sitMachine.AddTransition("Sit", "ExitingSit");
            sitMachine.AddTransition("ExitingSit", "Exit");
            sitMachine.SetStartState("Move");

            _stateMachine.AddTransition("SitOnSofa", "Normal");

            // Open-lock: move to the lock anchor, play the animation, then exit; BeCallToOpenLock
            // and PushCommand set up its states before requesting it.
            _stateMachine.AddState("OpenLock", openLockCommandState.State);
            var openLock = openLockCommandState.State;
            openLock.PrintLog = true;
            openLock.AddState("Move", openLockMoveState.State);
            openLock.AddState("OpenLockAnimation", openLockState.State);
            openLock.AddTransition("Move", "OpenLockAnimation");
            openLock.AddTransition("OpenLockAnimation", "Exit");
            openLock.SetStartState("Move");

            HoldHandsStateSetup();

            // Leaving Caught depends on CatchContext, which OnCatchEnd sets to null.
            _stateMachine.AddTransition("Caught", "Normal",
                transition => CatchContext == null);

            _stateMachine.AddTransition("BeCare", "Normal");
            _stateMachine.AddTransition("OpenLock", "Normal");
            _stateMachine.AddTransition("Hide", "Normal");

            DyingStateSetup();
            HurtStateSetup();

            // Rescue: move to the main player's transform, then run the rescuing state;
            // BeCallToRescue configures both before requesting it.
            var rescueMachine = rescueCommandState.State;
            _stateMachine.AddState("Rescue", rescueCommandState.State);
            rescueMachine.AddState("Move", rescueMoveState.State);
            rescueMachine.AddState("Rescuing", rescuingState.State);
            rescueMachine.AddTransition("Move", "Rescuing");
            rescueMachine.SetStartState("Move");

            _stateMachine.AddTransition("Rescue", "Normal");

            // Mining: move to the ore, play the mining state, then exit; BeCallToMining's command
            // waits until the root leaves "Mining".
            var miningMachine = miningCommandState.State;
            miningMachine.AddState("Move", miningMoveState.State);
            miningMachine.AddState("MiningAnimation", miningState.State);
            miningMachine.AddTransition("Move", "MiningAnimation");
            miningMachine.AddTransition("MiningAnimation", "Exit");
            miningMachine.SetStartState("Move");
            _stateMachine.AddState("Mining", miningMachine);

            _stateMachine.AddTransition("Mining", "Normal");
            
            // Rail-cart rides only re-parent onto the seat anchor and back, with no idle gestures.
            _stateMachine.AddState("DriveRailCart", state =>
            {
                ResetSetParent();
    
            }, null,state => {
                ResetToNewLevelPosition();
            });

            _stateMachine.AddState("DriveRailCart", state =>
            {
                ResetSetParent();
            }, null,state => {
                ResetToNewLevelPosition();
            });

            _stateMachine.AddState("DriveRocketCar", state =>
            {
                ResetSetParent();
            }, null,state =>
            {
                ResetToNewLevelPosition();
            });

            // Rocket-car ride: snaps to the seat and plays the grip clip. The hand-up gesture
            // plays each time the cooldown passes, at one interval rolled once per ride (for
            // example 7.3 s) and reused until the ride ends.
            _stateMachine.AddState("DriveRocketCar", state =>
                {
                    ResetSetParent();
                    
                    handUpCooldown.EnterCooldown();
                    handUpCooldown.Interval = Random.Range(5f, 10f);
                    Animator.Play("RocketCarGrip");
                }, state =>
                {
                    if (handUpCooldown.OverTime(Time.fixedDeltaTime))
                    {
                        handUpCooldown.EnterCooldown();
                        handUpAnimationPlayer.Play();
                    }
                }, state => {
                    ResetToNewLevelPosition();
                    if (handUpAnimationPlayer.Playing)
                    {
                        handUpAnimationPlayer.Stop();
                    }
                });

            // Carousel ride: same pattern as the rocket car, but each time the cooldown passes it
            // picks the cheer or wave-hand gesture with equal chance.
            _stateMachine.AddState("RideCarousel", state =>
                {
                    ResetSetParent();
                    
                    carouselActionCooldown.EnterCooldown();
                    carouselActionCooldown.Interval = Random.Range(5f, 10f);
                    Animator.Play("CarouselRide");
                }, state =>
                {
                    if (carouselActionCooldown.OverTime(Time.fixedDeltaTime))
                    {
                        carouselActionCooldown.EnterCooldown();
                        (Random.value < 0.5f ? carouselCheerAnimationPlayer : carouselWaveHandAnimationPlayer).Play();
                    }
                }, state => {
                    ResetToNewLevelPosition();
                    
                    if (carouselCheerAnimationPlayer.Playing)
                    {
                        carouselCheerAnimationPlayer.Stop();
                    }
                    if (carouselWaveHandAnimationPlayer.Playing)
                    {
                        carouselWaveHandAnimationPlayer.Stop();
                    }
                }
            );
            
            _stateMachine.SetStartState("Normal");
            _stateMachine.Init();
        }

        /// <summary>
        /// Disables the NavMeshAgent first so it cannot pull the character back onto the mesh, then
        /// snaps to and parents under the seat anchor and clears enemy hatred for the ride.
        /// </summary>
        void ResetSetParent()
        {
            navMeshAgent.enabled = false;
            var seatAnchor = _carrier.GetAnchor(GetMemberType(), true);
            transform.SetPositionAndRotation(seatAnchor.position, seatAnchor.rotation);
            transform.SetParent(seatAnchor);
            searchTargetCtrl.ClearAndCloseHatred();
        }
        /// <summary>
        /// Reparents under the level's player root and places the character at the carrier's
        /// off-anchor. The spot is snapped to the NavMesh when a point lies within 1 m, and the
        /// agent is re-enabled last so it starts from that point.
        /// </summary>
        void ResetToNewLevelPosition()
        {
            var level = LevelBase.Instance;
            var trans = transform;
            trans.SetParent(level.PlayerRoot.transform);
            
            var (offPos, offDir) = _carrier.OffAnchor;
            var targetPos = offPos;
            if (NavMesh.SamplePosition(offPos, out var hit, 1f, NavMesh.AllAreas))
            {
                targetPos = hit.position;
            }
            // The character faces the off-anchor rotation applied to world forward, kept upright.
            trans.SetPositionAndRotation(targetPos, Quaternion.LookRotation(offDir * Vector3.forward, Vector3.up));
            searchTargetCtrl.EnableHatred(true);
            navMeshAgent.enabled = true;
        }

        /// <summary>
        /// Crouching is never needed inside a nightmare; otherwise it is needed exactly while the
        /// partner has left.
        /// </summary>
        private static bool CheckNeedCrouch()
        {
            if (LevelService.CheckInDream())
            {
                // 在噩梦中，永远不需要关注能不能蹲
                return false;
            }

            return CodyService.HasLeave;
        }

        /// <summary>
        /// Picks one locomotion type in priority order: Stun, then Sneak, then low attributes, then
        /// Afraid. Afraid needs the character standing still, danger or fear, and no forced
        /// hand-holding. The enum value is damped into the animator over 0.1 s.
        /// </summary>
        private void UpdateAnimation(float deltaTime)
        {
            var speed = GetNormalizedSpeed();

            _currentLocomotionType = CodyLocomotionType.Normal;

            if (IsStun)
            {
                _currentLocomotionType = CodyLocomotionType.Stun;
            }
            else if (IsSneaking)
            {
                _currentLocomotionType = CodyLocomotionType.Sneak;
            }
            else if (CodyService.IsLowAttribute)
            {
                _currentLocomotionType = CodyLocomotionType.LowState;
            }
            else if (obstacleAvoidanceAgent.Velocity.magnitude == 0 &&
                     (enemySensor.InDanger || CodyService.IsScared) &&
                     !forceHoldHands.Value)
            {
                _currentLocomotionType = CodyLocomotionType.Afraid;
            }


            animator.SetFloat(LocomotionType1, (int)_currentLocomotionType,
                0.1f, deltaTime);

            // The animator keeps a smoothed speed rather than the raw value, so starts and stops
            // blend over several frames.
            var currentSpeed = Mathf.Lerp(animator.GetFloat(SpeedHash), speed, deltaTime * animationMoveSpeedChangeSpeed);

            // 兼容有用户手动修改数值，造成速度参数不符合要求的情况
            if (float.IsNaN(currentSpeed)) currentSpeed = 0;
            animator.SetFloat(SpeedHash, currentSpeed);
            animator.SetFloat(SpeedMagnitudeHash, Mathf.Abs(currentSpeed));

            // 局部动画
            var upperClipPlaying = !animator.GetCurrentAnimatorStateInfo(UpperLayerIndex).IsName("None");
            // Any action other than idle, following or moving to an anchor counts as a task,
            // unless hands are held; a task cuts off a playing upper-body clip by switching that
            // layer to "None".
            var hasOtherTask = aiAgent.CurrentAction != null &&
                               (aiAgent.CurrentAction is not IdleAction &&
                                aiAgent.CurrentAction is not FollowAction &&
                                aiAgent.CurrentAction is not MoveAndRotateToNextActionAnchorAction &&
                                !IsHoldHands);

            if (upperClipPlaying && hasOtherTask)
            {
                animator.Play("None", UpperLayerIndex);
            }

            // Sheltering from rain applies only outdoors while it rains and the character is idle
            // or moving to an anchor.
            var shouldShelterRain = !LevelService.CurrentLevelIsInDoorLevel &&
                                    WeatherService.CheckCurrentLevelIsRaining() &&
                                    (aiAgent.CurrentAction is IdleAction ||
                                     aiAgent.CurrentAction is MoveAndRotateToNextActionAnchorAction);

            // While an upper-body clip was playing (the layer was not in None) its weight eases
            // toward 1, and otherwise toward 0, closing about 2 × deltaTime of the gap each frame.
            var layerTarget = upperClipPlaying ? 1 : 0;
            var layerValue = animator.GetLayerWeight(UpperLayerIndex);
            animator.SetLayerWeight(UpperLayerIndex,
                Mathf.Lerp(layerValue, layerTarget, deltaTime * 2f));
            animator.SetBool(ShouldShelterRainHash, shouldShelterRain);

            // The first sheltering frame only starts the stopwatch. After each 5–10 s period the
            // RainAction integer flips between 0 and 1; any other value is left unchanged.
            if (shouldShelterRain)
            {
                if (!_rainActionTimer.IsRunning)
                {
                    _rainActionTimer.Start();
                }
                else if (_rainActionTimer.Elapsed.TotalSeconds > _rainActionDuration)
                {
                    var rainActionValue = animator.GetInteger(RainAction);
                    if (rainActionValue == 0)
                    {
                        animator.SetInteger(RainAction, 1);
                    }
                    else if (rainActionValue == 1)
                    {
                        animator.SetInteger(RainAction, 0);
                    }

                    _rainActionDuration = Random.Range(5f, 10f);
                    _rainActionTimer.Restart();
                }
            }


            animator.SetBool(LowState, CodyService.IsLowAttribute);
            animator.SetBool(Sneak, IsSneaking);

            // Reloading is derived from the timer alone: any positive remaining time shows the
            // reload pose.
            var isReloading = _reloadTimer > 0;
            animator.SetBool(ReloadingHash, isReloading);

            UpdateHandTargetPosition(deltaTime);
        }

        /// <summary>
        /// Counts the reload timer down toward zero; it may end slightly below 0, which still reads
        /// as not reloading.
        /// </summary>
        private void UpdateCallAttack()
        {
            if (_reloadTimer > 0)
            {
                _reloadTimer -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Only while hiding behind the main player, and at most once every 5 s, picks the first
        /// non-empty shared-inventory slot whose item id is in the throwable list, or Null when
        /// none matches.
        /// </summary>
        private void UpdateThrowableItem()
        {
            if (aiAgent.CurrentAction is not HideBehindAnlingAction)
            {
                return;
            }

            if (_throwableCalculateTimer < 5)
            {
                _throwableCalculateTimer += Time.deltaTime;
                return;
            }

            _throwableCalculateTimer = 0;
            InventoryService.CommonInventory.BeginQuery().Where(x =>
            {
                if (x.IsEmpty()) return false;

                var found = false;
                foreach (var option in throwableItemConfig.ThrowableItem)
                {
                    if (option.ItemId == x.GetItemId())
                    {
                        found = true;
                        break;
                    }
                }

                if (!found) return false;

                return true;
            }).EndQueryNoAlloc(_queryResult);
            if (_queryResult.Count > 0)
            {
                ThrowableItem = _queryResult[0];
            }
            else
            {
                ThrowableItem = ItemReference.Null;
            }
        }

        private void UpdateInterpolatedTransformEnable()
        {
            interpolatedTransform.enabled = false;
        }

        /// <summary>
        /// Sneaks only when the skill allows it and the main player is sneaking. Sound creation
        /// stops at once while sneaking and comes back 0.5 s (real time) after sneaking ends.
        /// </summary>
        private void UpdateSneak()
        {
            var sneaking = false;
            if (CodyService.CanSneaking)
            {
                var anling = CharacterService.GetMainPlayer();
                if (anling != null)
                {
                    if (anling.IsSneaking)
                    {
                        sneaking = true;
                    }
                }
            }

            IsSneaking = sneaking;

            // While sneaking, a pending re-enable coroutine is stopped. When not sneaking, one is
            // started only if the handle is null; the handle stays set after the coroutine
            // finishes until the next sneak clears it.
            if (IsSneaking)
            {
                CanCreateSound = false;
                if (_disableSneakCreatSoundTarget != null)
                {
                    StopCoroutine(_disableSneakCreatSoundTarget);
                    _disableSneakCreatSoundTarget = null;
                }
            }
            else if (_disableSneakCreatSoundTarget == null)
            {
                _disableSneakCreatSoundTarget = StartCoroutine(DisableSneakCreatSoundTarget());
            }
        }

        private Coroutine _disableSneakCreatSoundTarget;

        private IEnumerator DisableSneakCreatSoundTarget()
        {
            yield return new WaitForSecondsRealtime(0.5f);
            CanCreateSound = true;
        }

        /// <summary>
        /// Drops a completed command so that CurrentCommand is null or still in progress.
        /// </summary>
        private void UpdateAICommand()
        {
            if (CurrentCommand == null)
            {
                return;
            }

            if (CurrentCommand.Completed)
            {
                CurrentCommand = null;
            }
        }

        /// <summary>
        /// 或者归一化到 walk 的速度 （走动）和 Run 的速度（跑步）
        /// </summary>
        /// <returns></returns>
        private float GetNormalizedSpeed()
        {
            // 特殊走法
            // 原地转体
            // 只要角度有变化，就认为是转体，会导致播跑步动画
            var cur = 0f;
            // Result of in-place turning: stays 0 unless the angular speed passes the threshold.
            var next = 0f;

            var toVector = transform.forward;

            // Angle change per second between frames: turning 1° in a 0.02 s frame gives 50°/s,
            // which passes a threshold of 10 and sets next to 0.5.
            float rotationAngle = Vector3.Angle(_lastFrameForward, toVector) / Time.deltaTime;
            _lastFrameForward = toVector;
            if (rotationAngle > rotationContributeSpeedThreshold)
            {
                next = rotationContributeSpeed;
            }

            Vector3 velocity = Vector3.zero;
            // Uses whichever of the obstacle-avoidance velocity and the hold-hands velocity is
            // larger, so being led by the hand also drives the walk animation.
            if (obstacleAvoidanceAgent.Velocity.magnitude > holdHandState.Velocity.magnitude)
            {
                velocity = obstacleAvoidanceAgent.Velocity;
            }
            else
            {
                velocity = holdHandState.Velocity;
            }

            // A near-zero velocity returns 0 before the turning contribution is applied, and it
            // also leaves _lastFramePos unchanged.
            if (velocity.magnitude < 0.00001)
            {
                return 0f;
            }

            // Horizontal speed, signed by whether the avoidance velocity points along or against
            // forward. Clamp01 maps any backwards motion to 0: 1.5 m/s forward gives 0.5 of the 3
            // m/s run speed, and 4 m/s gives 1.
            float planarSpeed = new Vector2(velocity.x, velocity.z).magnitude *
                                Mathf.Sign(Vector3.Dot(obstacleAvoidanceAgent.Velocity, transform.forward));
            // 最大速度
            float runSpeed = 3;

            float absSpeed = Mathf.Clamp01(planarSpeed / runSpeed);

            // The larger of the turning and moving values wins: turning at 0.5 while walking at
            // 0.2 gives 0.5.
            cur = Mathf.Max(next, absSpeed);
            _lastFramePos = transform.position;
            if (float.IsNaN(cur)) cur = 0f;
            return cur;
        }

        /// <summary>
        /// Widens the AI state if attacks are not allowed and queues the target. When not
        /// reloading, it forces the root back to Normal and replans; while reloading it only
        /// updates the shoot action's target.
        /// </summary>
        private void CallAttack(IAttackTarget attackTarget)
        {
            var shouldMove = Vector3.Distance(attackTarget.Position, transform.position) > attackDistance.Value;
            if (!AllowAttack)
            {
                SetAIStateToAllowAttack(shouldMove);
            }

            shootAction.AddAttackTargetToSet(attackTarget, BecomeTargetReasonType.CallAttack);

            if (!Reloding)
            {
                if (_stateMachine.ActiveState.name != "Normal")
                {
                    _stateMachine.RequestStateChange("Normal");
                }

                ForceRePlan();
            }
            else
            {
                shootAction.UpdateAttackTarget();
            }
        }


        /// <summary>
        /// MoveOnly becomes Free. CombatAndMove becomes Free when the target is out of attack range
        /// and CombatNoMove when it is within range. Free and CombatNoMove already allow attacks
        /// and are left unchanged.
        /// </summary>
        private void SetAIStateToAllowAttack(bool shouldMove)
        {
            switch (CurrentAIState)
            {
                case AIStateType.MoveOnly:
                    SetAIState(AIStateType.Free);
                    break;
                case AIStateType.CombatAndMove:
                    SetAIState(shouldMove ? AIStateType.Free : AIStateType.CombatNoMove);
                    break;
            }
        }

        /// <summary>
        /// Target priority: the main player's lock-on target first, then (with the shoot-all skill)
        /// the enemy targets of the main player and of this character, with this character's own
        /// target taking precedence. Last comes the nearest destructible within 5 m. Returns null
        /// if the main player cannot fight.
        /// </summary>
        private GameObject GetShootTarget()
        {
            // 优先设置主动瞄准的目标
            GameObject target = null;
            var mainPlayer = CharacterService.GetByMemberType(MemberType.Anling);
            if (mainPlayer is not IFightable f)
            {
                return null;
            }

            var aimTarget = f.GetLockOnTarget();
            if (aimTarget != null)
            {
                if (aimTarget is AttackDetector detector)
                {
                    if (detector.Owner is IAttackTarget t)
                    {
                        target = t.Entity;
                    }
                }
                else if (aimTarget is IAttackTarget detectorOwner)
                {
                    target = detectorOwner.Entity;
                }
            }

            if (target == null)
            {
                // 将范围内的射击目标设置为目标
                if (CodyService.CanShootAllTarget)
                {
                    var anlingShootTarget = mainPlayer.GetEnemyTarget();
                    var codyShoutTarget = GetEnemyTarget();
                    if (anlingShootTarget != null)
                    {
                        var enemyController = anlingShootTarget.GetComponentInChildren<IEnemyController>();
                        if (enemyController != null)
                        {
                            target = enemyController.Entity;
                        }
                    }

                    if (codyShoutTarget != null)
                    {
                        var enemyController = codyShoutTarget.GetComponentInChildren<IEnemyController>();
                        if (enemyController != null)
                        {
                            target = enemyController.Entity;
                        }
                    }
                }
            }

            if (target == null)
            {
                // 寻找射击范围内可以射击的目标
                for (int i = 0; i < _targetQueryResult.Length; i++)
                {
                    _targetQueryResult[i] = null;
                }

                var count = Physics.OverlapSphereNonAlloc(transform.position, 5f, _targetQueryResult, targetLayerMask);

                // Sorts nulls to the end and hits by ascending distance, so the first count
                // entries are the hits, nearest first.
                Array.Sort(_targetQueryResult, (x, y) =>
                {
                    if (x == null && y == null)
                    {
                        return 0;
                    }

                    if (x == null)
                    {
                        return 1;
                    }

                    if (y == null)
                    {
                        return -1;
                    }

                    // 根据距离主体的距离的升序排序
                    var pos = transform.position;
                    var xd = Vector3.Distance(pos, x.transform.position);
                    var yd = Vector3.Distance(pos, y.transform.position);
                    return xd.CompareTo(yd);
                });

                // Skips colliders tagged not to be attacked and takes the first one carrying an
                // IDestructible.
                for (int i = 0; i < count; i++)
                {
                    var collider = _targetQueryResult[i];
                    if (collider.TryGetComponent<CodyDontAttackTag>(out var dontAttackTag))
                        continue;
                    if (collider.TryGetComponent<IDestructible>(out var destructible))
                    {
                        target = collider.gameObject;
                        break;
                    }
                }
            }

            if (target != null)
            {
                return target.gameObject;
            }

            return null;
        }


        /// <summary>
        /// Needs an ICraftPlatform component and the repair/upgrade skill, and shows a HUD tip
        /// naming the skill when it is missing. It then aborts the current work, requests the
        /// upgrade kind and targets the platform as the Work goal.
        /// </summary>
        private bool BeCallToUpgradeCraftPlatformInternal(GameObject craftPlatformObj, bool mainUpgrade)
        {
            if (!craftPlatformObj.TryGetComponent<ICraftPlatform>(out var craftPlatform))
            {
                return false;
            }

            if (!CodyService.CanIndependentlyRepairUpgrade)
            {
                UIService.ShowHudTip(string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"),
                    LanguageService.GetTranslation(CodyService.IndependentlyRepairUpgradeSkillLimit)));
                return false;
            }

            BeforeAcceptCommand();
            upgradeCraftPlatformAction.Request(mainUpgrade);
            SetGoalTarget("Work", craftPlatformObj);
            SetWorkInfo("Upgrade");

            ForceRePlan();

            return true;
        }

        /// <summary>
        /// Only checks the skill. The upgradable object itself becomes the Work goal target, which
        /// GetWorkTargetGameObject resolves through its Entity.
        /// </summary>
        private CraftResult BeCallToUpgradeInternal(IUpgradable upgradable)
        {
            if (!CodyService.CanIndependentlyRepairUpgrade)
            {
                CodyService.ShowNoSkillInformAndBubble(CodyService.IndependentlyRepairUpgradeSkillLimit);
                return CraftResult.NoSkill;
            }

            BeforeAcceptCommand();
            // 依赖工作目标
            SetGoalTarget("Work", upgradable);
            SetWorkInfo("Upgrade");
            ForceRePlan();

            return CraftResult.Success;
        }

        /// <summary>
        /// The required skill depends on the platform type. Recipe and count are written onto the
        /// platform before the push check, and the work goal and craft action are set only when the
        /// command's accept callback runs.
        /// </summary>
        private (CraftResult, string) BeCallToCraftInternal(GameObject craftPlatformObj, string recipeId, int craftCount,
            bool ignoreAbility, bool costPower)
        {
            var platform = craftPlatformObj.GetComponent<ICraftPlatform>();
            var requiredSkillId = string.Empty;
            switch (platform.PlatformType)
            {
                case CraftPlatformType.Tool:
                    requiredSkillId = CodyService.IndependentlyCraftToolSkillLimit;
                    break;
                case CraftPlatformType.Medicine:
                    requiredSkillId = CodyService.IndependentlyCraftMedicineSkillLimit;
                    break;
                case CraftPlatformType.Cook:
                    requiredSkillId = CodyService.IndependentlyCookSkillLimit;
                    break;
            }

            if (!CodyService.CheckSkillUnlocked(requiredSkillId))
            {
                return (CraftResult.NoSkill, requiredSkillId);
            }

            platform.CraftingRecipeId = recipeId;
            platform.CraftingCount = craftCount;
            var command = new PartnerCraftCommand(this, craftPlatformObj, platform, recipeId, costPower, craftCount);
            if (CheckCanPushCommand(command))
            {
                command.OnAcceptCallback = () =>
                {
                    SetWorkInfo("Craft");
                    SetGoalTarget("Work", craftPlatformObj);
                    craftAction.Setup(command);
                    ForceRePlan();
                };
                PushCommand(command);
                return (CraftResult.Success, string.Empty);
            }

            return (CraftResult.Failed, string.Empty);
        }

        /// <summary>
        /// Cooking platforms need no skill for helping. The other two platform types show a tip and
        /// refuse when their skill is locked.
        /// </summary>
        private bool BeCallToHelpCraftInternal(GameObject craftPlatformObj)
        {
            var platform = craftPlatformObj.GetComponent<ICraftPlatform>();
            var requiredSkillId = string.Empty;
            switch (platform.PlatformType)
            {
                case CraftPlatformType.Tool:
                    requiredSkillId = CodyService.IndependentlyCraftToolSkillLimit;
                    break;
                case CraftPlatformType.Medicine:
                    requiredSkillId = CodyService.IndependentlyCraftMedicineSkillLimit;
                    break;
                case CraftPlatformType.Cook:
                    // 厨具帮助工作不做独立技能检查
                    break;
            }

            if (!string.IsNullOrEmpty(requiredSkillId) &&
                !CodyService.CheckSkillUnlockedOrShowTip(requiredSkillId))
            {
                return false;
            }

            BeforeAcceptCommand();
            SetGoalTarget("Work", craftPlatformObj);
            SetWorkInfo("HelpCraft");
            ForceRePlan();
            return true;
        }

        /// <summary>
        /// Selects the clean-water skill or the cook skill, and on a successful push stores the
        /// command on the cook action before replanning.
        /// </summary>
        private CraftResult BeCallToCookInternal(GameObject cookPlatformObj, bool costPower, bool isCleanWater)
        {
            if (!CodyService.CheckSkillUnlockedOrShowTip(isCleanWater
                    ? CodyService.IndependentlyCleanWaterSkillLimit
                    : CodyService.IndependentlyCookSkillLimit))
            {
                return CraftResult.NoSkill;
            }

            var platform = cookPlatformObj.GetComponent<ICookPlatform>();
            var command = new PartnerCodyCookCommand(this, cookPlatformObj, isCleanWater, platform, costPower);
            if (CheckCanPushCommand(command))
            {
                PushCommand(command);
                cookAction.Command = command;
                ForceRePlan();
            }

            return CraftResult.Success;
        }

        /// <summary>
        /// Only objects with an IPartObject component qualify, and they need the core-dismantle
        /// skill.
        /// </summary>
        private bool BeCallToHelpRemovePartInternal(GameObject partObj)
        {
            if (partObj.TryGetComponent<IPartObject>(out var partObject))
            {
                // 玩家拆核心帮助
                if (!CodyService.CheckSkillUnlockedOrShowTip("Craft_CoreDismantle"))
                {
                    return false;
                }

                BeforeAcceptCommand();
                helpRemovePartAction.PartObject = partObject;
                ForceRePlan();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Working on its own and helping differ only in fixAction.IsHelp; both need the
        /// repair/upgrade skill and set the object as the Work goal.
        /// </summary>
        private bool BeCallToFixInternal(GameObject fixableGameObject)
        {
            if (!fixableGameObject.TryGetComponent<IFixableObjectBehaviour>(out var fixableObject))
            {
                return false;
            }

            if (!CodyService.CheckSkillUnlockedOrShowTip(CodyService.IndependentlyRepairUpgradeSkillLimit))
            {
                return false;
            }

            fixAction.FixTarget = fixableObject;
            fixAction.Reader = fixableGameObject.GetComponent<IProgressReader>();
            fixAction.IsHelp = false;
            BeforeAcceptCommand();
            SetGoalTarget("Work", fixableGameObject);
            ForceRePlan();
            return true;
        }

        private bool BeCallToHelpFixInternal(GameObject fixableGameObject)
        {
            if (!fixableGameObject.TryGetComponent<IFixableObjectBehaviour>(out var fixableObject))
            {
                return false;
            }

            if (!CodyService.CheckSkillUnlockedOrShowTip(CodyService.IndependentlyRepairUpgradeSkillLimit))
            {
                return false;
            }

            BeforeAcceptCommand();
            fixAction.FixTarget = fixableObject;
            fixAction.Reader = fixableGameObject.GetComponent<IProgressReader>();
            fixAction.IsHelp = true;
            SetGoalTarget("Work", fixableGameObject);
            ForceRePlan();
            return true;
        }

        /// <summary>
        /// Stunned or dying characters cannot be caught.
        /// </summary>
        private bool CheckCanBeCaught()
        {
            if (IsStun)
            {
                return false;
            }


            if (IsDying)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Not busy means idle, moving toward a follow anchor, studying or gathering; any other
        /// current action counts as busy.
        /// </summary>
        private bool CheckCodyNotBusy()
        {
            if (aiAgent.CurrentAction is IdleAction ||
                (aiAgent.CurrentAction is MoveAndRotateToNextActionAnchorAction
                     {
                         NextAction: FollowAction
                     }) || aiAgent.CurrentAction is StudyAction || aiAgent.CurrentAction is GatherAction)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shared gate for player work calls: refuses when scared, busy or sick, each with its own
        /// bubble. The extra HUD tip appears only while a dialog is showing.
        /// </summary>
        private bool CheckCodyCanResponseWorkCallAndSaySomething()
        {
            if (CodyService.IsScared)
            {
                DialogueService.ShowCommonWarningBubble("CodyRefuse_Afraid");
                if (GameUI.Instance.Dialog.ShowingDialogCount != 0)
                {
                    UIService.ShowHudTip(LanguageService.GetTranslation("UI/CantDoThat"));
                }
                return false;
            }

            if (!CheckCodyNotBusy())
            {
                DialogueService.ShowCommonWarningBubble("CodyRefuse_Busy");
                if (GameUI.Instance.Dialog.ShowingDialogCount != 0)
                {
                    UIService.ShowHudTip(LanguageService.GetTranslation("UI/CantDoThat"));
                }
                return false;
            }

            if (Character.Sickness)
            {
                ShowDialogue("CodyCantHelp_Sick");
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the root is Normal and its nested machine is in Crouch; the cast holds
        /// because the Normal state is the nested CharacterStateMachine.
        /// </summary>
        private bool CheckCodyIsCrouching()
        {
            return _stateMachine.ActiveState.name == "Normal" &&
                   ((CharacterStateMachine)_stateMachine.ActiveState).ActiveState.name == "Crouch";
        }

        /// <summary>
        /// Routes two special terms to their own bubble helpers; every other term becomes a plain
        /// member bubble.
        /// </summary>
        private void ShowDialogue(string term)
        {
            switch (term)
            {
                case "BagFull":
                    DialogueService.ShowBagFullBubble(GetMemberType());
                    break;
                case "CodyCantHelp_Sick":
                    DialogueService.ShowCodyCantHelpBubble();
                    break;
                default:
                    DialogueService.ShowMemberDialogueBubble(MemberType.Cody, term);
                    break;
            }
        }

        private void ShowHudTip(string term)
        {
            hudTipCommand.Raise(Language.GetTheTranslation(term));
        }

        // 获取主角当前的锁定目标
        private void OnAttack(GameObjectPair pair)
        {
            // Only attacks made by the main player's own object change PrimaryTarget; other pairs
            // are ignored.
            var self = pair.Item1;
            var target = pair.Item2;
            if (self == CharacterService.GetAnling().GetTransform().gameObject)
            {
                PrimaryTarget = target;
            }
        }

        private void OnAbilityLearned(object[] args)
        {
        }

        /// <summary>
        /// The concealment buff is what marks the character as stinky in FixedUpdate.
        /// </summary>
        private bool CheckHasSmellPotionBuff()
        {
            var buff = CodyService.GetBuff("ConcealmentBuff");
            return buff != null;
        }

        /// <summary>
        /// Maximum pressure is 100 × (1 + rate). Rate is 0.5 with the skill, plus each
        /// IncreasePressureUpperLimitBuff rate, plus each bag item's percent from the pressure item
        /// table. Skill plus one 0.2 item gives a maximum of 170.
        /// </summary>
        private void RefreshPressureUpperLimit()
        {
            var valueRange = new Vector2(0f, 100f);
            var rate = CodyService.IncreasePressureUpperLimit ? 0.5f : 0;
            foreach (var b in Character.Buffs)
            {
                if (b is IncreasePressureUpperLimitBuff buff)
                {
                    rate += buff.IncreaseRate;
                }
            }

            InventoryService.CommonInventory.GeBagSlotsNoAlloc(_tempList);

            foreach (var slot in _tempList)
            {
                if (!slot.IsEmpty())
                {
                    var data = SingletonData.CodyPressureItemDatabase.GetData(slot.GetItemId());
                    if (data != null)
                    {
                        rate += data.percent;
                    }
                }
            }

            valueRange.y += valueRange.y * rate;
            CodyService.SetAttributeRange("Pressure", valueRange);
        }

        /// <summary>
        /// Does nothing when no target can be found.
        /// </summary>
        private void OnCallAttackButtonEvent()
        {
            var target = GetShootTarget();
            if (target != null)
            {
                BeCallToHelpAttack(target);
            }
        }

        /// <summary>
        /// Checks run in order: refusal gate, inactive object, being caught, having left without
        /// being found, holding hands, then the shout skill; only after all of them is the shout
        /// requested.
        /// </summary>
        private void OnCallShoutButtonEvent()
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return;
            }

            if (!gameObject.activeSelf)return;
            if (IsCaught())
            {
                UIService.ShowHudTip(LanguageService.GetTranslation("Tips_Character_Freeze"));
                return;
            }

            if (CodyService.HasLeave && !foundCody.Value)
            {
                return;
            }

            if (IsHoldHands)
            {
                return;
            }
            
            if (!CodyService.CanShout)
            {
                UIService.ShowHudTip(string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"), LanguageService.GetTranslation(CodyService.ShoutSkillLimit)));
                return;
            }
            
            shoutAction.RequestShout();
            ForceRePlan();
        }

        /// <summary>
        /// args[0] is the interact id and args[1] the member tag. A main-player interaction gives
        /// the Calllearn amount while studying and Seelearn otherwise; "Cody" or "Both" give
        /// Takepart. The amounts are truncated to int.
        /// </summary>
        private void OnInteractEvent(object[] args)
        {
            var interactId = args[0] as string;
            var member = args[1] as string;
            var interactData = interactDatabase.GetData(interactId);
            if (interactData == null)
            {
                return;
            }

            var abilityType = CodyService.GetAbilityType(interactData.INTERACTCATEGORY);
            if (!abilityType.HasValue) return;
            if (member == "Anling")
            {
                if (aiAgent.CurrentAction is StudyAction)
                {
                    AddExp(abilityType.Value, (int)interactData.Calllearn);
                }
                else
                {
                    AddExp(abilityType.Value, (int)interactData.Seelearn);
                }
            }
            else if (member == "Cody" || member == "Both")
            {
                AddExp(abilityType.Value, (int)interactData.Takepart);
            }
        }

        /// <summary>
        /// Crafting restores this character's stats: man-made food other than potable water adds
        /// hunger, water adds thirst, and normal medicine adds Hp, plus Health when it is also a
        /// food with positive Health.
        /// </summary>
        private void OnCodyCraft(object[] args)
        {
            // 根据人造物品的类别加值
            var itemId = args[0] as string;
            var count = (int)args[1];

            if (itemService.CheckIsManMadeFood(itemId) && itemId != "Item_Food_Water_Potable_T01")
            {
                CodyService.AddAttributeValue("Hunger", CodyService.CookRecoverFoodValue);
            }

            if (ItemService.CheckIsWater(itemId))
            {
                CodyService.AddAttributeValue("Thirsty", CodyService.CookRecoverWaterValue);
            }

            if (itemService.CheckIsNormalMedicine(itemId))
            {
                CodyService.AddAttributeValue("Hp", CodyService.CraftMedicineRecoverHpValue);
                if (ItemService.CheckIsFood(itemId) && foodDatabase.GetFoodData(itemId).Health > 0)
                {
                    CodyService.AddAttributeValue("Health", CodyService.CraftMedicineRecoverHealthValue);
                }
            }
        }

        /// <summary>
        /// For the six listed plant items, a roll against the gather-bonus chance adds one extra
        /// item; if the bag cannot take it, it is dropped within 1 m.
        /// </summary>
        private void OnCodyGather(object[] args)
        {
            // 根据采集物品的类型加值
            var itemId = args[0] as string;
            var count = (int)args[1];

            if (itemId == "Item_Material_WildGreens_Raw_T01" ||
                itemId == "Item_Material_PoisonedWildgreen_T01" ||
                itemId == "Item_Material_Mushroom_Raw_T01" ||
                itemId == "Item_Material_PoisonedMushroom_T01" ||
                itemId == "Item_Material_Herb_T01" ||
                itemId == "Item_Material_PoisonedHerb_T01")
            {
                if (Random.Range(0f, 1f) < CodyService.GatherAdditionalOutputPossibility)
                {
                    // 设置额外获得的物品
                    var info = ItemService.CreateItemInfo(itemId, 1);
                    if (!TryReceiveItem(info, out var refs))
                    {
                        ItemService.DropItemAtCircleRandom(info, transform.position, 1f, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when no detector list exists, 100 when a live evil vine is within 5 m, and
        /// otherwise the danger amount. With the skill, only detectors in Active_Found count;
        /// without it, any detector counts.
        /// </summary>
        private float CalculateSurroundingPressure()
        {
            var detectingMes = searchTargetCtrl.GetDetectingMeList();
            if (detectingMes == null)
            {
                return 0;
            }

            var containsPoisonFog = false;
            var count = Physics.OverlapSphereNonAlloc(transform.position, 5f, _overLapResults, evilVineLayerMask);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (_overLapResults[i].TryGetComponent<EvilVineBehaviour>(out var poisonFog) && !poisonFog.Dead)
                    {
                        containsPoisonFog = true;
                        break;
                    }
                }
            }

            if (containsPoisonFog)
            {
                return 100;
            }

            if (CodyService.DontIncreasePressureWhenNotBeDetectedByEnemy)
            {
                foreach (var detect in detectingMes)
                {
                    if (detect.GetCurrentDetectState == SearchDetectState.Active_Found)
                    {
                        return dangerIncreasePressure.Value;
                    }
                }

                return 0;
            }

            if (detectingMes.Count > 0)
            {
                return dangerIncreasePressure.Value;
            }

            return 0;
        }

        /// <summary>
        /// Implementation behind CodyService's pressure hook: applies the surrounding pressure and
        /// returns true only when it was above 0.
        /// </summary>
        private bool AddSurroundingPressure()
        {
            var result = CalculateSurroundingPressure();
            if (result > 0)
            {
                CodyService.ChangeCodyPressure(result);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always shows the sound FX and starts the fog bubble, but animates only when idle or
        /// moving toward a follow anchor. It then waits for the transition on animator layer 2 to
        /// finish and the clip to reach 98%; cancellation ends either wait early.
        /// </summary>
        private async UniTask FogCoughAsync(CancellationToken token)
        {
            bool shouldPlayAnim = false;
            if (aiAgent.CurrentAction is MoveAndRotateToNextActionAnchorAction m)
            {
                if (m.NextAction is FollowAction)
                {
                    shouldPlayAnim = true;
                }
            }
            else if (aiAgent.CurrentAction is IdleAction)
            {
                shouldPlayAnim = true;
            }

            var codyTransform = transform;
            var codyPosition = codyTransform.position;
            FXService.CreateAnyFX("VFX_Gameplay_Sound", codyPosition, codyTransform);
            SoundService.CreateSound("", codyTransform, 10f);

            // 播放气泡，保持和阿凌吭气同步
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.PoisonFog, "PoisonFog_Cody", null);

            if (shouldPlayAnim)
            {
                if (Random.Range(0f, 1f) < 0.5f)
                {
                    animator.SetTrigger("Cough1");
                }
                else
                {
                    animator.SetTrigger("Cough2");
                }

                await UniTask.WaitForFixedUpdate(); //等待一帧，让动画切入Cough状态

                while (animator.IsInTransition(2)) //等待动画切入Cough状态的过渡结束
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    await UniTask.Yield();
                }

                while (animator.GetCurrentAnimatorStateInfo(2).normalizedTime < 0.98f)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    await UniTask.Yield();
                }

                // The cough context is cleared only after an animated cough.
                _coughContext = null;
            }
        }

        public void OnBePushedStart()
        {
        }

        /// <summary>
        /// Pushes the character backwards along its forward each frame for hitBackTime: 3 m over 1
        /// s at 60 fps moves about 0.05 m per frame, through SetPosition.
        /// </summary>
        public async void OnBePushed()
        {
            var hitBackSpeed = hitBackDistance / hitBackTime;
            var time = 0f;
            while (time < hitBackTime)
            {
                SetPosition(transform.position - GetTransform().forward * hitBackSpeed * Time.deltaTime);
                time += Time.deltaTime;
                await Task.Yield();
            }
        }

        /// <summary>
        /// Setting up the care state before the request means it has the context when entered.
        /// </summary>
        public void OnCareStart(CareContext careContext)
        {
            _careContext = careContext;
            beCareState.Setup(careContext);
            _stateMachine.RequestStateChange("BeCare");
        }

        public void SetRotation(Quaternion value)
        {
            transform.rotation = value;
        }

        public object HasSmellPotionBuff_Box => Constants.GameConstants.Wrap(IsStinky);

        public void RemoveSmellPotionBuffIfHave()
        {
            var buff = CodyService.GetBuff("ConcealmentBuff");
            if (buff != null)
            {
                CodyService.RemoveBuff(buff);
            }
        }

        /// <summary>
        /// Horizontal displacement since _lastFramePos, per update rather than per second.
        /// </summary>
        public override Vector3 Velocity
        {
            get
            {
                var velocity = transform.position - _lastFramePos;
                velocity.y = 0f;
                return velocity;
            }
        }

        /// <summary>
        /// Can be checked when idle, when there is no action, or when reassurance is needed, and
        /// never while stunned.
        /// </summary>
        public override bool CanBeCheck
        {
            get
            {
                var currentAction = aiAgent.CurrentAction;
                if (currentAction is not IdleAction && currentAction is not null && !IsNeedReassure)
                {
                    return false;
                }

                if (IsStun)
                {
                    return false;
                }

                return true;
            }
        }

        public Vector3 Forward => transform.forward;

        public CatchContextBase CatchContext { get; private set; }

        public override bool CanBeCaught => CheckCanBeCaught();

        public float WorkProgress { get; set; }

        public event Action OnWeaponChanged;

        public event Action OnBulletCountChanged;

        /// <summary>
        /// Shares the pressure rules, so any nonzero pressure source counts as danger.
        /// </summary>
        public override bool InDanger =>
            CalculateSurroundingPressure() > 0;

        public bool Appeasing => false;

        /// <summary>
        /// Checks in order and returns the first failing reason: Hp 15 with Health 20 reports
        /// "LowHp".
        /// </summary>
        public (bool, string) WantSofaPlay
        {
            get
            {
                var hp = GetAttributeValue("Hp");
                var health = GetAttributeValue("Health");
                var hunger = GetAttributeValue("Hunger");
                var thirsty = GetAttributeValue("Thirsty");

                if (hp <= 20) return (false, "LowHp");
                if (health <= 30) return (false, "LowHealth");
                if (hunger <= 5) return (false, "LowHunger");
                if (thirsty <= 5) return (false, "LowThirsty");

                return (true, string.Empty);
            }
        }

        /// <summary>
        /// Requires the root in the hide machine and that machine in Hidden; false before the
        /// machine is built.
        /// </summary>
        public bool CheckInHidePoint()
        {
            if (_stateMachine == null) return false;
            return _stateMachine.ActiveState == hideCommandState.State &&
                   hideCommandState.State.ActiveState == hiddenState.State;
        }

        /// <summary>
        /// Acts as a toggle: equipping the item already in its slot unequips it, a different item
        /// replaces the old one, and an empty slot just equips. Returns false only when the item
        /// has no slot type.
        /// </summary>
        public override bool TryEquip(ItemReference itemRef)
        {
            var slot = ItemService.GetItemEquipSlotType(itemRef.ItemId);

            if (!slot.HasValue)
            {
                return false;
            }

            var existRef = CodyService.GetEquipmentItemReference(slot.Value);
            var existSameSlotEquip = existRef != ItemReference.Null;
            var existSameEquip = existRef == itemRef;

            // 有 = 替换
            // 无 = 装备
            if (existSameSlotEquip)
            {
                if (existSameEquip)
                {
                    UnEquip(slot.Value);
                }
                else
                {
                    UnEquip(slot.Value);
                    Equip(itemRef, slot.Value);
                }
            }
            else
            {
                Equip(itemRef, slot.Value);
            }

            OnWeaponChanged?.Invoke();

            return true;
        }

        /// <summary>
        /// Unequipping the right hand rebinds the slingshot, or clears it when the slot is now
        /// empty.
        /// </summary>
        public override void UnEquip(EquipmentSlotType slot)
        {
            base.UnEquip(slot);
            if (slot == EquipmentSlotType.RightHand)
            {
                RefreshEquipment();
            }

            OnWeaponChanged?.Invoke();
        }

        public override bool IsSickness => Character.Sickness;

        public object GetGoalTarget(string goal)
        {
            return (aiAgent as AIAgent).GetGoalTarget(goal);
        }

        public override bool IsInHidePoint => CheckInHidePoint();

        private void SetGoalTarget(string goal, object target)
        {
            (aiAgent as AIAgent).SetGoalTarget(goal, target);
        }

        public IAssistableCommand AssistTargetCommand { get; private set; }

        public void ClearAssistRequest()
        {
            AssistTargetCommand = null;
        }

        public override void SetWorkInfo(string info)
        {
            _workInfo = info;
        }

        public override string GetWorkInfo()
        {
            return _workInfo;
        }

        public IEnumerable<ItemReference> GetAllItemReference()
        {
            return InventoryService.CommonInventory.GetAllItemReference();
        }

        /// <summary>
        /// Before a level change, any state except Normal or sitting returns to Normal, a
        /// base-class command is aborted, and a running action triggers a replan.
        /// </summary>
        public override void PreChangeLevel()
        {
            base.PreChangeLevel();
            if (_stateMachine.ActiveState.name != "Normal" && _stateMachine.ActiveState != sitCommandState.State)
            {
                _stateMachine.RequestStateChange("Normal");
            }

            if (CurrentCommand is CharacterCommandBase command)
            {
                command.SetAborted();
            }

            if (aiAgent.CurrentAction != null)
            {
                ForceRePlan();
            }
        }

        public override void PostChangeLevel(bool isFromWorldMap)
        {
        }

        /// <summary>
        /// Food with an effect costs one unit, routed through the water helper for drinkable water,
        /// then applies the effect and starts the use animation. Blocked food shows its tips one
        /// per second. Anything else returns false.
        /// </summary>
        public override bool TryEatFood(ItemReference itemRef)
        {
            var itemData = ItemService.GetItemPrototypeByItemId(itemRef.ItemId);
            var itemInfo = itemRef.GetItemInfo();
            if (itemData.CheckExtType(ExtType.Food))
            {
                var tips = new List<string>();
                if (ItemService.CheckFoodHaveEffect(itemRef.ItemId, GetMemberType(), tips))
                {
                    if (ItemService.isDrinkableWater(itemRef.ItemId))
                    {
                        InventoryService.TryProvideWater(itemRef, 1, this, null, true);
                    }
                    else
                    {
                        itemRef.ChangeCount(-1);
                    }

                    // itemInfo was read before the count change, so the used item keeps the
                    // original endurance.
                    var usedItemId = ItemService.CreateItemInfo(itemData, 1, itemInfo.endurance, 0u).itemId;
                    Debug.Log("开始使用物品");
                    ApplyFoodEffect(usedItemId);
                    UseItemAsync(usedItemId).Forget();
                    return true;
                }

                if (tips.Count > 0)
                {
                    ShowTipsAsync(tips);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Stunned or caught characters cannot eat.
        /// </summary>
        public override bool CheckCanEatFood(ItemReference itemRef)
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

        public override bool CheckCanEquipItem(ItemReference itemRef)
        {
            return CodyUtils.CheckCodyCanEquipItem(Character, itemRef);
        }

        /// <summary>
        /// Needs the refusal gate to pass, takes one item from the stack and hands a single-count
        /// copy to the trap action.
        /// </summary>
        public override bool TryUsePlacementItem(ItemReference itemRef)
        {
            var itemInfo = itemRef.GetItemInfo();
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            itemRef.ChangeCount(-1);
            var trapItem = ItemService.CreateItemInfo(itemInfo.itemId, 1, itemInfo.endurance, 0u);
            placeTrapAction.TrapItem = trapItem;
            ForceRePlan();
            EventService.Trigger("UseFood", itemInfo.itemId, "Cody");
            return true;
        }

        /// <summary>
        /// Only in levels with poison fog. The cough runs as a lazy UniTask stored on the context,
        /// so it starts when first awaited here.
        /// </summary>
        public override async void TryFogCough()
        {
            if (!PoisonFogService.CheckCurrentLevelHasPoisonFog())
            {
                return;
            }

            var tokenSource = new CancellationTokenSource();
            _coughContext = new CoughContext
            {
                Type = CoughType.PoisonFog,
                TokenSource = tokenSource,
                CoughTask = UniTask.Lazy(() => FogCoughAsync(tokenSource.Token))
            };
            await _coughContext.CoughTask;
        }

        public override bool IsAttacking()
        {
            return aiAgent.CurrentAction is AIShootAction;
        }

        private bool IsCaught()
        {
            return CatchContext != null;
        }

        /// <summary>
        /// After the base handling, cheat mode ignores damage, dying only shortens the remaining
        /// time by 5%, and riding a rail cart ignores the rest. Otherwise the damage is scaled by
        /// difficulty: 20 × 1.5 takes 30 Hp.
        /// </summary>
        public override void OnDamage(IAttackDamage damage)
        {
            base.OnDamage(damage);

            if (GameSetting.CheatMode)
            {
                return;
            }

            if (IsDying)
            {
                _character.ReduceRemainTimePercent(0.05f);
                return;
            }

            if (_stateMachine.ActiveState.name == "DriveRailCart")
            {
                return;
            }

            var roundDamage = damage.DamageValue * DifficultyService.GetDamageTakenRate();

            if (!CharacterService.CharacterImmunityToDamage)
            {
                base.AddAttributeValue("Hp", -roundDamage, AttributeChangeType.AttackChange, damage.Attacker?.GetAttackerId);
            }

            // Any hit removes the concealment buff.
            RemoveSmellPotionBuffIfHave();

            if (damage is AttackDamage attackDamage)
            {
                foreach (var buff in attackDamage.Buffs)
                {
                    // A Stun buff is added only if not already stunned and not caught; every other
                    // buff is added unconditionally.
                    if (buff.GetBuffId() == "Stun")
                    {
                        if (!HasBuff("Stun") && !IsCaught())
                        {
                            AddBuff(buff);
                        }
                    }
                    else
                    {
                        AddBuff(buff);
                    }
                }
            }

            var attacker = damage.Attacker;
            var shouldHurt = !IsCaught();
            // No hurt reaction while caught or while the current action refuses to abort.
            if (aiAgent.CurrentAction != null && !aiAgent.CurrentAction.CanAbort())
            {
                shouldHurt = false;
            }

            SoundService.PlaySFX3DOneShot("event:/VO/Cody/Combat/hurt", transform.position);

            if (shouldHurt)
            {
                // A catching hit spends one endurance from the first knife found in the shared
                // inventory and passes whether one existed into the new catch context.
                if (damage.IsCatch())
                {
                    var catcher = attacker as ICatcher;
                    var hasKnife = false;
                    var result = InventoryService.CommonInventory?.BeginQuery().Where(CommonInventory.CheckSlotIsKnife)
                        .EndQuery();
                    if (result != null && result.Count > 0)
                    {
                        result[0].ChangeEndurance(-1);
                        hasKnife = true;
                    }

                    new ZombieCatchContext(catcher, this, false, hasKnife).CatchStart();
                }
                else
                {
                    beAttackEvent.Raise();
                    EventService.Trigger(beAttackEventBusEvent.Value, gameObject, attacker, damage.IsCatch());

                    var isHoldHands = IsHoldHands;
                    // The full Hurt state is used unless dead, rescuing, holding hands or
                    // crouching. Holding hands plays an upper-body hurt and returns early,
                    // skipping the help timer, FX, affection events and damage number; crouching
                    // plays the crouch hurt.
                    if (!(Dead || Rescuing || isHoldHands) && !Crouching)
                    {
                        _stateMachine.RequestStateChange("Hurt");
                    }
                    else
                    {
                        if (isHoldHands)
                        {
                            hurtState.PlayHurtOnlyUpperBody();
                            return;
                        }
                        else if (Crouching)
                        {
                            crouchState.PlayHurt();
                        }
                    }
                }
            }

            // Each hit restarts the need-help window.
            if (!_needHelpTimer.IsRunning)
            {
                _needHelpTimer.Start();
            }
            else
            {
                _needHelpTimer.Restart();
            }

            FXService.CreateAttackFX(damage.AtkEffectType, AttackTargetType.Human, damage.HitPosition,
                damage.HitDir);
            CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.BeAttacked, false);
            if (damage.Attacker is INPC)
            {
                CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.BeAttackedByNpc,
                    false);
            }

            // The popup shows the scaled damage truncated to int, even when immunity kept Hp
            // unchanged.
            DamageNumberService.PopupDamageNumber((int)roundDamage, damage.HitPosition);
        }

        public override string GetAttackerId => GetMemberType().ToString();

        /// <summary>
        /// When the struck target is the catcher currently holding the main player, fires the
        /// help-struggle event.
        /// </summary>
        public override void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo)
        {
            var target = preAttackHitInfo.target;
            IAttackTarget anlingTarget = null;
            if (CharacterService.GetAnling() is ICatcherTarget anlingCatcherTarget)
            {
                if (anlingCatcherTarget.CatchContext != null)
                {
                    if (anlingCatcherTarget.CatchContext.Catcher is IAttackTarget attackTarget)
                    {
                        anlingTarget = attackTarget;
                    }
                }
            }

            if (anlingTarget == target)
            {
                EventService.TriggerCodyHelpAnlingStruggleEvent();
            }
        }

        /// <summary>
        /// Only destructible targets are processed. A dead living target struck with named ammo
        /// also triggers the loaded-kill achievement.
        /// </summary>
        public void AfterSlingshotHit(IAttackTarget attackTarget, string ammo, bool costEnduranceAndAmmo)
        {
            if (attackTarget is IDestructible destructible)
            {
                var targetIsDestroyed = destructible.Destructed;

                var attackInfo = new AttackHitInfo()
                {
                    target = attackTarget,
                    targetIsDestroyed = targetIsDestroyed,
                    costEnduranceAndAmmo = costEnduranceAndAmmo
                };

                OnAttackHit(attackInfo);
                if (attackTarget is ILife {Dead: true})
                {
                    if (!string.IsNullOrEmpty(ammo))
                    {
                        AchievementService.TriggerAchievement("Ach_Cody_LoadedKillTotality");
                    }
                }
            }
        }

        /// <summary>
        /// Charges the weapon and ammo for a hit, then reports attack and kill events and grants
        /// strength experience for destroyed targets.
        /// </summary>
        private void OnAttackHit(AttackHitInfo hitInfo)
        {
            var target = hitInfo.target;
            var targetIsDestroyed = hitInfo.targetIsDestroyed;

            var costEnduranceAndAmmo = hitInfo.costEnduranceAndAmmo;
            // Ammo is spared with the NotCostAmmoPossibility chance: at 0.2, 80% of costed hits
            // use ammo.
            var costAmmo = hitInfo.costEnduranceAndAmmo &&
                           !(Random.Range(0f, 1f) < CodyService.NotCostAmmoPossibility);

            // A hit on an animal can, by a separate roll, spare both endurance and ammo.
            if (target is IAnimal && Random.Range(0f, 1f) < CodyService.ShootAnimalNotCostEndurancePossibility)
            {
                costEnduranceAndAmmo = false;
                costAmmo = false;
            }

            if (costEnduranceAndAmmo)
            {
                // 弹弓扣耐久（武器默认就该是可耐久的）
                var slot = GetEquipment(EquipmentSlotType.RightHand);
                if (!slot.Equals(ItemReference.Null))
                {
                    // One endurance per hit; reaching 0 unequips the slingshot, which rebinds the
                    // right hand through UnEquip.
                    slot.ChangeEndurance(-1);
                    if (slot.Endurance == 0)
                    {
                        UnEquip(EquipmentSlotType.RightHand);
                    }
                }
            }

            if (costAmmo)
            {
                var item = CodyService.GetEquipmentItemReference(EquipmentSlotType.AuxRightHand);
                if (!item.Equals(ItemReference.Null))
                {
                    CostBullet(1);
                    // 消耗弹药
                    EventService.TriggerCodyCostBulletEvent();
                }
            }

            if (target is not IDestructible destructibleTarget)
            {
                return;
            }

            PlayerAttackAndKillEventService.HandlePlayerAttackEvent(this, target);
            if (targetIsDestroyed)
            {
                var weaponItemId = "Range_Slingshot_T01";

                EventService.TriggerKillEnemyEvent(destructibleTarget, weaponItemId);
                PlayerAttackAndKillEventService.HandlePlayerKillEvent(this, target.Entity);

                var exp = destructibleTarget.DestroyExp;
                AddExp(BasicAbilityType.Strength, (int)exp);
            }
        }

        /// <summary>
        /// Takes one from the equipped ammo stack and unequips it at 0. It then equips the first
        /// inventory stack of the same ammo id with items left, and notifies listeners even when
        /// nothing was equipped.
        /// </summary>
        public void CostBullet(int count)
        {
            var ammoRef = CodyService.GetEquipmentItemReference(EquipmentSlotType.AuxRightHand);
            if (!ammoRef.GetItemInfo().Equals(ItemInfo.Null))
            {
                var ammo = ammoRef.ItemId;
                ammoRef.ChangeCount(-1);
                if (ammoRef.Count == 0)
                {
                    UnEquip(EquipmentSlotType.AuxRightHand);
                }

                // 查找其他弹药自动装备
                var query = InventoryService.CommonInventory.BeginQuery().Where(x =>
                        x.GetItemId() == ammo && x.Count > 0)
                    .EndQuery();
                if (query.Count > 0)
                {
                    Equip(query[0], EquipmentSlotType.AuxRightHand);
                }
            }

            OnBulletCountChanged?.Invoke();
        }

        public ItemReference ThrowableItem { get; private set; }

        public GameObject PrimaryTarget { get; private set; }

        /// <summary>
        /// Starts the reload: 2 s base with a 0.6 fast-reload factor gives 1.2 s, stored both as
        /// the timer and as the total for normalization.
        /// </summary>
        public void ShootEnterCoolDown()
        {
            var reloadTime = baseShootCd.Value;

            if (CodyService.CanFastReload)
            {
                reloadTime *= fastReloadCdPercent.Value;
            }

            _reloadTime = reloadTime;
            _reloadTimer = reloadTime;
        }

        /// <summary>
        /// Sitting on a sofa means investigating a point of interest of the small-sofa type.
        /// </summary>
        public override bool IsSitOnSofa => aiAgent.CurrentAction is InvestigateAction
                                            && investigateAction.InvestigatingTarget?.PointOfInterestType ==
                                            PointOfInterestType.SmallSofa;

        public bool IsHappy => !lowMoodSensor.IsLowAttribute;

        public bool NavmeshAgentEnable
        {
            get => navMeshAgent.enabled;
            set => navMeshAgent.enabled = value;
        }

        /// <summary>
        /// 1 right after a shot and 0 or below when done: 0.6 s left of 1.2 s gives 0.5, and the
        /// bar shows 1 − 0.5.
        /// </summary>
        public float RemainReloadTimeNormalized => _reloadTimer / _reloadTime;

        /// <summary>
        /// Zero experience is ignored; other values go to CodyService unchanged, including
        /// negatives.
        /// </summary>
        public void AddExp(BasicAbilityType basicAbilityType, int exp)
        {
            if (exp == 0)
            {
                return;
            }

            CodyService.ChangeCodyExp(basicAbilityType, exp);
        }

        public int GetExp(BasicAbilityType basicAbilityType)
        {
            return CodyService.GetExp(basicAbilityType);
        }

        public override AttackTargetType AttackTargetType => AttackTargetType.Cody;

        /// <summary>
        /// Interaction-target values: always available, 10 m reach, priority −1.
        /// </summary>
        public bool Available => true;
        public float InteractDistance => 10;
        public int Priority => -1;

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Never casts to anything: the out value is always default and the result false.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = default;

            return false;
        }

        /// <summary>
        /// Later sources override earlier ones: the Work goal (a GameObject, or an upgradable's
        /// Entity), then a running command's target, then the current work action's target.
        /// </summary>
        public GameObject GetWorkTargetGameObject()
        {
            GameObject result = null;

            // 1. 检查工作目标
            object target = null;
            target = GetGoalTarget("Work");
            if (target != null)
            {
                switch (target)
                {
                    case GameObject targetObj:
                        result = targetObj;
                        break;
                    case IUpgradable entity:
                        result = entity.Entity;
                        break;
                }
            }

            // 2.工作类命令，会设置 Work 目标
            var current = CurrentCommand;
            if (current != null && current.Running && CurrentCommand.TargetGameObject != null)
            {
                result = CurrentCommand.TargetGameObject;
            }

            if (aiAgent.CurrentAction is IWorkAction workAction)
            {
                result = workAction.TargetGameObject;
            }

            return result;
        }

        /// <summary>
        /// 进入躲藏点
        /// </summary>
        /// <param name="hidePointObj"></param>
        public void OnEnterHidePoint(GameObject hidePointObj)
        {
            searchTargetCtrl.ClearAndCloseHatred();
        }
        
        /// <summary>
        /// 退出躲藏点
        /// </summary>
        public void OnExitHidePoint()
        {
            searchTargetCtrl.EnableHatred(true);
        }

        /// <summary>
        /// Stores as much as the inventory accepts and removes only that amount from the spot: 5
        /// requested with 2 left over takes 3. If nothing fits, it shows the bag-full tip.
        /// </summary>
        public override void TakeItemFromStorageSpot(GameObject storageSpotObj, ItemReference itemRef)
        {
            var itemInfo = itemRef.GetItemInfo();

            InventoryService.ReceiveInventoryItemAsMuchAsPossible(itemInfo, out var left);
            if (left.count != itemInfo.count)
            {
                var storageSpot = storageSpotObj.GetComponent<IStorageSpot>();
                storageSpot.TryProvideItem(itemRef.ItemId, itemInfo.count - left.count, out var _);
            }
            else
            {
                ShowHudTip("BagFull");
            }
        }

        public bool IsAssistMoving =>
            aiAgent.CurrentAction is MoveAndRotateToNextActionAnchorAction m && m.NextAction is AssistAction;

        /// <summary>
        /// After the gate and the skill check, the open-storage action is aimed at the spot and at
        /// the main player's current position, and the spot becomes the Work goal.
        /// </summary>
        public bool BeCallToOpenStorageSpot(GameObject storageSpot)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                Debug.Log("拒绝");
                return false;
            }

            if (!CodyService.CanOpenStorageSpot)
            {
                CodyService.ShowNoSkillInformAndBubble(CodyService.IndependentlyOpenStorageSpotSkillLimit);
                return false;
            }

            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.PlayerCallWork_Open, null, null);
            BeforeAcceptCommand();

            // 靠近主角 - 开门 - 回
            openStorageSpotAction.Request(storageSpot.GetComponent<IStorageSpot>(),
                CharacterService.GetMainPlayer().Position);
            (aiAgent as AIAgent).SetGoalTarget("Work", storageSpot.gameObject);
            ForceRePlan();
            return true;
        }

        /// <summary>
        /// Sets up the sofa on the sit machine, the move anchor and the sit state before requesting
        /// SitOnSofa.
        /// </summary>
        public bool BeCallToSit(GameObject smallSofa)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            BeforeAcceptCommand();
            var sofa = smallSofa.GetComponent<Undying.SmallSofaBehaviour>();
            sitCommandState.Setup(sofa);
            sitMoveState.SetupByAnchorTransform(sofa.Anchor);
            sitState.Setup(sofa);
            _stateMachine.RequestStateChange("SitOnSofa");
            return true;
        }

        /// <summary>
        /// Only effective while in the Sit sub-state; any other sub-state returns false.
        /// </summary>
        public bool BeCallToStandUp()
        {
            if (sitCommandState.State.ActiveState.name == "Sit")
            {
                BeforeAcceptCommand();
                sitCommandState.State.RequestStateChange("ExitingSit");
                return true;
            }

            return false;
        }

        /// <summary>
        /// The downgrade command is made current directly through TryAcceptCommand, bypassing the
        /// push queue.
        /// </summary>
        public bool BeCallToDowngrade(GameObject upgradableObj, ItemMaterial[] materials)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            if (!CodyService.CanDowngrade)
            {
                UIService.ShowHudTip(
                    string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"),
                        LanguageService.GetTranslation(CodyService.DowngradeSkillLimit)));
                return false;
            }

            var upgradable = upgradableObj.GetComponent<IUpgradable>();
            var command = new PartnerCodyDowngradeCommand(this, upgradableObj)
            {
                Target = upgradable,
                Materials = materials,
            };

            if (TryAcceptCommand(command))
            {
                return true;
            }

            return false;
        }

        public bool BeCallToTouchCat(GameObject catObj)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            BeforeAcceptCommand();
            touchCatAction.Request(catObj);
            ForceRePlan();
            return true;
        }

        public bool BeCallToRemovePart(GameObject target)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            return BeCallToHelpRemovePartInternal(target);
        }

        public CraftResult BeCallToCook(GameObject cookPlatformObj, bool costPower)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return CraftResult.Failed;
            }

            return BeCallToCookInternal(cookPlatformObj, costPower, false);
        }

        public CraftResult BeCallToCleanWater(GameObject cookPlatformObj, bool costPower)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return CraftResult.Failed;
            }

            return BeCallToCookInternal(cookPlatformObj, costPower, true);
        }

        /// <summary>
        /// The bag-capacity check runs before the refusal gate, so a full bag is reported even when
        /// the character would otherwise refuse.
        /// </summary>
        public bool BeCallToPick(GameObject itemObj)
        {
            // 先检查是否有前置条件
            var pickable = itemObj.GetComponent<IPickable>();
            if (!pickable.Item.Equals(ItemInfo.Null))
            {
                var itemInfo = pickable.Item;
                var itemId = itemInfo.itemId;
                var itemCount = itemInfo.count;
                if (GetCanReceiveCount(itemId) < itemCount)
                {
                    ShowDialogue("BagFull");
                    return false;
                }
            }

            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            BeforeAcceptCommand();
            SetGoalTarget("Work", itemObj);
            ForceRePlan();
            return true;
        }


        public bool BeCallToUpgradeCraftPlatform(GameObject craftPlatformObj, bool mainUpgrade = true)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            return BeCallToUpgradeCraftPlatformInternal(craftPlatformObj, mainUpgrade);
        }

        public CraftResult BeCallToUpgrade(object upgradable)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return CraftResult.Failed;
            }

            return BeCallToUpgradeInternal(upgradable as IUpgradable);
        }

        public (CraftResult, string) BeCallToCraft(GameObject craftPlatformObj, string recipeId, int craftCount,
            bool ignoreAbility,
            bool costPower)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return (CraftResult.Failed, string.Empty);
            }

            return BeCallToCraftInternal(craftPlatformObj, recipeId, craftCount, ignoreAbility, costPower);
        }

        public bool BeCallToHelpCraft(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            return BeCallToHelpCraftInternal(craftPlatformObj);
        }

        public bool BeCallToFix(GameObject fixableObject)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            return BeCallToFixInternal(fixableObject);
        }

        public bool BeCallToHelpFix(GameObject fixableObject)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            return BeCallToHelpFixInternal(fixableObject);
        }

        /// <summary>
        /// Requires an ILock, the gate and health. The broken ramp needs the repair skill and other
        /// locks the unlock skill, unless ignoreCodyAbility is set. The command's lazy task sets up
        /// the open-lock states when it runs.
        /// </summary>
        public bool BeCallToOpenLock(GameObject lockObj)
        {
            if (!lockObj.TryGetComponent<ILock>(out var theLock))
            {
                Debug.LogError("目标" + lockObj.name + "不是锁");
                return false;
            }

            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            if (Character.Sickness)
            {
                ShowDialogue("CodyCantHelp_Sick");
                return false;
            }

            // 有时可以无视cody能力
            if (!ignoreCodyAbility)
            {
                string requiredSkill;
                switch (theLock.InteractId)
                {
                    case "InteractData_Repair_BrokenRamp":
                        requiredSkill = CodyService.IndependentlyRepairUpgradeSkillLimit;
                        break;
                    default:
                        requiredSkill = CodyService.UnlockSkillLimit;
                        break;
                }

                if (!string.IsNullOrEmpty(requiredSkill) &&
                    !CodyService.CheckSkillUnlockedOrShowTip(requiredSkill))
                {
                    return false;
                }
            }

            var tokenSource = new CancellationTokenSource();
            var command = new InterruptableGeneralCommand(this, theLock.GameObject)
            {
                CancelTokenSource = tokenSource,
            };
            command.LazyTask = UniTask.Lazy(async () =>
            {
                openLockCommandState.Setup(command);
                openLockMoveState.SetupByAnchorTransform(theLock.AnlingAnchor);
                openLockState.Setup(theLock);
                _stateMachine.RequestStateChange("OpenLock");

                // The task waits until the command stops running, checked on the TimeUpdate
                // player-loop timing and cancellable by the command's token.
                await UniTask.WaitUntil(() => command == null || !command.Running,
                    PlayerLoopTiming.TimeUpdate, tokenSource.Token);
            });
            command.SetAbortCallback(() => { });

            if (CheckCanPushCommand(command))
            {
                PushCommand(command);
            }

            return true;
        }

        /// <summary>
        /// Blocked gathers show the object's refusal term. Water gathering needs at least one empty
        /// bottle in the relevant storage levels. Each animation type needs its own skill; mining
        /// needs none, and an unknown type throws.
        /// </summary>
        public bool BeCallToGather(IGatherableObject gatherObject)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            var (canGather, term) = gatherObject.CanGather;
            if (!canGather)
            {
                DialogueService.CheckAndStartYarnBubbleTalk(
                    BubbleTalkTriggerType.CodyState,
                    DialogueService.GetCommonTerms(term, MemberType.Cody),
                    null);
                return false;
            }


            if (gatherObject.AnimationType == GatherAnimationType.Water)
            {
                //喝井水需要空瓶
                string[] searchLevel = null;
                // Home-resource objects search their own storage levels; anything else searches
                // only the current level.
                if (gatherObject.GameObject.GetComponent<UseHomeResources>() != null)
                {
                    searchLevel = gatherObject.GameObject.GetComponent<UseHomeResources>().GetStoragesLevel();
                }
                else
                {
                    searchLevel = new string[] { LevelService.GetCurrentLevelId() };
                }
                if (InventoryService.GetInventoryItemCount("Item_Material_EmptyBottle_T01", true, searchLevel) == 0)
                {
                    var numString = (1).ToString();
                    var itemName = ItemService.GetItemName("Item_Material_EmptyBottle_T01");
                    DialogueService.ShowNeedItemBubble(MemberType.Cody, new[] { numString, itemName });
                    return false;
                }
            }


            // 技能解锁校验
            var requiredSkillId = string.Empty;
            switch (gatherObject.AnimationType)
            {
                case GatherAnimationType.Plant:
                    requiredSkillId = CodyService.IndependentlyGatherPlantSkillLimit;
                    break;
                case GatherAnimationType.Water:
                    requiredSkillId = CodyService.IndependentlyGatherWaterSkillLimit;
                    break;
                case GatherAnimationType.Wood:
                    requiredSkillId = CodyService.IndependentlyGatherWoodAndMiningSkillLimit;
                    break;
                case GatherAnimationType.PumpGasoline:
                    requiredSkillId = CodyService.IndependentlyGatherGasolineSkillLimit;
                    break;
                case GatherAnimationType.Repair:
                    requiredSkillId = CodyService.IndependentlyGatherBrokenCarSkillLimit;
                    break;
                case GatherAnimationType.Peel:
                    requiredSkillId = CodyService.IndependentlyPeelingSkillLimit;
                    break;
                case GatherAnimationType.Mine:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (!string.IsNullOrEmpty(requiredSkillId) &&
                !CodyService.CheckSkillUnlockedOrShowTip(requiredSkillId))
            {
                return false;
            }

            // Gathering is accepted directly as the current command.
            var command = new GatherCommand(this, gatherObject.GameObject, gatherObject);
            if (TryAcceptCommand(command))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs at least one of the nest's trap item in the inventory, otherwise shows a need-one
        /// bubble.
        /// </summary>
        public bool BeCallToPlaceTrap(GameObject nestObj)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            // 先检查是否有足够的陷阱材料
            var trapItemId = nestObj.GetComponent<NestBehaviour>().TrapItemId;
            if (InventoryService.GetInventoryItemCount(trapItemId) == 0)
            {
                var numString = (1).ToString();
                var itemName = ItemService.GetItemName(trapItemId);
                DialogueService.ShowNeedItemBubble(MemberType.Cody, new[] { numString, itemName });
                return false;
            }

            BeforeAcceptCommand();
            // 设置陷阱
            SetWorkInfo("PlaceTrap");
            (aiAgent as AIAgent).SetGoalTarget("Work", nestObj);
            ForceRePlan();
            return true;
        }

        public bool BeCallToPrepareBoat(GameObject boatObj)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            if (!CodyService.CanPrepareBoat)
            {
                CodyService.ShowNoSkillInformAndBubble(CodyService.IndependentlyPrepareBoatSkillLimit);
                return false;
            }

            BeforeAcceptCommand();
            // 准备好木筏
            (aiAgent as AIAgent).SetGoalTarget("Work", boatObj);
            ForceRePlan();
            return true;
        }

        /// <summary>
        /// Skips the refusal gate: any call configures the hide point's anchors and enters Hide.
        /// </summary>
        public bool BeCallToHide(GameObject hidePointObj)
        {
            var hidePoint = hidePointObj.GetComponent<HidePointBehaviour>();
            hideCommandState.Setup(hidePoint);
            enteringHideMoveState.SetupByAnchorTransform(hidePoint.EnterAnchor);
            enteringHideState.Setup(hidePoint);
            exitingHideState.Setup(hidePoint);
            _stateMachine.RequestStateChange("Hide");
            return true;
        }

        /// <summary>
        /// The skill is checked before the refusal gate and reported with its id. The work goal and
        /// action setup happen only when the pushed command is accepted.
        /// </summary>
        public (CraftResult, string) BeCallToDisassemble(GameObject disassemblePlatformObj,
            ItemReference itemRef)
        {
            var requiredSkillId = CodyService.IndependentlyDisassembleItemSkillLimit;
            if (!CodyService.CheckSkillUnlocked(requiredSkillId))
            {
                return (CraftResult.NoSkill, requiredSkillId);
            }

            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return (CraftResult.Failed, string.Empty);
            }

            if (Character.Sickness)
            {
                ShowDialogue("CodyCantHelp_Sick");
                return (CraftResult.Failed, string.Empty);
            }

            var disassemblePlatformBehaviour =
                disassemblePlatformObj.GetComponent<DisassemblePlatformBehaviour>();
            var command = new PartnerDisassembleCommand(this, disassemblePlatformObj, disassemblePlatformBehaviour,
                WorkType.Disassemble, disassemblePlatformBehaviour.DisassemblingItem);
            command.OnAcceptCallback = () =>
            {
                (aiAgent as AIAgent).SetGoalTarget("Work", disassemblePlatformObj);
                SetWorkInfo("Disassemble");
                disassembleAction.Setup(command);
                ForceRePlan();
            };


            if (CheckCanPushCommand(command))
            {
                PushCommand(command);
                return (CraftResult.Success, string.Empty);
            }

            return (CraftResult.Failed, string.Empty);
        }

        /// <summary>
        /// Like disassembly, but the running command is aborted before the push. On accept, one
        /// item is taken from the stack and placed on the platform as the mending item.
        /// </summary>
        public (CraftResult, string) BeCallToMendItem(GameObject disassemblePlatformObj,
            ItemReference itemRef)
        {
            var requiredSkillId = CodyService.IndependentlyMendItemSkillLimit;
            if (!CodyService.CheckSkillUnlocked(requiredSkillId))
            {
                return (CraftResult.NoSkill, requiredSkillId);
            }

            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return (CraftResult.Failed, string.Empty);
            }

            if (Character.Sickness)
            {
                ShowDialogue("CodyCantHelp_Sick");
                return (CraftResult.Failed, string.Empty);
            }

            BeforeAcceptCommand();

            var mendPlatform = disassemblePlatformObj.GetComponent<DisassemblePlatformBehaviour>();
            var command = new PartnerDisassembleCommand(this, disassemblePlatformObj, mendPlatform, WorkType.Mend,
                itemRef.GetItemInfo());
            command.OnAcceptCallback = () =>
            {
                mendItemAction.Setup(command);
                (aiAgent as AIAgent).SetGoalTarget("Work", disassemblePlatformObj);
                var info = itemRef.GetItemInfo();
                itemRef.ChangeCount(-1);
                mendPlatform.MendingItem = info;
                SetWorkInfo("MendItem");
                ForceRePlan();
            };
            if (CheckCanPushCommand(command))
            {
                PushCommand(command);
                return (CraftResult.Success, string.Empty);
            }

            return (CraftResult.Failed, string.Empty);
        }

        /// <summary>
        /// On accept the whole stack is removed from the inventory and its reference is stored on
        /// the platform as the item being enhanced.
        /// </summary>
        public (CraftResult, string) BeCallToEnhanceItem(GameObject disassemblePlatformObj,
            ItemReference itemRef, string optionKey)
        {
            var requiredSkillId = CodyService.IndependentlyEnhanceItemSkillLimit;
            if (!CodyService.CheckSkillUnlocked(requiredSkillId))
            {
                return (CraftResult.NoSkill, requiredSkillId);
            }

            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return (CraftResult.Failed, string.Empty);
            }

            var enhancePlatform =
                disassemblePlatformObj.GetComponent<DisassemblePlatformBehaviour>();
            var command = new PartnerDisassembleCommand(this, disassemblePlatformObj, enhancePlatform,
                WorkType.Enhance, itemRef.GetItemInfo());
            command.OnAcceptCallback = () =>
            {
                itemRef.ChangeCount(-itemRef.Count);

                enhanceItemAction.Setup(command, optionKey);
                (aiAgent as AIAgent)?.SetGoalTarget("Work", disassemblePlatformObj);
                enhancePlatform.EnhancingItem = itemRef;
                ForceRePlan();
            };


            if (CheckCanPushCommand(command))
            {
                PushCommand(command);
                return (CraftResult.Success, string.Empty);
            }

            return (CraftResult.Failed, string.Empty);
        }

        /// <summary>
        /// Asks the hide machine to move to ExitingHide; that state's exit callback returns the
        /// root to Normal.
        /// </summary>
        public bool BeCallToOut()
        {
            BeforeAcceptCommand();
            hideCommandState.State.RequestStateChange("ExitingHide", false);

            return true;
        }

        /// <summary>
        /// The plant anchor must be reachable: a partial path is accepted only if its last corner
        /// ends within 1 m of the anchor, so ending 0.8 m short passes and 1.5 m short fails.
        /// </summary>
        public bool BeCallToPlant(GameObject plantPlatformObj, string plantId)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            var position = plantPlatformObj.GetComponent<IPlantPlatformBehaviour>().Anchor.position;
            if (!navMeshAgent.CalculatePath(position, _checkPath))
            {
                Debug.LogError("路径不完整");
                return false;
            }

            if (_checkPath.status == NavMeshPathStatus.PathInvalid)
            {
                Debug.LogError("路径不完整");
                return false;
            }

            if (_checkPath.status == NavMeshPathStatus.PathPartial &&
                Vector3.Distance(_checkPath.corners.Last(), position) > 1f)
            {
                Debug.LogError("路径不完整");
                return false;
            }

            BeforeAcceptCommand();
            SetWorkInfo("Plant|" + plantId);
            SetGoalTarget("Work", plantPlatformObj);
            ForceRePlan();

            return true;
        }

        public bool BeCallToWatering(GameObject plantPlatformObj)
        {
            if (!plantPlatformObj.TryGetComponent<IPlantPlatformBehaviour>(out var plantPlatform))
            {
                return false;
            }

            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            BeforeAcceptCommand();
            SetGoalTarget("Work", plantPlatformObj);
            ForceRePlan();

            return true;
        }

        /// <summary>
        /// Harvest also checks reachability of the anchor and hands the platform's progress reader
        /// to the harvest action.
        /// </summary>
        public bool BeCallToHarvest(GameObject plantPlatformObj)
        {
            if (!plantPlatformObj.TryGetComponent<IPlantPlatformBehaviour>(out var plantPlatform))
            {
                return false;
            }

            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            if (!CheckCanArrive(plantPlatform.Anchor.position))
            {
                return false;
            }

            harvestAction.Reader = plantPlatformObj.GetComponent<IProgressReader>();

            BeforeAcceptCommand();
            SetWorkInfo("Harvest");
            SetGoalTarget("Work", plantPlatformObj);
            ForceRePlan();

            return true;
        }

        public bool BeCallToReclaim(GameObject plantPlatformObj)
        {
            if (!plantPlatformObj.TryGetComponent<IPlantPlatformBehaviour>(out var plantPlatform))
            {
                return false;
            }

            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            if (!CodyService.CanReclaim)
            {
                CodyService.ShowNoSkillInformAndBubble(CodyService.IndependentlyReclaimSkillLimit);
                return false;
            }

            BeforeAcceptCommand();
            SetWorkInfo("Reclaim");
            SetGoalTarget("Work", plantPlatformObj);
            ForceRePlan();

            return true;
        }

        /// <summary>
        /// Returns true in every case: the command becomes CurrentCommand directly and is marked
        /// accepted, without going through PushCommand.
        /// </summary>
        private bool TryAcceptCommand(CharacterCommandBase command)
        {
            BeforeAcceptCommand();
            CurrentCommand = command;
            if (CurrentCommand is CharacterCommandBase commandBase)
            {
                commandBase.SetAccept();
            }

            return true;
        }

        /// <summary>
        /// A two-person lock command sets up the open-lock states from its main command's lock,
        /// using this character's anchor, before base queuing.
        /// </summary>
        public override void PushCommand(ICharacterCommand command)
        {
            BeforeAcceptCommand();
            if (command is TwoPersonOpenLockCommandPartner partnerCommand)
            {
                openLockCommandState.Setup(partnerCommand);
                openLockMoveState.SetupByAnchorTransform(partnerCommand.MainCommand.TargetLock.CodyAnchor);
                openLockState.Setup(partnerCommand.MainCommand.TargetLock);
                _stateMachine.RequestStateChange("OpenLock");
            }

            base.PushCommand(command);
        }

        /// <summary>
        /// Aborts a running base-class command, relaxes combat-only AI states so movement is
        /// allowed, and drops queued call-attack targets.
        /// </summary>
        private void BeforeAcceptCommand()
        {
            var current = CurrentCommand;
            if (current != null && current.Running)
            {
                if (CurrentCommand is CharacterCommandBase commandBase)
                {
                    commandBase.SetAborted();
                }

                CurrentCommand = null;
            }

            SetAIStateToAllowMove();
            shootAction.ClearCallAttack();
        }

        /// <summary>
        /// Aborting the plan before disabling means no action keeps running while the agent is off.
        /// </summary>
        private void DisableAI()
        {
            aiAgent.AbortPlan();
            aiAgent.enabled = false;
        }

        private void EnableAI()
        {
            aiAgent.enabled = true;
        }

        private void OnHurtAnimationEvent()
        {
        }

        /// <summary>
        /// Pushes only on a plain success result; fear shows the afraid bubble, and any other
        /// refusal fails silently.
        /// </summary>
        public bool BeCallToDoCommand(ICharacterCommand command)
        {
            var result = CheckCanPushCommandInternal(command);
            if (result is CanPushCommand)
            {
                BeforeAcceptCommand();
                PushCommand(command);
                return true;
            }

            if (result is AfraidCantPushCommand)
            {
                DialogueService.ShowCommonWarningBubble("CodyRefuse_Afraid");
            }

            return false;
        }

        /// <summary>
        /// Turns a base success into the afraid result while the character is scared.
        /// </summary>
        protected override CheckCanPushCommandResult CheckCanPushCommandInternal(ICharacterCommand command)
        {
            var result = base.CheckCanPushCommandInternal(command);
            if (result is CanPushCommand && CodyService.IsScared)
            {
                return _afraidCantPushCommand;
            }

            return result;
        }

        /// <summary>
        /// Waits one frame so the clip can start, then until the upper layer is out of transition
        /// and back at "None". After that it fires the use event and the rotten or chocolate
        /// affection events by substring match on the id.
        /// </summary>
        private async UniTask UseItemAsync(string itemId)
        {
            InvokeUseItemAnimation(itemId);
            await UniTask.Yield();
            while (animator.IsInTransition(UpperLayerIndex) ||
                   !animator.GetCurrentAnimatorStateInfo(UpperLayerIndex).IsName("None"))
            {
                await UniTask.Yield();
            }

            Debug.Log("使用物品结束");
            EventService.Trigger("UseFood", itemId, "Cody");
            if (itemId.Contains("Rotten"))
            {
                CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.EatRottenFood, false);
            }

            if (itemId.Contains("Chocolate"))
            {
                CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.EatChocolate, false);
            }
        }

        /// <summary>
        /// Maps the item's animation key to an upper-layer clip; any other key plays only the VFX.
        /// </summary>
        public override void InvokeUseItemAnimation(string itemId)
        {
            var animationName = ItemService.GetItemPrototypeByItemId(itemId)._Animation;
            PlayUseItemVFX(animationName);
            switch (animationName)
            {
                case "eat":
                    animator.Play("Eat", UpperLayerIndex);
                    break;
                case "heal":
                    animator.Play("Heal", UpperLayerIndex);
                    break;
                case "drink":
                    animator.Play("Drink", UpperLayerIndex);
                    break;
            }
        }

        private void UpdateReload()
        {
            if (RemainReloadTimeNormalized > 0)
            {
                reloadProgressBar.Show();
                reloadProgressBar.SetProgress(1f - RemainReloadTimeNormalized);
                return;
            }

            reloadProgressBar.Hide();
        }

        private void CatchUpdate(float deltaTime)
        {
            CatchContext?.CatchUpdate(deltaTime);
        }

        private void Teleport()
        {
            SetPosition(_teleportPos);
        }

        public Transform GetMountPoint(int index)
        {
            return insectMountPoints[index];
        }

        /// <summary>
        /// All points are free when not caught. In an insect catch through a proxy, it is the point
        /// count minus the sub-catchers, clamped to 0: 4 points with 3 catchers leave 1. Any other
        /// catch leaves 0.
        /// </summary>
        public int RemainMountPointCount
        {
            get
            {
                if (CatchContext == null)
                {
                    return insectMountPoints.Length;
                }

                if (CatchContext is InsectCatchContext insectCatchContext &&
                    insectCatchContext.Catcher is InsectCatchProxy proxy)
                {
                    return Mathf.Clamp(insectMountPoints.Length - proxy.SubCatcherCount, 0, insectMountPoints.Length);
                }

                return 0;
            }
        }

        public void PrintStates()
        {
            StateMachineExtensions.PrintStates(_stateMachine);
        }

        /// <summary>
        /// Shows the tips one per second, without awaiting by the caller.
        /// </summary>
        internal static async void ShowTipsAsync(List<string> tips)
        {
            for (var i = 0; i < tips.Count; i++)
            {
                UIService.ShowHudTip(tips[i]);
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Checks run in order: an attack target, root in Normal, not a broken target, a usable
        /// weapon, attackable, skill, not hurt or already shooting, the affection/NPC rule, then
        /// not stunned. Only then does CallAttack run.
        /// </summary>
        private bool BeCallToHelpAttack(GameObject target)
        {
            if (!target.TryGetComponent<IAttackTarget>(out var attackTarget))
            {
                return false;
            }

            if (_stateMachine.ActiveState.name != "Normal")
            {
                return false;
            }

            if (target.TryGetComponent<IDestructible>(out var d) && !d.CanBeAttackWhenDestructed && d.Destructed)
            {
                if (d is ShotTrainTargetBehaviour)
                {
                    DialogueService.ShowMemberDialogueBubble(MemberType.Anling, "Status_cody_skill_NeedRepair");
                }

                return false;
            }

            if (GetEquipment(EquipmentSlotType.RightHand) == ItemReference.Null ||
                GetEquipment(EquipmentSlotType.RightHand).Endurance == 0)
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CodyReactToPlayerAttack, "NoWeapon", null);
                return false;
            }

            if (!attackTarget.CanBeAttack)
            {
                return false;
            }

            if (!CodyService.CheckShootSkill(attackTarget))
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CodyReactToPlayerAttack, "NoSkill", null);
                return false;
            }

            if (aiAgent.CurrentAction != null)
            {
                if (aiAgent.CurrentAction.Name == "Hurt")
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CodyReactToPlayerAttack, "Hurt", null);
                    return false;
                }

                // 已经在攻击时呼叫也不会重新触发攻击
                if (aiAgent.CurrentAction is AIShootAction)
                {
                    return false;
                }
            }

            // With affection above the threshold, an NPC that has not attacked first is refused
            // with a bubble.
            if (GetAttributeValue("Affection") > dontAttackNpcAffectionValue &&
                target.TryGetComponent<INPC>(out var npc) && !npc.HasAttackUs)
            {
                CodyService.ShowRefuseAttackNpcBubble();
                return false;
            }

            if (IsStun)
            {
                return false;
            }

            // 技能和解锁之类的判断
            if (!CodyService.CheckShootSkill(attackTarget))
            {
                return false;
            }

            if (attackTarget is INPC {HasAttackUs: false})
            {
                return false;
            }

            CallAttack(attackTarget);
            return true;
        }

        /// <summary>
        /// Paths to the study anchor. If that path is invalid it falls back to the main player's
        /// position, and a partial path is accepted when it ends within 2 m. The command follows
        /// the main player's current learnable command.
        /// </summary>
        public bool BeCallToStudy(GameObject studyTargetGo)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            var position = Vector3.zero;
            IStudyTarget studyTarget = null;
            if (studyTargetGo != null)
            {
                studyTarget = studyTargetGo.GetComponent<IStudyTarget>();

                if (studyTarget != null)
                {
                    position = studyTarget.StudyAnchor.position;
                    navMeshAgent.CalculatePath(position, _checkPath);
                }
            }

            // 如果计算完路径还是未完成，那么使用 anling 来计算
            if (_checkPath.status == NavMeshPathStatus.PathInvalid)
            {
                // 以 Player 为准
                position = CharacterService.GetMainPlayer().Position;

                if (!navMeshAgent.CalculatePath(position, _checkPath))
                {
                    Debug.LogError("路径不完整");
                    return false;
                }
            }

            if (_checkPath.status == NavMeshPathStatus.PathInvalid)
            {
                Debug.LogError("路径不完整");
                return false;
            }

            if (_checkPath.status == NavMeshPathStatus.PathPartial &&
                Vector3.Distance(_checkPath.corners.Last(), position) > 2f)
            {
                Debug.LogError("路径不完整");
                return false;
            }

            var command = new StudyCommand(this, studyTargetGo,
                CharacterService.GetMainPlayer().CurrentCommand as ILearnableCommand)
            {
                Target = studyTarget,
            };

            if (TryAcceptCommand(command))
            {
                return true;
            }

            return false;
        }

        public bool BeCallToFishing(GameObject fishingSpotObj)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            if (!CodyService.CheckSkillUnlockedOrShowTip(CodyService.FishingSkillLimit))
            {
                return false;
            }

            BeforeAcceptCommand();
            SetWorkInfo("Fishing");
            SetGoalTarget("Work", fishingSpotObj);
            ForceRePlan();
            return true;
        }

        public bool BeCallToWateringNest(GameObject nest)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            if (!CodyService.CheckSkillUnlockedOrShowTip(CodyService.WateringNestSkillLimit))
            {
                return false;
            }

            BeforeAcceptCommand();
            SetWorkInfo("WateringNest");
            SetGoalTarget("Work", nest);
            ForceRePlan();
            return true;
        }

        /// <summary>
        /// Records the command to assist and replans.
        /// </summary>
        public bool BeRequestAssist(IAssistableCommand command)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            BeforeAcceptCommand();
            AssistTargetCommand = command;
            ForceRePlan();
            return true;
        }

        public bool BeCallToCatBowlInteract(GameObject catBowlObj)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            if (catBowlObj.TryGetComponent<CatBowlBehaviour>(out var catBowl))
            {
                // 放到命令中管理
                var command = new CatBowlCommand(this, catBowl.gameObject, catBowl);
                if (TryAcceptCommand(command))
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        public bool BeCallToRemoveFix(GameObject target)
        {
            if (!CheckCodyCanResponseWorkCallAndSaySomething())
            {
                return false;
            }

            if (!CodyService.CanDowngrade)
            {
                CodyService.ShowNoSkillInformAndBubble(CodyService.DowngradeSkillLimit);
                return false;
            }

            if (target.TryGetComponent<IFixableObjectBehaviour>(out var fixableObject))
            {
                var command = new RemoveFixCommand(this, fixableObject.GameObject, fixableObject);
                if (TryAcceptCommand(command))
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Picks a bubble by whether any rescue item exists, but starts the rescue in either case,
        /// aimed at the main player's transform.
        /// </summary>
        public void BeCallToRescue()
        {
            InventoryService.CommonInventory?.BeginQuery()
                .Where(InventoryUtils.RescueItemFilter).EndQueryNoAlloc(_queryResult);
            if (_queryResult.Count == 0)
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Rescue, "CantSaveLife_Cody",
                    new[] { ItemService.GetItemName("Item_Medicine_External_T01") });
            }
            else
            {
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Rescue, "CanSaveLife_Cody", null);
            }

            // 打断当前行动
            SetAIStateToAllowMove();
            // 激活救援状态机
            var anling = CharacterService.GetMainPlayer();
            var anlingAsRescueTarget = anling as IRescueTarget;
            rescueMoveState.SetupByAnchorTransform(anling.GetTransform());
            rescuingState.Setup(anlingAsRescueTarget, rescueCommandState.State);
            _stateMachine.RequestStateChange("Rescue");
        }

        /// <summary>
        /// The token is cancelled when this object is destroyed. The tool stays locked from the
        /// start of mining until the root leaves "Mining".
        /// </summary>
        public bool BeCallToMining(GameObject ore, ItemReference toolItemRef)
        {
            var requiredSkillId = CodyService.IndependentlyGatherWoodAndMiningSkillLimit;
            if (!string.IsNullOrEmpty(requiredSkillId) &&
                !CodyService.CheckSkillUnlockedOrShowTip(requiredSkillId))
            {
                return false;
            }

            var oreBehaviour = ore.GetComponent<OreBehaviour>();
            var cancelTokenSource = new CancellationTokenSource();
            cancelTokenSource.RegisterRaiseCancelOnDestroy(gameObject);
            var command = new
                InterruptableGeneralCommand(this, ore) {
                CommandType = "InteractData_Mine",
                LazyTask = UniTask.Lazy(async () => {
                    toolItemRef.Lock();
                    miningMoveState.Setup(oreBehaviour.Position);
                    miningState.Setup(oreBehaviour, toolItemRef);
                    _stateMachine.RequestStateChange("Mining");
                    await UniTask.WaitUntil(() => { return _stateMachine.ActiveState.name != "Mining"; }, PlayerLoopTiming.TimeUpdate, cancelTokenSource.Token);
                    toolItemRef.Unlock();
                }),
                CancelTokenSource = cancelTokenSource
            };

            if (CheckCanPushCommand(command))
            {
                PushCommand(command);
            }

            return true;
        }

        /// <summary>
        /// CombatAndMove becomes MoveOnly and CombatNoMove becomes Free; MoveOnly and Free are
        /// kept.
        /// </summary>
        private void SetAIStateToAllowMove()
        {
            if (CurrentAIState == AIStateType.CombatAndMove)
            {
                SetAIState(AIStateType.MoveOnly);
            }

            if (CurrentAIState == AIStateType.CombatNoMove)
            {
                SetAIState(AIStateType.Free);
            }
        }

        /// <summary>
        /// Reassurance is needed when pressure is overloaded or when crouching.
        /// </summary>
        public bool IsNeedReassure => CodyService.PressureOverload || Crouching;

        /// <summary>
        /// 是否蹲伏
        /// </summary>
        public bool Crouching => CheckCodyIsCrouching();

        public AIStateType CurrentAIState { get; private set; }

        /// <summary>
        /// Only a real change fires the event, and it replans when a combat state is entered while
        /// moving to follow. The current-state notice is shown on every call.
        /// </summary>
        public void SetAIState(AIStateType targetType)
        {
            if (CurrentAIState != targetType)
            {
                CurrentAIState = targetType;
                EventService.TriggerCodyAIStateChangeEvent(CurrentAIState);
                Debug.Log($"Cody AI状态切换为 {CurrentAIState}");
                if (CurrentAIState is AIStateType.CombatNoMove or AIStateType.CombatAndMove)
                {
                    if (aiAgent.CurrentAction is MoveAndRotateToNextActionAnchorAction
                        {
                            NextAction: FollowAction
                        })
                    {
                        ForceRePlan();
                    }
                }
            }
            var infoTerm = $"CodyCommand_CurrentStat";
            var informFormat = LanguageService.GetTranslation("UI/Inform/"+infoTerm);
            var stats = LanguageService.GetAIStateString(CurrentAIState);
            UIService.ShowInformCustom(infoTerm, string.Format(informFormat,stats));
        }

        /// <summary>
        /// Attacks are allowed only in Free and CombatNoMove.
        /// </summary>
        public bool AllowAttack => CurrentAIState is AIStateType.Free or AIStateType.CombatNoMove;

        /// <summary>
        /// Movement is blocked by either combat state, by stun, or by the Normal machine being in a
        /// sub-state other than Normal, which means crouching.
        /// </summary>
        public override bool AllowMove
        {
            get
            {
                if (CurrentAIState is AIStateType.CombatNoMove or AIStateType.CombatAndMove)
                {
                    return false;
                }

                if (IsStun)
                {
                    return false;
                }

                if (_stateMachine != null && _stateMachine.ActiveState.name == "Normal" &&
                    ((CharacterStateMachine)_stateMachine.ActiveState).ActiveState.name != "Normal")
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Anything other than the root Normal state counts as busy.
        /// </summary>
        public bool IsBusy =>
            _stateMachine.ActiveState.name != "Normal" && _stateMachine.ActiveState != hiddenState.State;

        /// <summary>
        /// When a move toward craft, cook, upgrade, study, disassemble, mend or enhance fails,
        /// clears the Work goal and the partner's work info; a failed study also has its action
        /// marked as failed.
        /// </summary>
        public void OnMoveActionFailed(IPerformingAction nextAction)
        {
            // 优先检测是否需要清除工作
            if (nextAction is AIBasicAction aiBasicAction)
            {
                var shouldClearWork = false;
                // 所有工作类
                if (nextAction is CraftAction or CookAction or UpgradeCraftPlatformAction or StudyAction)
                {
                    shouldClearWork = true;
                }
                else if (aiBasicAction.name is "DisassembleAndHelpDisassemble" or "MendItem" or "EnhanceItem")
                {
                    shouldClearWork = true;
                }

                if (shouldClearWork)
                {
                    if ((aiAgent as AIAgent).GetGoalTarget("Work") != null)
                    {
                        (aiAgent as AIAgent).SetGoalTarget("Work", null);
                        CharacterService.GetPartnerPlayer().SetWorkInfo(null);
                    }

                    if (aiBasicAction is StudyAction)
                    {
                        aiBasicAction.OnFailed();
                    }
                }
            }
        }

        /// <summary>
        /// Storing the context before the request lets the Caught enter callback choose the insect
        /// or the ordinary clip.
        /// </summary>
        public void OnCatchStart(CatchContextBase context)
        {
            CatchContext = context;
            _stateMachine.RequestStateChange("Caught");
        }

        public void OnCatchStartExit()
        {
        }

        public void OnCatchEnd()
        {
            CatchContext = null;
        }

        public bool IsRideOnCarrier => _carrier != null;
        public ICarrier RidingCarrier => _carrier;

        /// <summary>
        /// The carrier is stored before the state request because the ride states' enter callbacks
        /// read its seat anchor.
        /// </summary>
        public void OnEnterCarrier(ICarrier carrier)
        {
            _carrier = carrier;
            if (carrier is RailCartBehaviour)
            {
                _stateMachine.RequestStateChange("DriveRailCart");
            }
            else if (carrier is RocketSeatBehaviour)
            {
                _stateMachine.RequestStateChange("DriveRocketCar");
            }
            else if (carrier is CarouselSeatBehaviour)
            {
                _stateMachine.RequestStateChange("RideCarousel");
            }
        }

        /// <summary>
        /// _carrier is cleared only after the request, as the ride states' exit callbacks read its
        /// OffAnchor.
        /// </summary>
        public void OnExitCarrier()
        {
            _stateMachine.RequestStateChange("Normal");
            _carrier = null;
        }

        #region IRescuer

        private RescueContext _rescuerContext;
        void IRescuer.OnRescueStart(IRescueContext context)
        {
            _rescuerContext = context as RescueContext;
        }
        
        void IRescuer.OnRescueEnd()
        {
            _rescuerContext = null;
        }
        #endregion
        
        public SearchTargetUser GetSearchTargetUser()
        {
            return searchTargetCtrl;
        }

        /// <summary>
        /// Recomputes the pressure maximum on this periodic tick, so buffs and bag items take
        /// effect without a per-frame scan.
        /// </summary>
        public void PerSixtyTick()
        {
            RefreshPressureUpperLimit();
        }

        /// <summary>
        /// Rescuing means a rescue context from IRescuer.OnRescueStart is still held.
        /// </summary>
        public bool Rescuing => _rescuerContext != null;
        public bool Reloding => _reloadTimer > 0;
    }
}
