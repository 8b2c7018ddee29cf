/*
 * Drives the player-controlled main character. Each frame it reads move and aim input, turns it
 * into NavMeshAgent velocity, facing and animator parameters. In FixedUpdate it runs a
 * hierarchical state machine covering normal play, aiming, slingshot shooting, being caught,
 * helping the partner, dying and rail-cart driving. Attributes, buffs, equipment, skills and
 * experience are read and written through CodyService, while this component keeps per-frame values
 * such as velocity, shot cooldown, charge and the fire target. Hits arrive through OnDamage, and a
 * shot flows from OnShootButton to the Shoot or RapidShoot state, then OnFire or OnRapidFire, then
 * the projectile hit callbacks that pay ammo and endurance and grant kill experience. Awake must
 * run before Start because Start's subscriptions and state machine rely on the agent, search
 * controller and path buffers that Awake prepares.
 */
using UnityEngine;
using UnityAtoms;
using UnityEngine.AI;
using System.Diagnostics;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using UnityAtoms.BaseAtoms;
using System.Threading;
using System;
using System.Linq;
using Bolt;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using Ludiq;
using SF;
using Undying;
using Undying.Actor;
using Undying.GameCharacter.Attribute;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Enemy;
using Undying.HFSM;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.Sound;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace Undying
{
    /// <summary>
    /// 女主角控制器
    /// </summary>
    [RenamedFrom("Undying.CodyMainPlayerController")]
    public sealed class CodyMainCharacterController : MainCharacterController<Undying.GameCharacter.Cody>, IMainPlayerCody, IPlayerControlledMainCharacter, IMainPlayer, IPlayer, ICharacter, ILife, IDestructible, ICody, IHurtBoxOwner, IWorker, IRescuer, ISearchTargetUserProvider, IPusher, ICarer, ICarrierUser
    {
        /// <summary>
        /// Animator layer of the upper-body shoot clips; UpdateAnimation fades its weight toward 1
        /// while that layer's current state is anything but "None", and toward 0 otherwise.
        /// </summary>
        private const int UpperLayerIndex = 1;
        private const int UnderLayerIndex = 3;

        /// <summary>
        /// Parameter hashes are computed once so per-frame SetFloat and SetBool calls skip string
        /// hashing; Reload is a trigger fired when a shot ends, and Reloading mirrors whether the
        /// cooldown is still running.
        /// </summary>
        private static readonly int SpeedHash = Animator.StringToHash("Speed");
        private static readonly int SpeedMagnitudeHash = Animator.StringToHash("SpeedMagnitude");
        private static readonly int ShouldShelterRainHash = Animator.StringToHash("ShouldShelterRain");
        private static readonly int AimingHash = Animator.StringToHash("Aiming");
        private static readonly int Reload = Animator.StringToHash("Reload");
        private static readonly int Reloading = Animator.StringToHash("Reloading");
        private static readonly int LocomotionType1 = Animator.StringToHash("LocomotionType");

        /// <summary>
        /// Degrees per second HandleRotate may turn; at 360 and a 0.016 s frame the character turns
        /// at most 5.76 degrees per frame.
        /// </summary>
        [SerializeField]
        private float rotationSpeed = 360f;

        /// <summary>
        /// Seconds the Speed parameter needs to travel one unit: at 0.2 it moves 5 units per second
        /// toward the real speed, so going from 0 to 1 takes 0.2 s.
        /// </summary>
        [SerializeField]
        private float speedParamMaxLerpTime = 0.2f;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private CameraVariable mainCamera;

        [SerializeField]
        private FloatReference walkSpeed;

        /// <summary>
        /// Speed CalculateVelocity uses while aiming, in place of the run speed.
        /// </summary>
        [SerializeField, FormerlySerializedAs("tiredWalkSpeed")]
        private FloatReference aimWalkSpeed;

        /// <summary>
        /// Smoothing component; SetPosition clears its stored transforms so a teleport is not
        /// blended in from the old pose.
        /// </summary>
        [SerializeField]
        private InterpolatedTransform interpolatedTransform;

        /// <summary>
        /// HandPosition reports this anchor's position as the point a partner holds hands with.
        /// </summary>
        [SerializeField]
        private Transform otherHoldHandsAnchor;

        /// <summary>
        /// Event raised by the shoot button; OnShootButton is registered on it in Start and
        /// unregistered in OnDestroy.
        /// </summary>
        [SerializeField]
        private VoidEvent shootButtonEvent;

        /// <summary>
        /// Spawn point of every projectile created by OnFire and OnRapidFire.
        /// </summary>
        [SerializeField]
        private Transform bulletAnchor;

        /// <summary>
        /// Tracks which detectors currently perceive this character; InDanger, GetEnemyTarget and
        /// the scent radius update in the fixed step all go through it.
        /// </summary>
        [SerializeField]
        private SearchTargetController searchTargetCtrl;

        [SerializeField]
        private Transform weaponNode;

        /// <summary>
        /// Pre-boxed booleans let HasSmellPotionBuff_Box return an object without boxing a new bool
        /// on every read.
        /// </summary>
        private static readonly object TrueBox = true;
        private static readonly object FalseBox = false;

        /// <summary>
        /// Largest summed NavMesh path length to the partner that CheckHelpDistance still accepts
        /// for CanHelpPartner.
        /// </summary>
        [SerializeField]
        private FloatReference helpMaxDistance;

        /// <summary>
        /// Played by InjectAsync when the injected item is the antidote; the healing player below
        /// covers every other item.
        /// </summary>
        [SerializeField]
        private AnimationPlayer injectAnimationPlayer;

        // 医生使用此动画
        [SerializeField]
        private AnimationPlayer healMomAnimationPlayer;

        /// <summary>
        /// Seconds after the latest accepted hit during which NeedToBeProtected reports true.
        /// </summary>
        [SerializeField]
        private FloatReference beProtectedWindowTime;

        /// <summary>
        /// Shared flags that InjectAsync raises while walking to the partner and while the
        /// injection clip plays.
        /// </summary>
        [SerializeField]
        private BoolReference injectMoving;

        [SerializeField]
        private BoolReference injecting;

        [SerializeField]
        private SlingshotBehaviour slingshot;

        /// <summary>
        /// Seconds of cooldown after each shot, before any fast-reload scaling.
        /// </summary>
        [SerializeField, FormerlySerializedAs("shootCd")]
        private FloatReference baseShootCd;

        /// <summary>
        /// Multiplier on baseShootCd once fast reload is unlocked; 0.5 on a 2 s base gives a 1 s
        /// cooldown.
        /// </summary>
        [SerializeField]
        private FloatReference fastReloadCdPercent;

        [SerializeField]
        private Undying.Interaction.CookInteract cookInteract;

        [SerializeField]
        private TimelineAnimationPlayerV2 callAnlingAnimationPlayer;

        [SerializeField]
        private TimelineAnimationPlayerV2 shoutAnimationPlayer;

        [SerializeField]
        private AppeaseInteract appeaseInteract;

        [SerializeField]
        private ParticleSystem stunVFX;

        [SerializeField]
        private InteractDatabase interactDatabase;

        [SerializeField]
        private FoodDatabase foodDatabase;

        [SerializeField]
        private TimelineAnimationPlayerV2 pushAnimationPlayer;

        /// <summary>
        /// Looped for as long as the zombie-caught Struggle substate lasts and stopped on its exit;
        /// the next two players serve the push-back substate and the insect struggle-free substate.
        /// </summary>
        [SerializeField]
        private TimelineAnimationPlayerV2 caughtStruggleAnimationPlayer;

        [SerializeField]
        private TimelineAnimationPlayerV2 caughtByZombieBePushBackAnimationPlayer;

        [SerializeField]
        private TimelineAnimationPlayerV2 caughtByInsectStruggleFreeAnimationPlayer;

        [SerializeField]
        private HurtBox hurtbox;
        
        [SerializeField]
        private SlingshotLineController slingshotLineController;
        
        [SerializeField]
        private GameObject slingshotModel;
        
        [SerializeField]
        private GameObject slingshotLine;
        
        /// <summary>
        /// Shown while RemainReloadTimeNormalized is above zero and filled to 1 minus that value.
        /// </summary>
        [SerializeField]
        private ReloadProgressBar reloadProgressBar;
        
        [SerializeField]
        private AppeaseProgressBar appeaseProgressBar;
        
        /// <summary>
        /// Supply the State objects registered as "Shoot" and "RapidShoot"; EnterShoot picks the
        /// second whenever rapid shooting is unlocked.
        /// </summary>
        [SerializeField]
        private ShootState shootState;
        
        [SerializeField]
        private ShootState rapidShootState;

        /// <summary>
        /// Raw move input read once per Update; CalculateVelocity turns it into camera-relative
        /// world velocity.
        /// </summary>
        private Vector2 _moveInput;
        /// <summary>
        /// Desired world velocity from input; forced to zero while a command exists or while
        /// stunned, and copied into the agent only in direct-control mode.
        /// </summary>
        private Vector3 _velocity;
        private Vector3 _targetPos;
        private bool _forceCanAim;
        private bool _forceDisableInterpolate;
        private bool _inHidePoint;
        /// <summary>
        /// Mask for the "PlayerTouchPanel" layer, the only layer the mouse ray in GetAimDir can
        /// hit.
        /// </summary>
        private UnityEngine.LayerMask _touchPanelLayer;
        /// <summary>
        /// Mirror of the character state pushed in through SyncState; it gates direct movement,
        /// death signalling and the fixed-step control update.
        /// </summary>
        private CodyState _codyState;
        /// <summary>
        /// Latched by OnShootButton when the charge was full at the press; OnFire uses it to choose
        /// the charged projectile and both fire methods clear it.
        /// </summary>
        private bool _chargeShootFlag;
        /// <summary>
        /// Target resolved when the shoot button is pressed; the fire methods aim at it, Update
        /// keeps turning toward it while shooting, and OnShootEnd clears it.
        /// </summary>
        private IAttackTarget _fireTarget;
        /// <summary>
        /// Restarted on every hit that OnDamage accepts; NeedToBeProtected compares its elapsed
        /// time with the protection window.
        /// </summary>
        private Stopwatch _lastBeAttackedTimer;
        /// <summary>
        /// Counts down in fixed steps from the full cooldown stored in _theShootCd to 0; the ratio
        /// of the two is RemainReloadTimeNormalized.
        /// </summary>
        private float _shootCdTimer;
        private float _theShootCd;
        /// <summary>
        /// Scratch path reused by CheckCanArrive and CheckHelpDistance so repeated path queries do
        /// not allocate.
        /// </summary>
        private NavMeshPath _queryPath;
        /// <summary>
        /// Projectile id chosen by the latest OnFire; OnRapidFire reuses it, so rapid follow-up
        /// shots depend on OnFire having run first.
        /// </summary>
        private string _projectileIdCache;
        /// <summary>
        /// Cached destination, path and 16-slot corner buffer for MoveToward, which recalculates
        /// only when the destination moves more than 0.1 units.
        /// </summary>
        private PathInfo _pathInfo;
        /// <summary>
        /// Recomputed every Update and fed, with damping, to the LocomotionType animator float.
        /// </summary>
        private CodyLocomotionType _currentLocomotionType;
        private IAttackTarget _sneakAssaultTarget;
        /// <summary>
        /// True while input drives the agent velocity directly; it also turns autoBraking off and
        /// lowers acceleration to 10.
        /// </summary>
        private bool _isWASDMoveMode;
        /// <summary>
        /// Set by OnRescueStart and cleared by OnRescueEnd.
        /// </summary>
        private RescueContext _rescuerContext;
        /// <summary>
        /// Live injection context; its finish or cancel event sets it back to null, which is why
        /// InjectAsync ends with a null-conditional call.
        /// </summary>
        private InjectContext _injectContext;

        [SerializeField]
        private DriveRailCartState_Cody driveRailCartState_Cody;
        public ItemReference ThrowableItem { get; } = ItemReference.Null;

        #region MainPlayerPhysicalController Code
        /// <summary>
        /// Raises StruggleFree on this object's visual-script graph when a push begins.
        /// </summary>
        public void OnPushStart()
        {
            CustomEvent.Trigger(gameObject, "StruggleFree");
        }

        public SearchTargetUser GetSearchTargetUser()
        {
            return searchTargetCtrl;
        }

        /// <summary>
        /// Dead only when Hp equals exactly 0; any remaining fraction such as 0.5 still counts as
        /// alive.
        /// </summary>
        public override bool Dead => GetAttributeValue("Hp") == 0f;
        

        /// <summary>
        /// The agent is disabled around Warp and the interpolation history is dropped, so the move
        /// lands as an instant teleport instead of a smoothed slide.
        /// </summary>
        public override void SetPosition(Vector3 targetPos)
        {
            _navAgent.enabled = false;
            _navAgent.Warp(targetPos);
            interpolatedTransform.ForgetPreviousTransforms();
            _navAgent.enabled = true;
        }

        public override Vector3 HandPosition => otherHoldHandsAnchor.position;
        
        /// <summary>
        /// Hands out one of the two cached boxes according to IsStinky, so repeated reads do not
        /// allocate.
        /// </summary>
        public object HasSmellPotionBuff_Box => IsStinky ? TrueBox : FalseBox;
        
        /// <summary>
        /// Idle means no queued or running command and a desired input velocity under 0.1 units per
        /// second.
        /// </summary>
        public override bool IsIdle => !HasCommand() && _velocity.magnitude < 0.1f;

        public override MemberType GetMemberType()
        {
            return MemberType.Cody;
        }

        /// <summary>
        /// Returns false before StateMachineSetup runs in Start; afterwards only the top-level
        /// Shoot and RapidShoot states count as attacking.
        /// </summary>
        public override bool IsAttacking()
        {
            if (_stateMachine == null)
            {
                return false;
            }
            return _stateMachine.ActiveState.name == "Shoot" || _stateMachine.ActiveState.name == "RapidShoot";
        }

        /// <summary>
        /// Equipment, buffs, attributes and experience live in CodyService; these overrides forward
        /// to it without keeping a copy here.
        /// </summary>
        public override ItemReference GetEquipment(EquipmentSlotType slotType)
        {
            return CodyService.GetEquipmentItemReference(slotType);
        }

        public override bool CheckItemIsEquipped(ItemReference itemRef)
        {
            return Character.CheckItemIsEquipped(itemRef);
        }

        /// <summary>
        /// Polls once per frame until the path has been computed and the remaining distance drops
        /// below stopDistance, then clears the path; a cancelled token surfaces as an
        /// OperationCanceledException from the loop.
        /// </summary>
        public override async UniTask MoveTo(Vector3 targetPosition, float moveSpeed, float stopDistance, CancellationToken token)
        {
            bool moveDone = false;
            _navAgent.stoppingDistance = stopDistance;
            _navAgent.SetDestination(targetPosition);
            while (!moveDone)
            {
                token.ThrowIfCancellationRequested();
                // remainingDistance is only meaningful once the path is no longer pending, so the
                // pathPending check keeps the loop from ending before a path exists.
                if (!_navAgent.pathPending && _navAgent.remainingDistance < stopDistance)
                {
                    moveDone = true;
                }
                await System.Threading.Tasks.Task.Yield();
            }
            _navAgent.ResetPath();
        }

        /// <summary>
        /// 角色属性
        /// </summary>
        /// <param name="attributeId"></param>
        /// <param name="value"></param>
        public override void SetAttributeValue(string attributeId, float value)
        {
            CodyService.SetAttributeValue(attributeId, value);
        }

        /// <summary>
        /// Snaps at once to face the target on the ground plane; the interpolator is cleared before
        /// and after so the turn is not blended over frames.
        /// </summary>
        public override void RotateTo(Vector3 targetPosition)
        {
            var interpolatedTransform = GetComponent<InterpolatedTransform>();
            interpolatedTransform.ForgetPreviousTransforms();
            Vector3 pos = targetPosition - transform.position;
            pos.y = 0;
            Quaternion rotation = Quaternion.LookRotation(pos, Vector3.up);
            transform.rotation = rotation;
            interpolatedTransform.ForgetPreviousTransforms();
        }

        /// <summary>
        /// Turns at 250 degrees per second toward the flattened direction until within 1 degree, so
        /// a 90 degree turn takes about 0.36 s; the agent's own rotation is off meanwhile so it
        /// does not fight the turn. A cancelled token breaks the loop and updateRotation is still
        /// restored. A zero direction makes Vector3.Angle return 0, so the loop ends at once.
        /// </summary>
        public override async UniTask RotateAlignAsync(Vector3 direction, CancellationToken token)
        {
            Vector3 groundDirection = direction;
            groundDirection.y = 0;
            _navAgent.updateRotation = false;
            while (Math.Abs(Vector3.Angle(GetGroundVector(transform.forward), groundDirection)) > 1f)
            {
                if (token.IsCancellationRequested) break;
                Quaternion targetRotation = Quaternion.LookRotation(groundDirection, Vector3.up);
                transform.rotation = Quaternion.RotateTowards(
                    transform.rotation,
                    targetRotation,
                    Time.deltaTime * 250f);
                await UniTask.Yield();
            }
            _navAgent.updateRotation = true;
        }

        public override void AddBuff(ICharacterBuff buff)
        {
            CodyService.AddBuff(buff);
        }


        public override ICharacterBuff GetBuff(string buffId)
        {
            return CodyService.GetBuff(buffId);
        }

        public override void RemoveBuff(string buffId)
        {
            CodyService.RemoveBuffByBuffId(buffId);
        }

        public override bool HasBuff(string buffId)
        {
            return CodyService.GetBuff(buffId) != null;
        }

        public override ICharacterBuff[] GetAllBuffs()
        {
            return CodyService.GetBuffs();
        }
        
        /// <summary>
        /// Only a complete path counts as arrivable; a partial path that stops at the nearest
        /// reachable point returns false.
        /// </summary>
        public override bool CheckCanArrive(Vector3 pos)
        {
            return _navAgent.CalculatePath(pos, _queryPath) && _queryPath.status == NavMeshPathStatus.PathComplete;
        }

        public override Vector3 CommandDestination
        {
            get => _navAgent.destination;
            set => _navAgent.destination = value;
        }

        public override float CommandMoveSpeed
        {
            get => _navAgent.speed;
            set => _navAgent.speed = value;
        }

        public override bool CheckCanEquipItem(ItemReference itemRef)
        {
            return CodyUtils.CheckCodyCanEquipItem(Character, itemRef);
        }

        /// <summary>
        /// Only a missing weapon and a missing skill produce a dialogue bubble; endurance and
        /// cooldown failures stay silent.
        /// </summary>
        private static void ShowCantShootDialogueBubble(CheckShootConditionResultType checkResult)
        {
            switch (checkResult)
            {
                case CheckShootConditionResultType.NoWeapon:
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.ShootAttemptFailedEvent, "NoWeapon");
                    break;
                case CheckShootConditionResultType.NoSkill:
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.ShootAttemptFailedEvent, "NoSkill");
                    break;
            }
        }

        /// <summary>
        /// Tool crafting at an outlet cabinet and medicine crafting at the main medicine platform
        /// each require their own independent-craft skill; a locked skill returns CanNotCraft
        /// together with the skill id so the caller can name it.
        /// </summary>
        public override (CraftResult, string) Craft(GameObject craftPlatformObj, string recipeId, bool costPower, int craftCount, bool ignoreAbility)
        {
            var craftPlatform = craftPlatformObj.GetComponent<ICraftPlatform>();
            string requiredSkill = string.Empty;
            switch (craftPlatform.PlatformType)
            {
                case CraftPlatformType.OutletCabinet:
                    requiredSkill = CodyService.IndependentlyCraftToolSkillLimit;
                    break;
                case CraftPlatformType.MainLevelMedicine:
                    requiredSkill = CodyService.IndependentlyCraftMedicineSkillLimit;
                    break;
            }
            if (!CodyService.CheckSkillUnlocked(requiredSkill))
            {
                return (CraftResult.CanNotCraft, requiredSkill);
            }
            return base.Craft(craftPlatformObj, recipeId, costPower, craftCount, ignoreAbility);
        }

        public override CharacterType CharacterType => CharacterType.Cody;

        public override bool IsWeak => HasBuff("ZombieWeakBuff");

        public override Vector3 Velocity => _velocity;

        /// <summary>
        /// True as soon as any detector lists this character, whatever that detector is currently
        /// targeting.
        /// </summary>
        public override bool InDanger => searchTargetCtrl.GetDetectingMeList().Count > 0;

        
        public float WorkProgress { get; set; } = 0.0f;

        /// <summary>
        /// Mirrors the top-level "Aim" state and is null-safe, so it can be read before the state
        /// machine is built.
        /// </summary>
        public override bool Aiming => _stateMachine?.ActiveState?.name == "Aim";
        #endregion


        /// <summary>
        /// Among detectors whose current target is this transform, returns the detector's parent
        /// that is nearest on the XZ plane, or null if none qualifies; parents at 4 and 2.5 units
        /// give the one at 2.5.
        /// </summary>
        public override Transform GetEnemyTarget()
        {
            var detectingMeList = searchTargetCtrl.GetDetectingMeList();
            float distance = float.MaxValue;
            Transform target = null;
            foreach (var detector in detectingMeList)
            {
                if (detector.CurrTargetTrans != transform)
                {
                    continue;
                }
                float subDistance = detector.transform.parent.GetDistance_XZ(transform);
                if (subDistance < distance)
                {
                    distance = subDistance;
                    target = detector.transform.parent;
                }
            }
            return target;
        }

        /// <summary>
        /// Works as a toggle on the item's slot: choosing the item already there unequips it, a
        /// different item replaces the current one, and an empty slot just equips. Returns false
        /// only when the item has no equip slot.
        /// </summary>
        public override bool TryEquip(ItemReference itemRef)
        {
            EquipmentSlotType? type = ItemService.GetItemEquipSlotType(itemRef.ItemId);
            if (type == null)
            {
                return false;
            }
            ItemReference currentEquipment = CodyService.GetEquipmentItemReference(type.Value);
            bool hasItem = currentEquipment != ItemReference.Null;
            bool isSameItem = currentEquipment == itemRef;
            if (hasItem)
            {
                if (isSameItem)
                {
                    UnEquip(type.Value);
                }
                else
                {
                    UnEquip(type.Value);
                    Equip(itemRef, type.Value);
                }
            }
            else
            {
                Equip(itemRef, type.Value);
            }
            return true;
        }
        
        /// <summary>
        /// Adds a path-length limit on top of the base conditions for helping the partner.
        /// </summary>
        public override bool CanHelpPartner
        {
            get
            {
                if (!base.CanHelpPartner)
                {
                    return false;
                }
                if (!CheckHelpDistance())
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// False before the first hit because the stopwatch has never started; afterwards true
        /// while fewer than beProtectedWindowTime seconds have passed, so a hit 2 s ago with a 3 s
        /// window gives true.
        /// </summary>
        public bool NeedToBeProtected
        {
            get
            {
                if (!_lastBeAttackedTimer.IsRunning)
                {
                    return false;
                }
                
                return _lastBeAttackedTimer.Elapsed.TotalSeconds < beProtectedWindowTime;
            }
        }

        /// <summary>
        /// Cooking is queued as a command instead of running here; once the skill check passes
        /// WillCraft is returned, and whether the command was pushed is left to
        /// CheckCanPushCommand. CleanWater builds the same command with its water flag set.
        /// </summary>
        public override (CraftResult, string) Cook(GameObject cookPlatformObj, bool usePower)
        {
            var cookPlatform = cookPlatformObj.GetComponent<ICookPlatform>();
            if (!CodyService.CheckSkillUnlocked(CodyService.IndependentlyCookSkillLimit))
            {
                return (CraftResult.CanNotCraft, string.Empty);
            }
            var command = new MainPlayerCodyCookCommand(this, cookPlatformObj, false, this, cookPlatform, usePower, cookInteract.CookAnimationPlayer);
            if (CheckCanPushCommand(command))
            {
                PushCommand(command);
            }
            return (CraftResult.WillCraft, string.Empty);
        }

        public override (CraftResult, string) CleanWater(GameObject cookPlatformObj, bool usePower)
        {
            var cookPlatform = cookPlatformObj.GetComponent<ICookPlatform>();
            if (!CodyService.CheckSkillUnlocked(CodyService.IndependentlyCleanWaterSkillLimit))
            {
                return (CraftResult.CanNotCraft, string.Empty);
            }
            var command = new MainPlayerCodyCookCommand(this, cookPlatformObj, true, this, cookPlatform, usePower, cookInteract.CookAnimationPlayer);
            if (CheckCanPushCommand(command))
            {
                PushCommand(command);
            }
            return (CraftResult.WillCraft, string.Empty);
        }

        /// <summary>
        /// Unlike the plain skill gates, refusal here first shows a HUD tip that fills the
        /// translated NoSkillTip format with the translated name of the missing skill.
        /// </summary>
        public override CraftResult UpgradeCraftPlatform(GameObject craftPlatformObj, bool mainUpgrade = true)
        {
            if (!CodyService.CanIndependentlyRepairUpgrade)
            {
                UIService.ShowHudTip(string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"),
                    LanguageService.GetTranslation(CodyService.IndependentlyRepairUpgradeSkillLimit)));
                return CraftResult.CanNotCraft;
            }
            return base.UpgradeCraftPlatform(craftPlatformObj, mainUpgrade);
        }

        /// <summary>
        /// Same skill gate and tip as UpgradeCraftPlatform, checked through CheckKillUnlocked.
        /// </summary>
        public override bool UpgradeUpgradable(object upgradableObj)
        {
            string skillLimit = CodyService.IndependentlyRepairUpgradeSkillLimit;
            if (!CheckKillUnlocked(skillLimit))
            {
                UIService.ShowHudTip(string.Format(LanguageService.GetTranslation("UI/Inform/NoSkillTip"),
                    LanguageService.GetTranslation(CodyService.IndependentlyRepairUpgradeSkillLimit)));
                return false;
            }
            return base.UpgradeUpgradable(upgradableObj);
        }

        public override void PrepareBoat(GameObject boatPlatformObj)
        {
            if (!CodyService.CanPrepareBoat)
            {
                return;
            }
            base.PrepareBoat(boatPlatformObj);
        }

        public override (CraftResult, string) Disassemble(GameObject disassemblePlatformObj, ItemReference itemRef)
        {
            if (!CodyService.CheckSkillUnlocked(CodyService.IndependentlyDisassembleSkillLimit))
            {
                return (CraftResult.CanNotCraft, string.Empty);
            }
            return base.Disassemble(disassemblePlatformObj, itemRef);
        }

        public bool NavmeshAgentEnable
        {
            get => _navAgent.enabled;
            set => _navAgent.enabled = value;
        }

        /// <summary>
        /// True only while the current command is a running GeneralCommand of type
        /// "AppeaseCommand".
        /// </summary>
        public bool Appeasing
        {
            get
            {
                if (CurrentCommand is GeneralCommand { Running: true, CommandType: "AppeaseCommand" })
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Checks thresholds in this order and reports the first one that fails: Hp at or below 20,
        /// Health at or below 30, Hunger at or below 5, Thirsty at or below 5. Hp 50 with Health 25
        /// gives (false, "LowHealth") without checking the rest.
        /// </summary>
        public (bool, string) WantSofaPlay
        {
            get
            {
                if (GetAttributeValue("Hp") <= 20f)
                {
                    return (false, "LowHp");
                }
                if (GetAttributeValue("Health") <= 30f)
                {
                    return (false, "LowHealth");
                }
                if (GetAttributeValue("Hunger") <= 5f)
                {
                    return (false, "LowHunger");
                }
                if (GetAttributeValue("Thirsty") <= 5f)
                {
                    return (false, "LowThirsty");
                }
                return (true, string.Empty);
            }
        }

        public bool CheckInHidePoint()
        {
            return _inHidePoint;
        }

        public void SetInHidePoint(bool value)
        {
            _inHidePoint = value;
        }

        /// <summary>
        /// Share of the cooldown still to run, from 1 right after a shot down to 0; the zero checks
        /// avoid dividing by an unset cooldown. With a 1 s cooldown and 0.25 s gone it returns
        /// 0.75.
        /// </summary>
        public float RemainReloadTimeNormalized
        {
            get
            {
                if (_shootCdTimer == 0f || _theShootCd == 0f)
                {
                    return 0f;
                }
                return _shootCdTimer / _theShootCd;
            }
        }

        public bool IsSitOnSofa { get; }

        /// <summary>
        /// Zero experience returns early so no change reaches CodyService; negative amounts are
        /// passed on as they are.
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

        public GameObject PrimaryTarget { get; }

        /// <summary>
        /// Timer and total are set to the same value, so the normalized remainder starts at exactly
        /// 1; base 2 s with fast reload at 0.5 gives a 1 s cooldown.
        /// </summary>
        public void ShootEnterCoolDown()
        {

            float cd = baseShootCd.Value;
            if (CodyService.CanFastReload)
            {
                cd *= fastReloadCdPercent.Value;
            }
            _theShootCd = cd;
            _shootCdTimer = cd;

        }

        public void AppeaseAnling()
        {
            // Runs the appease interaction against the partner, cast to an interact target.
            appeaseInteract.OnInteract(CharacterService.GetPartnerPlayer() as IInteractTarget, null);
        }

        public void DoWhistling()
        {
            SoundService.CreateSound("", transform, 10);
        }

        public override Transform HeadTransform => transform;

        public override Transform FootTransform => transform;

        public override AttackTargetType AttackTargetType => AttackTargetType.Cody;

        /// <summary>
        /// Step order matters: a hide point or rail-cart driving discards the hit before any
        /// effect. Otherwise Hp drops by the damage times the difficulty rate (10 × 1.5 = 15)
        /// unless global immunity is on, carried buffs are added, the attacker and hit timer are
        /// recorded, events fire, running commands stop, then a catch or hurt reaction, hit FX and
        /// a damage number follow.
        /// </summary>
        public override void OnDamage(IAttackDamage damage)
        {
            // 躲避点时不会收到伤害
            if (CheckInHidePoint())
            {
                return;
            }
            
            if (_stateMachine.ActiveState.name == "DriveRailCart")
            {
                return;
            }

            float damageValue = damage.DamageValue * DifficultyService.GetDamageTakenRate();
            
            if (!CharacterService.CharacterImmunityToDamage)
            {
                AddAttributeValue("Hp", -damageValue, AttributeChangeType.Hurt);
            }

            // 嗅嗅水去除
            this.RemoveSmellPotionBuffIfHave();

            // AttackDamage转换为child buff
            if (damage is AttackDamage attackDamage)
            {
                // Stun is never stacked: it is skipped when already stunned or caught, while every
                // other carried buff is added as it is.
                foreach (ICharacterBuff buff in attackDamage.Buffs)
                {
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
            
            IAttacker attacker = damage.Attacker;
            // The attacker must exist and have a transform; its game object becomes LastAttacker
            // and the protection stopwatch restarts from zero.
            GameObject attackerObj = damage.Attacker.GetTransform().gameObject;
            LastAttacker = attackerObj;
            _lastBeAttackedTimer.Restart();
            
            EventService.Trigger("BeAttack", gameObject, attackerObj);
            EventService.Trigger("MainPlayerOnDamage");
            
            // Any hit cancels a running command except a hide command, which keeps running.
            if (CurrentCommand is { Running: true })
            {
                if (CurrentCommand is not GeneralCommand { CommandType: "HideCommand" })
                {
                    CancelCurrentCommand();
                }
            }

            // A catch or hurt reaction only starts when not already caught and not in the middle
            // of a sneaking assault.
            if (!IsCaught())
            {
                if (CurrentCommand is not GeneralCommand { CommandType: "SneakingAssault" })
                {
                    if (damage.IsCatch())
                    {
                        // For a catching hit, the first knife slot in the common inventory loses
                        // one endurance, and the isBroken flag handed to the catch context is true
                        // exactly when such a knife was found.
                        var catcher = attacker as ICatcher;
                        bool isBroken = false;
                        var back = InventoryService.CommonInventory?.BeginQuery().Where(CommonInventory.CheckSlotIsKnife).EndQuery();
                        if (back != null && back.Count > 0)
                        {
                            back[0].ChangeEndurance(-1);
                            isBroken = true;
                        }
                        var context = new ZombieCatchContext(catcher, this, true, isBroken);
                        context.CatchStart();
                    }
                    else
                    {
                        // A plain hit plays the Hurt clip on animator layer 2 when no command is
                        // running; with a running command, such as a surviving hide command, the
                        // graph receives UnderAttack instead.
                        if (CurrentCommand is not { Running: true })
                        {
                            animator.Play("Hurt", 2);
                        }
                        else
                        {
                            CustomEvent.Trigger(gameObject, "UnderAttack");
                        }
                    }
                }
            }
                
            //播放受击特效
            FXService.CreateAttackFX(damage.AtkEffectType, AttackTargetType.MainCharacterCody, damage.HitPosition);
            //生成伤害数字
            DamageNumberService.PopupDamageNumber((int)damageValue, damage.HitPosition);

            if (LockOnTarget != null && attacker != LockOnTarget)
            {
                // 被不是自己选择的目标攻击时，取消自动锁敌功能
                LockOnTarget = null;
            }
        }

        /// <summary>
        /// With cost, each landed shot wears the right-hand weapon by 1 and, when ammo is equipped,
        /// spends one round and raises the bullet event. An interact event is then raised for the
        /// fire target, and kill handling runs with the slingshot's weapon id if the target ended
        /// up destructed.
        /// </summary>
        private void OnAttackHitDestructible(IDestructible destructible, bool cost)
        {
            //1.消耗弹药
            if (cost)
            {
                ItemReference weaponRef = GetEquipment(EquipmentSlotType.RightHand);
                weaponRef.ChangeEndurance(-1);

                ItemReference ammoItemRef = CodyService.GetEquipmentItemReference(EquipmentSlotType.Ammo);
                ItemInfo itemInfo = ammoItemRef.GetItemInfo();
                if (!itemInfo.Equals(ItemInfo.Null))
                {
                    CostBullet();
                    EventService.TriggerCodyCostBulletEvent();
                }
            }

            if (_fireTarget != null)
            {
                string interactTargetId = InteractService.GetAttackInteractId(_fireTarget);
                var memberType = GetMemberType();
                EventService.TriggerInteract(interactTargetId, memberType.ToString());
            }
            
            IAttackTarget attackTarget = destructible as IAttackTarget;
            var slingshot = RightHandEquipment as SlingshotBehaviour;
            AfterAttackTarget(attackTarget, slingshot.WeaponData.WeaponId, attackTarget is IDestructible { Destructed: true });
        }

        public override Animator Animator => animator;

        /// <summary>
        /// Holding hands is refused while aiming, shooting, caught, holding any command, or dead.
        /// </summary>
        public override bool CanHoldHands
        {
            get
            {
                if (Aiming || IsAttacking() || IsCaught() || HasCommand() || Dead)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Steps along a NavMesh path without letting the agent steer: the path is recalculated
        /// only when the destination moved over 0.1 units and a path exists. Each call moves toward
        /// the steering target by speed × deltaTime, capped at the distance to it (3 × 0.02 =
        /// 0.06), turns at 360 degrees per second, and returns true, clearing the path, once within
        /// stopDistance of the path end.
        /// </summary>
        public override bool MoveToward(Vector3 destination, float speed, float deltaTime, float stopDistance)
        {
            if (!_navAgent.isActiveAndEnabled)
            {
                return false;
            }
            if (Vector3.Distance(destination, _pathInfo.Destination) > 0.1f && CalculatePath(destination, _pathInfo.Path))
            {
                _navAgent.ResetPath();
                _pathInfo.Destination = destination;
                // GetCornersNonAlloc fills at most the 16 slots of the buffer and returns how many
                // corners it wrote.
                _pathInfo.CornerCount = _pathInfo.Path.GetCornersNonAlloc(_pathInfo.Corners);
                _navAgent.SetPath(_pathInfo.Path);
            }
            Vector3 curPos = transform.position;
            Vector3 toward = _navAgent.steeringTarget - curPos;
            Vector3 direction = toward.normalized;
            float dis = speed * deltaTime;
            if (dis > toward.magnitude)
            {
                dis = toward.magnitude;
            }
            _navAgent.Move(direction * dis);
            // NOTE: 因为在测试时会出现数值为0导致的错误
            if (direction.magnitude > 0f)
            {
                direction.y = 0f;
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction, Vector3.up), 360f * deltaTime);
            }
            Debug.DrawLine(curPos, curPos + direction);
            bool arriveDes = Vector3.Distance(transform.position, _pathInfo.PathEndPos) < stopDistance;
            if (arriveDes)
            {
                _navAgent.ResetPath();
            }
            return arriveDes;
        }

        public override bool CalculatePath(Vector3 destination, NavMeshPath path)
        {
            return _navAgent.CalculatePath(destination, path);
        }
        
        /// <summary>
        /// Needs a knife and sneaking; unless ignoreLockOn is set, the lock-on target must also be
        /// an enemy that has not detected this character and whose aim point is fully reachable on
        /// the NavMesh.
        /// </summary>
        public override bool CanStalkingAssault(bool ignoreLockOn)
        {
            if (!HaveKnife)
            {
                return false;
            }
            if (!IsSneaking)
            {
                return false;
            }
            if (!ignoreLockOn)
            {
                var lockOnTarget = GetLockOnTarget();
                if (lockOnTarget == null)
                {
                    return false;
                }
                if (lockOnTarget is not IEnemyController enemy)
                {
                    return false;
                }
                if (enemy.CheckTargetIsDetected(gameObject))
                {
                    return false;
                }
                if (!CheckCanArrive(lockOnTarget.GetAimBodyPosition))
                {
                    return false;
                }
            }
            return true;
        }

        public IAttackTarget AttackTarget => this;

        /// <summary>
        /// A stunned character cannot be caught.
        /// </summary>
        public override bool CanBeCaught => !IsStun;

        public bool CanRescue => CodyService.CanRescue;

        public bool Rescuing => false;

        /// <summary>
        /// Keeps the rescue context only when it is a RescueContext; any other implementation
        /// leaves the field null.
        /// </summary>
        public void OnRescueStart(IRescueContext context)
        {
            _rescuerContext = context as RescueContext;
        }

        public void OnRescueEnd()
        {
            _rescuerContext = null;
        }

        private Transform WeaponNode => weaponNode;

        public NavMeshAgent NavAgent => _navAgent;

        #region MonoBehaviour

        /// <summary>
        /// Prepares what Start and the update loops rely on: base initialization, a path cache
        /// whose destination starts at the current position, the scratch query path, the
        /// touch-panel mask, a stopped agent, player-type search targets and the hit stopwatch. The
        /// Interact listener registered here is removed in OnDestroy.
        /// </summary>
        private void Awake()
        {
            Initialize();
            _pathInfo = new PathInfo
            {
                Destination = transform.position,
                Path = new NavMeshPath(),
                Corners = new Vector3[16]
            };
            _queryPath = new NavMeshPath();
            _touchPanelLayer = UnityEngine.LayerMask.GetMask("PlayerTouchPanel");
            _navAgent.isStopped = true;
            searchTargetCtrl.InitSearchTargets(transform, SearchDetectorUserType.Player);
            _lastBeAttackedTimer = new Stopwatch();
            EventService.Register("Interact", OnInteractEvent);
        }

        /// <summary>
        /// Builds the state machine and hooks the shoot, call, shout and skill-learn handlers, each
        /// undone in OnDestroy, then leaves command mode, sets up aiming, and adds the
        /// UI3D_CodyOnly layer bit to the 3D UI camera's culling mask.
        /// </summary>
        private void Start()
        {
            StateMachineSetup();
            shootButtonEvent.Register(OnShootButton);
            InputService.PlayerInput.MainPlayer.CallPartnerHelp.performed += OnCallButton;
            InputService.PlayerInput.MainPlayer.CodySkill_Whistling.performed += OnShoutButton;
            EventService.Register("SkillLearn", OnAbilityLearned);
            ExitCommandMode();
            gameObject.AddComponent<DisableTeleportTemporarily>();
            AimModuleSetup();
            var ui3DCamera = CameraService.Get3DUICamera();
            ui3DCamera.cullingMask |= (1 << UnityEngine.LayerMask.NameToLayer("UI3D_CodyOnly"));
        }

        /// <summary>
        /// Per-frame steering and presentation: input becomes velocity, locomotion and animator
        /// parameters update, avoidance is switched for hugging, hand-holding targets move, and the
        /// character turns toward the fire target, the aim direction or its movement.
        /// </summary>
        private void Update()
        {
            float deltaTime = Time.deltaTime;
            _moveInput = GetMoveInput();
            CalculateVelocity();

            //切换locomotion所需参数------
            bool shouldShelterRain = !LevelService.CurrentLevelIsInDoorLevel && WeatherService.CheckCurrentLevelIsRaining() && !HasCommand();
            bool aiming = Aiming;
            bool reloading = RemainReloadTimeNormalized > 0f;
            bool shouldInterruptUpperAnim = HasCommand();

            // Priority is Stun, then Sneak, then the low-attribute or weak state; a running
            // sneaking assault and a help-partner dash toward Cody or an enemy override all of
            // these because they are assigned afterwards.
            _currentLocomotionType = CodyLocomotionType.Normal;
            if (IsStun)
            {
                _currentLocomotionType = CodyLocomotionType.Stun;
            }
            else if (IsSneaking)
            {
                _currentLocomotionType = CodyLocomotionType.Sneak;
            }
            else if (CodyService.IsLowAttribute || CodyService.IsZombieWeak)
            {
                _currentLocomotionType = CodyLocomotionType.LowState;
            }
            
            if (CurrentCommand is GeneralCommand { Running: true, CommandType: "SneakingAssault" })
            {
                _currentLocomotionType = CodyLocomotionType.Assault;
            }
            
            if (_stateMachine.ActiveState.name ==  "HelpPartner")
            {
                if (helpCodyCommandState.State.ActiveState.name == "MoveToCody" ||
                    helpCodyCommandState.State.ActiveState.name == "MoveToEnemy")
                {
                    _currentLocomotionType = CodyLocomotionType.HelpPartnerDash;
                }
            }
            
            UpdateAnimation(deltaTime, GetNormalizedVelocity(), shouldShelterRain, aiming, reloading, shouldInterruptUpperAnim, _currentLocomotionType);
            // During a hug the agent's medium-quality avoidance is switched off; it comes back
            // only when not dying and not moving with an assist-moving partner.
            // UpdateObstacleAvoidance in the fixed step writes the same agent setting.
            if (CurrentCommand is GeneralCommand { Running: true, CommandType: "HugCommand" })
            {
                if (_navAgent.obstacleAvoidanceType == ObstacleAvoidanceType.MedQualityObstacleAvoidance)
                {
                    _navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
                    
                }
            }
            else
            {
                if (_navAgent.obstacleAvoidanceType == ObstacleAvoidanceType.NoObstacleAvoidance && !IsDying &&
                    !(CurrentCommand is { Running: true } && CharacterService.GetPartnerPlayer() is IPartnerCody { IsAssistMoving: true }))
                {
                    _navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.MedQualityObstacleAvoidance;
                }
            }
            
            
            UpdateHoldHandsTargetPosition(deltaTime);

            // While shooting, the character keeps turning on the ground plane toward the fire
            // target's entity.
            if (IsAttacking() && _fireTarget != null)
            {
                var dir = _fireTarget.Entity.transform.position - transform.position;
                dir.y = 0f;
                HandleRotate(Time.deltaTime, dir);
            }

            // 转向
            _isWASDMoveMode = (_stateMachine.ActiveState.name == "Normal" || _stateMachine.ActiveState.name == "Aim") && !HasCommand()
                && (Aiming || _codyState == CodyState.Normal);
            // Direct control applies only in the Normal or Aim top-level state with no command,
            // and only when aiming or when the synced state is Normal. Aiming feeds input velocity
            // to the agent but faces GetAimDir; normal walking faces the movement and skips
            // rotation when velocity is zero.
            if (_isWASDMoveMode)
            {
                if (Aiming)
                {
                    _navAgent.velocity = _velocity;
                    var dir = GetAimDir();
                    HandleRotate(deltaTime, dir);
                }
                else
                {
                    if (_codyState == CodyState.Normal && !HasCommand())
                    {
                        _navAgent.velocity = _velocity;
                        if ((_velocity * deltaTime).magnitude != 0f)
                        {
                            HandleRotate(deltaTime, _velocity);
                        }
                    }
                }
            }
            // Outside direct control the agent follows its own paths with braking and a quick
            // acceleration of 100; under direct control braking is off and acceleration drops to
            // 10 so input changes ease in.
            _navAgent.autoBraking = !_isWASDMoveMode;
            _navAgent.acceleration = _isWASDMoveMode ? 10f : 100f;

            // Inventory changes can add or remove a knife, so the stalking-assault condition is
            // refreshed whenever the common inventory is marked dirty.
            if (Character != null && InventoryService.CommonInventory.IsDirty)
            {
                RefreshStalkingAssaultCondition();
            }
        }

        /// <summary>
        /// Runs the state machine logic every fixed step once a character is bound. AnyToDie is
        /// raised on each step while Hp is 0 until SyncState reports Die. The player control update
        /// runs only in the CmdMode and Pause game states.
        /// </summary>
        private void FixedUpdate()
        {
            if (Character == null)
            {
                return;
            }
            _stateMachine.OnLogic();
            if (_codyState != CodyState.Die && Dead)
            {
                CustomEvent.Trigger(gameObject, "AnyToDie");
            }

            if (GameStateService.CurrentGameState == GameState.CmdMode || GameStateService.CurrentGameState ==  GameState.Pause)
            {
                OnPlayerControlFixedUpdate();
            }
        }

        private void OnDestroy()
        {
            shootButtonEvent.Unregister(OnShootButton);
            InputService.PlayerInput.MainPlayer.CallPartnerHelp.performed -= OnCallButton;
            InputService.PlayerInput.MainPlayer.CodySkill_Whistling.performed -= OnShoutButton;
            EventService.UnRegister("SkillLearn", OnAbilityLearned);
            EventService.UnRegister("Interact", OnInteractEvent);
        }

        /// <summary>
        /// After the character data is bound, the stalking condition is refreshed and any valid
        /// right-hand item is rebound to the slingshot so its weapon is ready.
        /// </summary>
        protected override void OnBind()
        {
            base.OnBind();
            RefreshStalkingAssaultCondition();
            var tool = GetEquipment(EquipmentSlotType.RightHand);
            if (tool.IsValid())
            {
                EquipRightHand(tool);
            }
        }

        #endregion

        #region GameCover.ICharacter

        /// <summary>
        /// Default data for a new character: 12 bag slots, a starting level, affection and health
        /// full at 100 on a 0 to 100 range, pressure at 0 on 0 to 100, and pressure direction at 0
        /// on a 0 to 1 range.
        /// </summary>
        public override Undying.GameCharacter.Cody Get_NewActor()
        {
            return new Undying.GameCharacter.Cody()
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
                }
            };
        }

        /// <summary>
        /// Fixed-step upkeep, skipped in command mode and after death: aim update, smell and poison
        /// flags, scent radius and search role, cancelling the help command on input, facing the
        /// catcher, ticking the cooldown, stun VFX, then hand-holding, avoidance, walk speed and
        /// the reload bar.
        /// </summary>
        protected override void OnPlayerControlFixedUpdate()
        {
            base.OnPlayerControlFixedUpdate();
            if (CommandMode)
            {
                return;
            }
            if (_codyState == CodyState.Die)
            {
                return;
            }
            
            float deltaTime = Time.fixedDeltaTime;
            AimModuleUpdate();
            IsStinky = CheckHasSmellPotionBuff();
            IsPoisoned = HasBuff("VenomPoolBuff");
            bool isWeak = IsWeak;
            if (searchTargetCtrl != null)
            {
                float scentRadius = CodyService.CalculateScentRadius(IsSneaking);
                searchTargetCtrl.ChangeSize(SearchSourceType.Smell, scentRadius);
            
                // A stinky or weak character registers as an attraction provider instead of a
                // plain search target.
                bool normalSearchTarget = !IsStinky && !isWeak;
                searchTargetCtrl.SetSearchTargetUserType(normalSearchTarget ? 0 : SearchDetectorUserType.AttractionProvider);
            }
            
            // Any movement input while a help-partner command runs cancels it, handing control
            // back to the player.
            if (CurrentCommand is GeneralCommand { Running: true, CommandType: "HelpPartnerCommand" } &&
                _moveInput.magnitude > 0)
            {
                CancelCurrentCommand();
            }
            // While caught, the character is snapped to face the catcher every step.
            if (_codyState == CodyState.BeCaught && CatchContext != null)
            {
                RotateTo(CatchContext.Catcher.Position);
            }

            // The cooldown drops by fixedDeltaTime and is clamped at 0; 0.01 left minus 0.02
            // becomes 0, which makes RemainReloadTimeNormalized return 0 and lets aiming start
            // again.
            if (_shootCdTimer > 0f)
            {
                _shootCdTimer -= deltaTime;
                if (_shootCdTimer < 0)
                {
                    _shootCdTimer = 0;
                }
            }

            // Play and Stop are called only on a change, so the effect is not restarted every
            // step.
            if (IsStun)
            {
                if (!stunVFX.isPlaying)
                {
                    stunVFX.Play();
                }
            }
            else
            {
                if (stunVFX.isPlaying)
                {
                    stunVFX.Stop();
                }
            }
            UpdateHoldHands();
            UpdateObstacleAvoidance();
            RecalculateMainPlayerWalkSpeed();
            UpdateReload();
        }
        
        /// <summary>
        /// In a hide point, interaction is always allowed, and CheckOptionProvider then admits the
        /// OutInteract option so the player can leave.
        /// </summary>
        public override bool HasInteractAbility()
        {
            if (CheckInHidePoint())
            {
                return true;
            }
            return base.HasInteractAbility();
        }
        
        public override bool CheckOptionProvider(IInteractOptionProvider provider)
        {
            if (CheckInHidePoint() && provider is OutInteract)
            {
                return true;
            }
            return base.CheckOptionProvider(provider);
        }
        #endregion

        #region MainPlayerCody.IActorController

        /// <summary>
        /// Base walk speed raised by the movement adjust percent and scaled by the global move
        /// factor: 2 × (1 + 0.25) × 1 = 2.5. GetRunSpeed applies the same formula.
        /// </summary>
        public override float GetWalkSpeed()
        {
            return walkSpeed.Value * (1f + GetMovementSpeedAdjustPercent()) * CharacterService.MoveSpeedScale;
        }

        public override float GetRunSpeed()
        {
            return walkSpeed.Value * (1f + GetMovementSpeedAdjustPercent()) * CharacterService.MoveSpeedScale;
        }

        /// <summary>
        /// Builds the top-level machine: a nested Normal machine with item use, rail-cart driving,
        /// assault, help-partner, zombie-caught, insect-caught and dying states, plus Aim and the
        /// two shoot states. The callbacks wired here tie each caught substate to its animation,
        /// and Init runs only after every state and transition is registered.
        /// </summary>
        private void StateMachineSetup()
        {
            _stateMachine = new StateMachine(true, false)
            {
                PrintLog = true
            };
            normalStateMachine = new CharacterStateMachine() { needsExitTime = false };
            // Entering the nested Normal machine raises ExitCommand on the visual-script graph,
            // and leaving it raises EnterCommand.
            normalStateMachine.onEnter = (state) => { CustomEvent.Trigger(gameObject, "ExitCommand"); };
            normalStateMachine.onExit = (state) => { CustomEvent.Trigger(gameObject, "EnterCommand"); };
            normalStateMachine.AddState("Normal", null, null, null, null, false, false);
            UseItemStateSetup(normalStateMachine);
            normalStateMachine.SetStartState("Normal");
            _stateMachine.AddState("Normal", normalStateMachine);
            _stateMachine.AddState("DriveRailCart", driveRailCartState_Cody.State);
            
            AssaultStateSetup();
            HelpPartnerStateSetup();
            CaughtByZombieStateSetup();
            DyingStateSetup();

            // The struggle timeline loops for as long as the substate lasts and is stopped on exit
            // without awaiting the stop.
            caughtByZombieStruggleState.onEnter = state =>
            {
                caughtStruggleAnimationPlayer.Play();
                caughtStruggleAnimationPlayer.StartLoop();
            };
            caughtByZombieStruggleState.onExit = state => { caughtStruggleAnimationPlayer.StopLoop(true).Forget(); };
            caughtByZombiePushState.onEnter = state =>
            {
                pushAnimationPlayer.Play(this.GetCancellationTokenOnDestroy(), this);
            };
            caughtByZombiePushState.onExit = state =>
            {
                if (pushAnimationPlayer.Playing)
                {
                    pushAnimationPlayer.Stop();
                }
            };
            caughtByZombieBePushBackState.onEnter += state =>
            {
                //专门用来播放推背动画片段
                caughtByZombieBePushBackAnimationPlayer.Play(this.GetCancellationTokenOnDestroy(), this);
            };
            // The push-back clip gets half a second before the zombie-caught machine is forced
            // into its Exit state.
            caughtByZombieBePushBackState.onLogic = state =>
            {
                if (state is State s && s.timer.Elapsed > 0.5f)
                {
                    caughtByZombieState.State.RequestStateChange("Exit", true);
                }
            };

            
            CaughtByInsectStateSetup();
            caughtByInsectStruggleState.onEnter = state =>
            {
                // Entering the insect struggle cross-fades to its clip in 0.1 s, and leaving
                // returns to Locomotion the same way.
                Animator.CrossFade("StruggleInsect", 0.1f);
            };
            caughtByInsectStruggleState.onExit = state =>
            {
                Animator.CrossFade("Locomotion", 0.1f);
            };
            caughtByInsectStruggleFreeState.onEnter = state =>
            {
                Debug.Log("播放Timeline");
                caughtByInsectStruggleFreeAnimationPlayer.Play();
            };
            // Once the struggle-free timeline stops playing, the insect catch's exit animator is
            // marked finished so the catch can end.
            caughtByInsectStruggleFreeState.onLogic = state =>
            {
                if (CatchContext is InsectCatchContext insectCatchContext)
                {
                    if (!caughtByInsectStruggleFreeAnimationPlayer.Playing)
                    {
                        if (insectCatchContext.CatchExitAnimator is InsectStruggleFreeExitCatchAnimator resultAnimator)
                        {
                            resultAnimator.SetFinished();
                        }
                    }
                }
            };
            caughtByInsectStruggleFreeState.onExit = state =>
            {
                Debug.Log("停止Timeline");
                caughtByInsectStruggleFreeAnimationPlayer.Stop();
            };
            // Aim resets the charge and shows the slingshot model and line on enter, charges every
            // logic step, and hides them again on exit.
            _stateMachine.AddState("Aim", state =>
            {
                ChargeProgress = 0f;
                slingshotLineController.Pulling = true;
                slingshotModel.SetActive(true);
                slingshotLine.SetActive(true);
            }, state =>
            {
                UpdateChargeShoot(Time.fixedDeltaTime);
            }, state =>
            {
                ChargeProgress = 0f;
                slingshotLineController.Pulling = false;
                slingshotModel.SetActive(false);
                slingshotLine.SetActive(false);
            });
            _stateMachine.AddState("Shoot", shootState.State);
            _stateMachine.AddState("RapidShoot", rapidShootState.State);
            // Shoot and RapidShoot return to Normal through transitions that carry no condition.
            _stateMachine.AddTransition("Shoot", "Normal");
            _stateMachine.AddTransition("RapidShoot", "Normal");
            // Normal to Aim requires being able to aim, the shoot input held, and shoot conditions
            // met with no target, so the skill check is skipped. With a mouse-button binding,
            // hovering the HUD blocks it so clicks on the UI do not start aiming.
            _stateMachine.AddTransition("Normal", "Aim", t =>
            {
                if (!CheckCanAimAndShoot())
                {
                    return false;
                }
                bool check = InputService.PlayerInput.MainPlayer.Shoot.ReadValue<float>() > 0f &&
                             CheckShootCondition(null) == CheckShootConditionResultType.Success;
                if (InputService.PlayerInput.MainPlayer.Shoot.GetBindingDisplayString().Contains("LMB") && InputService.CheckMouseHoverHud())
                {
                    return false;
                }

                return check;
            }, false);
            // Aim falls back to Normal as soon as the shoot input is released or a condition
            // fails, for example while a cooldown is running.
            _stateMachine.AddTransition("Aim", "Normal", t => 
            {
                if (InputService.PlayerInput.MainPlayer.Shoot.ReadValue<float>() > 0f &&
                    CheckShootCondition(null) == CheckShootConditionResultType.Success)
                {
                    return false;
                }
                return true;
            }, false);
            _stateMachine.SetStartState("Normal");
            // 状态机初始化
            _stateMachine.Init();
        }

        public override IAimTarget GetLockOnTarget()
        {
            return _lockOnTarget;
        }

        protected override GameObject GetSneakingAssaultTarget()
        {
            return _lockOnTarget.Entity;
        }

        protected override Transform GetWeaponParentNode()
        {
            return WeaponNode == null ? transform : WeaponNode;
        }
        
        /// <summary>
        /// Builds damage from the weapon's values, adds no hatred while sneaking silently, applies
        /// it to the target, then runs kill handling if the target ended up destructed.
        /// </summary>
        public override void OnWeaponHitTarget(MeleeWeaponBehaviour weapon, IAttackTarget attackTarget, Vector3 hitPos, float additionalDamageFactor)
        {
            AttackDamage attackDamage = new AttackDamage(this, Vector3.zero, weapon.AttackDamage);
            attackDamage.AddHatred = !CodyService.IsSneakAndSilent();
            attackDamage.SetAttackDamage(this, transform.position, weapon.AttackDamage, weapon.PushBackForce);
            attackDamage.SetSubInfo(AttackEffectType.Normal, hitPos, Vector3.up);
            attackTarget.OnDamage(attackDamage);
            AfterAttackTarget(attackTarget, weapon.WeaponData.WeaponId, attackTarget is IDestructible { Destructed: true });
        }

        /// <summary>
        /// Every right-hand item is bound to the one slingshot behaviour, which then serves as the
        /// right-hand equipment the fire methods read.
        /// </summary>
        protected override void EquipRightHand(ItemReference itemRef)
        {
            slingshot.Bind(itemRef);
            rightHandEquipment = slingshot;
        }

        //卸下右手武器
        public override void UnEquipRightHand()
        {
            // Clears only the equipment reference; the slingshot stays bound to its last item
            // until the next EquipRightHand.
            rightHandEquipment = null;
        }

        /// <summary>
        /// Only a hit that destroyed the target leads to kill handling.
        /// </summary>
        private void AfterAttackTarget(IAttackTarget attackTarget, string weaponId, bool destroyTarget)
        {
            if (destroyTarget)
            {
                HandleDestroyTarget(attackTarget, weaponId);
            }
        }

        /// <summary>
        /// 处理销毁目标逻辑
        /// </summary>
        /// <param name="attackTarget"></param>
        /// <param name="weaponId"></param>
        private void HandleDestroyTarget(IAttackTarget attackTarget, string weaponId)
        {
            // 通知击杀怪物事件
            if (attackTarget is ILife enemy)
            {
                // Kill events fire and combat experience grows by the target's DestroyExp
                // truncated to an int, so 12.9 grants 12; targets that are not ILife get nothing.
                EventService.TriggerKillEnemyEvent(enemy, weaponId);
                PlayerAttackAndKillEventService.HandlePlayerKillEvent(this, enemy.Entity);
                float exp = enemy.DestroyExp;
                AddExp(BasicAbilityType.CombatAbility, (int)exp);
            }
        }

        /// <summary>
        /// Starting to sneak needs the sneaking skill, otherwise a no-skill message and bubble are
        /// shown; stopping is always passed to the base.
        /// </summary>
        public override void TrySneak()
        {
            if (!IsSneaking)
            {
                if (!CodyService.CanSneaking)
                {
                    CodyService.ShowNoSkillInformAndBubble(CodyService.SneakingSkillLimit);
                    return;
                }
            }
            base.TrySneak();
        }
        
        /// <summary>
        /// A push while struggling in a zombie's grip switches the caught machine to its push-back
        /// substate.
        /// </summary>
        public override void OnBePushed()
        {
            base.OnBePushed();
            if (_stateMachine.ActiveState.name == "CaughtByZombie" && caughtByZombieState.State.ActiveState.name == "Struggle")
            {
                caughtByZombieState.State.RequestStateChange("BePushBack", true);
            }
        }

        #endregion

        #region ShootingTargetController

        /// <summary>
        /// Removes a weapon left at 0 endurance, clears the target, starts the cooldown and fires
        /// the Reload trigger, in that order.
        /// </summary>
        public void OnShootEnd()
        {
            UnEquipWeaponIfBroken();
            _fireTarget = null;
            
            ShootEnterCoolDown();
            animator.SetTrigger(Reload);
        }

        /// <summary>
        /// Deals a zero-value damage call to whatever is holding the partner; nothing happens when
        /// the partner is not caught or its catcher cannot be attacked.
        /// </summary>
        public void OnKick()
        {
            var target = CharacterService.GetPartnerPlayer() as ICatcherTarget;
            if (target == null)
            {
                return;
            }
            if (target.CatchContext == null)
            {
                return;
            }
            var catcher = target.CatchContext.Catcher;
            if (catcher is IAttackTarget attackTarget)
            {
                DamageService.CauseDamage(attackTarget, this, 0, catcher.Position, false, 0f, 3.5f, null);
            }
        }
        
        /// <summary>
        /// Charge fills at a third per second, taking 3 s or about 150 steps of 0.02 s; with the
        /// accurate-shooting skill it is full on the first step. The completion FX fires only on
        /// the step that reaches full, because prevValue must still be below 1.
        /// </summary>
        private void UpdateChargeShoot(float deltaTime)
        {
            float prevValue = ChargeProgress;
            if(CodyService.CheckSkillUnlocked("Combat_Shooting_Accurate"))
            {
                ChargeProgress = 1f;
            }
            else
            {
                float chargeSpeed = 1f / 3f;
                float deltaProgress = deltaTime * chargeSpeed;
                ChargeProgress = Mathf.Clamp01(ChargeProgress + deltaProgress);
            }
            // 蓄力完成
            if (prevValue < 1f && Math.Abs(ChargeProgress - 1f) < 0.01f)
            {
                var tsf = transform;
                FXService.CreateAnyFX("VFX_Gameplay_ChargedDone", tsf.position + new Vector3(0, 1, 0), tsf);
                Debug.Log("蓄力完成");
            }
        }

        #endregion ShootingTargetController

        #region Function


        /// <summary>
        /// Normalized input times speed, turned by the camera's flat forward: forward input with
        /// the camera facing +X gives full speed along +X, and diagonal input is normalized so it
        /// is not faster.
        /// </summary>
        private void CalculateVelocity()
        {
            if (HasCommand())
            {
                _velocity = Vector3.zero;
                return;
            }
            if (IsStun)
            {
                _velocity = Vector3.zero;
                return;
            }
            float speed = Aiming ? aimWalkSpeed.Value : GetRunSpeed();
            var move = new Vector3(_moveInput.x, 0, _moveInput.y).normalized * speed;
            _velocity = Quaternion.LookRotation(GetCameraGroundForward(), Vector3.up) * move;
        }

        /// <summary>
        /// The shoot layer moves deltaTime × 2 of the gap per frame toward 1 while its state is not
        /// None, and a command forces that state back to None. Speed approaches the real value at
        /// 1/speedParamMaxLerpTime per second, Horizontal and Vertical get local velocity with 0.1
        /// s damping, and the aim layer at index 3 fades with Aiming.
        /// </summary>
        private void UpdateAnimation(float deltaTime, Vector3 velocity, bool shouldShelterRain, bool aiming,
            bool reloading, bool shouldInterruptUpperAnim, CodyLocomotionType locomotionType)
        {
            bool shouldPlayShootLayer = !animator.GetCurrentAnimatorStateInfo(UpperLayerIndex).IsName("None");
            // The layer check was taken before forcing "None", so on this frame the weight still
            // targets 1 and fades from the next frame on.
            if (shouldInterruptUpperAnim && shouldPlayShootLayer)
            {
                animator.Play("None", UpperLayerIndex);
            }
            float shootLayerWeightPercent = shouldPlayShootLayer ? 1 : 0;
            float shootLayerWeight = animator.GetLayerWeight(UpperLayerIndex);
            animator.SetLayerWeight(UpperLayerIndex, Mathf.Lerp(shootLayerWeight, shootLayerWeightPercent, deltaTime * 2));
            float curSpeed = animator.GetFloat(SpeedHash);
            float realVelocityMagnitude = velocity.magnitude;
            float lerpSpeed =
                Mathf.MoveTowards(curSpeed, realVelocityMagnitude, deltaTime * 1.0f / speedParamMaxLerpTime);
            animator.SetFloat(SpeedHash, lerpSpeed);
            animator.SetFloat(SpeedMagnitudeHash, Mathf.Abs(lerpSpeed));
            var normalAnimVelocity = transform.InverseTransformVector(velocity);
            animator.SetFloat("Horizontal", normalAnimVelocity.x, 0.1f, deltaTime);
            animator.SetFloat("Vertical", normalAnimVelocity.z, 0.1f, deltaTime);
            // 瞄准动画
            shootLayerWeightPercent = Aiming ? 1 : 0;
            shootLayerWeight = animator.GetLayerWeight(3);
            animator.SetLayerWeight(3, Mathf.Lerp(shootLayerWeight, shootLayerWeightPercent, deltaTime * 2));
            animator.SetBool(ShouldShelterRainHash, shouldShelterRain);
            animator.SetBool(AimingHash, aiming);
            
            animator.SetFloat(LocomotionType1, (float)locomotionType, 0.1f, deltaTime);
            animator.SetBool(Reloading, reloading);

        }

        /// <summary>
        /// Directions whose flattened squared length is 0.1 or less are ignored, so a zero or tiny
        /// direction keeps the current facing.
        /// </summary>
        private void HandleRotate(float deltaTime, Vector3 targetDir)
        {
            targetDir.y = 0;
            if (targetDir.sqrMagnitude > 0.1f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation,
                    Quaternion.LookRotation(targetDir, Vector3.up), rotationSpeed * deltaTime);
            }
        }

        /// <summary>
        /// Falls back to world forward when no camera is set, so movement still works without one.
        /// </summary>
        private Vector3 GetCameraGroundForward()
        {
            if (mainCamera.Value == null)
            {
                return Vector3.forward;
            }
            Vector3 forward = mainCamera.Value.transform.forward;
            forward.y = 0f;
            return forward.normalized;
        }

        /// <summary>
        /// Returns velocity divided by 3, preferring the agent's actual velocity: 1.5 units per
        /// second gives a vector of length 0.5. Zero when not aiming and the synced state is not
        /// Normal.
        /// </summary>
        private Vector3 GetNormalizedVelocity()
        {
            if (!Aiming && _codyState != CodyState.Normal)
            {
                return Vector3.zero;
            }
            if (_navAgent.velocity.magnitude != 0f)
            {
                return _navAgent.velocity.normalized * _navAgent.velocity.magnitude / 3f;
            }
            return _velocity.normalized * _velocity.magnitude / 3f;
        }

        private Vector3 GetGroundVector(Vector3 vector)
        {
            vector.y = 0f;
            return vector;
        }

        // 检查是否能开垦瞄准和射击
        private bool CheckCanAimAndShoot()
        {
            // Aiming or shooting is refused while stunned, outside the Normal state unless already
            // aiming, and while a command is running.
            if (IsStun)
            {
                return false;
            }
            if (_stateMachine.ActiveState.name != "Normal" && !Aiming)
            {
                return false;
            }
            if (CurrentCommand != null && CurrentCommand.Running)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Priority: the lock-on target's aim point, which is not flattened; then the aim stick
        /// turned by the flat camera forward; then a mouse ray hitting the touch panel within 50
        /// units. Returns zero when none applies, which HandleRotate ignores.
        /// </summary>
        private Vector3 GetAimDir()
        {
            Vector3 resultDir = Vector3.zero;
            if (_lockOnTarget != null)
            {
                Vector3 tempDir = _lockOnTarget.GetAimBodyPosition - transform.position;
                return tempDir.normalized;
            }
            Vector2 mainCharacterAimDir = InputService.PlayerInput.MainPlayer.AimDirection.ReadValue<Vector2>();
            if (mainCharacterAimDir.sqrMagnitude > 0)
            {
                Vector3 cameraForward = mainCamera.Value.transform.forward;
                cameraForward.y = 0;
                Vector3 tempDir = Quaternion.LookRotation(cameraForward, Vector3.up) * new Vector3(mainCharacterAimDir.x, 0, mainCharacterAimDir.y);
                resultDir = tempDir.normalized;
            }

            if (resultDir.magnitude == 0f)
            {
                Vector3 mousePos = Input.mousePosition;
                Ray ray = mainCamera.Value.ScreenPointToRay(mousePos);
                if (Physics.Raycast(ray, out RaycastHit hit, 50f, _touchPanelLayer))
                {
                    Vector3 tempDir = hit.point - transform.position;
                    resultDir = tempDir.normalized;
                }
            }
            return resultDir;
        }
        
        /// <summary>
        /// Every slingshot hit removes the smell potion buff; destructible targets then go on to
        /// cost and kill handling.
        /// </summary>
        private void AfterSlingshotHit(IAttackTarget attackTarget, bool cost)
        {
            this.RemoveSmellPotionBuffIfHave();
            if (attackTarget is IDestructible weaponTarget)
            {
                OnAttackHitDestructible(weaponTarget, cost);
            }
        }

        /// <summary>
        /// Chooses the projectile id from the charge flag and the equipped ammo, using an empty
        /// ammo id when none is equipped, caches it for rapid follow-ups, fires at the resolved
        /// target or straight ahead, then clears the charge flag.
        /// </summary>
        public void OnFire()
        {
            // 子弹发射位置 
            Vector3 spawnPos = bulletAnchor.position;
            string ammo = string.Empty;
            ItemReference ammoItemRef = CodyService.GetEquipmentItemReference(EquipmentSlotType.Ammo);
            ItemInfo itemInfo = ammoItemRef.GetItemInfo();
            if (!itemInfo.Equals(ItemInfo.Null))
            {
                ammo = ammoItemRef.ItemId;
            }
            _projectileIdCache = CodyService.GetProjectileId(_chargeShootFlag, ammo);
            if (_fireTarget != null)
            {
                FireOnTarget(_projectileIdCache, spawnPos, _fireTarget.Entity);
            }
            else
            {
                Vector3 fireDirection = transform.forward;
                FireOnDirection(_projectileIdCache, spawnPos, fireDirection);
            }
            _chargeShootFlag = false;
        }

        /// <summary>
        /// The projectile homes on an enemy's head transform, or on the target's root transform
        /// otherwise.
        /// </summary>
        private void FireOnTarget(string projectileId, Vector3 spawnPos, GameObject target)
        {
            var bulletTrackTarget = GetBulletTrackTarget(target); 
            SpawnTargetProjectile(rightHandEquipment as SlingshotBehaviour, projectileId, spawnPos, target, bulletTrackTarget);
        }

        private GameObject SpawnTargetProjectile(SlingshotBehaviour weaponBehaviour, string projectileId,  Vector3 spawnPos, GameObject hitTarget, Transform trackTarget)
        {
            Vector3 deviation = new Vector3(0, 0, 0);
            return weaponBehaviour.CreateTargetProjectile(projectileId, spawnPos, hitTarget, trackTarget, deviation, (attackTarget, hitPos) =>
            {
                //播放受击特效
                FXService.CreateAttackFX(AttackEffectType.Projectile, AttackTargetType.MainCharacterPigPig, hitPos);
                //增加攻击目标敌意值
                AfterSlingshotHit(attackTarget, true);
            });
        }
        
        /// <summary>
        /// Nothing is fired when the right hand holds no slingshot.
        /// </summary>
        private void FireOnDirection(string projectileId, Vector3 spawnPos, Vector3 direction)
        {
            if (rightHandEquipment is SlingshotBehaviour weaponBehaviour)
            {
                weaponBehaviour.CreateDirectionProjectile(projectileId, spawnPos, direction, (attackTarget, hitPos) =>
                {
                    //播放受击特效
                    FXService.CreateAttackFX(AttackEffectType.Projectile, AttackTargetType.MainCharacterPigPig, hitPos);
                    //增加攻击目标敌意值
                    AfterSlingshotHit(attackTarget, true);
                });
            }
        }

        /// <summary>
        /// 点射
        /// </summary>
        public void OnRapidFire()
        {
            // Follow-up shots reuse the cached projectile id and pass cost as false, so they spend
            // no ammo, do not wear the weapon and create no hit FX.
            Vector3 spawnPos = bulletAnchor.position;
            Vector3 deviation = new Vector3(0, 0, 0);
            SlingshotBehaviour slingshotBehaviour = rightHandEquipment as SlingshotBehaviour;
                
            if (_fireTarget != null)
            {
                var bulletTrackTarget = GetBulletTrackTarget(_fireTarget.Entity);
                if (slingshotBehaviour != null)
                {
                    slingshotBehaviour.CreateTargetProjectile(_projectileIdCache, spawnPos, _fireTarget.Entity, bulletTrackTarget, deviation, (attackTarget, hitPos) =>
                    {
                        //增加攻击目标敌意值
                        AfterSlingshotHit(attackTarget, false);
                    });
                }
            }
            else
            {
                Vector3 direction = transform.forward;
                if (slingshotBehaviour != null)
                {
                    slingshotBehaviour.CreateDirectionProjectile(_projectileIdCache, spawnPos, direction, (attackTarget, hitPost) =>
                    {
                        //增加攻击目标敌意值
                        AfterSlingshotHit(attackTarget, false);
                    });
                }
            }
            _chargeShootFlag = false;
        }

        /// <summary>
        /// The smell potion state is tracked through the ConcealmentBuff id.
        /// </summary>
        private bool CheckHasSmellPotionBuff()
        {
            return CodyService.GetBuff("ConcealmentBuff") != null;
        }
        
        private Transform GetBulletTrackTarget(GameObject hitTarget)
        {
            if (hitTarget.TryGetComponent(out IEnemyController enemy))
            {
               return enemy.GetTransform_Head();
            }
            return hitTarget.transform;
        }
        
        /// <summary>
        /// 检查到伙伴的寻路距离是否在可帮助范围内，返回真表示在范围内
        /// </summary>
        private bool CheckHelpDistance()
        {
            // Sums the path segments: corners (0,0,0), (3,0,0), (3,0,4) give 3 + 4 = 7, which
            // passes when helpMaxDistance is at least 7. No partner or no path gives false.
            var target = CharacterService.GetPartnerPlayer();
            if (target == null)
            {
                return false;
            }
            Vector3 pos = target.Position;
            float distance = 0f;
            if (!_navAgent.CalculatePath(pos, _queryPath))
            {
                return false;
            }
            var corners = _queryPath.corners;
            for (int i = 1; i < corners.Length; i++)
            {
                distance += Vector3.Distance(corners[i - 1], corners[i]);
            }
            return distance <= helpMaxDistance;
        }

        /// <summary>
        /// Checks run in order and return the first failure: no weapon, a missing skill for the
        /// given target (skipped when the target is null), endurance below 1, then any cooldown
        /// left.
        /// </summary>
        private CheckShootConditionResultType CheckShootCondition(IAttackTarget attackTarget)
        {
            ItemReference weaponRef = GetEquipment(EquipmentSlotType.RightHand);
            if (weaponRef == ItemReference.Null)
            {
                return CheckShootConditionResultType.NoWeapon;
            }
            //检查技能
            if(attackTarget != null && !CodyService.CheckShootSkill(attackTarget))
            {
                return CheckShootConditionResultType.NoSkill;
            }
            if (GetEquipment(EquipmentSlotType.RightHand).Endurance < 1)
            {
                return CheckShootConditionResultType.NoWeaponEndurance;
            }
            //CD
            if(RemainReloadTimeNormalized != 0)
            {
                return CheckShootConditionResultType.CoolDown;
            }
            return CheckShootConditionResultType.Success;
        }

        /// <summary>
        /// Rapid shooting is chosen whenever it is unlocked; both branches force the state change.
        /// </summary>
        private void EnterShoot()
        {
            if (CheckCanRapidFire())
            {
                _stateMachine.RequestStateChange("RapidShoot", true);
                return;
            }
            _stateMachine.RequestStateChange("Shoot", true);
        }

        private bool CheckCanRapidFire()
        {
            return CodyService.CanRapidShoot;
        }

        private void OnAbilityLearned(object[] args)
        {
        }

        /// <summary>
        /// Fires only from Aim: the charge is latched into the flag and reset, the target comes
        /// from lock-on or assist aim with a detector resolving to its owner, and a failed check
        /// shows a bubble and stops. Outside Aim it still resolves the target and checks conditions
        /// but does not shoot.
        /// </summary>
        private void OnShootButton()
        {
            if (IsAttacking())
            {
                return;
            }
            if (!CheckCanAimAndShoot())
            {
                return;
            }
            _chargeShootFlag = ChargeProgress >= 1f;
            ChargeProgress = 0f;
            
            _fireTarget = null;
            var tempTarget = LockOnTarget ?? CalculateAssistAimTarget(transform.position);
            IAttackTarget fireTarget = null;
            if (tempTarget is AttackDetector detector)
            {
                if (detector.Owner is IAttackTarget target)
                {
                    fireTarget = target;
                }
            }
            else if (tempTarget is IAttackTarget target)
            {
                fireTarget = target;
            }
            _fireTarget = fireTarget;
            var conditionChecked = CheckShootCondition(_fireTarget);
            if (conditionChecked != CheckShootConditionResultType.Success)
            {
                ShowCantShootDialogueBubble(conditionChecked);
                return;
            }
            if (Aiming)
            {
                EnterShoot();
            }
        }

        /// <summary>
        /// Stores the externally reported state; an unchanged value returns without writing.
        /// </summary>
        public void SyncState(CodyState state)
        {
            if (_codyState == state)
            {
                return;
            }
            _codyState = state;
        }
        #endregion
        /// <summary>
        /// Outcomes CheckShootCondition reports, listed in the order its checks run.
        /// </summary>
        private enum CheckShootConditionResultType
        {
            NoWeapon,
            NoSkill,
            NoWeaponEndurance,
            CoolDown,
            Success
        }

        public bool IsRideOnCarrier => _carrier != null;
        
        public ICarrier RidingCarrier => _carrier;

        /// <summary>
        /// Boarding sets up the rail-cart state with the carrier cast to a rail cart and forces
        /// that state, during which OnDamage ignores hits; leaving forces Normal.
        /// </summary>
        public void OnEnterCarrier(ICarrier carrier)
        {
            _carrier = carrier;
            driveRailCartState_Cody.Setup(carrier as RailCartBehaviour);
            _stateMachine.RequestStateChange("DriveRailCart", true);
        }
        
        public void OnExitCarrier()
        {
            _carrier = null;
            _stateMachine.RequestStateChange("Normal", true);
        }

        /// <summary>
        /// With the hurt box deactivated in god mode, hits stop reaching this character.
        /// </summary>
        public void GodMode(bool god)
        {
            hurtbox.gameObject.SetActive(!god);
        }

        /// <summary>
        /// Wraps the injection in an interruptible command: the finish and cancel events clear the
        /// context, and aborting the command cancels the injection.
        /// </summary>
        public void OnInjectorInjectStart(IInjectContext injectContext)
        {
            _injectContext = injectContext as InjectContext;
            _injectContext.OnInjectFinish += OnInjectorInjectFinish;
            _injectContext.OnInjectCancel += OnInjectorInjectCancel;
            var cts = new CancellationTokenSource();
            var command = new InterruptableGeneralCommand(this, _injectContext.BeInjectedPlayer.Entity)
            {
                CommandType = "Inject",
                LazyTask = UniTask.Lazy(() => InjectAsync(_injectContext.BeInjectedPlayer, cts.Token)),
                CancelTokenSource = cts
            };
            command.SetAbortCallback(() =>
            {
                _injectContext.InjectCancel();
            });
            PushCommand(command);
        }

        private void OnInjectorInjectFinish(IInjectContext context)
        {
            _injectContext = null;
        }
        
        private void OnInjectorInjectCancel(IInjectContext context)
        {
            _injectContext = null;
        }

        /// <summary>
        /// Walks to within 0.5 units of the target and turns to it, then plays the antidote clip
        /// for that item id or the healing clip for any other, switching the shared moving and
        /// injecting flags around each phase. A cancel can clear the context before the end, hence
        /// the null-conditional finish.
        /// </summary>
        private async UniTask InjectAsync(IPlayer anling, CancellationToken token)
        {
            string itemId = _injectContext.Item.itemId;
            injectMoving.Value = true;
            if (anling is IPartner partner)
            {
                partner.ForceRePlan();
            }
            await MoveTo(anling.Position, 3f, 0.5f, token);
            await this.RotateToAsync(anling.Position, token);
            injectMoving.Value = false;
            injecting.Value = true;
            if (itemId == "Item_Medicine_Antidote_Potable_T01")
            {
                await injectAnimationPlayer.Play(default, this);
            }
            else
            {
                await healMomAnimationPlayer.Play(default, this);
            }
            injecting.Value = false;
            _injectContext?.InjectFinish();
        }

        /// <summary>
        /// On top of the base effect, the food's Health value is added to the Health attribute.
        /// </summary>
        protected override void ApplyFoodEffect(string usedItemId)
        {
            base.ApplyFoodEffect(usedItemId);
            
            var foodData = foodDatabase.GetFoodData(usedItemId);
            AddAttributeValue("Health", foodData.Health, AttributeChangeType.Food);
        }
        
        /// <summary>
        /// Only endurance of exactly 0 removes the weapon, with break FX, sound and a bubble.
        /// </summary>
        private void UnEquipWeaponIfBroken()
        {
            ItemReference weaponRef = GetEquipment(EquipmentSlotType.RightHand);
            if (weaponRef.Endurance == 0)
            {
                UnEquip(EquipmentSlotType.RightHand);
                FXService.CreateAnyFX("P_VFX_Gameplay_WeaponBrokenEffect", slingshot.transform.position);
                SoundPlayer.PlayOneShot("event:/SFX/Weapons/Weapon Break", transform.position);
                DialogueService.ShowWeaponBreakBubble(GetMemberType());
            }
        }
        
        /// <summary>
        /// Maps interaction categories to the ability that earns experience; any other category
        /// throws, which stops the interact event handler for that interaction.
        /// </summary>
        private BasicAbilityType GetAbilityType(InteractCategory interactCategory)
        {
            switch (interactCategory)
            {
                case InteractCategory.Gossip:
                    return BasicAbilityType.TamingAbility;
                case InteractCategory.SkillExperience:
                    return BasicAbilityType.CraftAbility;
                case InteractCategory.InterventionalSkill:
                    return BasicAbilityType.CombatAbility;
                default:
                    throw new Exception($"{interactCategory}不是有效的交互类型");
            }
        }
        /// <summary>
        /// 观察学习、参与学习
        /// 根据不同的交互类型增加不同的能力经验
        /// </summary>
        private void OnInteractEvent(object[] args)
        {
            // args[0] is the interact id and args[1] who performed it: "Anling" grants the
            // observation (Seelearn) amount, "Cody" or "Both" the participation (Takepart) amount,
            // both truncated to int. Other performers grant nothing, and unknown ids only log a
            // warning.
            string interactId = args[0] as string;
            string triggerInstance = args[1] as string;
            var data = interactDatabase.GetData(interactId);
            if (data == null)
            {
                Debug.LogWarning("交互数据" + interactId + "不存在");
                return;
            }
            if (triggerInstance == "Anling")
            {
                AddExp(GetAbilityType(data.INTERACTCATEGORY), (int)data.Seelearn);
                Debug.Log($"观察学习,经验+{(int)data.Seelearn}");
            }
            else if (triggerInstance == "Cody" || triggerInstance == "Both")
            {
                AddExp(GetAbilityType(data.INTERACTCATEGORY), (int)data.Takepart);
                Debug.Log($"参与学习,经验+{(int)data.Takepart}");
            }
        }

        /// <summary>
        /// One round is removed and an emptied stack is unequipped; then the first common inventory
        /// slot holding the same ammo id with a positive count is equipped, so shooting continues
        /// from the next stack.
        /// </summary>
        private void CostBullet() 
        {
            //扣子弹
            ItemReference ammo = CodyService.GetEquipmentItemReference(EquipmentSlotType.Ammo);
            ItemInfo itemInfo = ammo.GetItemInfo();
            if (!itemInfo.Equals(ItemInfo.Null))
            {
                string ammoId = ammo.ItemId;
                //删除数据源
                ammo.ChangeCount(-1);
                if(ammo.Count == 0)
                {
                    UnEquip(EquipmentSlotType.Ammo);
                }
                //装备相同子弹
                List<ItemReference> AmmoList = InventoryService.CommonInventory.BeginQuery().Where(
                        (InventoryItemSlot x) =>
                        {
                            return x.GetItemId() == ammoId && x.Count > 0;
                        })
                        .EndQuery();
                if (AmmoList.Count > 0)
                {
                    Equip(AmmoList[0], EquipmentSlotType.Ammo);
                }
            }
        }

        private bool CheckKillUnlocked(string skillId)
        {
            return (CodyService.CheckSkillUnlocked(skillId));
        }

        #region AnInterface

        [JetBrains.Annotations.UsedImplicitly]
        private void FootStep() => SoundPlayer.PlayOneShot("event:/SFX/Footsteps/Concrete_steps", transform.position);

        [UnityEngine.Scripting.Preserve]
        public void ToggleLockOn()
        {
        }
        
        private bool NavMeshAgentUpdateRotation
        {
            get => _navAgent.updateRotation;
            set => _navAgent.updateRotation = value;
        }

        public override bool IsSickness { get => CodyService.IsSickness; }

        public void OnHurtAnimationEvent()
        {
            SoundService.PlaySFX3DOneShot("event:/VO/Cody/Combat/hurt", transform.position);
        }
        
        #endregion AnInterface
        
        /// <summary>
        /// Call and shout start only from the Normal state without a command; both queue a
        /// CallCommand and differ only in the shout type given to ShoutAsync.
        /// </summary>
        private void OnCallButton(InputAction.CallbackContext callback)
        {
            if (_stateMachine.ActiveState.name == "Normal" && !HasCommand())
            {
                var tokenSource = new CancellationTokenSource();
                var command = new InterruptableGeneralCommand(this)
                {
                    CommandType = "CallCommand",
                    LazyTask = UniTask.Lazy(() => ShoutAsync(ShoutType.CallAnling, tokenSource.Token)),
                    CancelTokenSource = tokenSource
                };
                if (CheckCanPushCommand(command))
                {
                    PushCommand(command);
                }
            }
        }
        
        private void OnShoutButton(InputAction.CallbackContext context)
        {
            if (_stateMachine.ActiveState.name == "Normal" && !HasCommand())
            {
                var tokenSource = new CancellationTokenSource();
                var command = new InterruptableGeneralCommand(this)
                {
                    CommandType = "CallCommand",
                    LazyTask = UniTask.Lazy(() => ShoutAsync(ShoutType.Hei, tokenSource.Token)),
                    CancelTokenSource = tokenSource
                };
                if (CheckCanPushCommand(command))
                {
                    PushCommand(command);
                }
            }
        }

        /// <summary>
        /// Plays the matching timeline, then the shout FX and a sound at the character; only the
        /// call variant raises CodyCallAnling.
        /// </summary>
        private async UniTask ShoutAsync(ShoutType shoutType, CancellationToken token)
        {
            TimelineAnimationPlayerV2 animationPlayer = null;
            switch (shoutType)
            {
                case ShoutType.Hei:
                    animationPlayer = shoutAnimationPlayer;
                    break;
                case ShoutType.CallAnling:
                    animationPlayer = callAnlingAnimationPlayer;
                    break;
            }

            if (animationPlayer != null)
            {
                await animationPlayer.Play(token, this);
            }

            var tsf = transform;
            FXService.CreateAnyFX("VFX_Gameplay_CodyShout", tsf.position, tsf);
            SoundService.CreateSound("", tsf, 10);
            if (shoutType == ShoutType.CallAnling)
            {
                EventService.Trigger("CodyCallAnling");
            }
        }

        /// <summary>
        /// High-quality avoidance by default; off while a running command coincides with an
        /// assist-moving partner or is a hug, and off while dying or rescuing.
        /// </summary>
        private void UpdateObstacleAvoidance()
        {
            bool enable = true;
            if (CurrentCommand is {Running: true})
            {
                if (Service.CharacterService.GetPartnerPlayer() is IPartnerCody cody && cody.IsAssistMoving)
                {
                    enable = false;
                }
                else
                {
                    if (CurrentCommand is GeneralCommand { CommandType: "HugCommand" })
                    {
                        enable = false;
                    }
                }
            }

            if (IsDying || Rescuing)
            {
                enable = false;
            }

            var targetType = enable ? ObstacleAvoidanceType.HighQualityObstacleAvoidance : ObstacleAvoidanceType.NoObstacleAvoidance;
            if (NavAgent.obstacleAvoidanceType != targetType)
            {
                NavAgent.obstacleAvoidanceType = targetType;
            }
        }

        /// <summary>
        /// The bar fills as the cooldown runs out: 0.75 remaining shows 0.25 progress.
        /// </summary>
        private void UpdateReload()
        {
            if (RemainReloadTimeNormalized > 0)
            {
                reloadProgressBar.Show();
                reloadProgressBar.SetProgress(1 - RemainReloadTimeNormalized);
            }
            else
            {
                reloadProgressBar.Hide();
            }
        }

        /// <summary>
        /// Pass-throughs that let the appease interaction show, hide and fill the progress bar.
        /// </summary>
        public void ShowAppeaseProgressBar()
        {
            appeaseProgressBar.Show();
        }
        
        public void HideAppeaseProgressBar()
        {
            appeaseProgressBar.Hide();
        }
        
        public void UpdateAppeaseProgressBar(float progress)
        {
            appeaseProgressBar.SetProgress(progress);
        }
    }
}
