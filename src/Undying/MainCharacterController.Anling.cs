using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Animancer;
using BehaviorDesigner.Runtime;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using DG.Tweening;
using SF;
using SF.Ext;
using UnityAtoms;
using UnityAtoms.BaseAtoms;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.Timeline;
using Undying.Actor;
using Undying.Animal;
using Undying.Costumes;
using Undying.Enums;
using Undying.EventBus;
using Undying.HFSM;
using Undying.AI;
using Undying.GameCharacter;
using Undying.GameCharacter.Attribute;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Undying.Sound;
using Undying.Weather;
using Undying.World;
using ItemData = Undying.Item.ItemData;
using Void = UnityAtomsCustom.Void;
using VoidEvent = UnityAtomsCustom.VoidEvent;
using StringConstant = UnityAtomsCustom.StringConstant;
using GameObjectEvent = UnityAtomsCustom.GameObjectEvent;
using CameraVariable = UnityAtomsCustom.CameraVariable;

namespace Undying
{
    using Undying.Actor;
    using Undying.Inventory;

    public sealed class AnlingMainCharacterController : MainCharacterController<Anling>, IMainPlayerAnling,
        IPlayerControlledMainCharacter, IMainPlayer, IPlayer, ICharacter, ILife, IDestructible, IAnling,
        IItemProvider, IRescuer, IRescueTarget, IWorker, IPusher, ICarer, ISearchTargetUserProvider, IUpdater,
        ISlowMotion, DetectorUser, IHurtBoxOwner
    {
        /// <summary>
        /// Suffix for GetAnimName, so OnPushStart cross-fades the animator state
        /// "mom_normal_push_zombie".
        /// </summary>
        private const string pushAnimName = "push_zombie";
        /// <summary>
        /// Backing value for CommandDestination. Setting the property stores the point and starts a
        /// move only while the current command is a GeneralCommand.
        /// </summary>
        private Vector3 _commandDestination;

        /// <summary>
        /// Kept after it is pushed so that CallPartner can refuse to build a second call while this
        /// one is still Running.
        /// </summary>
        private InterruptableGeneralCommand callPartnerCommand;
        
        /// <summary>
        /// Subscribed in OnBind and removed in OnDestroy. Each raise runs OnShootButton, which
        /// decides whether an attack can start.
        /// </summary>
        [SerializeField] private VoidEvent shootButtonEvent;

        /// <summary>
        /// Layers that mouse-aim rays may hit, cast up to 50 units from the camera in
        /// CalculateAimDirection and GetLockOnInfo. A miss falls back to facing forward or to an
        /// empty, invalid LockOnInfo.
        /// </summary>
        [SerializeField] private LayerMask touchPanelLayer;
        /// <summary>
        /// Event name sent on EventBusSystem by AfterAttackTarget with the member type string and
        /// the hit entity.
        /// </summary>
        [SerializeField] private StringConstant attackEnemyEvent;
        /// <summary>
        /// Event name triggered from OnDamage with this object, the attacker and whether the damage
        /// catches.
        /// </summary>
        [SerializeField] private StringConstant beAttackEvent;
        /// <summary>
        /// Its LookEnable flag is the answer given to AnlingService's looking-at-partner check.
        /// </summary>
        [SerializeField] private LookController lookController;
        /// <summary>
        /// Supplies the cook animation player passed into both the cook command and the clean-water
        /// command.
        /// </summary>
        [SerializeField] private CookInteract cookInteract;

        /// <summary>
        /// Exposed as HandPosition for hand-holding.
        /// </summary>
        [SerializeField] private Transform otherHoldHandsAnchor;

        [SerializeField] private AnimationPlayer applauseAnimationPlayer;
        [SerializeField] private AnimationPlayer callPartnerAnimationPlayer;

        /// <summary>
        /// CallPartnerAsync shows the CodyIsAround inform only when the partner is farther away
        /// than this.
        /// </summary>
        [SerializeField] private FloatReference tipCodyThereMaxDistance;

        /// <summary>
        /// The three tiered lists are checked by CheckCanEatFood against the CantUseFoodBuff level.
        /// A buff of level N blocks every list from level 1 up to level N.
        /// </summary>
        [SerializeField] private ItemList foodListLevel1;
        [SerializeField] private ItemList foodListLevel2;
        [SerializeField] private ItemList foodListLevel3;
        /// <summary>
        /// Foods refused while the CantUseFreshFood buff is present.
        /// </summary>
        [SerializeField] private ItemList freshFoodList;
        /// <summary>
        /// Foods refused while CantUseDecayFood is present. The same list also defines stale food
        /// for CheckShouldIgnoreNegative.
        /// </summary>
        [SerializeField] private ItemList decayFoodList;

        /// <summary>
        /// Animation awaited by VomitingAsync before hunger and thirst are reduced.
        /// </summary>
        [SerializeField] private TimelineAnimationPlayerV2 vomitingAnimationPlayer;
        /// <summary>
        /// Each FastMoveBuff adds the count of empty bag slots times this value to the fast-move
        /// bonus before the cap is applied.
        /// </summary>
        [SerializeField] private FloatReference speedIncreaseRatePerSlot;
        /// <summary>
        /// Subtracted from walk speed for each ReduceMovementSpeedWhenSneaking buff, but only while
        /// sneaking.
        /// </summary>
        [SerializeField] private FloatReference sneakingMoveSpeedReduceRate;
        /// <summary>
        /// Subtracted from walk speed while mad, after the fast-move bonus has been added.
        /// </summary>
        [SerializeField] private FloatReference madReduceMoveSpeedPercent;
        /// <summary>
        /// Cap on the summed FastMoveBuff bonus. For example, two FastMoveBuffs with 4 empty slots
        /// and a rate of 0.1 give 0.8, which is clamped to 0.5.
        /// </summary>
        [SerializeField] private float fastMoveBuffMaxIncreaseRate = 0.5f;


        /// <summary>
        /// Multiplier applied to rotateSpeed when turning toward the input direction outside of
        /// aiming.
        /// </summary>
        [FormerlySerializedAs("_rotateSpdRate")] [SerializeField] private float rotateSpdRate = 1.0f;
        /// <summary>
        /// Per-second step for turning the body toward the move direction, and for turning the
        /// smoothed move direction while aiming.
        /// </summary>
        [SerializeField] private float rotateSpeed = 540f;

        /// <summary>
        /// Its renderers are hidden by Deactivate and shown by Activate. A missing agent is
        /// skipped.
        /// </summary>
        [FormerlySerializedAs("_costumeTargetAgent")] [SerializeField]
        private CostumeTargetAgent costumeTargetAgent;


        [SerializeField] private AnimationPlayer releaseCatAnimationPlayer;


        /// <summary>
        /// Spread angle, ray count and per-ray damage and push multipliers for the shotgun pellet
        /// fan in OnSignalAttack.
        /// </summary>
        [SerializeField] private ShotGunConfig shotGunConfig;
        /// <summary>
        /// HP removed by AfterAttack after each attack that hits while the AttackReduceHp buff is
        /// present.
        /// </summary>
        [SerializeField] private IntReference attackReduceHpValue;

        /// <summary>
        /// Raised with this object from OnDamage when it is assigned.
        /// </summary>
        [Header("事件")] [SerializeField] private GameObjectEvent beAttackedEvent;
        /// <summary>
        /// Raised with a pair of this object and the hit target after each target is handled.
        /// </summary>
        [SerializeField] private GameObjectPairEvent attackEvent;
        /// <summary>
        /// Position recorded at the end of each OnUpdate. Velocity measures the movement since that
        /// point.
        /// </summary>
        private Vector3 _lastFramePos;

        /// <summary>
        /// Reused path buffer for CheckCanArrive and CheckHelpCodyDistance, so those checks do not
        /// allocate a new path each call.
        /// </summary>
        private NavMeshPath _queryPath;
        /// <summary>
        /// The cough in progress. It is replaced by TryBuffCough or TryFogCough and set to null
        /// when CoughAsync finishes.
        /// </summary>
        private CoughContext _coughContext;

        [SerializeField] private CameraVariable mainCamera;

        /// <summary>
        /// Turned on and off with an aim point through SetGunAimEnable.
        /// </summary>
        [Header("GunAim")] [SerializeField] private GunAimLookController gunAimLookCtrl;
        /// <summary>
        /// The weapon used whenever no held weapon applies and CheckCanUnarmedAttack allows
        /// attacking. OnBind sets its owner, its ignore layer and its hit handler.
        /// </summary>
        [SerializeField] private MeleeWeaponBehaviour emptyHandWeaponInstance;
        /// <summary>
        /// Played while stunned and stopped otherwise. A mad character has Stun removed instead.
        /// </summary>
        [SerializeField] private ParticleSystem stunVFX;
        /// <summary>
        /// Source of run speeds, the mad attack damage, sneak animation speed and subtitle keys.
        /// </summary>
        [SerializeField] private MotherPerformStateConfig motherPerformStateConfig;
        [SerializeField] private DyingController dyingController;
        /// <summary>
        /// HP added by RecoverFromDying after a completed rescue.
        /// </summary>
        [SerializeField] private FloatReference rescueRecoverHp;
        /// <summary>
        /// When present, its WindVelocity is added to the input velocity every frame in move mode,
        /// even with no input.
        /// </summary>
        [SerializeField] private WindChecker windChecker;

        /// <summary>
        /// Found by name under the model in Awake. It serves as the weapon parent and the place
        /// where the muzzle is looked up.
        /// </summary>
        public UnityEngine.Transform weaponNode;

        /// <summary>
        /// Stored in _lockType.
        /// </summary>
        public enum LockType
        {
            None,
            LockOn,
            CancelLockOn,
        }

        /// <summary>
        /// Holds a horizontal aim direction: _v carries world x and _h carries world z. _hvValid is
        /// false when the mouse ray missed or the stick is nearly centred.
        /// </summary>
        public struct LockOnInfo
        {
            public float _h;
            public float _v;
            public bool _hvValid;
        }

        /// <summary>
        /// One ray hit from OnSignalAttack. Damage and force are already scaled for that pellet,
        /// although HandleWeaponAttackTarget computes the damage it applies from the weapon itself.
        /// </summary>
        private struct AttackHitInfo
        {
            public IAttackTarget AttackTarget;
            public float Damage;
            public float Force;
            public Vector3 Position;
            public Vector3 Direction;
        }

        /// <summary>
        /// Configured by init_attack_detects. GodMode turns it off.
        /// </summary>
        [SerializeField] private AttackDetector attackDetector;

        public SearchTargetController searchTargetCtrl;
        private Vector2 _moveInput;
        /// <summary>
        /// Normalized camera-relative direction the input asks for, with the mad rotation applied.
        /// </summary>
        private Vector3 _targetDirection;
        /// <summary>
        /// Smoothed move direction, turned a little toward _targetDirection every frame. The
        /// velocity follows this direction, not the raw input.
        /// </summary>
        private Vector3 _currentDirection;
        /// <summary>
        /// Rewritten every Update: 3 while sneaking, 1 for weak or low attributes, 2 for mad, 0
        /// otherwise.
        /// </summary>
        private int _movementAnimState;
        private Vector3 _lastPos;
        /// <summary>
        /// Shown during CaughtByEvilVine, with its inner progress set from the catch's remaining
        /// time.
        /// </summary>
        [SerializeField] private HUD_QTE evilVineCatchQteUI;
        [SerializeField] private AttackModule attackModule;
        /// <summary>
        /// This program and the node below are played after the tutorial dialog on the first
        /// DeadWeak.
        /// </summary>
        [SerializeField] private YarnProgram firstWeakYarnProgram;
        [SerializeField] private string firstWeakYarnNode;

        private bool _lockInteraction;

        /// <summary>
        /// Cached destination, path and up to 16 corners for MoveToward. The path is recomputed
        /// only when the destination moves more than 0.1 units.
        /// </summary>
        private PathInfo _pathInfo;

        /// <summary>
        /// Non-null while this character is rescuing someone. CanRescue and Rescuing read it.
        /// </summary>
        private RescueContext _rescuerContext;
        /// <summary>
        /// Non-null while this character is being rescued. It is set by IRescueTarget.OnRescueStart
        /// and cleared on end.
        /// </summary>
        private RescueContext _rescueTargetContext;
        /// <summary>
        /// Created in Awake over the disabled Animator. Its layer-0 state (State_Normal,
        /// State_Weak, State_Madness and so on) is kept separately from _stateMachine.
        /// </summary>
        private StateController _stateController;
        private Action<GameStateEvent> _gameStateCallback;
        /// <summary>
        /// Input velocity from CalculateAndApplyVelocity, written into the nav agent. Zero
        /// magnitude counts as idle for the special idle.
        /// </summary>
        private Vector3 _velocity;
        /// <summary>
        /// Recomputed every frame. It decides whether input drives the agent and whether Update
        /// turns the body.
        /// </summary>
        private bool _isWASDMoveMode;

        [SerializeField] private AnimancerComponent animancer;
        [SerializeField] private ClipTransition handgunReload;
        [SerializeField] private ClipTransition shotgunReload;
        [SerializeField] private ClipTransition chainsawReload;
        /// <summary>
        /// Applied to Animancer layer 1 in Start, so reload clips play over the upper body while
        /// locomotion continues.
        /// </summary>
        [SerializeField] private AvatarMask upperBodyMask;

        /// <summary>
        /// Shown and hidden by the Reload state. Its icon is chosen per weapon in Equip.
        /// </summary>
        [SerializeField] private ReloadProgressBar reloadProgressBar;

        [SerializeField] private Sprite handgunReloadIcon;
        [SerializeField] private Sprite shotgunReloadIcon;
        [SerializeField] private Sprite chainsawReloadIcon;

        /// <summary>
        /// Played on Animancer's default layer now and then while standing still with low
        /// attributes.
        /// </summary>
        [SerializeField] private ClipTransition specialIdle;
        /// <summary>
        /// Played while struggling in a zombie catch and faded out on exit.
        /// </summary>
        [SerializeField] private ClipTransition holdZombieTranslation;


        /// <summary>
        /// Per-animation-type position and rotation copied to overrideWeaponNodeTransformAnchor
        /// when a weapon goes in the right hand.
        /// </summary>
        [SerializeField] private WeaponOffsetConfigAsset weaponOffsetConfig;
        [SerializeField] private SetTransformLateUpdate overrideWeaponNodeTransformAnchor;

        /// <summary>
        /// This constraint and the next share the weight eased in OnUpdate_Animation.
        /// </summary>
        [SerializeField] private MultiPositionConstraint overrideWeaponNodePosition;
        [SerializeField] private MultiRotationConstraint overrideWeaponNodeRotation;
        [SerializeField] private WeaponDatabase weaponDatabase;

        [SerializeField] private GeneralState hurtState;
        [SerializeField] private GeneralState heartacheState;
        [SerializeField] private AnlingAimState aimState;
        [SerializeField] private AttackState attackState;
        /// <summary>
        /// When set, CheckShouldDownAttack always returns true, so every shot picks the down
        /// variant.
        /// </summary>
        [SerializeField] private bool forceAttackDown;


        /// <summary>
        /// The Animator on this object. Awake disables it and the normal state machine hooks step
        /// it by hand with fixedDeltaTime, so it only advances during those ticks.
        /// </summary>
        private Animator _stateAnimator;
        private MaterialPropertyBlock _propertyBlock;
        private static readonly int Stun = Animator.StringToHash("Stun");
        private static readonly int LocomotionAnimantionSpeedScale =
            Animator.StringToHash("LocomotionAnimantionSpeedScale");
        private string CharStateAnimString;
        /// <summary>
        /// Set by the StrongHeartBeat event and cleared when Heartache is entered. It drives the
        /// Normal to Heartache transition.
        /// </summary>
        private bool _needHeartache;

        private AnimancerLayer _baseLayer;
        private AnimancerLayer _upperBodyLayer;
        private AnimancerState _specialIdleState;
        private AnimancerState _holdZombieAnimancerState;


        /// <summary>
        /// Turned off during PushCar, when a box collider takes its place, and turned on again on
        /// exit.
        /// </summary>
        private CapsuleCollider _capsuleCollider;
        /// <summary>
        /// Moves toward 0 or 1 by 10 per second, so a full blend takes 0.1 s.
        /// </summary>
        private float _overrideWeaponNodeWeight;
        /// <summary>
        /// Created with a 10 s interval. After each special idle it is re-rolled to between 5 and
        /// 10 s.
        /// </summary>
        private Cooldown _specialIdleCooldown;
        /// <summary>
        /// Ensures the evil-vine push-back cross-fade fires only once per catch.
        /// </summary>
        private bool _evilVinePushBackAnimPlayed;

        private AnimancerState _reloadAnimancerState;
        /// <summary>
        /// True while any UI dialog is showing, refreshed each player-control tick.
        /// </summary>
        private bool cantCancelFlag;
        /// <summary>
        /// Weapon database id used for unarmed attacks, for BaseAttackPower and for the unarmed
        /// check in CheckCanAim.
        /// </summary>
        private const string UnarmedAttackWeaponId = "Melee_MadHand_T01";
        /// <summary>
        /// Counts down in UpdateSlowMotion. While above 0, AnimationSpeedScale returns the
        /// configured slow-down.
        /// </summary>
        private float _slowMotionTimer;
        private PushableItemBase _pushingTarget;
        /// <summary>
        /// Reload request set by TriggerReload and cleared when the Reload state is entered.
        /// </summary>
        private bool _triggerReload;
        private LockType _lockType;
        private Vector3 _temp_dir;
        private float _temp_halfRad;
        private float _temp_range;
        private int _currentIndex;
        /// <summary>
        /// Charge time accumulated while aiming. ChargeProgress divides it by maxAimTime, and
        /// reaching 1 makes the next shot a power attack. ClearAimHeadTime resets it.
        /// </summary>
        private float currentAimHeadTime;
        /// <summary>
        /// Written by HandleWeaponAttackTarget and read by AfterAttackTarget, which passes it to
        /// HandleDestroyTarget for the direct-kill bonus.
        /// </summary>
        private bool _lastHitDirectKill;

        public void OnPushStart()
        {
            // Cross-fades over 0.1 s on the animator found in Start.
            var animName = GetAnimName(pushAnimName);
            AnimaController.CrossFade(animName, 0.1f);
            LogService.Log("播放推僵尸动画:" + animName, LogLabelType.Animation);
        }

        /// <summary>
        /// Reads layer 0 of AnimaController. It is true once normalizedTime passes 0.5, and
        /// normalizedTime keeps growing across loops, so a looping state stays true.
        /// </summary>
        public bool CheckPushAnimationOver()
        {
            var animatorStateInfo = AnimaController.GetCurrentAnimatorStateInfo(0);
            return animatorStateInfo.normalizedTime > 0.5f;
        }

        /// <summary>
        /// Shows the decline as an active effect at Severe level. Then it gives every
        /// AdditionalAttributeDropBuff on the world character one extra point in hunger or thirst.
        /// </summary>
        public void OnDeclineAdd(Decline decline)
        {
            var languageLevel = SymptomLevelType.Severe;
            AnlingService.ShowEffectActiveInform(decline.id, languageLevel);

            foreach (var buff1 in GameWorldBase.Instance.anling.Buffs)
            {
                var buff = buff1 as AdditionalAttributeDropBuff;
                if (buff != null)
                {
                    // Each buff flips a fresh coin: hunger if the roll is below 0.5, otherwise
                    // thirst.
                    if (UnityEngine.Random.Range(0f, 1f) < 0.5)
                    {
                        buff.hunger++;
                    }
                    else
                    {
                        buff.thirsty++;
                    }
                }
            }
        }

        public void OnSymptomAdd(Symptom symptom)
        {
        }

        /// <summary>
        /// Unlike the other informs here, the level comes from the symptom itself instead of a
        /// fixed Severe.
        /// </summary>
        public void OnSymptomRemove(Symptom symptom)
        {
            var effectId = symptom.id;
            var languageLevel = (SymptomLevelType)symptom.level;
            AnlingService.ShowEffectRemoveInform(effectId, languageLevel);
        }

        public void OnAdditionalEffectAdd(AdditionalEffect additionalEffect)
        {
            // An effect with id EmptyBuff produces no inform on add or on remove.
            if (additionalEffect.id == "EmptyBuff")
            {
                return;
            }

            var effectId = additionalEffect.id;
            var languageLevel = SymptomLevelType.Severe;
            AnlingService.ShowEffectActiveInform(effectId, languageLevel);
        }

        public void OnAdditionalEffectRemove(AdditionalEffect additionalEffect)
        {
            if (additionalEffect.id == "EmptyBuff")
            {
                return;
            }

            var effectId = additionalEffect.id;
            var languageLevel = SymptomLevelType.Severe;
            AnlingService.ShowEffectRemoveInform(effectId, languageLevel);
        }

        public void EnsureNoEquipment()
        {
            // Only the weapon slot is emptied, and only when something is held in the right hand.
            if (HasRightHandEquipment())
            {
                UnEquip(EquipmentSlotType.Weapon);
            }
        }

        protected bool HasEquipment(EquipmentSlotType slot = EquipmentSlotType.Weapon)
        {
            // Equipment is present when the service reference differs from ItemReference.Null.
            return AnlingService.GetEquipmentItemReference(slot) != ItemReference.Null;
        }

        public bool HasEffect(string effectId)
        {
            // Linear scan of the world character's effects by id.
            foreach (var effect in GameWorldBase.Instance.anling.Effects)
            {
                if (effect.id == effectId)
                {
                    return true;
                }
            }

            return false;
        }

        public async void Vomiting()
        {
            // The command is built only after yielding once. An async void method has no awaiting
            // caller, so exceptions after this point are not returned to anyone.
            await Task.Yield();
            var name = "Vomiting";
            var tokenSource = new CancellationTokenSource();
            // The command and its lazy task share one token source, so cancelling the command also
            // cancels VomitingAsync.
            var generalCommand = new InterruptableGeneralCommand(this, null)
            {
                CommandType = name,
                CancelTokenSource = tokenSource,
                LazyTask = UniTask.Lazy(() => VomitingAsync(tokenSource.Token))
            };
            // When CheckCanPushCommand rejects the command, vomiting is dropped, not queued.
            if (CheckCanPushCommand(generalCommand))
            {
                PushCommand(generalCommand);
            }
        }

        public override void OnCatchStart(CatchContextBase context)
        {
            base.OnCatchStart(context);
            // Only evil-vine catches switch the state machine here. Other catch kinds rely on the
            // base handling.
            if (CatchContext is EvilVineCatchContext)
            {
                _stateMachine.RequestStateChange("CaughtByEvilVine", true);
            }
        }

        public override void OnCatchEnd()
        {
            base.OnCatchEnd();
            // Sends Transition so the StateController picks the right state again once the catch
            // ends.
            CallStateTrans((int)State_MomCmd.Transition);
        }

        void AddHP(int delta)
        {
            AnlingService.AddAttributeValue("Hp", delta);
        }

        public override bool IsAttacking()
        {
            // True only when the top state is the Attack sub-machine and its active child is the
            // attack state. Aiming inside Attack returns false.
            if (_stateMachine.ActiveState is StateMachine { name: "Attack" } attackState)
            {
                return attackState.ActiveState == this.attackState.State;
            }

            return false;
        }

        public override bool IsWeak
        {
            get
            {
                if (Character == null)
                {
                    return false;
                }

                // Weak means the character's Weak reference is set. With no character yet it is
                // false.
                return Character.Weak != null;
            }
        }

        public override Vector3 Velocity
        {
            get
            {
                // Horizontal displacement since the last OnUpdate divided by the current frame
                // time. For example, 0.1 units in 0.02 s gives 5 units per second.
                Vector3 velocity = transform.position - _lastFramePos;
                velocity.y = 0;
                velocity /= Time.deltaTime;
                return velocity;
            }
        }

        /// <summary>
        /// These flags read layer 0 of the StateController, not the top-level state machine.
        /// </summary>
        public override bool IsIdle => _stateController.GetCurrentState(0) is State_Normal;

        public override bool IsRunning => _stateController.GetCurrentState(0) is State_Weak;

        /// <summary>
        /// Any running command counts, not only crafting commands.
        /// </summary>
        public override bool IsCrafting => CurrentCommand is { Running: true };

        /// <summary>
        /// Danger means at least one search detector currently detects this character.
        /// </summary>
        public override bool InDanger => searchTargetCtrl.GetDetectingMeList().Count > 0;

        public override void Deactivate()
        {
            if (costumeTargetAgent != null)
            {
                costumeTargetAgent.SetRendererEnable(false);
            }

            // Disabling the component stops Update and FixedUpdate as well as the rendering.
            enabled = false;
        }

        public override void Activate()
        {
            if (costumeTargetAgent != null)
            {
                costumeTargetAgent.SetRendererEnable(true);
            }

            enabled = true;
        }

        public override bool TryEquip(ItemReference itemRef)
        {
            // Items with no equip slot cannot be equipped, and only that case returns false.
            var slotType = ItemService.GetItemEquipSlotType(itemRef.ItemId);
            if (slotType == null)
            {
                return false;
            }

            // Already equipped: the slot is emptied and refilled only when the slot held a
            // different guid. Choosing the item that is already equipped therefore takes it off.
            if (Character.CheckItemIsEquipped(itemRef))
            {
                bool equalItem = Character.GetEquipment(slotType.Value).Guid == itemRef.GetItemInfo().Guid;
                UnEquip(slotType.Value);
                if (!equalItem)
                {
                    Equip(itemRef, slotType.Value);
                }
            }
            else
            {
                Equip(itemRef, slotType.Value);
            }

            return true;
        }

        public override void AddAttributeValue(string attributeId, float deltaValue,
            AttributeChangeType _attributeChangeType = AttributeChangeType.GM, string detail = null)
        {
            //无伤凭证Buff生效时不能加血
            if (attributeId == "Hp" && deltaValue > 0 && HasBuff("CantHeal"))
            {
                return;
            }

            base.AddAttributeValue(attributeId, deltaValue, _attributeChangeType, detail);
        }

        public override void SetAttributeValue(string attributeId, float value)
        {
            // Writes straight to the service, so the CantHeal rule in AddAttributeValue does not
            // apply to this path.
            AnlingService.SetAttributeValue(attributeId, value);
        }

        public override bool HasBuff(string buffId)
        {
            // False before the world or its character exists, so this can be called early.
            if (GameWorldBase.Instance == null)
            {
                return false;
            }

            var buffs = GameWorldBase.Instance.anling?.Buffs;
            if (buffs == null)
            {
                return false;
            }

            foreach (var buff in buffs)
            {
                if (buff.GetBuffId() == buffId)
                {
                    return true;
                }
            }

            return false;
        }

        public override ICharacterBuff[] GetAllBuffs()
        {
            // Returns null when the world has no character.
            return GameWorldBase.Instance.anling?.Buffs.ToArray();
        }

        public override bool CheckCanArrive(Vector3 pos)
        {
            // Partial or invalid paths count as unreachable. Only a complete path passes.
            return _navAgent.CalculatePath(pos, _queryPath) && _queryPath.status == NavMeshPathStatus.PathComplete;
        }

        public override Vector3 CommandDestination
        {
            get => _commandDestination;
            set
            {
                // The point is always stored. A move is started only when a GeneralCommand is
                // current, and it uses that command's token so cancelling the command stops the
                // move.
                _commandDestination = value;
                if (CurrentCommand is not GeneralCommand generalCommand)
                {
                    return;
                }

                MoveTo(_commandDestination, moveSpeed: 3.0f, stopDistance: 0.5f, generalCommand.CancelTokenSource
                    .Token).Forget();
            }
        }

        public override float CommandMoveSpeed
        {
            // Fixed at 3.0, the same speed the destination setter uses. Assignments are ignored.
            get => 3.0f;
            set { }
        }

        public override void EnterCommandMode()
        {
            base.EnterCommandMode();
            // The pushed command's task loops until its token is cancelled, so the command stays
            // Running for all of command mode. ExitCommandMode cancels it.
            var tokenSource = new CancellationTokenSource();
            PushCommand(new GeneralCommand(this, null)
            {
                CommandType = "CommandMode",
                LazyTask = UniTask.Lazy(() => CommandModeAsync(tokenSource.Token)),
                CancelTokenSource = tokenSource
            });
        }

        public override void ExitCommandMode()
        {
            base.ExitCommandMode();
            CancelCurrentCommand();
        }

        public override void SetPosition(Vector3 pos)
        {
            // Moves through the agent so the position stays on the NavMesh.
            NavAgent.Warp(pos);
        }

        private bool PerformStateCanInteract()
        {
            // The only requirement is that Awake has created the StateController.
            if (StateController == null)
            {
                return false;
            }

            return true;
        }

        public override (CraftResult, string) Disassemble(GameObject disassemblePlatformObj, ItemReference itemRef)
        {
            // Disassemble, MendItem and EnhanceItem share this gate. CantUseDisassemblePlatform
            // shows the ban inform and returns a symptom-restricted failure with the symptom's
            // title.
            var buff = GetBuff("CantUseDisassemblePlatform");
            if (buff != null)
            {
                var buffSource = buff.BuffSource;
                var buffSourceType = AnlingService.GetBuffSourceLevel(buff);
                AnlingService.ShowBanBehaviourInform(buffSource, buffSourceType);
                return (CraftResult.CraftFailed_SymptomRestricted,
                    AnlingService.GetSymptomTitle(buffSource, buffSourceType));
            }

            return base.Disassemble(disassemblePlatformObj, itemRef);
        }

        public override (CraftResult, string) MendItem(GameObject disassemblePlatformObj, ItemReference itemRef)
        {
            var buff = GetBuff("CantUseDisassemblePlatform");
            if (buff != null)
            {
                var buffSource = buff.BuffSource;
                var buffSourceType = AnlingService.GetBuffSourceLevel(buff);
                AnlingService.ShowBanBehaviourInform(buffSource, buffSourceType);
                return (CraftResult.CraftFailed_SymptomRestricted,
                    AnlingService.GetSymptomTitle(buffSource, buffSourceType));
            }

            return base.MendItem(disassemblePlatformObj, itemRef);
        }

        public override (CraftResult, string) EnhanceItem(GameObject disassemblePlatformObj, ItemReference itemRef,
            string optionKey)
        {
            var buff = GetBuff("CantUseDisassemblePlatform");
            if (buff != null)
            {
                var buffSource = buff.BuffSource;
                var buffSourceType = AnlingService.GetBuffSourceLevel(buff);
                AnlingService.ShowBanBehaviourInform(buffSource, buffSourceType);
                return (CraftResult.CraftFailed_SymptomRestricted,
                    AnlingService.GetSymptomTitle(buffSource, buffSourceType));
            }

            return base.EnhanceItem(disassemblePlatformObj, itemRef, optionKey);
        }

        public override (CraftResult, string) Cook(GameObject cookPlatformObj, bool costPower)
        {
            // CantUseCookPlatform blocks both cooking and water cleaning through this shared
            // check.
            if (CheckBanBehaviourAndShowInform(out var valueTuple))
            {
                return valueTuple;
            }

            var cookPlatform = cookPlatformObj.GetComponent<CookPlatformBehaviour>();
            // The false flag selects cooking. CleanWater builds the same command with true.
            var cookCommand = new MainPlayerAnlingCookCommand(this, cookPlatformObj, false, this, cookPlatform,
                costPower, cookInteract.CookAnimationPlayer);
            // The result is WaitForCommand whether or not the command was accepted.
            if (!CheckCanPushCommand(cookCommand))
            {
                return (CraftResult.WaitForCommand, string.Empty);
            }

            PushCommand(cookCommand);
            return (CraftResult.WaitForCommand, string.Empty);
        }

        public override (CraftResult, string) CleanWater(GameObject cookPlatformObj, bool costPower)
        {
            if (CheckBanBehaviourAndShowInform(out var valueTuple))
            {
                return valueTuple;
            }

            var cookPlatform = cookPlatformObj.GetComponent<CookPlatformBehaviour>();
            var cookCommand = new MainPlayerAnlingCookCommand(this, cookPlatformObj, true, this, cookPlatform,
                costPower, cookInteract.CookAnimationPlayer);
            if (!CheckCanPushCommand(cookCommand))
            {
                return (CraftResult.WaitForCommand, string.Empty);
            }

            PushCommand(cookCommand);
            return (CraftResult.WaitForCommand, string.Empty);
        }

        public override (CraftResult, string) Craft(GameObject craftPlatformObj, string recipeId, bool costPower,
            int craftCount, bool ignoreAbility)
        {
            // The platform id is matched by substring, so each family of platform ids checks its
            // own ban buff.
            var id = craftPlatformObj.GetComponent<CraftPlatformBehaviour>().CraftPlatformId;
            if (id.Contains("craft_platform_tool"))
            {
                var buff = GetBuff("CantUseToolPlatform");
                if (buff != null)
                {
                    var buffSource = buff.BuffSource;
                    var buffSourceType = AnlingService.GetBuffSourceLevel(buff);
                    AnlingService.ShowBanBehaviourInform(buffSource, buffSourceType);
                    return (CraftResult.CraftFailed_SymptomRestricted,
                        AnlingService.GetSymptomTitle(buffSource, buffSourceType));
                }
            }

            if (id.Contains("craft_platform_med"))
            {
                var buff = GetBuff("CantUseMedicinePlatform");
                if (buff != null)
                {
                    var buffSource = buff.BuffSource;
                    var buffSourceType = AnlingService.GetBuffSourceLevel(buff);
                    AnlingService.ShowBanBehaviourInform(buffSource, buffSourceType);
                    return (CraftResult.CraftFailed_SymptomRestricted,
                        AnlingService.GetSymptomTitle(buffSource, buffSourceType));
                }
            }

            return base.Craft(craftPlatformObj, recipeId, costPower, craftCount, ignoreAbility);
        }

        public override bool CanHelpPartner
        {
            get
            {
                // Checks run in order: mad, then the walking path to the partner, then the help
                // cooldown, then the base rules.
                if (IsMad)
                {
                    return false;
                }

                if (!CheckHelpCodyDistance())
                {
                    return false;
                }

                if (!_helpCodyCooldown.IsOver)
                {
                    return false;
                }

                return base.CanHelpPartner;
            }
        }

        public bool NeedToBeProtected => false;

        public void CallPartner()
        {
            // A call that is still running blocks a new one. A finished or never-started command
            // does not.
            if (callPartnerCommand is { Running: true })
            {
                return;
            }

            CancellationTokenSource tokenSource = new CancellationTokenSource();
            var commandType = "AppeaseCommand";
            callPartnerCommand = new InterruptableGeneralCommand(this, null)
            {
                CommandType = commandType,
                LazyTask = UniTask.Lazy(async () => { await CallPartnerAsync(tokenSource.Token); }),
                CancelTokenSource = tokenSource
            };
            if (CheckCanPushCommand(callPartnerCommand))
            {
                PushCommand(callPartnerCommand);
            }
        }

        /// <summary>
        /// The partner wheel can change only when neither aiming nor in an attack.
        /// </summary>
        public bool CanChangeCodyAIWheel => !Aiming && !IsAttacking();

        public override async UniTask RotateAlignAsync(Vector3 direction, CancellationToken token)
        {
            // Only the horizontal part is used. A straight up or down direction returns at once.
            var groundDirection = GetGroundVector(direction);
            if (groundDirection == Vector3.zero)
            {
                return;
            }

            var targetRotation = Quaternion.LookRotation(groundDirection, Vector3.up);
            float timer = 0;
            // Turns at 250 degrees per second until within 1 degree, cancelled, or 5 s have
            // passed. A 90-degree turn takes about 0.36 s.
            while (Math.Abs(Vector3.Angle(GetGroundVector(transform.forward), groundDirection)) > 1f)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (timer > 5f)
                {
                    return;
                }

                const float spd = 250;
                transform.rotation =
                    Quaternion.RotateTowards(transform.rotation, targetRotation, Time.deltaTime * spd);
                await UniTask.Yield();
                timer += Time.deltaTime;
            }
        }

        Vector3 GetGroundVector(Vector3 vector)
        {
            // Takes a copy, so the caller's vector keeps its height.
            vector.y = 0;
            return vector;
        }

        public override bool IsSickness => AnlingService.IsSickness;

        public override MemberType GetMemberType()
        {
            return MemberType.Anling;
        }

        public void EnableSpeStateAvoidance(bool enable)
        {
            // Toggled around MoveTo so state-specific avoidance weights apply only during scripted
            // moves.
            AvoidenceWeightTable.EnableStateAvoidence(enable, this);
        }

        public override void AddBuff(ICharacterBuff buff)
        {
            // Buff storage lives in AnlingService, so these overrides delegate the add, get and
            // remove operations.
            AnlingService.AddBuff(buff);
        }

        public override ICharacterBuff GetBuff(string buffId)
        {
            return AnlingService.GetBuff(buffId);
        }

        public override void RemoveBuff(string buffId)
        {
            AnlingService.RemoveBuffByBuffId(buffId);
        }

        public override float ChargeProgress
        {
            get
            {
                // Returns 0 outside play mode so inspectors and editor tools can read it safely.
                if (!Application.isPlaying)
                {
                    return 0f;
                }

                // Not clamped: aiming keeps adding time, so this can exceed 1. Callers compare
                // against 1 or more.
                return currentAimHeadTime /
                       SingletonData.PlayerConfig.maxAimTime;
            }
        }

        public override bool HasInteractAbility()
        {
            // Each blocking condition is checked before the PushCarousel exception, so a caught,
            // item-using or dying character cannot interact even there.
            if (IsCaught())
            {
                return false;
            }

            if (!PerformStateCanInteract())
            {
                return false;
            }

            if (CheckIsUsingItem())
            {
                return false;
            }

            if (IsDying)
            {
                return false;
            }

            // In PushCarousel the base checks are skipped and interaction is allowed.
            if (_stateMachine.ActiveState.name == "PushCarousel")
            {
                return true;
            }

            return base.HasInteractAbility();
        }

        public override ItemReference GetEquipment(EquipmentSlotType slotType)
        {
            return InventorySystem.GetCharacterEquipmentItemReference(Character, slotType);
        }

        private bool CheckIsUsingItem()
        {
            // True only while the Normal sub-machine is the active top state and its child is
            // UseItem.
            if (_stateMachine.ActiveState.name == "Normal" &&
                _stateMachine.ActiveState == normalStateMachine &&
                normalStateMachine.ActiveState.name == "UseItem")
            {
                return true;
            }

            return false;
        }

        public int GetCanProvideCount(string itemId)
        {
            // Item provision reads the shared common inventory, not a per-character bag.
            return InventoryService.CommonInventory.GetCanProvideCount(itemId);
        }

        public IEnumerable<ItemReference> GetAllItemReference()
        {
            return InventoryService.CommonInventory.GetAllItemReference();
        }

        public void DoWhistling()
        {
            SoundService.CreateSound("", transform, 10f);
        }

        #region 救治

        #region 被救

        /// <summary>
        /// Being in the dying state is the only condition for needing a rescue.
        /// </summary>
        public bool NeedBeRescued => IsDying;

        public bool BeRescuing => _rescueTargetContext != null;

        void IRescueTarget.OnRescueStart(IRescueContext context)
        {
            // Any context that is not a RescueContext is stored as null, which leaves BeRescuing
            // false afterwards.
            _rescueTargetContext = context as RescueContext;
            _character.BeRescuing = true;
        }

        void IRescueTarget.OnRescueEnd()
        {
            // Only a rescue that reached Completed revives the character. Any other ending just
            // clears the context.
            if (_rescueTargetContext.CurrentState == RescueContext.RescueState.Completed)
            {
                RecoverFromDying();
            }

            _rescueTargetContext = null;
            _character.BeRescuing = false;
        }

        #endregion

        #region 救人

        /// <summary>
        /// A character can take part in only one rescue as the rescuer at a time.
        /// </summary>
        public bool CanRescue => _rescuerContext == null;

        public bool Rescuing => _rescuerContext != null;

        void IRescuer.OnRescueStart(IRescueContext context)
        {
            _rescuerContext = context as RescueContext;
        }

        void IRescuer.OnRescueEnd()
        {
            _rescuerContext = null;
        }

        #endregion

        #endregion

        public SearchTargetUser GetSearchTargetUser()
        {
            return searchTargetCtrl;
        }

        public void PerSixtyTick()
        {
            // Timed special states lose 60 per tick.
            if (this.Character.SpecialState is ITimeSpecialState timeSpecialState)
            {
                timeSpecialState.ReduceTime(60);
            }

            // An auto-removable state that reports CanRemove is replaced by its next state when it
            // provides one, otherwise it is cleared to null.
            if (_character.SpecialState is IAutoRemoveSpecialState autoRemoveSpecialState)
            {
                if (autoRemoveSpecialState.CanRemove)
                {
                    SpecialState state = null;
                    if (this.Character.SpecialState is INextStateProvider nextStateProvider)
                    {
                        state = nextStateProvider.GetNextState();
                    }

                    this.Character.SpecialState = state;
                }
            }
        }

        public void OnAttack(IHurtBox hurtBox)
        {
        }

        public void OnRaycastHit(IHurtBox hurtBox, RaycastHit info)
        {
        }

        public StateController StateController => _stateController;

        private float RotateSpdRate => rotateSpdRate;
        public DyingController DyingController => dyingController;

        public int MovementAnimationState => _movementAnimState;

        public override CharacterType CharacterType => CharacterType.Anling;

        public float WorkProgress { get; set; }

        /// <summary>
        /// Partner hand-holding targets this anchor.
        /// </summary>
        public override Vector3 HandPosition => otherHoldHandsAnchor.position;

        public NavMeshAgent NavAgent => _navAgent;

        public override AttackTargetType AttackTargetType => AttackTargetType.Anling;

        /// <summary>
        /// Assigned in Start from the first child's Animator, so it is null before Start.
        /// </summary>
        public Animator AnimaController { get; private set; }

        public AnimatorProxy AnimatorProxy { get; private set; }
        private LegAnimationController legControl { get; set; }

        /// <summary>
        /// Dead only once the top state machine has entered its Dead state, not just when HP
        /// reaches zero.
        /// </summary>
        public override bool Dead => _stateMachine.ActiveState.name == "Dead";

        public override bool CanChangeEquipment
        {
            get
            {
                // Equipment changes are refused during a reload, before the base rules are
                // checked.
                if (CheckIsReloading())
                {
                    return false;
                }

                return base.CanChangeEquipment;
            }
        }

        public override bool IsBusy => IsMad;

        public override bool CanBeAttack
        {
            get
            {
                // Cheat mode makes the character untargetable.
                if (GameSetting.CheatMode)
                {
                    return false;
                }

                // Reading this while dying also reduces the world character's remaining time by 5
                // percent on every read.
                if (this.IsDying)
                {
                    GameWorldBase.Instance.anling.ReduceRemainTimePercent(0.05f);
                    return false;
                }

                if (_stateMachine.ActiveState.name == "DriveRailCart")
                {
                    return false;
                }

                if (_stateMachine.ActiveState.name == "PushCarousel")
                {
                    return false;
                }

                return base.CanBeAttack;
            }
        }

        private void Awake()
        {
            // Runs the base setup first, before the collider and search targets are wired.
            Initialize();
            _capsuleCollider = GetComponent<CapsuleCollider>();
            searchTargetCtrl.InitSearchTargets(transform, SearchDetectorUserType.Player);
            // Cleared so that Update and FixedUpdate return early until a character is bound.
            _character = null;
            _pathInfo = new PathInfo
            {
                Destination = transform.position,
                Path = new NavMeshPath(),
                Corners = new Vector3[16]
            };
            _queryPath = new NavMeshPath();
            RegisterServiceImpl();
            EventService.Register("InventoryItemEnduranceTurnZero", OnInventoryItemEnduranceTurnZero);
            _stateAnimator = GetComponent<Animator>();
            // The animator is disabled and advanced by hand from the state hooks.
            // keepAnimatorStateOnDisable keeps its state between those manual updates.
            _stateAnimator.enabled = false;
            _stateAnimator.keepAnimatorStateOnDisable = true;
            _stateAnimator.logWarnings = true;
            _stateController = new StateController(this, _stateAnimator);
            // Searches under the model when there is one, otherwise under this object.
            weaponNode = _modelTransform != null
                ? _modelTransform.FindTransformRecurse(_weaponNodeName)
                : transform.FindTransformRecurse(_weaponNodeName);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Each enable resets the StateController to Normal before the event listeners come
            // back.
            StateController.ChangeState("Normal");
            EventService.Register("StrongHeartBeat", OnHeartBeatEvent);
            EventService.Register(GameEvents.MadStart, OnMadStart);
            EventService.Register(GameEvents.WeakStart, OnWeakStart);
            // Reload input is bound only while enabled. OnDisable removes the same handler.
            PlayerInputSystem.PlayerInput.MainPlayer.Reload.performed += Reload;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventService.UnRegister("StrongHeartBeat", OnHeartBeatEvent);
            EventService.UnRegister(GameEvents.MadStart, OnMadStart);
            EventService.UnRegister(GameEvents.WeakStart, OnWeakStart);
            PlayerInputSystem.PlayerInput.MainPlayer.Reload.performed -= Reload;
        }

        private void Start()
        {
            // Requires at least one child. The Animator is searched under the first child only.
            var animator = transform.GetChild(0).GetComponentInChildren<Animator>();
            AnimaController = animator;
            AnimatorProxy = new AnimatorProxy();
            AnimatorProxy.InitAsAnimator(animator);
            // The state hooks use AnimaController and AnimatorProxy, so both must be set before
            // the state machine is built.
            StateMachineSetup();
            legControl = animator.GetComponent<LegAnimationController>();
            if (legControl == null)
            {
                // Added at runtime when the model lacks one, so legControl is never null after
                // Start.
                legControl = animator.gameObject.AddComponent<LegAnimationController>();
            }
            gameObject.AddComponent<DisableTeleportTemporarily>();
            AimModuleSetup();
            // Animancer must have at least two layers. Layer 1 is masked to the upper body for
            // reloads.
            _baseLayer = animancer.Layers[0];
            _upperBodyLayer = animancer.Layers[1];
            _upperBodyLayer.SetMask(upperBodyMask);
        }

        private void Update()
        {
            // Nothing runs until a character is bound and the controller is active.
            if (_character == null)
            {
                return;
            }
            if (!IsActive)
            {
                return;
            }

            // OnUpdate runs first. It records _lastFramePos, so Velocity read later this frame
            // measures from the new position.
            OnUpdate();

            var deltaTime = Time.deltaTime;

            // The velocity is computed before facing, because facing uses the fresh
            // _targetDirection and _velocity.
            CalculateAndApplyVelocity(deltaTime);

            if (_isWASDMoveMode)
            {
                // While aiming, the body faces the lock-on target's body or the aim direction
                // instead of the move direction.
                if (Aiming)
                {
                    IAimTarget target = GetLockOnTarget();
                    if (target != null)
                    {
                        RotateTo(target.GetAimBodyPosition);
                    }
                    else
                    {
                        var aimDir = CalculateAimDirection();
                        RotateTo(transform.position + aimDir);
                    }
                }
                else if (_velocity.magnitude > 0)
                {
                    // Outside aiming, the body turns toward the input direction at rotateSpeed
                    // times the rate multiplier, in degrees per second.
                    var rot = Quaternion.LookRotation(_targetDirection, Vector3.up);
                    transform.rotation =
                        Quaternion.RotateTowards(transform.rotation, rot, rotateSpeed * RotateSpdRate * deltaTime);
                }
            }


            UpdateHoldHandsTargetPosition(deltaTime);

            UpdateMoveBackEffect(deltaTime);

            // Sneaking takes priority over the weak and mad values.
            if (IsSneaking)
            {
                _movementAnimState = 3;
            }
            else
            {
                var currentSpecialState = Character.SpecialState;
                // The weak value also applies with no special state when the player's attributes
                // are low.
                if (currentSpecialState is Weak ||
                    (currentSpecialState == null && CharacterService.MainPlayerIsLowAttribute))
                {
                    _movementAnimState =
                        1;
                }
                else if (currentSpecialState is Mad)
                {
                    _movementAnimState =
                        2;
                }
                else
                {
                    _movementAnimState =
                        0;
                }
            }

            // Ends the method before the local function below.
            return;

            // The right mouse button aims at the ray hit on the touch panel, flattened. Otherwise
            // the stick is rotated by the camera's yaw. No input, or a ray that misses, returns
            // transform.forward.
            Vector3 CalculateAimDirection()
            {
                if (PlayerInputSystem.Instance.IsMouseRightButtonPressed)
                {
                    Vector2 mousePos = PlayerInputSystem.Instance.MousePosition;
                    Ray ray = mainCamera.Value.ScreenPointToRay(mousePos);
                    if (!Physics.Raycast(ray, out var hitInfo, 50, touchPanelLayer))
                    {
                        return transform.forward;
                    }

                    var targetPos = hitInfo.point;
                    var dir = targetPos - transform.position;
                    dir.y = 0;
                    return dir;
                }

                {
                    var aimDirection = PlayerInputSystem.Instance.AimDirection;

                    if (aimDirection.magnitude > 0)
                    {
                        var aimDir = new Vector3(aimDirection.x, 0f, aimDirection.y);
                        // Rotating by the camera yaw makes the stick's up direction point where
                        // the camera looks.
                        var targetDir = Quaternion.AngleAxis(mainCamera.Value.transform.eulerAngles.y, Vector3.up) *
                                        aimDir;
                        targetDir.y = 0;
                        return targetDir;
                    }
                    else
                    {
                        return transform.forward;
                    }
                }
            }
        }

        private void FixedUpdate()
        {
            if (_character == null)
            {
                return;
            }

            if (!IsActive)
            {
                return;
            }

            // The state machine ticks before the HP check, so the any-state transition to Dead
            // still runs once HP is zero.
            _stateMachine.OnLogic();

            if (StateController.GetCurrentState() is State_Madness pState)
            {
                // Entering madness cancels sneaking on the next fixed tick.
                if (IsSneaking)
                {
                    CancelSneak();
                }
            }


            if (Hp <= 0)
            {
                return;
            }

            // The agent rotates the body only while following a path. Input movement is turned by
            // hand in Update.
            var pathPending = NavAgent.hasPath;

            NavAgent.updateRotation = pathPending;

            // NavMeshAgent priorities run from 0, the most important, to 99, the least. The
            // default is 50. 98 lets a stationary character running a command give way, and 0
            // makes others avoid it during HelpPartner.
            var avoidancePriority = 50;
            switch (_stateMachine.ActiveState.name)
            {
                case "Normal":
                    // Standing still means an exact zero agent velocity.
                    if (NavAgent.velocity.magnitude == 0f)
                    {
                        if (CurrentCommand is not null and { Running: true })
                        {
                            avoidancePriority = 98;
                        }
                    }

                    break;
                case "HelpPartner":

                    avoidancePriority = 0;
                    break;
            }

            _navAgent.avoidancePriority = avoidancePriority;

            // The per-tick player refresh runs only during play or the GM menu and never while
            // paused.
            if (CheckIsPlayerControlled())
            {
                OnPlayerControlFixedUpdate();
            }

            if (_stateMachine.ActiveState.name == "DriveRailCart")
            {
                // Going mad while driving a rail cart starts an exit from the cart.
                if (IsMad && _carrier is RailCartBehaviour cartBehaviour)
                {
                    GetOffCartInteract
                        .PlayerExitCartAsync(cartBehaviour, this.gameObject.GetCancellationTokenOnDestroy())
                        .Forget();
                }
            }
        }
        
        private void OnDrawGizmos()
        {
            // Editor gizmo: draws a line to the lock-on target's body while that target still
            // exists.
            if (this._lockOnTarget != null)
            {
                if (this._lockOnTarget.IsExist())
                {
                    Gizmos.DrawLine(this.transform.position, this._lockOnTarget.GetAimBodyPosition);
                }
            }
        }

        /// <summary>
        /// Called every player-control tick. A weak or mad state resends its enter command each
        /// tick. With no state, a new one is chosen in order: mad buff, madness potion buff, light
        /// night-mad, story mad, and otherwise an optional weak buff.
        /// </summary>
        private void UpdateSpecialState()
        {
            var specialState = this.Character.SpecialState;

            switch (specialState)
            {
                case Weak weak:
                    CallStateTrans((int)State_MomCmd.WeakEnter);
                    if (IsSneaking)
                    {
                        CancelSneak();
                    }

                    break;
                case Mad mad:
                    CallStateTrans((int)State_MomCmd.MadEnter);
                    if (IsSneaking)
                    {
                        CancelSneak();
                    }

                    break;
                case null:
                    {
                        if (GetMadBuff() is { } madBuff)
                        {
                            this.Character.SpecialState = new BuffMad(MemberType.Anling, madBuff);
                        }
                        else if (GetMadPoisonBuff() is { } madPosionBuff)
                        {
                            this.Character.SpecialState = new BuffMad(MemberType.Anling, madPosionBuff);
                        }
                        else if (AnlingService.GetNightMadState() == NightMadStateType.NightMadLight)
                        {
                            var tuple = this.Character.CalculateMadAndWeakDuration();
                            var weakDuration = tuple.Item1;
                            var madDuration = tuple.Item2;

                            // Night madness starts only if it has not been entered today. PreSleep
                            // clears that flag.
                            if (!this.Character.hasEnterNightMadToday)
                            {
                                // A positive mad duration gives NightMad. Zero or less skips
                                // straight to DeadWeak for the weak duration.
                                if (madDuration > 0)
                                {
                                    this.Character.SpecialState = new NightMad(madDuration, weakDuration);
                                }
                                else
                                {
                                    this.Character.SpecialState = new DeadWeak(weakDuration);
                                }
                            }
                        }
                        else if (AnlingService.CheckIsStateChangeMad())
                        {
                            this.Character.SpecialState = new StoryMad();
                        }
                        else
                        {
                            if (GetWeakBuff() is { } weakBuff)
                            {
                                this.Character.SpecialState = new BuffWeak(MemberType.Anling, weakBuff);
                            }

                            // Transition is sent whether or not a weak buff was found, so the
                            // StateController settles back to a normal state.
                            CallStateTrans((int)State_MomCmd.Transition);
                        }

                        break;
                    }
            }
        }

        private void OnWeakStart(object[] obj)
        {
            // Only the first DeadWeak in tutorial mode shows the tutorial dialog. Its callback
            // then opens the yarn conversation.
            if (obj[0] is DeadWeak && GameStateService.CurrentGameMode == GameModeType.Tutorial &&
                !this.Character.firstWeak)
            {
                this.Character.firstWeak = true;
                GameUI.Instance.Dialog.Show("Dialog_Tutorial")
                    .SendData(new object[]
                    {
                        "Tutorial_Virus",
                        new Action(() =>
                        {
                            GameUI.Instance.Dialog.Show("Dialog_YarnConversation")
                                .SendData(new object[] { firstWeakYarnProgram, firstWeakYarnNode });
                        })
                    });
            }

            // The weak subtitle is shown on every weak start, tutorial or not.
            UIService.GetSubtitleBuilder().WithContent(Language.GetTheTranslation(motherPerformStateConfig.tipKey_EnterWeak))
                .WithTimer(motherPerformStateConfig.time_TipShow);
        }

        private void OnMadStart(object[] obj)
        {
            // Mad characters drop the right-hand item first, so attacks fall back to the unarmed
            // path.
            UnEquipRightHand();
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.Anling_EnterMadState);

            if (this.Character.SpecialState is NightMad)
            {
                // The subtitle key depends on which member is the main player.
                UIService.ShowSubtitle(WorldService.GetMainPlayerType() == MemberType.Anling
                    ? Language.GetTheTranslation(motherPerformStateConfig.tipKey_EnterMadness)
                    : Language.GetTheTranslation("UI/Tip/Mom_StateTurning_Madness"));
            }
        }

        public override Anling Get_NewActor()
        {
            Anling anling = new Anling();
            // Defaults for a new save: 12 bag slots and the starting level.
            anling.baseBagSlotCount = 12;
            anling.CurrentLevelId = "AnLing_House_L1";

            // The State attribute ranges from 0 to 3 and starts at 0.
            anling.state = new GameUserAttribute("State");
            anling.state.finalMinValue = 0;
            anling.state.savedMaxValue = 3;
            anling.state.CurrentValue = 0f;

            return anling;
        }


        /// <summary>
        /// Adjusts the base walk speed additively. For example, base 1.0, a ReduceMovementSpeedBuff
        /// at count 2 with config 0.1 gives 0.8, one FastMoveBuff with 3 empty slots at 0.1 adds
        /// 0.3 for 1.1, and mad 0.2 leaves 0.9. The result is then capped at maxMoveSpeed, with no
        /// lower bound here.
        /// </summary>
        protected override float RecalculateMainPlayerWalkSpeed(int emptySlotCount)
        {
            var walkSpeed = base.RecalculateMainPlayerWalkSpeed(emptySlotCount);
            var totalFastMoveBuffIncreaseRate = 0.0f;

            var buffs = this.Character.Buffs;

            foreach (var currentBuff in buffs)
            {
                string buffSource = currentBuff.BuffSource;

                // FastMoveBuff contributions are only summed here and are capped after the loop.
                if (currentBuff.GetBuffId() == "FastMoveBuff")
                {
                    totalFastMoveBuffIncreaseRate +=
                        emptySlotCount * speedIncreaseRatePerSlot;
                }


                // The two sneaking buffs apply only while sneaking.
                if (IsSneaking)
                {
                    if (currentBuff.GetBuffId() == "ReduceMovementSpeedWhenSneaking")
                    {
                        walkSpeed -= sneakingMoveSpeedReduceRate.Value;
                    }

                    if (currentBuff.GetBuffId() == "IncreaseMovementSpeedWhenSneaking")
                    {
                        var increasePercent =
                            AnlingService.GetSymptomConfigFloat(buffSource, "提高移动速度百分比");
                        walkSpeed += increasePercent;
                    }
                }

                var reduceMovementSpeedPercent =
                    AnlingService.GetSymptomConfigFloat("AnoxiaOverload", "移动速度降低百分比");
                // The penalty grows with each stack recorded in accumulateCount.
                if (currentBuff is ReduceMovementSpeedBuff reduceMovementSpeedBuff)
                {
                    walkSpeed -= reduceMovementSpeedPercent * reduceMovementSpeedBuff.accumulateCount;
                }

                if (currentBuff.GetBuffId() == "IncreaseMovementSpeed")
                {
                    var increasePercent =
                        AnlingService.GetSymptomConfigFloat(buffSource, "提高的移动速度百分比");
                    walkSpeed += increasePercent;
                }

                // IncreaseMovementSpeedBuff carries its own bonus, unlike IncreaseMovementSpeed,
                // which reads the symptom config.
                if (currentBuff is IncreaseMovementSpeedBuff increaseMovementSpeedBuff)
                {
                    walkSpeed += increaseMovementSpeedBuff.increasePercent;
                }
            }

            totalFastMoveBuffIncreaseRate =
                Mathf.Clamp(totalFastMoveBuffIncreaseRate, 0, fastMoveBuffMaxIncreaseRate);

            walkSpeed += totalFastMoveBuffIncreaseRate;

            if (IsMad)
            {
                walkSpeed -= madReduceMoveSpeedPercent;
            }

            if (walkSpeed > SingletonData.PlayerConfig.maxMoveSpeed)
            {
                walkSpeed = SingletonData.PlayerConfig.maxMoveSpeed;
            }

            return walkSpeed;
        }

        /// <summary>
        /// Uses the low-state run speed. The multiplier 1 plus the adjustment is floored at 0. For
        /// example, an adjustment of -0.3 with speed 2 and scale 1 gives 1.4.
        /// </summary>
        public override float GetWalkSpeed()
        {
            var adjustPercent = 1f + GetMovementSpeedAdjustPercent();
            if (adjustPercent < 0)
            {
                adjustPercent = 0;
            }

            return motherPerformStateConfig.runSpeed_LowState * adjustPercent * CharacterService.MoveSpeedScale;
        }

        /// <summary>
        /// Same formula as GetWalkSpeed but with the normal run speed. Input movement outside
        /// aiming uses this value.
        /// </summary>
        public override float GetRunSpeed()
        {
            var adjustPercent = 1f + GetMovementSpeedAdjustPercent();
            if (adjustPercent < 0)
            {
                adjustPercent = 0;
            }

            return motherPerformStateConfig.runSpeed_Normal * adjustPercent * CharacterService.MoveSpeedScale;
        }


        public void Reload(InputAction.CallbackContext context)
        {
            // A left click over the HUD is treated as a UI click, not as reload input.
            if (context.action.activeControl.displayName == "Left Button" &&
                InputService.CheckMouseHoverHud())
            {
                return;
            }

            if (!CheckCanReload())
            {
                return;
            }

            // A reload is requested only for a magazine weapon that is not full and has ammo in
            // the common inventory. The Normal to Reload transition picks up the request on a
            // later tick.
            if (CurrentWeapon is RangeWeaponBehaviour rangeWeaponBehaviour && !rangeWeaponBehaviour.MagazineFull &&
                InventoryService.CommonInventory.GetCanProvideCount(rangeWeaponBehaviour.BulletItemId) > 0)
            {
                TriggerReload();
            }
            else if (CurrentWeapon is ChainsawWeaponBehaviour chainsawWeaponBehaviour &&
                     !chainsawWeaponBehaviour.MagazineFull &&
                     InventoryService.CommonInventory.GetCanProvideCount(chainsawWeaponBehaviour.BulletItemId) > 0)
            {
                TriggerReload();
            }
        }

        private void CalculateAndApplyVelocity(float deltaTime)
        {
            // Input is read every frame, even when it will not move the character.
            _moveInput = GetMoveInput();

            var state = StateController.GetCurrentState();

            var specialCommand = HasCommand();

            // Move mode needs the Normal top state with a normal, weak or madness controller
            // state, or aiming. Any command or stun turns it off, leaving the agent velocity to
            // other code.
            var normal = _stateMachine.ActiveState.name == "Normal" && (state is State_Normal ||
                                                                        state is State_Weak ||
                                                                        state is State_Madness);
            _isWASDMoveMode = (normal || Aiming) && !specialCommand && !IsStun;

            State_Madness madState = state as State_Madness;

            if (_isWASDMoveMode)
            {
                // Reset first, so releasing the input stops the character apart from wind.
                _velocity = Vector3.zero;
                if (_moveInput.sqrMagnitude > 0)
                {
                    Vector3 inputMoveDirection = new Vector3(_moveInput.x, 0, _moveInput.y);
                    if (madState != null)
                    {
                        // Madness rotates the input by the state's random direction, so the
                        // controls feel scrambled.
                        inputMoveDirection = Quaternion.LookRotation(madState.RandomDirection, Vector3.up) *
                                             inputMoveDirection;
                    }

                    Vector3 camForward = Vector3.forward;
                    if (mainCamera != null && mainCamera.Value != null)
                    {
                        camForward = mainCamera.Value.transform.forward;
                    }

                    // The camera forward is flattened and normalized, so a pitched camera does not
                    // slow or tilt the movement.
                    Vector3 flatCamForward = camForward;
                    flatCamForward.y = 0;
                    flatCamForward = flatCamForward.normalized;
                    _targetDirection = Quaternion.LookRotation(flatCamForward, Vector3.up) * inputMoveDirection;
                    _targetDirection = _targetDirection.normalized;
                    float moveSpeed;

                    if (Aiming)
                    {
                        // While aiming, the direction turns by a fixed step per frame and the
                        // speed comes from the weapon.
                        _currentDirection =
                            Vector3.RotateTowards(_currentDirection, _targetDirection,
                                rotateSpeed * deltaTime, 0.1f);
                        moveSpeed = this.WeaponMoveSpeed;
                    }
                    else
                    {
                        // The turn step grows with the square of the angle: pi times (angle/180)
                        // squared, times deltaTime times 40, clamped to 0.1 to pi. At 90 degrees
                        // with deltaTime 0.02 this is about 0.63 radians. A 10-degree gap uses the
                        // 0.1 floor.
                        var angle = Vector3.Angle(_targetDirection, _currentDirection);
                        var argument = (float)(Math.PI * ((angle / 180) * (angle / 180)));
                        argument = argument * Time.deltaTime * 40;
                        argument = Mathf.Clamp(argument, 0.1f, (float)Math.PI);
                        _currentDirection =
                            Vector3.RotateTowards(_currentDirection, _targetDirection, argument, 0.1f)
                                .normalized;
                        moveSpeed = GetRunSpeed();
                    }

                    _velocity = _currentDirection * moveSpeed;
                }

                if (windChecker != null)
                {
                    // Wind is added after the speed is applied, so it pushes even a standing
                    // character.
                    _velocity += windChecker.WindVelocity;
                }

                // Writing the velocity directly drives the agent without a path.
                _navAgent.velocity = _velocity;
            }
        }

        protected override void OnPlayerControlFixedUpdate()
        {
            base.OnPlayerControlFixedUpdate();
            StateController.GetCurrentState(0);

            UpdateCancelCurrentCommand();

            // Sneaking shrinks the search radius by the service's sneak multiplier.
            var searchRadiusScale = 1f;
            if (IsSneaking)
            {
                searchRadiusScale *= CharacterService.GetSearchRadiusMulti_Sneak();
            }

            searchTargetCtrl.ChangeSizeMulti(searchRadiusScale);
            // Concealment or HostileByHumans make the character stinky. Smell search is turned off
            // while stinky or while HiddenBreath is present.
            IsStinky = CheckHasSmellPotionBuff() || HasBuff("HostileByHumans");

            // Poisoned exactly mirrors the presence of VenomPoolBuff.
            if (this.HasBuff("VenomPoolBuff"))
            {
                this.IsPoisoned = true;
            }
            else
            {
                this.IsPoisoned = false;
            }


            searchTargetCtrl.EnableSearchTarget(SearchSourceType.Smell, !IsStinky && !HasBuff("HiddenBreath"));

            // Keeps the visuals in step with the data: a right-hand object with no weapon in the
            // service slot is destroyed.
            if (RightHandEquipment != null)
            {
                if (AnlingService.GetEquipmentItemReference(EquipmentSlotType.Weapon).Equals(ItemReference.Null))
                {
                    Destroy(RightHandEquipment.gameObject);
                    rightHandEquipment = null;
                }
            }

            if (!IsDying)
            {
                var coughBuff = GetBuff("Cough") as CoughBuff;
                // canCough is consumed before coughing, so one buff tick gives one cough.
                if (coughBuff != null && coughBuff.canCough)
                {
                    coughBuff.canCough = false;
                    var buffSource = coughBuff.BuffSource;
                    var buffSourceType = AnlingService.GetBuffSourceLevel(coughBuff);
                    TryBuffCough(buffSource, buffSourceType);
                }
            }

            UpdateObstacleAvoidance();

            bool nowStun = IsStun;
            // Mad characters shed stun at once. Otherwise the stun effect plays or stops to match
            // IsStun.
            if (IsMad && IsStun)
            {
                RemoveBuff("Stun");
            }
            else if (nowStun)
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

            // Walk speed is recalculated last, so it sees this tick's special-state changes.
            UpdateHoldHands();
            AimModuleUpdate();
            UpdateSpecialState();
            RecalculateMainPlayerWalkSpeed();
        }

        protected override GameObject GetSneakingAssaultTarget()
        {
            // Assumes a lock-on target exists. Null from GetLockOnTarget would throw here.
            return GetLockOnTarget().Entity;
        }

        protected override Transform GetWeaponParentNode()
        {
            // Weapons attach to this object when no weapon node was found.
            if (weaponNode == null)
            {
                return transform;
            }

            return weaponNode;
        }

        protected override void ApplyMoveBackEffect(float deltaTime)
        {
            var deltaMove = _moveBackEffect.direction * (_moveBackEffect.speed * deltaTime);
            // Moving through the agent keeps the knock-back on the NavMesh.
            NavAgent.Move(deltaMove);
        }

        public override void OnBePushedStart()
        {
            // A push only counts while struggling in a zombie catch. It switches that catch to
            // BePushBack.
            if (_stateMachine.ActiveState.name == "CaughtByZombie")
            {
                if (caughtByZombieState.State.ActiveState.name == "Struggle")
                {
                    caughtByZombieState.State.RequestStateChange("BePushBack", true);
                }
            }
        }

        public override void OnDamage(IAttackDamage damage)
        {
            // Untargetable states, such as cheat mode, dying, rail cart or carousel, ignore the
            // whole hit.
            if (!CanBeAttack)
            {
                return;
            }

            if (damage is AttackDamage atkDamage)
            {
                var cachedHp = atkDamage.DamageValue;

                var adjustDelta = AnlingService.GetDamageTakenAdjustValue();
                var adjustPercent = AnlingService.GetDamageTakenAdjustPercent();
                var rate = DifficultyService.GetDamageTakenRate();

                // Flat adjustment first, then percent, then difficulty. For example, 10 damage
                // with +2, +50 percent and rate 1 gives 18. Negative results are floored at 0.
                var damageValue = (cachedHp + adjustDelta) * (1 + adjustPercent) * rate;
                if (damageValue < 0)
                {
                    damageValue = 0;
                }

                // With immunity on, HP is untouched, but buffs, catching, effects and events below
                // still apply.
                if (!CharacterService.CharacterImmunityToDamage)
                {
                    var codyPlayer = CharacterService.GetCody();
                    if (codyPlayer != null)
                    {
                        float transferRate = 0;

                        // ShareDamageBuff rates on the partner are summed and clamped to 1. For
                        // example, 0.3 plus 0.4 moves 70 percent of 18, which is 12.6, to the
                        // partner and leaves 5.4 here.
                        foreach (var buff in GameWorldBase.Instance.cody.Buffs)
                        {
                            if (buff is ShareDamageBuff shareBuff)
                            {
                                transferRate += shareBuff.Rate;
                            }
                        }

                        transferRate = Mathf.Clamp(transferRate, 0, 1f);
                        var amount = damageValue * transferRate;
                        if (amount > 0)
                        {
                            codyPlayer.OnDamage(new AttackDamage(null, codyPlayer.Position, amount));
                            damageValue -= amount;
                        }
                    }


                    var hp = GetAttributeValue("Hp") - damageValue;
                    // A mad character cannot drop below 1 HP from a hit. HP is set to 1 directly.
                    if (IsMad && hp < 1f)
                    {
                        SetAttributeValue("Hp", 1f);
                    }
                    else
                    {
                        AddAttributeValue("Hp", -damageValue, AttributeChangeType.Attack,
                            damage.Attacker?.GetAttackerId);
                    }
                }

                RemoveSmellPotionBuffIfHave();

                // Stun is added only if not already stunned, caught or mad. Every other buff from
                // the hit is always added.
                foreach (var buff in atkDamage.Buffs)
                {
                    if (buff.GetBuffId() == "Stun")
                    {
                        if (!HasBuff("Stun") && !IsCaught() && !IsMad)
                        {
                            AddBuff(buff);
                        }
                    }
                    else
                    {
                        AddBuff(buff);
                    }
                }

                if (atkDamage.IsCatch())
                {
                    var attacker = damage.Attacker as Character;

                    if (attacker != null)
                    {
                        //攻击者自己也是被捕获状态，就会取消伤害的捕获
                        if (attacker is ICatcherTarget { CatchContext: not null })
                        {
                            return;
                        }
                    }

                    if (CatchContext != null)
                    {
                        return;
                    }

                    var catcher = attacker as ICatcher;
                    if (catcher != null && CanBeCaught)
                    {
                        // A blind attacker cannot start a catch.
                        if ((attacker as IEnemyController).GetEffectStateController.IsBlind)
                        {
                            return;
                        }
                        
                        bool catchKnife = false;
                        // When a knife is carried, the first one found loses 1 endurance and the
                        // catch is told a knife was used.
                        var knifeItemRefs = InventoryService.CommonInventory?.BeginQuery()
                            .Where(CommonInventory.CheckSlotIsKnife)
                            .EndQuery();
                        if (knifeItemRefs != null && knifeItemRefs.Count > 0)
                        {
                            knifeItemRefs[0].ChangeEndurance(-1);
                            catchKnife = true;
                        }

                        new ZombieCatchContext(catcher, this, true, catchKnife).CatchStart();
                    }
                }

                var attackTargetType = this.AttackTargetType;

                Damages.PlayHitEffect(this, attackTargetType, atkDamage.AtkEffectType, atkDamage.HitPosition,
                    atkDamage.HitDir, atkDamage.AttachedTarget);

                if (beAttackedEvent != null)
                {
                    beAttackedEvent.Raise(gameObject);
                }

                var attacker1 = damage.Attacker;
                var isCatch = damage.IsCatch();
                EventService.Trigger(beAttackEvent.Value, gameObject, attacker1, isCatch);
                SetDamageInfo(atkDamage.HitDir.normalized,
                    atkDamage.FromPosition.PointBehindTarget(transform), 1);
                // A hit interrupts the character only when the running command is interruptable,
                // or with no command only in Normal, or in Attack when attacks can be interrupted.
                // The hurt sound plays either way.
                bool giveUp = true;
                if (CurrentCommand is { Running: true })
                {
                    giveUp = CurrentCommand is IInterruptableCommand;
                }
                else
                {
                    if (_stateMachine.ActiveState.name == "Attack")
                    {
                        if (!AttackCanBeInterrupt)
                        {
                            giveUp = false;
                        }
                    }
                    else
                    {
                        giveUp = _stateMachine.ActiveState.name == "Normal";
                    }
                }

                if (giveUp)
                {
                    OnHurt();
                    SoundsManager.PlayHurtSound(Position);
                }
                else
                {
                    SoundsManager.PlayHurtSound(Position);
                }

                EventService.Trigger("MainPlayerOnDamage");
                CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.MomBird, false);
                
                if (damage.Attacker is INPC)
                {
                    CodyAffectionEventService.CallCodyAffectionEvent(CodyAffectionEventName.MomNPC, false);
                }

                // The popup shows the damage after the partner's share, truncated to an integer.
                DamageNumberService.PopupDamageNumber((int)damageValue, damage.HitPosition);

                if (LockOnTarget != null)
                {
                    // Being hit by something other than the lock-on target clears the lock-on.
                    if (attacker1 != LockOnTarget)
                    {
                        LockOnTarget = null;
                    }
                }
            }
        }

        protected override void EquipRightHand(ItemReference itemRef)
        {
            base.EquipRightHand(itemRef);
            if (RightHandEquipment is WeaponBehaviour weapon)
            {
                var animaType = weapon.WeaponData.AnimaType;
                // Offsets are matched by the weapon's animation type. Types without an entry keep
                // the previous offsets.
                var configItem =
                    weaponOffsetConfig.Config.configItems.FirstOrDefault(x => x.animaType == animaType);
                if (configItem != null)
                {
                    overrideWeaponNodeTransformAnchor.Position = configItem.position;
                    overrideWeaponNodeTransformAnchor.Rotation = configItem.rotation;
                }

                // Equipping while aiming switches the aim pose to the new weapon's type at once.
                if (this.Aiming)
                {
                    aimState.ForceSwitchAimAnimation(animaType);
                }
            }
        }

        /// <summary>
        /// Builds the top-level machine and its nested machines, then sets Normal as the start
        /// state and initializes. Start must call this after the animators are assigned.
        /// </summary>
        private void StateMachineSetup()
        {
            _stateMachine = new CharacterStateMachine();

            normalStateMachine = new CharacterStateMachine();
            normalStateMachine.needsExitTime = false;
            // Entering Normal plays Normal on the manual animator and resets layers 1 to 3 of the
            // main animator to None. It then steps the manual animator once so the change shows at
            // once.
            normalStateMachine.onEnter = state =>
            {
                _stateAnimator.Play("Normal", 0);
                //手相关的意外状况，给下一状况打补丁处理
                if (!(Animator.GetCurrentAnimatorStateInfo(1).IsName("None")))
                {
                    Animator.Play("None", 1);
                }

                if (!(Animator.GetCurrentAnimatorStateInfo(2).IsName("None")))
                {
                    Animator.Play("None", 2);
                }

                if (!(Animator.GetCurrentAnimatorStateInfo(3).IsName("None")))
                {
                    Animator.Play("None", 3);
                }

                _stateAnimator.Update(Time.fixedDeltaTime);
            };

            // Each logic tick advances the disabled animator by the fixed time step.
            normalStateMachine.onLogic = sate =>
            {
                _stateAnimator.Update(Time.fixedDeltaTime);
            };
            // Leaving Normal also ends sneaking.
            normalStateMachine.onExit = state =>
            {
                _stateAnimator.Play("none");
                _stateAnimator.Update(Time.fixedDeltaTime);
                if (IsSneaking)
                {
                    CancelSneak();
                }
            };
            _specialIdleCooldown = new Cooldown(10f);

            // The idle child state ensures the locomotion animation and starts the special-idle
            // cooldown. Its logic plays the special idle when standing still with low attributes
            // after the cooldown, and fades it out on movement, on clip end or on exit.
            normalStateMachine.AddState("Normal", state =>
            {
                var animatorStateInfo = AnimaController.GetCurrentAnimatorStateInfo(0);

                if (!animatorStateInfo.IsName("mom_movement_empty") && !animatorStateInfo.IsName("Normal"))
                {
                    AnimaController.Play("mom_movement_empty", 0);
                }

                _specialIdleCooldown.EnterCooldown();
            }, state =>
            {
                // Standing still means an exactly zero input velocity.
                var idle = _velocity.magnitude == 0;

                if (idle && _specialIdleState == null && _specialIdleCooldown.OverTime(Time.fixedDeltaTime) &&
                    CharacterService.MainPlayerIsLowAttribute)
                {
                    _specialIdleState = animancer.Play(specialIdle);
                    _specialIdleCooldown.Interval = UnityEngine.Random.Range(5f, 10f);
                    _specialIdleCooldown.EnterCooldown();
                }

                if (_specialIdleState != null)
                {
                    if (!idle || _specialIdleState.NormalizedTime >= 1f)
                    {
                        _specialIdleState.StartFade(0f);
                        _specialIdleState = null;
                    }
                }
            }, state =>
            {
                if (_specialIdleState != null)
                {
                    _specialIdleState.StartFade(0f);
                    _specialIdleState = null;
                }
            });

            UseItemStateSetup(normalStateMachine);

            // Reload clears the request, picks the clip by item id (handgun by default), plays it
            // on the upper-body layer and shows the bar. The magazine is refilled on exit. The
            // final true argument together with the canExit check lets it leave only after 90
            // percent of the clip.
            normalStateMachine.AddState("Reload", state =>
            {
                _triggerReload = false;

                var clip = handgunReload;
                if (CurrentWeapon is ItemBoundWeaponBehaviour itemBoundWeaponBehaviour)
                {
                    switch (itemBoundWeaponBehaviour.Item.itemId)
                    {
                        case "Item_Weapon_Range_Handgun_T01":
                            clip = handgunReload;
                            break;
                        case "Item_Weapon_Range_Shotgun_T01":
                            clip = shotgunReload;
                            break;
                        case "Item_Weapon_Melee_Chainsaw_T01":
                            clip = chainsawReload;
                            break;
                    }
                }

                _reloadAnimancerState = _upperBodyLayer.Play(clip);

                SoundPlayer.PlayOneShot("event:/SFX/Weapons/Guns/Reload", transform.position);

                reloadProgressBar.Show();
            }, state =>
            {
                // Asks the weapon to stay visible every tick of the reload.
                if (CurrentWeapon != null)
                {
                    CurrentWeapon.RequestVisible();
                }

                reloadProgressBar.SetProgress(_reloadAnimancerState.NormalizedTime);
            }, state =>
            {
                _reloadAnimancerState.StartFade(0f, 0.25f);
                if (RightHandEquipment is IWeaponWithMagazine rangeWeapon)
                {
                    rangeWeapon.Reload();
                }

                reloadProgressBar.Hide();
            }, state =>
            {
                if (_reloadAnimancerState.NormalizedTime > 0.9f)
                {
                    return true;
                }

                return false;
            }, true);

            // The automatic reload starts in the idle child state when requested or when the
            // magazine is empty, but only if ammo exists in the common inventory.
            normalStateMachine.AddTransition("Normal", "Reload", t =>
            {
                if (!CheckCanReload())
                {
                    return false;
                }

                if (RightHandEquipment is IWeaponWithMagazine rangeWeapon)
                {
                    if (_triggerReload || rangeWeapon.MagazineEmpty)
                    {
                        if (InventoryService.CommonInventory.GetCanProvideCount(rangeWeapon.BulletItemId) > 0)
                        {
                            return true;
                        }
                    }

                    return false;
                }

                return false;
            });
            normalStateMachine.AddTransition("Reload", "Normal");


            // Hurt plays hurt_1 from the start and can leave after 0.4 s.
            normalStateMachine.AddState("Hurt", state => { AnimaController.Play(GetAnimName("hurt_1"), 0, 0); },
                null, null, state => state.timer.Elapsed > 0.4f, true);

            normalStateMachine.AddTransition("Hurt", "Normal");

            // Normal becomes both the start child and the top-level Normal state.
            normalStateMachine.SetStartState("Normal");
            _stateMachine.AddState("Normal", normalStateMachine);

            AssaultStateSetup();
            HelpPartnerStateSetup();
            DyingStateSetup();

            _stateMachine.AddState("DriveRailCart", driveRailCartState.State);

            CaughtByZombieStateSetup();
            // The zombie-struggle animation runs on Animancer and is faded out when the struggle
            // state exits.
            caughtByZombieStruggleState.onEnter += state =>
            {
                _holdZombieAnimancerState = animancer.Play(holdZombieTranslation);
            };
            caughtByZombieStruggleState.onExit += state =>
            {
                Debug.Log("caughtByZombieStruggleState.onExit");
                _holdZombieAnimancerState.StartFade(0f);
                _holdZombieAnimancerState = null;
            };
            caughtByZombieBePushBackState.onEnter += state =>
            {
                AnimatorProxy.animator.Play("mom_normal_hurt_2");
            };
            // The push-back state ends the zombie catch after 2.233 s.
            caughtByZombieBePushBackState.onLogic = state =>
            {
                var hstate = state as Undying.HFSM.State;
                if (hstate != null && hstate.timer.Elapsed > 2.233f)
                {
                    caughtByZombieState.State.RequestStateChange("Exit", true);
                }
            };

            CaughtByInsectStateSetup();
            caughtByInsectStruggleState.onEnter = state => { AnimaController.CrossFade("StruggleInsect", 0.1f); };
            caughtByInsectStruggleFreeState.onEnter =
                state =>
                {
                    Debug.Log("播放Timeline");
                    Animator.CrossFade("StruggleFreeInsect", 0.1f);
                };
            // Once the struggle-free state has lasted 0.2 s and layer 0 passes 95 percent, the
            // insect catch's exit animator is marked finished.
            caughtByInsectStruggleFreeState.onLogic =
                state =>
                {
                    var context = CatchContext as InsectCatchContext;
                    if (context != null && caughtByInsectStruggleFreeState.State.timer.Elapsed > 0.2f)
                    {
                        if (Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.95f)
                        {
                            var exitAnimator = context.CatchExitAnimator as InsectStruggleFreeExitCatchAnimator;
                            if (exitAnimator != null)
                            {
                                exitAnimator.SetFinished();
                            }
                        }
                    }
                };

            // The evil-vine catch turns off the agent, shows the QTE and listens for QTE input. It
            // plays the push-back once, updates progress, and on exit clears the catch and
            // restores everything. It may leave once there is no catch or the catch has ended.
            _stateMachine.AddState("CaughtByEvilVine",
                state =>
                {
                    _evilVinePushBackAnimPlayed = false;
                    _navAgent.enabled = false;
                    AnimatorProxy.CrossFade("mom_normal_evilvine_caught", 0.1f);
                    evilVineCatchQteUI.Show();
                    InputService.PlayerInput.MainPlayer.QTE.performed += OnEvilVineQTE;
                },
                state =>
                {
                    var evilVineCatchContext = CatchContext as EvilVineCatchContext;
                    if (evilVineCatchContext != null && evilVineCatchContext.PushBacked &&
                        !_evilVinePushBackAnimPlayed)
                    {
                        AnimatorProxy.CrossFade("mom_be_push_back", 0.1f);
                        _evilVinePushBackAnimPlayed = true;
                    }

                    if (evilVineCatchContext != null)
                    {
                        evilVineCatchQteUI.SetInnerProgress(evilVineCatchContext.CatchRemainTimeNormalized);
                    }
                },
                state =>
                {
                    CatchContext = null;
                    _navAgent.enabled = true;
                    evilVineCatchQteUI.Hide();
                    InputService.PlayerInput.MainPlayer.QTE.performed -= OnEvilVineQTE;
                }, state => { return CatchContext == null || CatchContext.Ended; }, true);
            _stateMachine.AddTransition("CaughtByEvilVine", "Normal");

            // Attack sub-machine: it clears movement on entry, can leave only from Exit, and
            // forces Exit when asked to leave.
            var attackStateMachine = new CharacterStateMachine();
            attackStateMachine.needsExitTime = true;
            attackStateMachine.onEnter = state => { ClearMoveVelocity(); };

            attackStateMachine.onExit = state =>
            {
                if (attackStateMachine.ActiveState.name != "Exit")
                {
                    attackStateMachine.RequestStateChange("Exit", true);
                }
            };

            attackStateMachine.canExit = state => { return attackStateMachine.ActiveState.name == "Exit"; };

            attackStateMachine.AddState("Aim", aimState.State);
            attackStateMachine.SetStartState("Aim");

            attackStateMachine.AddState("Attack", attackState.State);


            // Aim becomes Attack when the attack module has an attack. Attack returns to Aim while
            // aiming is allowed and held.
            attackStateMachine.AddTransition("Aim", "Attack", t => attackModule.HasAttack);
            attackStateMachine.AddTransition("Attack", "Aim", t =>
            {
                bool canAim = CheckCanAim();
                var aimPressed = PlayerInputSystem.Instance.Aim;
                return canAim && aimPressed;
            });
            // Moving the stick above 0.1 ends an attack early when the attack state allows exit. A
            // second, unconditional Attack to Exit transition follows it.
            attackStateMachine.AddTransition("Attack", "Exit", t =>
            {
                if (_moveInput.magnitude > 0.1f && attackState.CheckAllowExit())
                {
                    return true;
                }

                return false;
            }, true);
            attackStateMachine.AddTransition("Attack", "Exit");

            _stateMachine.AddState("Attack", attackStateMachine);

            // Attack is entered when aim is held and attacks are allowed, or when the module
            // already holds an attack queued by DoFire.
            _stateMachine.AddTransition("Normal", "Attack", t =>
            {
                var canEnterAttack = CheckCanEnterAttack();
                var aimPressed = PlayerInputSystem.Instance.Aim;
                if (canEnterAttack && aimPressed)
                {
                    return true;
                }

                if (attackModule.HasAttack)
                {
                    return true;
                }

                return false;
            });
            // From Aim, the top machine returns to Normal when aiming is no longer allowed or
            // aimState reports NotHoldOverTime.
            _stateMachine.AddTransition("Attack", "Normal", t =>
            {
                if (attackStateMachine.ActiveState.name == "Aim")
                {
                    if (!CheckCanAim())
                    {
                        return true;
                    }

                    if (aimState.NotHoldOverTime)
                    {
                        return true;
                    }
                }

                return false;
            }, true);

            _stateMachine.AddTransition("Attack", "Normal");

            // Entering Heartache consumes the heartbeat request.
            heartacheState.onEnter = state => { _needHeartache = false; };
            _stateMachine.AddState("Heartache", heartacheState.State);

            _stateMachine.AddTransition("Normal", "Heartache", t => _needHeartache);
            _stateMachine.AddTransition("Heartache", "Normal");

            PushCarouselStateSetup();
            // The Dead state forces HP to 0, plays the death animation and sound, and turns off
            // the agent. It is entered from any state once the character data reports Dead.
            _stateMachine.AddState("Dead",
                state =>
                {
                    SetAttributeValue("Hp", 0);
                    AnimaController.CrossFade("mom_normal_die", 0.1f);
                    SoundsManager.PlayMomDieSound(transform.position);
                    NavAgent.enabled = false;
                });
            _stateMachine.AddTransitionFromAny("Dead", t => _character.Dead, true);

            // PushCar leaves when the shoot input is released. It feeds the aim direction and the
            // camera-relative move to the pushed object and picks the push animation from the
            // object's speed and the leg controller's axes.
            _stateMachine.AddState("PushCar",
                state =>
                {
                    Debug.Log("Enter PushCar");
                    OnEnterPushCar();
                },
                state =>
                {
                    if (Service.InputService.PlayerInput.MainPlayer.Shoot.ReadValue<float>() == 0)
                    {
                        _stateMachine.RequestStateChange("Normal", false);
                    }

                    var lockInfo = GetLockOnInfo();
                    var lockDir = new Vector3(lockInfo._v, 0, lockInfo._h);
                    var move = PlayerInputSystem.Instance.Move;
                    var moveDir = new Vector3(move.x, 0, move.y);
                    var camForward = Vector3.forward;
                    if (mainCamera != null && mainCamera.Value != null)
                    {
                        camForward = mainCamera.Value.transform.forward;
                    }

                    var flatCamForward = camForward;
                    flatCamForward.y = 0;
                    flatCamForward = flatCamForward.normalized;
                    var worldMoveDir = Quaternion.LookRotation(flatCamForward, Vector3.up) * moveDir;

                    if (PushingTarget == null)
                    {
                        return;
                    }

                    PushingTarget.TargetDirection = lockDir;
                    PushingTarget.Move = worldMoveDir.normalized;

                    // Nearly stationary: sideways input beyond 0.1 picks a side push, otherwise
                    // hold.
                    if (PushingTarget.Velocity.sqrMagnitude < 0.01f)
                    {
                        if (legControl._horizontal > 0.1f)
                        {
                            if (!AnimatorProxy.IsName("mom_normal_push_right"))
                            {
                                
                                AnimatorProxy.CrossFade("mom_normal_push_right", 0.1f);
                            }
                        }
                        else if (legControl._horizontal < -0.1f)
                        {
                            if (!AnimatorProxy.IsName("mom_normal_push_left"))
                            {
                                
                                AnimatorProxy.CrossFade("mom_normal_push_left", 0.1f);
                            }
                        }
                        else
                        {
                            if (!AnimatorProxy.IsName("mom_normal_push_hold"))
                            {
                                
                                AnimatorProxy.CrossFade("mom_normal_push_hold", 0.1f);
                            }
                        }
                    }
                    else
                    {
                        // Moving with vertical input between -0.5 and 0.5: sideways direction
                        // wins, then forward or backward.
                        if (legControl._vertical <= 0.5f && legControl._vertical >= -0.5f)
                        {
                            if (legControl._horizontal > 0)
                            {
                                if (!AnimatorProxy.IsName("mom_normal_push_right"))
                                {
                                    
                                    AnimatorProxy.CrossFade("mom_normal_push_right", 0.1f);
                                }
                            }
                            else if (legControl._horizontal < 0)
                            {
                                if (!AnimatorProxy.IsName("mom_normal_push_left"))
                                {
                                    
                                    AnimatorProxy.CrossFade("mom_normal_push_left", 0.1f);
                                }
                            }
                            else if (legControl._vertical > 0)
                            {
                                if (!AnimatorProxy.IsName("mom_normal_push_foward"))
                                {
                                    
                                    AnimatorProxy.CrossFade("mom_normal_push_foward", 0.1f);
                                }
                            }
                            else if (legControl._vertical < 0)
                            {
                                if (!AnimatorProxy.IsName("mom_normal_push_backward"))
                                {
                                    
                                    AnimatorProxy.CrossFade("mom_normal_push_backward", 0.1f);
                                }
                            }
                        }
                        else
                        {
                            // Strong vertical input picks forward or backward only.
                            if (legControl._vertical > 0)
                            {
                                if (!AnimatorProxy.IsName("mom_normal_push_forward"))
                                {
                                    
                                    AnimatorProxy.CrossFade("mom_normal_push_forward", 0.1f);
                                }
                            }
                            else if (legControl._vertical < 0)
                            {
                                if (!AnimatorProxy.IsName("mom_normal_push_backward"))
                                {
                                    
                                    AnimatorProxy.CrossFade("mom_normal_push_backward", 0.1f);
                                }
                            }
                        }
                    }
                },
                state =>
                {
                    Debug.Log("Exit PushCar");
                    OnExitPushCar();
                });

            _stateMachine.SetStartState("Normal");
            _stateMachine.Init();
        }

        public bool CheckCanReload()
        {
            // Reloading is allowed only from the idle child of Normal and not while chopping a
            // tree.
            if (_stateMachine.ActiveState != normalStateMachine)
            {
                return false;
            }

            if (normalStateMachine.ActiveState.name != "Normal")
            {
                return false;
            }

            if (CurrentCommand is GeneralCommand { CommandType: "InteractData_CutTree", Running: true })
            {
                return false;
            }

            return true;
        }

        private void UpdateObstacleAvoidance()
        {
            // Avoidance is turned off while the partner is assist-moving during a running command,
            // and while dying or in a rescue.
            var open = true;
            if (CurrentCommand is { Running: true })
            {
                if (CharacterService.GetPartnerPlayer() is IPartnerCody cody)
                {
                    if (cody.IsAssistMoving)
                    {
                        open = false;
                    }
                }
            }

            if (IsDying || Rescuing || BeRescuing)
            {
                open = false;
            }

            var obstacleAvoidanceType = open
                ? ObstacleAvoidanceType.HighQualityObstacleAvoidance
                : ObstacleAvoidanceType.NoObstacleAvoidance;
            // Written only when it changes.
            if (NavAgent.obstacleAvoidanceType != obstacleAvoidanceType)
            {
                NavAgent.obstacleAvoidanceType = obstacleAvoidanceType;
            }
        }

        private void RegisterServiceImpl()
        {
            // Static service delegates now point at this instance, so service calls reach this
            // controller.
            AnlingService.CheckAnlingIsLookingAtCodyImpl = CheckIsLookingAtCody;
            AnlingService.CheckCanUnarmedAttackImpl = CheckCanUnarmedAttack;
            AnlingService.EnterStateChangeMadImpl = EnterStateChangeMad;
        }

        private bool CheckIsLookingAtCody()
        {
            return lookController.LookEnable;
        }

        protected  override void OnBind()
        {
            // Seeds the previous position so the first Velocity reading is not measured from the
            // origin.
            _lastFramePos = transform.position;
            _navAgent = GetComponent<NavMeshAgent>();
            init_attack_detects();
            shootButtonEvent.OnEvent += OnShootButton;
            emptyHandWeaponInstance.SetOwner(this.gameObject);
            emptyHandWeaponInstance.AddIgnoreLayer(LayerMask.NameToLayer("Character"));
            // The unarmed and knife weapons send hits through the same path as equipped melee
            // weapons, with no extra damage factor.
            emptyHandWeaponInstance.OnHitTargetEvent += (attackTarget, hitPos) =>
            {
                OnWeaponHitTarget(emptyHandWeaponInstance, attackTarget, hitPos, 0f);
            };
            normalKnifeWeaponInstance.OnHitTargetEvent += (attackTarget, hitPos) =>
            {
                OnWeaponHitTarget(normalKnifeWeaponInstance, attackTarget, hitPos, 0f);
            };
            // Tied to this object's destroy token, so the setup stops if the object is destroyed.
            WaitAndSetupAsync(this.gameObject.GetCancellationTokenOnDestroy()).Forget();
        }

        private async UniTaskVoid WaitAndSetupAsync(CancellationToken token)
        {
            // Without a weapon node name no weapon is restored.
            if (string.IsNullOrEmpty(_weaponNodeName))
            {
                return;
            }

            // Waits frame by frame for GamePlaying. It gives up if the state becomes Prepared or
            // play mode ends.
            while (GameStateService.CurrentGameState != GameState.GamePlaying)
            {
                token.ThrowIfCancellationRequested();
                if (GameStateService.CurrentGameState == GameState.Prepared ||
                    !Application.isPlaying)
                {
                    return;
                }

                await Task.Yield();
            }

            // Waits for the inventory to finish initializing before the saved weapon is read.
            if (InventorySystem.Instance != null)
            {
                while (!InventorySystem.Instance.Initialized)
                {
                    token.ThrowIfCancellationRequested();
                    await Task.Yield();
                }
            }

            var equipmentItemRef = this.Character.GetEquipmentItemReference(EquipmentSlotType.Weapon);
            if (!equipmentItemRef.Equals(ItemReference.Null))
            {
                Equip(equipmentItemRef, EquipmentSlotType.Weapon);
            }

            // Unity's destroyed-object check: stop if the object died while waiting.
            if (this == null)
            {
                return;
            }

            // Sends command 0 to the StateController once the saved equipment has been restored.
            StateController.CallStateTrans(0);

            RefreshStalkingAssaultCondition();
        }

        private void OnDestroy()
        {
            shootButtonEvent.OnEvent -= OnShootButton;
            EventService.UnRegister("InventoryItemEnduranceTurnZero", OnInventoryItemEnduranceTurnZero);
        }

        private void OnUpdate()
        {
            // Animation and charging run before _lastFramePos is updated for this frame.
            OnUpdate_Animation(Time.deltaTime);
            OnUpdate_Charging();
            _lastFramePos = transform.position;
            UpdateSlowMotion();
            // Stalking-assault conditions are refreshed only when the inventory has changed.
            if (InventoryService.CommonInventory.IsDirty)
            {
                RefreshStalkingAssaultCondition();
            }

            _helpCodyCooldown.OverTime(Time.deltaTime);


            // The leg controller is updated every frame that OnUpdate runs.
            legControl.OnUpdate();
        }

        private void UpdateSlowMotion()
        {
            if (_slowMotionTimer > 0)
            {
                _slowMotionTimer -= Time.deltaTime;
            }
        }

        private void OnUpdate_Animation(float deltaTime)
        {
            var anim = AnimatorProxy.animator;
            var sneak = IsSneaking ? 1 : 0;
            // The sneak blend moves toward 1 or 0 at 10 per second.
            var sneaking = Mathf.MoveTowards(anim.GetFloat("mm_Sneak"), sneak, deltaTime * 10);
            anim.SetFloat("mm_Sneak", sneaking);
            if (IsSneaking)
            {
                anim.SetFloat("mm_multiFactor", motherPerformStateConfig.animSpeed_Sneak);
            }

            var isStunning = IsStun;
            anim.SetFloat(Stun, isStunning ? 1 : 0);

            // The walk/run blend is the agent's speed divided by its configured speed, damped over
            // 0.1 s.
            var walkOrRun = _navAgent.velocity.magnitude / _navAgent.speed;

            anim.SetFloat("mm_walkOrRun", walkOrRun, 0.1f, deltaTime);
            // The locomotion playback scale follows the speed adjustment and is clamped to 0 to 2.
            var finalScale =
                Mathf.Clamp((1f + GetMovementSpeedAdjustPercent()) * CharacterService.MoveSpeedScale, 0, 2.0f);
            anim.SetFloat(LocomotionAnimantionSpeedScale, finalScale);

            var condition1 = _stateMachine.ActiveState.name == "Normal";
            var condition2 = _stateMachine.ActiveState.name == "Attack" &&
                             (this.attackModule.ActiveAttack?.CanExit == true ||
                              this.attackModule.ActiveAttack?.Finished == true);
            var condition3 = _stateMachine.ActiveState.name == "Attack" && this.attackModule.ActiveAttack == null;

            // The weapon-node override is on in Normal, and in Attack when no attack is active or
            // the active one can exit or has finished. Otherwise it blends off.
            var targetValue = condition1 || condition2 || condition3 ? 1 : 0;

            _overrideWeaponNodeWeight =
                Mathf.MoveTowards(_overrideWeaponNodeWeight, targetValue, deltaTime * 10f);
            overrideWeaponNodePosition.weight = _overrideWeaponNodeWeight;
            overrideWeaponNodeRotation.weight = _overrideWeaponNodeWeight;
        }

        private LockOnInfo GetLockOnInfo()
        {
            var info = new LockOnInfo();
            // The mouse ray gives a unit horizontal direction: atan2 of the x and z offsets
            // rotates (0,0,1). A target straight along +x gives 90 degrees, so _v is 1 and _h is
            // 0.
            if (PlayerInputSystem.Instance.IsMouseRightButtonPressed)
            {
                Vector2 mousePos = PlayerInputSystem.Instance.MousePosition;
                Ray ray = mainCamera.Value.ScreenPointToRay(mousePos);
                if (!Physics.Raycast(ray, out var hitInfo, 50, touchPanelLayer))
                {
                    return info;
                }

                var posTarget = hitInfo.point;
                var posCur = transform.position;
                var deltaX = (posTarget.x - posCur.x);
                var deltaZ = (posTarget.z - posCur.z);
                var degree = Mathf.Atan2(deltaX, deltaZ) * Mathf.Rad2Deg - 0.0f;
                var normalizedDir = new Vector3(0.0f, 0.0f, 1.0f);
                normalizedDir = Quaternion.AngleAxis(degree, new Vector3(0.0f, 1.0f, 0.0f)) * normalizedDir;
                info._v = normalizedDir.x;
                info._h = normalizedDir.z;
                info._hvValid = true;
            }
            else
            {
                var aimDirection = PlayerInputSystem.Instance.AimDirection;
                var aimDir = new Vector3(aimDirection.x, 0f, aimDirection.y);
                // The stick path is camera-relative and not normalized. It is valid only when the
                // stick's squared length exceeds 0.1.
                var targetDir = Quaternion.AngleAxis(mainCamera.Value.transform.eulerAngles.y, Vector3.up) *
                                aimDir;
                info._v = targetDir.x;
                info._h = targetDir.z;
                info._hvValid = aimDirection.sqrMagnitude > 0.1f;
            }

            return info;
        }

        private void OnShootButton(Void a)
        {
            var hasEnterAttack = CheckCanEnterAttack();
            if (CurrentWeapon != null)
            {
                // With nothing loaded and none in the inventory, an out-of-fuel or out-of-ammo
                // bubble shows even when no attack follows.
                if (CurrentWeapon is IWeaponWithMagazine peep)
                {
                    if (InventoryService.CommonInventory.GetCanProvideCount(peep.BulletItemId) +
                        peep.BulletCount == 0)
                    {
                        if (peep.BulletItemId == "Item_Material_Gasoline_T01")
                        {
                            DialogueService.ShowOutOfGasolineBubble();
                        }
                        else
                        {
                            DialogueService.ShowOutOfAmmoBubble(MemberType.Anling);
                        }
                    }
                }
            }

            if (!hasEnterAttack)
            {
                return;
            }


            // A full charge makes this a power attack.
            bool isPowerAttack = ChargeProgress >= 1f;
            string firstAttackId = String.Empty;
            IAttackTarget atkTarget = null;
            // An explicit lock-on target wins. Otherwise assisted aim picks one from this
            // position, and it may be null.
            var attackTarget = this._lockOnTarget as IAttackTarget;

            if (attackTarget != null)
            {
                atkTarget = attackTarget;
            }
            else
            {
                var assistTarget = CalculateAssistAimTarget(transform.position) as IAttackTarget;
                if (assistTarget != null)
                {
                    atkTarget = assistTarget;
                }
            }

            var isDownAttack = CheckShouldDownAttack(atkTarget);

            WeaponBehaviour currentWeapon = null;
            // Mad characters never use the held weapon. They fall back to unarmed only when
            // CheckCanUnarmedAttack allows it.
            if (CurrentWeapon != null && !IsMad)
            {
                currentWeapon = CurrentWeapon;
                if (currentWeapon != null)
                {
                    firstAttackId = GetFirstAttackIdByAnimaType(currentWeapon, isPowerAttack, firstAttackId,
                        isDownAttack);
                }
            }

            if (currentWeapon == null && CheckCanUnarmedAttack())
            {
                currentWeapon = emptyHandWeaponInstance;
                firstAttackId = isPowerAttack ? "EmptyHandPowerAttack" : "EmptyHandAttack";
            }

            if (currentWeapon == null)
            {
                return;
            }

            if (currentWeapon.WeaponData == null)
            {
                return;
            }

            if (!currentWeapon.CheckAttackCondition())
            {
                return;
            }

            DoFire(currentWeapon, firstAttackId, atkTarget, isPowerAttack, isDownAttack);
        }

        /// <summary>
        /// Maps a weapon animation type and the power and down flags to the attack id that starts
        /// the combo. Unknown types return the incoming id unchanged, which is empty from
        /// OnShootButton.
        /// </summary>
        static string GetFirstAttackIdByAnimaType(WeaponBehaviour weapon, bool isPowerAttack, string firstAttackId,
            bool isDownAttack)
        {
            switch (weapon.WeaponData.AnimaType)
            {
                case WeaponAnimaType.OneHandCommon:
                    if (isPowerAttack)
                    {
                        firstAttackId = isDownAttack ? "OneHandedWeaponPowerAttackDown" : "OneHandedWeaponPowerAttack";
                    }
                    else
                    {
                        firstAttackId = isDownAttack ? "OneHandedWeaponAttackDown" : "OneHandedWeaponAttack1";
                    }

                    break;
                case WeaponAnimaType.TwoHandCommon:
                    if (isPowerAttack)
                    {
                        firstAttackId = isDownAttack ? "TwoHandedWeaponPowerAttackDown" : "TwoHandedWeaponPowerAttack";
                    }
                    else
                    {
                        firstAttackId = isDownAttack ? "TwoHandedWeaponAttackDown" : "TwoHandedWeaponAttack";
                    }

                    break;
                // The normal pistol attack has no down variant.
                case WeaponAnimaType.PistolCommon:
                    if (isPowerAttack)
                    {
                        firstAttackId = isDownAttack ? "HandGunPowerAttackDown" : "HandGunPowerAttack";
                    }
                    else
                    {
                        firstAttackId = "HandGunAttack";
                    }

                    break;
                case WeaponAnimaType.ShotGun:
                    if (isPowerAttack)
                    {
                        firstAttackId = isDownAttack ? "ShotGunPowerAttackDown" : "ShotGunPowerAttack";
                    }
                    else
                    {
                        firstAttackId = isDownAttack ? "ShotGunAttackDown" : "ShotGunAttack";
                    }

                    break;
                case WeaponAnimaType.Knife:
                    firstAttackId = isPowerAttack
                        ? (isDownAttack ? "KnifeAttackPowerDown" : "KnifeAttackPower")
                        : (isDownAttack
                            ? "KnifeAttackDown1"
                            : "KnifeAttack1");
                    break;
                case WeaponAnimaType.WarSword:
                    firstAttackId = isPowerAttack
                        ? (isDownAttack ? "WarSwordWeaponPowerAttackDown" : "WarSwordWeaponPowerAttack")
                        : (isDownAttack
                            ? "WarSwordWeaponAttackDown"
                            : "WarSwordWeaponAttack1");
                    break;

                // The wooden fish always uses one attack id whatever the flags.
                case WeaponAnimaType.WoodenFish:
                    firstAttackId = "WoodenFish";
                    break;
                case WeaponAnimaType.WoodenSword:
                    firstAttackId = isPowerAttack
                        ? (isDownAttack ? "WoodSwordPowerAttackDown" : "WoodSwordPowerAttack")
                        : (isDownAttack
                            ? "WoodSwordAttackDown"
                            : "WoodSwordAttack1");
                    break;
                case WeaponAnimaType.TwoHandChainSaw:
                    firstAttackId = isPowerAttack
                        ? (isDownAttack ? "ChainsawPowerAttackDown" : "ChainsawPowerAttack")
                        : (isDownAttack
                            ? "ChainsawAttackDown"
                            : "ChainsawAttack");
                    break;
            }

            return firstAttackId;
        }


        public bool LockInteraction
        {
            set
            {
                _lockInteraction = value;
                Debug.Log($"设置{this.name}的交互锁:{_lockInteraction}");
            }
        }

        public override bool Aiming
        {
            get
            {
                // Used as a readiness guard: before Awake nothing counts as aiming.
                if (_stateController == null)
                {
                    return false;
                }

                // Aiming means the Attack sub-machine's active child is the aim state.
                if (_stateMachine.ActiveState is StateMachine { name: "Attack" } attackState)
                {
                    return attackState.ActiveState == aimState.State;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the nearest detector parent, measured on the XZ plane, among detectors currently
        /// targeting this transform. It returns null when none are.
        /// </summary>
        public override Transform GetEnemyTarget()
        {
            var detectingMeList = searchTargetCtrl.GetDetectingMeList();

            var mindistance = float.MaxValue;
            Transform minTransform = null;

            foreach (var searchDetect in detectingMeList)
            {
                if (searchDetect.CurrTargetTrans == this.transform)
                {
                    var distance = SF.SUtils.GetDistance_XZ(searchDetect.transform.parent, this.transform);
                    if (distance < mindistance)
                    {
                        mindistance = distance;
                        minTransform = searchDetect.transform.parent;
                    }
                }
            }

            return minTransform;
        }

        public float GetFrameOverTime()
        {
            return Time.deltaTime;
        }

        public override async UniTask MoveTo(Vector3 targetPos, float moveSpeed, float stopDistance,
            CancellationToken cancellationToken)
        {
            // The agent is reset and warped to its current position before the new destination and
            // speed are set.
            EnableSpeStateAvoidance(true);
            _navAgent.stoppingDistance = stopDistance;
            _navAgent.ResetPath();
            _navAgent.Warp(transform.position);
            _navAgent.SetDestination(targetPos);
            _navAgent.speed = moveSpeed;
            // Waits until the path has been computed.
            while (_navAgent.pathPending)
            {
                await Task.Yield();
            }

            float timer = 0;
            bool arrived = false;

            // Loops each frame until the remaining distance is within the stopping distance,
            // cancellation arrives, or 60 s pass. Cancelling retargets the current position.
            while (!arrived)
            {
                _navAgent.isStopped = false;
                if (cancellationToken.IsCancellationRequested)
                {
                    _navAgent.SetDestination(transform.position);
                    break;
                }

                timer += Time.deltaTime;
                // After 60 s it logs an error and returns.
                if (timer > 60f)
                {
                    Debug.LogError("超时,60秒仍未到达目的地");
                    return;
                }

                if (_navAgent.remainingDistance <= _navAgent.stoppingDistance)
                {
                    arrived = true;
                }

                await Task.Yield();
            }

            // On arrival or cancellation the path is cleared and special avoidance is turned off
            // again.
            _navAgent.ResetPath();
            EnableSpeStateAvoidance(false);
        }

        public bool IsMad
        {
            get
            {
                if (this.Character == null)
                {
                    return false;
                }

                // Mad means the character's Mad reference is set. With no character it is false.
                return this.Character.Mad != null;
            }
        }

        public void Applause()
        {
            // Played without a cancellation token.
            applauseAnimationPlayer.Play(default, this);
        }

        private bool CheckHasSmellPotionBuff()
        {
            var isStinky = false;
            var anling = GameWorldBase.Instance?.anling;
            if (anling is not null)
            {
                // Any ConcealmentBuff counts as a smell potion.
                foreach (var buff in anling.Buffs)
                {
                    if (buff is ConcealmentBuff concealmentBuff)
                    {
                        isStinky = true;
                    }
                }
            }

            return isStinky;
        }

        private void RemoveSmellPotionBuffIfHave()
        {
            var anling = GameWorldBase.Instance?.anling;
            if (anling is not null)
            {
                // Removes only the first ConcealmentBuff found. Called after taking damage and
                // after a hitting attack.
                for (var i = 0; i < anling.Buffs.Count; i++)
                {
                    if (anling.Buffs[i] is ConcealmentBuff concealmentBuff)
                    {
                        anling.Buffs.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sums the straight segments between path corners. For example, corners (0,0,0), (3,0,0)
        /// and (3,0,4) give 7. It is false when the agent is off or no path is found.
        /// </summary>
        private bool CheckHelpCodyDistance()
        {
            var pos = CharacterService.GetCody().GetTransform().position;
            float distance = 0;
            if (_navAgent.isActiveAndEnabled && _navAgent.CalculatePath(pos, _queryPath))
            {
                var corners = _queryPath.corners;
                for (int i = 1; i < corners.Length; i++)
                {
                    distance += Vector3.Distance(corners[i - 1], corners[i]);
                }

                var maxDistance = SingletonData.PlayerConfig.HelpCody_MaxDistance;
                return distance <= maxDistance;
            }

            return false;
        }

        private async UniTask CallPartnerAsync(CancellationToken token)
        {
            var t = transform;
            // Sound and shout effect play before the call animation is awaited.
            SoundService.PlaySFX3DOneShot("event:/VO/Anling/Gameplay/Cody_danger", Position);
            FXService.CreateAnyFX("VFX_Gameplay_CodyShout", t.position, t);
            await callPartnerAnimationPlayer.Play(token, this);
            DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CallPartner, "Call");
            var cody = CharacterService.GetCody();
            if (cody != null)
            {
                // When the partner is farther away than the set distance, an inform tells the
                // player that the partner is around.
                if (Vector3.Distance(cody.Position, Position) > tipCodyThereMaxDistance.Value)
                {
                    UIService.ShowInform(nameof(Inform.CodyIsAround));
                }
            }
        }

        private void UpdateCancelCurrentCommand()
        {
            // The flag is raised while any dialog is open and cleared on the first tick without
            // one.
            if (GameUI.Instance != null && GameUI.Instance.Dialog.ShowingDialogCount > 0)
            {
                cantCancelFlag = true;
                return;
            }

            if (cantCancelFlag)
            {
                cantCancelFlag = false;
            }
        }

        public override bool IsDying => _character?.isDying ?? false;

        /// <summary>
        /// Clears the dying flag, then adds HP through AddAttributeValue, so a CantHeal buff blocks
        /// the HP part.
        /// </summary>
        public override void RecoverFromDying()
        {
            GameWorldBase.Instance.anling.isDying = false;
            AddAttributeValue("Hp", rescueRecoverHp,
                AttributeChangeType.GM);
        }

        /// <summary>
        /// These helpers classify an item by the weapon database's animation type. An item with no
        /// weapon data is none of the three.
        /// </summary>
        bool CheckIsOneHandWeapon(string itemId)
        {
            var weaponData = weaponDatabase.GetWeaponData(itemId);
            if (weaponData == null)
            {
                return false;
            }

            return weaponData.AnimaType == WeaponAnimaType.OneHandCommon ||
                   weaponData.AnimaType == WeaponAnimaType.Knife ||
                   weaponData.AnimaType == WeaponAnimaType.WoodenSword;
        }

        bool CheckIsTwoHandWeapon(string itemId)
        {
            var weaponData = weaponDatabase.GetWeaponData(itemId);
            if (weaponData == null)
            {
                return false;
            }

            return weaponData.AnimaType == WeaponAnimaType.TwoHandCommon ||
                   weaponData.AnimaType == WeaponAnimaType.WarSword ||
                   weaponData.AnimaType == WeaponAnimaType.TwoHandChainSaw;
        }

        bool CheckIsGun(string itemId)
        {
            var weaponData = weaponDatabase.GetWeaponData(itemId);
            if (weaponData == null)
            {
                return false;
            }

            return weaponData.AnimaType == WeaponAnimaType.PistolCommon ||
                   weaponData.AnimaType == WeaponAnimaType.ShotGun;
        }

        /// <summary>
        /// Unarmed attacking is allowed by the weapon-degradation effect, by RemnantsOfHumanity
        /// while mad, or by the UnarmedAttack buff.
        /// </summary>
        private bool CheckCanUnarmedAttack()
        {
            if (HasEffect("PhysicalDegradation_Weapons"))
            {
                return true;
            }

            if (IsMad)
            {
                if (HasEffect("RemnantsOfHumanity"))
                {
                    return true;
                }
            }

            if (HasBuff("UnarmedAttack"))
            {
                return true;
            }

            return false;
        }

        private void EnterStateChangeMad()
        {
            // Marks the world character for a story-driven change to madness and shows the
            // matching subtitle.
            var anling = GameWorldBase.Instance.anling;
            if (anling != null)
            {
                anling.stateChangeMad = true;
            }

            UIService.ShowSubtitle(LanguageService.GetTranslation("UI/Tip/Mom_StateTurning_Madness"));
        }

        public override bool CheckCanEatFood(ItemReference itemRef)
        {
            // Mad characters fail here, because CanUseItem is false while mad.
            if (!CanUseItem)
            {
                return false;
            }
            
            // Higher levels include the lower lists. For example, level 2 checks lists 2 and 1,
            // and level 3 checks all three.
            if (this.GetBuff("CantUseFoodBuff") is CantUseFoodBuff { } cantUseFoodBuff)
            {
                if (cantUseFoodBuff.level > 2)
                {
                    if (foodListLevel3.List.Contains(itemRef.ItemId))
                    {
                        return false;
                    }
                }

                if (cantUseFoodBuff.level > 1)
                {
                    if (foodListLevel2.List.Contains(itemRef.ItemId))
                    {
                        return false;
                    }
                }

                if (cantUseFoodBuff.level > 0)
                {
                    if (foodListLevel1.List.Contains(itemRef.ItemId))
                    {
                        return false;
                    }
                }
            }

            if (this.HasBuff("CantUseFreshFood") && freshFoodList.List.Contains(itemRef.ItemId))
            {
                return false;
            }

            if (this.HasBuff("CantUseDecayFood") && decayFoodList.List.Contains(itemRef.ItemId))
            {
                return false;
            }

            return base.CheckCanEatFood(itemRef);
        }

        public override bool CanUseItem
        {
            get
            {
                // Madness blocks item use before the base rules are checked.
                if (this.IsMad)
                {
                    return false;
                }

                return base.CanUseItem;
            }
        }

        public override bool CheckCanEquipItem(ItemReference itemRef)
        {
            var itemId = itemRef.ItemId;
            var slot = ItemService.GetItemEquipSlotType(itemId);
            if (slot == null)
            {
                return false;
            }

            // Weapons are checked against gun, one-hand and two-hand ban buffs and the
            // AnlingCanUse flag. Armor is never allowed, and the raincoat is refused in the light
            // slot.
            switch (slot)
            {
                case EquipmentSlotType.Weapon:
                {
                    var item = ItemService.GetItemPrototypeByItemId(itemId);
                    if (CheckIsGun(itemRef.ItemId) && HasBuff("CantUseHandgun"))
                    {
                        return false;
                    }

                    if (CheckIsOneHandWeapon(itemRef.ItemId) && HasBuff("CantUseOneHandWeapon"))
                    {
                        return false;
                    }

                    if (CheckIsTwoHandWeapon(itemRef.ItemId) && HasBuff("CantUseTwoHandWeapon"))
                    {
                        return false;
                    }

                    var canUse = true;
                    var weaponData = item.GetWeaponData();
                    if (weaponData != null && !weaponData.AnlingCanUse)
                    {
                        canUse = false;
                    }

                    if (!canUse)
                    {
                        return false;
                    }

                    break;
                }
                case EquipmentSlotType.Armor:
                {
                    return false;
                }
                case EquipmentSlotType.Light:
                {
                    if (itemId == "Item_Tools_Raincoat_T01")
                    {
                        return false;
                    }

                    break;
                }
            }

            // An item that is already equipped cannot be equipped again.
            if (Character.CheckItemIsEquipped(itemRef))
            {
                return false;
            }

            var _item = ItemService.GetItemPrototypeByItemId(itemId);
            // Items that track endurance need more than 0 endurance.
            if (_item.CheckWithEndurance())
            {
                if (itemRef.Endurance <= 0)
                {
                    return false;
                }
            }

            return true;
        }

        public override Animator Animator => AnimatorProxy.animator;

        public override void OnInteractOptionInteract(InteractOptionInstance option,
            CancellationTokenSource tokenSource)
        {
            // While mad and holding the CanControlBodyWhenMad buff, interaction is refused and an
            // inform with the symptom's title and icon is shown.
            var madBuff = GetBuff("CanControlBodyWhenMad");
            if (this.IsMad && madBuff != null)
            {
                var buffSource = madBuff.BuffSource;
                var buffSourceType = AnlingService.GetBuffSourceLevel(madBuff);
                var name = AnlingService.GetSymptomTitle(buffSource, buffSourceType);
                var icon = AnlingService.GetSymptomIcon(madBuff.BuffSource);
                UIService.ShowInformWithSprite("BuffBanBehavior", new[] { name }, icon);
                return;
            }

            base.OnInteractOptionInteract(option, tokenSource);
        }

        public override float GetInteractTargetFoundDistance()
        {
            // The buff shrinks the distance for finding interaction targets from 10 to 1.
            if (HasBuff("ReduceInteractPointFoundDistance"))
            {
                return 1f;
            }

            return 10f;
        }

        public override bool TryReleaseCat(ItemReference itemRef)
        {
            var token = new CancellationTokenSource();
            // Pushed without CheckCanPushCommand, so this always reports success.
            PushCommand(new InterruptableGeneralCommand(this, null)
            {
                CommandType = "PlaceTrapCommand",
                LazyTask = UniTask.Lazy(() => { return ReleaseCatAsync(itemRef, token.Token); }),
                CancelTokenSource = token
            });
            return true;
        }

        public override bool CanHoldHands
        {
            get
            {
                if (_stateMachine == null)
                {
                    return false;
                }

                // Hand-holding is allowed only in Normal or PushCar, and never while aiming,
                // attacking, caught, running a command, dying, dead or mad.
                if (_stateMachine.ActiveState.name != "Normal" && _stateMachine.ActiveState.name != "PushCar")
                {
                    return false;
                }

                if (Aiming || IsAttacking() || IsCaught() || HasCommand() ||
                    IsDying || Dead || IsMad)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Steps one frame along a nav path. The path is recomputed only when the destination moves
        /// more than 0.1. Movement toward the steering target is capped at its distance, for
        /// example speed 3 and 0.02 s gives 0.06. It returns true within stopDistance of the path
        /// end.
        /// </summary>
        public override bool MoveToward(Vector3 destination, float speed, float deltaTime,
            float stopDistance)
        {
            var navMeshAgent = _navAgent;
            if (!navMeshAgent.isActiveAndEnabled)
            {
                return false;
            }

            if (Vector3.Distance(destination, _pathInfo.Destination) > 0.1f)
            {
                if (CalculatePath(destination, _pathInfo.Path))
                {
                    navMeshAgent.ResetPath();
                    _pathInfo.Destination = destination;
                    _pathInfo.CornerCount = _pathInfo.Path.GetCornersNonAlloc(_pathInfo.Corners);
                    navMeshAgent.SetPath(_pathInfo.Path);
                }
            }

            var currPos = transform.position;
            var steeringTarget = navMeshAgent.steeringTarget;
            var direction = steeringTarget - currPos;
            var moveDir = direction.normalized;

            var actDist = speed * deltaTime;
            if (actDist > direction.magnitude)
            {
                actDist = direction.magnitude;
            }

            navMeshAgent.Move(moveDir * actDist);

            if (moveDir.magnitude > 0f)
            {
                moveDir.y = 0f;
                // Turns toward the horizontal move direction at 360 degrees per second.
                transform.rotation =
                    Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(moveDir, Vector3.up),
                        360f * deltaTime);
            }

            Debug.DrawLine(currPos, currPos + moveDir);

            if (Vector3.Distance(transform.position, _pathInfo.PathEndPos) <=
                stopDistance)
            {
                navMeshAgent.ResetPath();
                return true;
            }

            return false;
        }

        public override bool CalculatePath(Vector3 destination, NavMeshPath path)
        {
            return _navAgent.CalculatePath(destination, path);
        }

        public override bool CanStalkingAssault(bool ignoreLockOn)
        {
            // Needs a knife and sneaking. Unless told to ignore lock-on, the locked target must
            // also be an enemy that has not actively found this character and that can be reached.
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
                var lockOnEnemy = GetLockOnTarget();
                if (lockOnEnemy == null)
                {
                    return false;
                }

                var enemy = lockOnEnemy as IEnemyController;
                if (enemy == null)
                {
                    return false;
                }

                if (enemy is ISearchDetectorProvider searchDetectorProvider)
                {
                    if (searchDetectorProvider.GetSearchDetector.GetCurrentDetectState ==
                        SearchDetectState.Active_Found &&
                        enemy.CheckTargetIsFound(this.gameObject))
                    {
                        return false;
                    }
                }


                if (!CheckCanArrive(lockOnEnemy.GetAimBodyPosition))
                {
                    return false;
                }
            }

            return true;
        }

        public override void TrySneak()
        {
            if (!IsSneaking)
            {
                // CantSneaking blocks starting to sneak only while HP is below its maximum.
                var buff = GetBuff("CantSneaking");
                if (buff != null && Hp < AnlingService.GetAttributeRange("Hp").y)
                {
                    AnlingService.ShowBanBehaviourInform(buff.BuffSource, AnlingService.GetBuffSourceLevel(buff));
                    return;
                }
            }

            // Outside the normal controller state an inform is shown, but the base TrySneak still
            // runs.
            if (!(_stateController.GetCurrentState() is State_Normal))
            {
                UIService.ShowInform(nameof(Inform.RefuseSneak));
            }

            base.TrySneak();
        }

        public override void PreSleep()
        {
            base.PreSleep();
            // Sleeping re-enables night madness for the next day and clears any special state.
            this.Character.hasEnterNightMadToday = false;
            GameWorldBase.Instance.anling.SpecialState = null;
        }

        private float GetFoodEffectAdjustValue(string itemId, string attributeId)
        {
            return AnlingService.GetFoodEffectAdjustValue(itemId, attributeId);
        }

        public override float GetFoodEffectAdjustPercent(string itemId, string attributeId)
        {
            return AnlingService.GetFoodEffectAdjustPercent(itemId, attributeId);
        }

        private async UniTask VomitingAsync(CancellationToken token)
        {
            // The animation must finish uncancelled before any attribute changes.
            await vomitingAnimationPlayer.Play(token, this);

            if (token.IsCancellationRequested)
            {
                return;
            }

            var changeHungerValue = 0.0f;
            var changeThirstyValue = 0.0f;
            var symptomId = string.Empty;
            var languageLevel = SymptomLevelType.Severe;

            // Totals come from every VomitingWhenOpenTrash buff. The inform uses the last buff's
            // symptom and level.
            foreach (var buff in GameWorldBase.Instance.anling.Buffs)
            {
                if (buff.GetBuffId() == "VomitingWhenOpenTrash")
                {
                    symptomId = buff.BuffSource;
                    languageLevel = AnlingService.GetBuffSourceLevel(buff);
                    changeHungerValue +=
                        AnlingService.GetSymptomLevelConfigFloat(symptomId, "扣除的饥饿值", languageLevel);
                    changeThirstyValue +=
                        AnlingService.GetSymptomLevelConfigFloat(symptomId, "扣除的口渴值", languageLevel);
                }
            }

            // Both attributes change only when the hunger total is positive.
            if (changeHungerValue > 0)
            {
                AddAttributeValue("Hunger", -changeHungerValue, AttributeChangeType.GM);
                AddAttributeValue("Thirsty", -changeThirstyValue, AttributeChangeType.GM);
                AnlingService.ShowReduceHungerInform(symptomId, languageLevel, changeHungerValue);
                AnlingService.ShowReduceThirstyInform(symptomId, languageLevel, changeThirstyValue);
            }
        }

        public override string GetAttackerId => MemberType.Anling.ToString();

        private bool AttackCanBeInterrupt => !HasBuff("AttackCantBeInterrupted");

        protected override global::WeaponData GetWeaponDataInternal()
        {
            // Unarmed data takes priority over any held weapon while unarmed attacks are allowed.
            if (CheckCanUnarmedAttack())
            {
                return weaponDatabase.GetData(UnarmedAttackWeaponId);
            }

            if (CurrentWeapon != null)
            {
                return (CurrentWeapon as ItemBoundWeaponBehaviour)?.WeaponData;
            }

            return null;
        }
        
        
        
        /// <summary>
        /// 状态切换函数
        /// </summary>
        /// <param name="cmd"> 状态切换命令，参考 枚举 State_MomCmd </param>
        public int CallStateTrans(int cmd)
        {
            // Returns 0 when called before Awake has created the controller.
            if (_stateController != null)
            {
                return _stateController.CallStateTrans(cmd);
            }

            return 0;
        }

        private void TestCough()
        {
            TryBuffCough("Cough", SymptomLevelType.Severe);
        }

        private async void TryBuffCough(string symptomId, SymptomLevelType level)
        {
            // Linking to the destroy token stops the cough if this object is destroyed.
            var tokenSource = new CancellationTokenSource();
            tokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                tokenSource.Token,
                this.gameObject.GetCancellationTokenOnDestroy());
            _coughContext = new CoughContext()
            {
                Type = CoughType.Symptom,
                TokenSource = tokenSource,
                CoughTask = UniTask.Lazy(async () =>
                {
                    var title = AnlingService.GetSymptomTitle(symptomId, level);
                    var icon = AnlingService.GetSymptomIcon(symptomId);
                    UIService.ShowInformWithSprite("BuffCauseSymptoms_Cough", new[] { title }, icon);

                    await CoughAsync(tokenSource.Token);
                })
            };
            // The new context replaces any previous one before its lazy task runs.
            await _coughContext.CoughTask;
        }

        public override async void TryFogCough()
        {
            // Fog coughs happen only on levels that have poison fog.
            if (!PoisonFogService.CheckCurrentLevelHasPoisonFog())
            {
                return;
            }

            var tokenSource = new CancellationTokenSource();
            _coughContext = new CoughContext()
            {
                Type = CoughType.Fog,
                TokenSource = tokenSource,

                CoughTask = UniTask.Lazy(async () =>
                {
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.UseParticleGun,
                        "PoisonFog_Anling");

                    await CoughAsync(tokenSource.Token);
                })
            };
            await _coughContext.CoughTask;
        }

        private async UniTask CoughAsync(CancellationToken token)
        {
            var trayTr = transform;

            // The animation plays only in the Normal top state with a normal controller state and
            // no running command. The sound and effect always play.
            var playAnim = _stateMachine.ActiveState.name == "Normal" &&
                           StateController.GetCurrentState(0) is State_Normal &&
                           CurrentCommand is not { Running: true };

            var origin = trayTr.position;

            FXService.CreateAnyFX("VFX_Gameplay_Sound", origin, trayTr);
            SoundService.CreateSound("event:/SFXV2/CharBehavior/AnlingCoughing", trayTr, 10f);

            if (playAnim)
            {
                var animator = AnimatorProxy.animator;
                // Picks one of two triggers with equal chance.
                animator.SetTrigger(UnityEngine.Random.Range(0f, 1f) < 0.5 ? "Cough1" : "Cough2");
                // Waits a fixed update so the trigger is picked up, then waits out the transition
                // on layer 2.
                await UniTask.WaitForFixedUpdate();
                while (animator.IsInTransition(2))
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    await UniTask.Yield();
                }

                // Holds until 98 percent of the layer-2 clip, or until cancelled, leaving Normal
                // or tied up.
                while (animator.GetCurrentAnimatorStateInfo(2).normalizedTime < 0.98f)
                {
                    if (token.IsCancellationRequested 
                        || _stateMachine.ActiveState.name != "Normal" 
                        || StateController.GetCurrentState(0) is State_TiedUp)
                    {
                        break;
                    }

                    await UniTask.Yield();
                }
            }

            // Cleared on every exit path, so a later cough starts fresh.
            _coughContext = null;
        }

        public void OnCoughAnimationEvent()
        {
            var t = transform;
            var position = t.position;
            FXService.CreateAnyFX("VFX_Gameplay_CodyShout", position, t);
        }

        private void OnInventoryItemEnduranceTurnZero(object[] args)
        {
            // Only ItemReference payloads are handled. Each slot holding that reference is
            // emptied.
            var item = args[0];
            if (item is ItemReference)
            {
                var itemRef = (ItemReference)item;
                if (AnlingService.GetEquipmentItemReference(EquipmentSlotType.Weapon) == itemRef)
                {
                    // The position is read before unequipping, because the weapon object goes away
                    // on unequip.
                    var origin = CurrentWeapon.gameObject.transform.position;
                    UnEquip(EquipmentSlotType.Weapon);
                    FXService.CreateAnyFX("P_VFX_Gameplay_WeaponBrokenEffect", origin);
                    SoundPlayer.PlayOneShot("event:/SFX/Weapons/Weapon Break", transform.position);

                    DialogueService.ShowWeaponBreakBubble(GetMemberType());
                }

                if (AnlingService.GetEquipmentItemReference(EquipmentSlotType.Armor) == itemRef)
                {
                    UnEquip(EquipmentSlotType.Armor);
                }

                if (AnlingService.GetEquipmentItemReference(EquipmentSlotType.Light) == itemRef)
                {
                    UnEquip(EquipmentSlotType.Light);
                }
            }
        }

        protected override void ApplyFoodEffect(string itemId)
        {
            // Base food effects apply first, then the Anling-specific ones.
            base.ApplyFoodEffect(itemId);
            AnlingService.ApplyAnlingFoodEffect(itemId);
        }

        protected override bool CheckShouldIgnoreNegative(string itemId)
        {
            var isStaleFood = CheckIsStaleFood(itemId);
            var hasDecayFoodBuff = HasBuff("ConsumeDecayFoodBuff");

            // Negative effects are ignored only for stale food while ConsumeDecayFoodBuff is
            // present.
            return hasDecayFoodBuff && isStaleFood;
        }

        private bool CheckIsStaleFood(string itemId)
        {
            return decayFoodList.List.Contains(itemId);
        }

        private async UniTask ReleaseCatAsync(ItemReference itemRef, CancellationToken token)
        {
            // After the animation, the cat item is taken from the inventory and an empty cage with
            // the same count is given back. The cat is then placed at this position.
            await releaseCatAnimationPlayer.Play(token, this);
            if (InventoryService.CommonInventory.TryProvideItem(itemRef, out var item))
            {
                var catCage = ItemService.CreateItemInfo("Item_Event_CatCage_Empty_T01", item.count);
                InventoryService.CommonInventory.TryReceiveItem(catCage, out _);
                CatService.PlaceCat(this.transform.position);

                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.CatService, "ReleaseCat");
            }
        }

        /// <summary>
        /// Computes the outgoing damage, push and pause for one hit and applies it to the target.
        /// Afterwards it reports no-damage, starts slow motion and plays hit sounds.
        /// </summary>
        public override void HandleWeaponAttackTarget(WeaponBehaviour weapon, IAttackTarget attackTarget, Vector3 hitPos,
            float additionalDamageFactor)
        {
            bool isCritical = false;

            if (attackModule.ActiveAttack != null)
            {
                isCritical = attackModule.ActiveAttack.IsCritical;
            }

            AttackDamage attackDamage =
                new AttackDamage(null, Vector3.zero, 0);

            if (weapon.TryGetComponent<OverrideHurtLevel>(out var overrideHurtLevelComponent))
            {
                attackDamage.ForceHurtLevel = true;
                attackDamage.ForceHurtLevelValue = overrideHurtLevelComponent.Level;
            }

            if (attackModule.ActiveAttack != null)
            {
                attackModule.ActiveAttack.SetHit();
            }

            float attackDamageValue = 0;
            float pushBackForce = 0;
            float pauseTime = 0;
            AttackEffectType attackEffectType = AttackEffectType.Normal;
            Vector3 attackPoint = Vector3.zero;
            Vector3 attackDir = Vector3.zero;

            bool canPoison = false;
            bool canParalyzed = false;

            bool canDirectKill = false;

            // A mad attack on the partner uses a fixed configured damage aimed at a point 1 unit
            // above the partner, with no push or pause.
            if (IsMad && attackTarget.AttackTargetType == AttackTargetType.Cody)
            {
                attackDamageValue = motherPerformStateConfig.damage_madAtk;
                Vector3 targetPoint = attackTarget.Entity.transform.position;
                attackDir = (targetPoint - transform.position).normalized;
                attackPoint = targetPoint + new Vector3(0, 1.0f, 0);
            }
            else
            {
                attackPoint = hitPos;

                attackDamageValue = weapon.AttackDamage;
                pushBackForce = weapon.PushBackForce;
                pauseTime = weapon.PauseTime;
                attackEffectType = weapon.AttackEffectType;

                var weaponEquipItemReference = GetEquipment(EquipmentSlotType.Weapon);
                if (!weaponEquipItemReference.Equals(ItemReference.Null))
                {
                    var weaponItemInfo = weaponEquipItemReference.GetItemInfo();

                    if (ItemService.CheckWeaponWithPoisonDamageEffect(weaponItemInfo))
                    {
                        canPoison = true;
                    }

                    if (ItemService.CheckWeaponWithParalyzedEffect(weaponItemInfo))
                    {
                        canParalyzed = true;
                    }
                }

                // While mad, DirectKill can fire: HP must be under the configured fraction and a
                // random roll must pass the configured chance.
                if (IsMad)
                {
                    ICharacterBuff directKillBuff = GetBuff("DirectKill");
                    if (directKillBuff != null)
                    {
                        var buffSource = directKillBuff.BuffSource;
                        var lowHpPercent =
                            AnlingService.GetSymptomConfigFloat(buffSource,
                                "血量阈值百分比");
                        var directKillPercent =
                            AnlingService.GetSymptomConfigFloat(buffSource, "直接杀死概率百分比");
                        canDirectKill = CheckIsLowHp(lowHpPercent) &&
                            UnityEngine.Random.Range(0f, 1f) < directKillPercent;
                    }
                }

                var meleeWeapon = weapon as MeleeWeaponBehaviour;
                if (meleeWeapon != null)
                {
                    attackDir = meleeWeapon.HitBackDirection;
                }
                else
                {
                    // Melee weapons supply their hit-back direction. Others use this character's
                    // facing.
                    attackDir = transform.forward;
                }
            }


            _lastHitDirectKill = canDirectKill;
            var damage = attackDamageValue;

            if (canDirectKill)
            { 
                // A direct kill uses a flat 99999 and skips every factor below.
                damage = 99999f;
            }
            else
            {
                var atkPowerDelta =
                    AnlingService.GetCauseDamageAdjustValue();
                var atkPowerPercent =
                    AnlingService.GetCauseDamageAdjustPercent();
                // Flat then percent: 20 damage with +5 and +20 percent gives 30. This value
                // becomes the damage only through the active attack's modifier, so with no active
                // attack the raw weapon damage remains.
                var damageWithHumanBuff = (damage + atkPowerDelta) *
                                                       (1 + atkPowerPercent);

                if (attackModule.ActiveAttack != null)
                {
                    damage = attackModule.ActiveAttack.AttackReference.attackAsset.DamageModifier.WrapValue(damageWithHumanBuff);
                }

                float differentWeatherDamageIncreasedFactor = 0f;
                float sharpWeaponDamageIncreasedFactor = 0f;

                if (weapon is ItemBoundWeaponBehaviour boundWeaponBehaviour)
                {
                    //后天技能计算
                    //防滑系数
                    var antiSlipFactor =
                        ItemService.CalculateAntiSlipFactor(boundWeaponBehaviour.ItemRef.GetItemInfo());
                    // Weather loss is reduced by the anti-slip factor clamped to 0 to 1. For
                    // example, a 0.2 loss with 0.5 anti-slip gives 0.1, turning 30 into 27.
                    antiSlipFactor = Mathf.Clamp01(antiSlipFactor);
                    differentWeatherDamageIncreasedFactor = weapon.WeatherDamageReducedFactor * (1.0f - antiSlipFactor);
                    sharpWeaponDamageIncreasedFactor = weapon.SharpWeaponDamageIncreasedFactor;
                }

                damage *= (1.0f - differentWeatherDamageIncreasedFactor);


                int sharpWeaponDamageLevel = 0;
                float criticalExtraFactor = 0.0f;
                if (isCritical)
                {
                    if (attackTarget is IZombie)
                    {
                        criticalExtraFactor += weapon.CriticalDamageIncreasedFactorToZombie;
                    }

                    criticalExtraFactor += weapon.CriticalDamageIncreasedFactor;
                }

                float killAndKnifeExtraFactor = sharpWeaponDamageLevel != 0
                    ? weapon.ExecutionDamageIncreasedFactor
                    : 0.0f;

                bool isFinalComboAttack = false;
                if (attackModule.ActiveAttack != null)
                {
                    AttackAsset attackAsset = attackModule.ActiveAttack.AttackReference.attackAsset;
                    isFinalComboAttack = attackAsset != null && attackAsset.IsComboFinalAttack;
                }

                float finalComboDamageIncreaseFlag = isFinalComboAttack
                    ? weapon.FinalComboAttackDamageIncreasedFactor
                    : 0.0f;


                bool isDownAttack = false;
                if (attackModule.ActiveAttack != null)
                {
                    isDownAttack = attackModule.ActiveAttack.IsDown;
                }

                float downAttackExtraFactor = isDownAttack
                    ? weapon.AttackDownDamageIncreasedFactor
                    : 0.0f;

                // The extra factors are added together and applied once. For example, 27 with 0.3
                // in total becomes 35.1.
                float totalBuffFactor =
                    additionalDamageFactor + sharpWeaponDamageIncreasedFactor + killAndKnifeExtraFactor +
                    finalComboDamageIncreaseFlag + criticalExtraFactor + downAttackExtraFactor;


                damage *= (1.0f + totalBuffFactor);
            }


            var playerConfig = SingletonData.PlayerConfig;

            // Push comes from the attack's modifier when an attack is active. Critical hits on
            // zombies add the weapon's zombie push factor.
            var value = attackModule.ActiveAttack != null
                ? attackModule.ActiveAttack.AttackReference.attackAsset.PushPowerModifier.WrapValue(pushBackForce)
                : pushBackForce;

            var pushWeaponEnhanceFactorToZombie = 0f;
            if (isCritical && attackTarget is IZombie)
            {
                pushWeaponEnhanceFactorToZombie = weapon.WeaponEnhanceHitBackForceFactorToZombie;
            }

            var pushValue = value * (1.0f + pushWeaponEnhanceFactorToZombie);

            // Critical hits use the configured critical pause in place of the weapon's pause.
            var attackPause = isCritical ? playerConfig.critAtkPauseTime : pauseTime;
            var hitPause = attackModule.ActiveAttack != null
                ? attackModule.ActiveAttack.AttackReference.attackAsset.HitPauseTimeModifier.WrapValue(attackPause)
                : attackPause;

            attackDamage.SetAttackDamage(this, transform.position, damage, pushValue);
            attackDamage.Set_IsCritical(isCritical);
            attackDamage.Set_PauseTime(hitPause);
            attackDamage.AddTarget(attackTarget.Entity.transform);
            attackDamage.SetSubInfo(attackEffectType, attackPoint, attackDir, null);
            attackDamage.DamageSource = weapon;
            attackDamage.CanTriggerElbowStrike = weapon is MeleeWeaponBehaviour;
            // Slicing requires a critical hit, a slicing weapon and a random roll below its
            // probability.
            attackDamage.Slice =
                isCritical && weapon.Slice &&
                UnityEngine.Random.Range(0f, 1f) < weapon.SliceTriggerProbability;

            if (canPoison)
            {
                // A poison weapon attaches a poisoning buff whose damage is the base attack times
                // the service's poison percentage.
                var buff = BuffService.GetBuffInstance("WeaponPoisoningBuff") as PoisoningBuff;
                if (buff != null)
                {
                    buff.damage = GetWeaponData().BaseAtk * BuffService.GetPoisonDamagePercentOfWeapon();
                    buff.BuffSource = MemberType.Anling.ToString();
                    attackDamage.WithBuff(buff);
                }
            }

            if (canParalyzed)
            {
                ICharacterBuff buff = BuffService.GetBuffInstance("Paralyzed");
                buff.BuffSource = MemberType.Anling.ToString();
                attackDamage.WithBuff(buff);
            }

            attackTarget.OnDamage(attackDamage);

            // A hit that deals no damage shows a NoDamage inform, except when the damage source's
            // name marks a push weapon or the temporary help-partner knife.
            if (attackDamage.DamageValue <= 0)
            {
                bool ret = true;
                string srcDamage = attackDamage.DamageSource.ToString();
                if (srcDamage.Contains("PushWeapon") || srcDamage.Contains("TempKnifeUsedByHelpPartnerCommandState"))
                {
                    ret = false;
                }

                if (ret)
                {
                    UIService.ShowInform(nameof(Inform.NoDamage));
                }
            }
            

            if (hitPause > 0)
            {
                SlowMotion(hitPause);
            }

            // Characters and the listed creatures use the flesh-hit sounds. A target with custom
            // attacked sound uses its own event, or the critical object sound when none is set.
            var isFresh = attackTarget is ICharacter || attackTarget is InsectBehaviour || attackTarget is RavenBehaviour || attackTarget is RabbitBehaviour || attackTarget is EvilVineBehaviour;

            var isObject = false;
            ICustomizeAttackedSound audioInfoContainer = null;

            if (attackTarget is ICustomizeAttackedSound container)
            {
                isObject = true;
                audioInfoContainer = attackTarget as ICustomizeAttackedSound;
            }

            if (isCritical)
            {
                SoundPlayer.PlayOneShot(isFresh ? "event:/SFX/Weapons/Hit/HitFresh/HitFresh_Crit" :
                    isObject
                        ? (string.IsNullOrEmpty(audioInfoContainer.SoundEventName))
                            ? "event:/SFX/Weapons/Hit/HitObject/HitObject_Crit"
                            : audioInfoContainer.SoundEventName
                        : "event:/SFX/Weapons/Hit/HitObject/HitObject_Crit", transform.position);
                CameraService.CameraShake_Crit();
            }
            else
            {
                SoundPlayer.PlayOneShot(isFresh ? "event:/SFX/Weapons/Hit/HitFresh/HitFresh" :
                    isObject
                        ? (string.IsNullOrEmpty(audioInfoContainer.SoundEventName))
                            ? "event:/SFX/Weapons/Hit/HitObject/HitObject_Crit"
                            : audioInfoContainer.SoundEventName
                        : "event:/SFX/Weapons/Hit/HitObject/HitObject", transform.position);
            }

            if (audioInfoContainer != null)
            {
                // Custom-sound targets get 1 unit of hatred duration from the hit.
                audioInfoContainer.SearchTargetController.EnableHatredWithDuration(1);
            }
        }

        public override bool CheckAttackShouldHit(IAttackTarget attackTarget)
        {
            // While mad only self-hits are excluded. While sane, any player target is excluded.
            if (IsMad)
            {
                if (attackTarget == this)
                {
                    return false;
                }
            }
            else
            {
                if (attackTarget is IPlayer gameObject)
                {
                    return false;
                }
            }

            switch (attackTarget.AttackTargetType)
            {
                case AttackTargetType.Cody:
                    // The partner can be hit only while mad and without CantHurtCodyWhenMad.
                    // Friendly NPCs are never hit.
                    if (!IsMad || HasBuff("CantHurtCodyWhenMad"))
                    {
                        return false;
                    }

                    break;
                case AttackTargetType.Goodguy:
                    var comp = attackTarget as NPCController;
                    if (comp != null && NPCService.CheckIsFriendNpc(comp))
                    {
                        return false;
                    }

                    break;
            }

            return true;
        }

        public void OnKnockWoodenFish()
        {
            SoundPlayer.PlayOneShot("event:/SFX/Weapons/WoodenFish/WoodenFishHit", transform.position);
            // Reads the active attack, so this assumes one exists.
            var weaponData = attackModule.ActiveAttack.WeaponBehaviour.WeaponData;
            if (this.CurrentWeapon != null)
            {
                ShotSoundTarget(weaponData, transform.position);
            }
        }

        /// <summary>
        /// Fires the active ranged attack: it casts one ray or a shotgun fan, handles each target
        /// hit, reports each target once, and then triggers the multi-kill achievements and the
        /// sounds and effects.
        /// </summary>
        public void OnSignalAttack()
        {
            Debug.Log("OnSignalAttack");

            var weaponInstance = attackModule.ActiveAttack?.WeaponBehaviour;
            if (weaponInstance == null)
            {
                return;
            }

            var weaponData = weaponInstance.WeaponData;
            var shotRange = GameLogic_Formula.Weapon.GetDistance(weaponData);

            if (_stateMachine.ActiveState.name != "Attack")
            {
                Debug.LogError("OnSignalAttack: not in attack state");
                return;
            }

            var activeAttack = attackModule.ActiveAttack;
            if (activeAttack == null)
            {
                Debug.LogError("OnSignalAttack: attack info is null");
                return;
            }

            var isPrecisionAttack = activeAttack.IsCritical;

            var t = transform;
            // Rays start 1.2 units above the feet. A lock-on target redirects the shot to its head
            // on a precision attack, otherwise to its body.
            var muzzlePos = t.position + new Vector3(0f, 1.2f, 0f);
            var shotDir = t.forward;
            if (activeAttack != null)
            {
                var lockOnTarget = activeAttack.LockOnTarget as IAimTarget;
                if (lockOnTarget is not null)
                {
                    var targetPos = isPrecisionAttack
                        ? lockOnTarget.GetAimHeadPosition
                        : lockOnTarget.GetAimBodyPosition;
                    shotDir = (targetPos - muzzlePos).normalized;
                }
            }

            var forcePower = weaponInstance.PushBackForce;
            forcePower = activeAttack.AttackReference.attackAsset.PushPowerModifier.WrapValue(forcePower);
            var attackPower = AnlingService.GetAttackPower();

            var rayHitInfos = new List<AttackHitInfo>();
            if (weaponData.AnimaType == WeaponAnimaType.ShotGun)
            {
                var totalAngle = shotGunConfig.AngleRange;
                var raySum = shotGunConfig.RayCount;
                // The fan is split into count plus 1 gaps. For example, 30 degrees and 5 rays give
                // 5-degree steps at -10, -5, 0, 5 and 10 degrees around the shot direction.
                var divPart = raySum + 1;
                var step = (float)totalAngle / divPart;
                var firstRayDir = Quaternion.Euler(0f, -totalAngle / 2f, 0f) * Vector3.forward;
                for (int i = 0; i < raySum; i++)
                {
                    var rayParameter = shotGunConfig.GetRayConfig(i);
                    var rayOffsetDir = Quaternion.Euler(0f, step * (i + 1), 0f) * firstRayDir;
                    // Each offset is built around world forward and then rotated onto the real
                    // shot direction.
                    var finalRayDir = Quaternion.FromToRotation(Vector3.forward, shotDir) * rayOffsetDir.normalized;
                    Debug.DrawLine(muzzlePos, muzzlePos + finalRayDir * shotRange, Color.blue, 1f);
                    if (BulletRayCastTest(muzzlePos, finalRayDir, shotRange,
                            out var attackTarget, out var lineEnd))
                    {
                        rayHitInfos.Add(new AttackHitInfo()
                        {
                            AttackTarget = attackTarget,
                            Damage = attackPower * rayParameter.damageMultiplier,
                            Force = forcePower * rayParameter.pushBackForceMultiplier,
                            Position = lineEnd,
                            Direction = finalRayDir
                        });
                    }
                    else
                    {
                        lineEnd = muzzlePos + finalRayDir * shotRange;
                    }

                    CreateBulletLine(isPrecisionAttack, muzzlePos, lineEnd, shotRange);
                }
            }
            else
            {
                Debug.DrawLine(muzzlePos, muzzlePos + shotDir * shotRange, Color.red, 1f);

                Vector3 lineEnd;
                if (BulletRayCastTest(muzzlePos, shotDir, shotRange,
                        out var attackTarget, out var hitPos))
                {
                    rayHitInfos.Add(new AttackHitInfo()
                    {
                        AttackTarget = attackTarget,
                        Damage = attackPower,
                        Force = forcePower,
                        Position = hitPos,
                        Direction = shotDir
                    });
                    lineEnd = hitPos;

                    FXService.CreateAttackFX(AttackEffectType.Gun, AttackTargetType.Zombie, hitPos, shotDir);
                }
                else
                {
                    lineEnd = muzzlePos + shotDir * shotRange;
                }

                CreateBulletLine(isPrecisionAttack, muzzlePos, lineEnd, shotRange);
            }

            // A target hit by several pellets takes damage once per pellet, but appears in this
            // map once, so the after-hit handling runs once per target.
            var attackTargetResults = new Dictionary<IAttackTarget, AttackTargetResult>();
            foreach (var rayHitInfo in rayHitInfos)
            {
                var attackTarget = rayHitInfo.AttackTarget;
                if (attackTarget == null)
                {
                    Debug.LogError("AttackTarget is Null");
                    continue;
                }

                if (!CheckAttackShouldHit(attackTarget))
                {
                    continue;
                }

                HandleWeaponAttackTarget(weaponInstance, attackTarget, rayHitInfo.Position, 0);
                if (!attackTargetResults.TryGetValue(attackTarget, out var result) || !result.DestroyTarget)
                {
                    if (attackTarget is IDestructible destructible)
                    {
                        if (destructible.Destructed)
                        {
                            // DestroyTarget is set from the target's state after any pellet that
                            // finds it destroyed.
                            var temp = result;
                            {
                                temp.DestroyTarget = true;
                            }
                            result = temp;
                        }
                    }

                    attackTargetResults[attackTarget] = result;
                }
            }

            // The destroyed flag passed on is read again from the target's current state.
            foreach (var (target, result) in attackTargetResults)
            {
                var attackTarget = target;
                var destructible = attackTarget as IDestructible;
                var destroyTarget = destructible is { Destructed: true };
                AfterAttackTarget(attackTarget, weaponData.WeaponId, destroyTarget);
            }

            AfterAttack(weaponInstance, attackTargetResults.Keys);

            if (weaponData.AnimaType == WeaponAnimaType.ShotGun)
            {
                var allKilledTargets = new List<IAttackTarget>();
                foreach (var pair in attackTargetResults)
                {
                    if (pair.Value.DestroyTarget)
                    {
                        allKilledTargets.Add(pair.Key);
                    }
                }

                var allKilledTargetsCount = allKilledTargets.Count;
                // Shotgun kills in one shot trigger achievements for 2, 3, 4, or 5 and more.
                switch (allKilledTargetsCount)
                {
                    case 2:
                        AchievementService.TriggerAchievement("Ach_Fight_Shotgun_DoubleKill");
                        break;
                    case 3:
                        AchievementService.TriggerAchievement("Ach_Fight_Shotgun_TripleKill");
                        break;
                    case 4:
                        AchievementService.TriggerAchievement("Ach_Fight_Shotgun_QuadraKill");
                        break;
                    default:
                    {
                        if (allKilledTargetsCount >= 5)
                        {
                            AchievementService.TriggerAchievement("Ach_Fight_Shotgun_PentaKill");
                        }

                        break;
                    }
                }
            }

            if (CurrentWeapon != null)
            {
                ShotSoundTarget(weaponData, transform.position);
            }

            var shootSoundPath = isPrecisionAttack
                ? "event:/SFX/Weapons/Guns/Pistol Headshot"
                : "event:/SFX/Weapons/Guns/Pistol Shoot";
            var critHitVfx = "P_GunShot_Critical";
            SoundPlayer.PlayOneShot(shootSoundPath, transform.position);
            {
                // The muzzle is searched under weaponNode. A shotgun gets its own shot effect
                // rotated 180 degrees, and other guns get the critical gun-shot effect.
                var target = weaponNode.FindTransformRecurse("muzzle");

                if (target != null)
                {
                    var vfxFile = weaponData.AnimaType == WeaponAnimaType.ShotGun ? "VFX_Gameplay_ShotGunShot" : null;
                    if (vfxFile != null)
                    {
                        var fx = FXService.CreateFX(vfxFile, target.position);
                        fx.transform.rotation = Quaternion.Euler(0, 180, 0) * target.rotation;
                    }
                    else
                    {
                        if (weaponNode)
                        {
                            FXService.CreateFX(critHitVfx, target.position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The trail starts after a delay proportional to distance. With a standard time of 0.1 and
        /// a 10-unit hit on a 20-unit range, it starts at 0.05 and ends at 0.15.
        /// </summary>
        static void CreateBulletLine(bool isPrecisionAttack, Vector3 startPos, Vector3 lineEnd, float shotRange)
        {
            var lineFile = !isPrecisionAttack ? "P_VFX_BulletTrail" : "P_VFX_BulletTrail_Critical";
            var trail =
                GameSpawn.Instance.GetSimpleFX(lineFile)
                    .GetComponent<BulletTrail>();
            var config = SingletonData.PlayerConfig;
            var startTime = config.Bullet_Trail_Standard_Time *
                            Vector3.Distance(startPos, lineEnd) / shotRange;
            trail.Play(startPos, lineEnd, startTime, startTime + config.Bullet_Trail_Standard_Time);
        }

        /// <summary>
        /// Sorts the hits in place by ascending distance, so the nearest hit is examined first.
        /// </summary>
        void SortRaycastRet(RaycastHit[] rets)
        {
            var count = rets.Length;
            for (int i = 0; i < count - 1; i++)
            {
                for (int j = 0; j < count - i - 1; j++)
                {
                    if (rets[j].distance > rets[j + 1].distance)
                    {
                        (rets[j + 1], rets[j]) = (rets[j], rets[j + 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Shared hit buffer, so at most 16 hits per ray are considered.
        /// </summary>
        static readonly RaycastHit[] TempRaycastRet = new RaycastHit[16];

        bool BulletRayCastTest(Vector3 origin, Vector3 dir, float dis, out IAttackTarget attackTarget,
            out Vector3 hitPosition)
        {
            // Uses a fixed layer mask and the shot range.
            int retCount = Physics.RaycastNonAlloc(new Ray(origin, dir), TempRaycastRet, dis, 143661056);

            RaycastHit[] rets = new RaycastHit[retCount];
            for (int i = 0; i < retCount; i++)
            {
                rets[i] = TempRaycastRet[i];
            }

            SortRaycastRet(rets);

            for (int i = 0; i < retCount; i++)
            {
                var rayHit = rets[i];
                var collider = rayHit.collider;
                // Colliders with these two tags never stop or take a bullet.
                if (collider.CompareTag("SeeThroughWall") || collider.CompareTag("player_detector"))
                {
                    continue;
                }

                if (collider.TryGetComponent<IHurtBox>(out var target))
                {
                    // Hurt boxes of inactive owners are passed over. Trigger colliders without a
                    // hurt box are ignored.
                    if (!target.Owner.IsActive)
                    {
                        continue;
                    }
                }
                else
                {
                    if (collider.isTrigger)
                    {
                        continue;
                    }
                }

                // Two fixed layers end the ray. Any other solid collider without a hurt box is
                // passed over.
                if ((collider.gameObject.layer == 25) || (collider.gameObject.layer == 12))
                {
                    break;
                }

                if (collider.TryGetComponent<IHurtBox>(out var c))
                {
                    attackTarget = c.Owner;
                    var goodguy = attackTarget as NPCController;
                    // The first hurt box whose owner is not a friendly NPC is the target. Friendly
                    // NPCs let the bullet continue.
                    if (goodguy == null || !NPCService.CheckIsFriendNpc(goodguy))
                    {
                        hitPosition = rayHit.point;
                        return true;
                    }
                }
            }

            attackTarget = null;
            hitPosition = Vector3.zero;
            return false;
        }

        protected override void Equip(ItemReference itemRef, EquipmentSlotType slot)
        {
            base.Equip(itemRef, slot);
            if (rightHandEquipment == null)
            {
                return;
            }

            // The anchor offsets depend on the member type, so the same item can sit differently
            // for each character.
            var (position, rotation) = rightHandEquipment.GetAnchorOffset(GetMemberType());
            var tr = rightHandEquipment.transform;
            tr.localRotation = rotation;
            tr.localPosition = position;

            if (slot == EquipmentSlotType.Weapon)
            {
                EquipmentInstance equipInst = rightHandEquipment;
               
                var meleeWeapon = equipInst as MeleeWeaponBehaviour;
                if (meleeWeapon != null)
                {
                    // Each equipped melee weapon is told to ignore the Character layer, and its
                    // hits go through OnWeaponHitTarget.
                    meleeWeapon.AddIgnoreLayer(LayerMask.NameToLayer("Character"));
                    meleeWeapon.OnHitTargetEvent += (attackTarget, hitPos) =>
                    {
                        OnWeaponHitTarget(meleeWeapon, attackTarget, hitPos, 0f);
                    };
                    // Only the chainsaw sets a melee reload icon. The handgun and shotgun set
                    // theirs below.
                    switch (meleeWeapon.Item.itemId)
                    {
                        case "Item_Weapon_Melee_Chainsaw_T01":
                            reloadProgressBar.SetIcon(chainsawReloadIcon);
                            break;
                    }
                }
                else
                {
                    
                    var gunWeapon = RightHandEquipment as RangeWeaponBehaviour;
                    if (gunWeapon != null)
                    {
                        switch (gunWeapon.Item.itemId)
                        {
                            case "Item_Weapon_Range_Handgun_T01":
                                reloadProgressBar.SetIcon(handgunReloadIcon);
                                break;
                            case "Item_Weapon_Range_Shotgun_T01":
                                reloadProgressBar.SetIcon(shotgunReloadIcon);
                                break;
                        }
                    }
                }
            }
        }

        private static void ShotSoundTarget(global::WeaponData weaponData, Vector3 position)
        {
            // Creates a sound source at the shot position, using the weapon's sound range, that
            // removes itself after 3 s.
            GameSpawn.CreateSoundTarget(weaponData.SoundRange, position)
                .SetAutoDestroy(3.0f);
        }

        public override void OnWeaponHitTarget(MeleeWeaponBehaviour weapon, IAttackTarget attackTarget, Vector3 hitPos,
            float additionalDamageFactor)
        {
            if (!CheckAttackShouldHit(attackTarget))
            {
                return;
            }

            // Filtered hits are dropped before the attack state is told of a hit.
            attackState.SetAttackHit();
            HandleWeaponAttackTarget(weapon, attackTarget, hitPos, additionalDamageFactor);
            AfterAttackTarget(attackTarget, weapon.WeaponData.WeaponId,
                attackTarget is IDestructible { Destructed: true });
            AfterAttack(weapon, new[] { attackTarget });
        }

        public void EnableHitBox()
        {
            if (attackModule.ActiveAttack == null)
            {
                return;
            }

            // Only a melee weapon on the active attack has its hit box toggled. Anything else is
            // ignored.
            var meleeBehaviour = attackModule.ActiveAttack.WeaponBehaviour as MeleeWeaponBehaviour;
            if (meleeBehaviour != null)
            {
                meleeBehaviour.EnableHitBox();
            }
        }

        public void DisableHitBox()
        {
            if (attackModule.ActiveAttack == null)
            {
                return;
            }

            var meleeBehaviour = attackModule.ActiveAttack.WeaponBehaviour as MeleeWeaponBehaviour;
            if (meleeBehaviour != null)
            {
                meleeBehaviour.DisableHitBox();
            }
        }


        public float BaseAttackPower
        {
            get
            {
                var atkPower = 0f;
                
                var character = CharacterService.GetAnling() as IAnling;
                var isMad = character != null && character.IsMad;
                var config = SingletonData.PlayerConfig;
                // Madness, unarmed permission or the force_madHand config use the unarmed base
                // attack. Only the flat damage adjustment is added, not the percent.
                if (isMad || AnlingService.CheckCanUnarmedAttack() || config.force_madHand)
                {
                    atkPower = weaponDatabase.GetData(UnarmedAttackWeaponId).BaseAtk;
                }
                else if (this.CurrentWeapon != null)
                {
                    atkPower = CurrentWeapon.AttackDamage;
                }

                var delta = AnlingService.GetCauseDamageAdjustValue();

                return atkPower + delta;
            }
        }

        public float AnimationSpeedScale
        {
            get
            {
                if (_slowMotionTimer > 0)
                {
                    // The slow-down applies for as long as the hit-pause timer runs.
                    return SingletonData.PlayerConfig.pauseSlowDown;
                }
                else
                {
                    return 1f;
                }
            }
        }

        private static async UniTask CommandModeAsync(CancellationToken token)
        {
            // Never finishes on its own. It only ends when the command's token is cancelled.
            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                await Task.Yield();
            }
        }

        private bool CheckShouldDownAttack(IAttackTarget attackTarget)
        {
            if (forceAttackDown)
            {
                return true;
            }

            // The reference point is 1 unit above the feet. For example, feet at 0 and the target
            // head at 0.3 give 0.7, which counts as a down attack when maxNormalHitHeight is 0.5.
            var attackType = AtkTargetHeight.NormalHit;
            if (attackTarget is IAimTarget targetSource)
            {
                var targetAimHeadY = attackTarget.HeadTransform.position.y;
                var playerAbsoluteY = transform.position.y + 1;
                var heightDistanceAbsolute = playerAbsoluteY - targetAimHeadY;
                var config = SingletonData.PlayerConfig;
                if (heightDistanceAbsolute > config.maxNormalHitHeight)
                {
                    attackType = AtkTargetHeight.AttackDown;
                }
            }

            return attackType == AtkTargetHeight.AttackDown;
        }

        private bool CheckBanBehaviourAndShowInform(out (CraftResult, string) valueTuple)
        {
            // Defaults to WaitForCommand. It returns true with a restricted result only when
            // CantUseCookPlatform is present.
            valueTuple = (CraftResult.WaitForCommand, string.Empty);
            var buff = GetBuff("CantUseCookPlatform");
            if (buff != null)
            {
                var buffSource = buff.BuffSource;
                var buffSourceType = AnlingService.GetBuffSourceLevel(buff);
                AnlingService.ShowBanBehaviourInform(buffSource, buffSourceType);
                valueTuple = (CraftResult.CraftFailed_SymptomRestricted,
                    AnlingService.GetSymptomTitle(buffSource, buffSourceType));
                return true;
            }

            return false;
        }

        public void UpdateRescueProgress(float progress)
        {
            dyingController.UpdateRescueProgress(progress);
        }

        public override bool CheckItemIsEquipped(ItemReference itemRef)
        {
            return Character.CheckItemIsEquipped(itemRef);
        }

        public string GetAnimName(string animId)
        {
            // Example: "hurt_1" becomes "mom_normal_hurt_1".
            return "mom_normal_" + animId;
        }

        public void GodMode(bool god)
        {
            // God mode turns off the attack detector.
            attackDetector.SetDetectorActive(!god);
        }

        private void OnHurt()
        {
            // The hurt reaction cancels the current command, forces the top state back to Normal
            // and then forces the Hurt child state.
            CancelCurrentCommand();
            if (_stateMachine.ActiveState.name != "Normal")
            {
                _stateMachine.RequestStateChange("Normal", true);
            }

            normalStateMachine.RequestStateChange("Hurt", true);
        }

        /// <summary>
        /// Aiming needs a usable weapon, no CantFight while weak, and unarmed permission for the
        /// unarmed weapon. No Shoot interact option may be offered, and a left-mouse shoot binding
        /// must not be over the HUD.
        /// </summary>
        private bool CheckCanAim()
        {
            if (IsAttacking())
            {
                return false;
            }

            if (IsWeak)
            {
                if (HasBuff("CantFight"))
                {
                    return false;
                }
            }

            if (!CheckCanAttack())
            {
                return false;
            }

            var weaponData = GetWeaponData();
            if (weaponData == null)
            {
                return false;
            }

            if (weaponData.WeaponId == UnarmedAttackWeaponId)
            {
                var config = SingletonData.PlayerConfig;
                if (!AnlingService.CheckCanUnarmedAttack() && !config.force_madHand)
                {
                    return false;
                }
            }

            foreach (var option in interactionHandle.InteractOptionBuffer)
            {
                if (option.ButtonString == nameof(PlayerExtraAbilityType.Shoot))
                {
                    return false;
                }
            }

            var shootBindingDisplayString = InputActionRebindingExtensions.GetBindingDisplayString(
                InputService.PlayerInput.MainPlayer.Shoot);
            if (shootBindingDisplayString.Contains("LMB") && InputService.CheckMouseHoverHud())
            {
                return false;
            }

            return true;
        }

        public bool IsReloading =>
            _stateMachine.ActiveState.name == "Normal" && normalStateMachine.ActiveState.name == "Reload";

        public PushableItemBase PushingTarget
        {
            get => _pushingTarget;
            set => _pushingTarget = value;
        }

        private void OnHeartBeatEvent(object[] args)
        {
            _needHeartache = true;
        }

        public void PushCar(PushableItemBase car)
        {
            // The target is set before the state change, because OnEnterPushCar uses it at once.
            PushingTarget = car;
            _stateMachine.RequestStateChange("PushCar", true);
        }

        /// <summary>
        /// Swaps the capsule for a box collider, parents this object to the pushed object and turns
        /// off the agent. It then moves to the stand point, faces the object and lets the object
        /// take hold.
        /// </summary>
        private void OnEnterPushCar()
        {
            if (_capsuleCollider)
            {
                _capsuleCollider.enabled = false;
            }

            transform.SetParent(PushingTarget.transform);
            AnimatorProxy.Play("mom_normal_push_start", 0.15f);
            AnimatorProxy.animator.SetFloat("pushingItemSpeed", 1f);
            if (this.gameObject.TryGetComponent<BoxCollider>(out var boxCollider))
            {
                var size = new Vector3(1f, 1f, 1.2f);
                var center = new Vector3(0, 0.5f, 0.6f);
                boxCollider.size = size;
                boxCollider.center = center;
                boxCollider.enabled = true;
            }

            NavAgent.enabled = false;
            SetPosition(PushingTarget.PlayerStandPosition);
            transform.LookAt(PushingTarget.transform.position);
            PushingTarget.SetCatch(transform);
        }

        private void OnExitPushCar()
        {
            if (_capsuleCollider)
            {
                _capsuleCollider.enabled = true;
            }

            // Returns to the level's player root and restores the capsule and the agent before the
            // target is released and cleared.
            transform.SetParent(LevelBase.Instance.PlayerRoot);
            if (this.TryGetComponent<BoxCollider>(out var boxCollider))
            {
                boxCollider.enabled = false;
            }

            NavAgent.enabled = true;
            PushingTarget.OnRelease();
            PushingTarget = null;
        }

        private bool CheckIsPlayerControlled()
        {
            if (GameStateService.CurrentGameState != GameState.GamePlaying &&
                GameStateService.CurrentGameState != GameState.GmMenu)
            {
                return false;
            }

            if (PauseSystem.Instance.IsPaused())
            {
                return false;
            }

            return true;
        }

        private void OnEvilVineQTE(InputAction.CallbackContext callbackContext)
        {
            if (callbackContext.action.activeControl.displayName == "Left Button" &&
                InputService.CheckMouseHoverHud())
            {
                return;
            }

            var context = CatchContext as EvilVineCatchContext;
            if (context != null)
            {
                // Each accepted QTE press cuts 20 percent of the catch's remaining time. Left
                // clicks over the HUD are ignored.
                context.ReduceRemainTimePercent(0.2f);
            }
        }

        /// <summary>
        /// These lookups return null when the buff is missing or is not a CharacterBuffBase.
        /// </summary>
        private CharacterBuffBase GetMadBuff()
        {
            var buff = AnlingService.GetBuff("MadBuff");
            return buff as CharacterBuffBase;
        }

        private CharacterBuffBase GetMadPoisonBuff()
        {
            var buff = AnlingService.GetBuff("MadnessPotionBuff");
            return buff as CharacterBuffBase;
        }

        private CharacterBuffBase GetWeakBuff()
        {
            var buff = AnlingService.GetBuff("ZombieWeakBuff");
            return buff as CharacterBuffBase;
        }

        public void ForceInterruptMad()
        {
            var character = CharacterService.GetAnling() as IAnling;
            if (character == null || !character.IsMad)
            {
                return;
            }

            // NightMad turns into DeadWeak for its remaining time. A madness-potion BuffMad is
            // marked interrupted. Other mad kinds are left as they are.
            if (this.Character.SpecialState is Mad mad)
            {
                if (mad is NightMad nightMad)
                {
                    UInt32 remainTime = nightMad.RemainTime;
                    this.Character.SpecialState = new DeadWeak((int)remainTime);
                    return;
                }
                else if (mad is BuffMad buffMad)
                {
                    if (buffMad.BuffInstance is MadnessPotionBuff madnessPotionBuff)
                    {
                        madnessPotionBuff.interrupted = true;
                    }
                }
            }
        }

        public void SlowMotion(float time)
        {
            // The time is scaled by the service and replaces any running timer instead of
            // extending it.
            time *= SlowMotionService.SlowMotionTimeScale;
            _slowMotionTimer = time;
        }

        protected override void ChangeBaseAttributeValue(string attributeId, float changeValue, string itemId)
        {
            var foodAttributeDelta = GetFoodEffectAdjustValue(itemId, attributeId);
            var foodAttributePercent = GetFoodEffectAdjustPercent(itemId, attributeId);
            // Flat then percent. For example, 10 with +2 and +50 percent gives 18.
            changeValue = (changeValue + foodAttributeDelta) * (1 + foodAttributePercent);
            base.ChangeBaseAttributeValue(attributeId, changeValue, itemId);
        }

        public void TriggerReload()
        {
            _triggerReload = true;
        }

        bool CheckCanAttack()
        {
            //判断是否能够进入攻击
            WeaponBehaviour currentWeapon = null;
            // Needs a usable weapon, held or unarmed, and no item use, stun, command or reload. A
            // magazine weapon also needs ammo loaded or in the inventory.
            if (CurrentWeapon != null && !IsMad)
            {
                currentWeapon = CurrentWeapon;
            }

            if (currentWeapon == null && CheckCanUnarmedAttack())
            {
                currentWeapon = emptyHandWeaponInstance;
            }

            if (currentWeapon == null)
            {
                return false;
            }

            if (CheckIsUsingItem())
            {
                return false;
            }

            if (IsStun)
            {
                return false;
            }

            if (HasCommand())
            {
                return false;
            }

            if (CheckIsReloading())
            {
                return false;
            }

            if (GetWeaponData() == null)
            {
                return false;
            }

            if (CurrentWeapon is IWeaponWithMagazine rangeWeapon)
            {
                var canProvideCount =
                    InventoryService.CommonInventory.GetCanProvideCount(rangeWeapon.BulletItemId) +
                    rangeWeapon.BulletCount;
                if (canProvideCount== 0)
                {
                    return false;
                }
            }

            return true;
        }

        private bool CheckIsReloading()
        {
            return _stateMachine.ActiveState == normalStateMachine &&
                   normalStateMachine.ActiveState.name == "Reload";
        }

        private bool CheckCanEnterAttack()
        {
            // Attacking can start from the idle or reload child of Normal after 0.1 s, or while
            // already aiming or attacking, but never from Hurt.
            if (!(_stateMachine.ActiveState == normalStateMachine
                  && normalStateMachine.ActiveState.name != "Hurt"
                  && normalStateMachine.timer > 0.1f) &&
                !Aiming &&
                !IsAttacking())
            {
                return false;
            }

            return CheckCanAttack();
        }

        /// <summary>
        /// Adds a stun with a remaining time of 3600.
        /// </summary>
        private void TestStun()
        {
            var buff = BuffService.GetBuffInstance("Stun");
            ((CharacterBuffBase)buff).remainTime = 3600;
            AddBuff(buff);
        }

        private void TestHeartache()
        {
            _stateMachine.RequestStateChange("Heartache", true);
        }

        private void TestReload()
        {
            if (_stateMachine.ActiveState == normalStateMachine && normalStateMachine.ActiveState.name == "Normal")
            {
                normalStateMachine.RequestStateChange("Reload", true);
            }
        }

        private void TestAttack()
        {
            OnShootButton(default);
        }

        private void AddReduceBagCapacityBuff()
        {
            // Adds a bag-capacity reduction of 16 slots with a remaining time of 100000.
            var buff = BuffService.GetBuffInstance("ReduceBagCapacityBuff") as ReduceBagCapacityBuff;
            buff.remainTime = 100000;
            buff.reducedSlotCount = 16;
            AddBuff(buff);
        }

        private void DoFire(WeaponBehaviour weapon, string firstAttackId, IAttackTarget target,
            bool isPowerAttack, bool isDownAttack)
        {
            var weaponData = weapon.WeaponData;

            float actionSpeedExtraFactor = 0f;
            if (weapon is ItemBoundWeaponBehaviour boundWeaponBehaviour)
            {
                actionSpeedExtraFactor = boundWeaponBehaviour.LightweightIncreasedActionSpeedFactor;
            }

            // Lightweight weapons speed up the animation. For example, a 0.2 bonus on a base speed
            // of 1.5 gives 1.8.
            float animSpeed = (1f + actionSpeedExtraFactor) * weaponData.BaseActionSpeed;
            attackModule.OnAttackInput(weapon, firstAttackId, target, isPowerAttack,
                isDownAttack, animSpeed);
            switch (weapon.WeaponData.AnimaType)
            {
                case WeaponAnimaType.TwoHandCommon:
                    break;
                case WeaponAnimaType.OneHandCommon:
                    break;
            }

            // Firing clears the charging effect.
            ClearChargeFx();
        }

        public void DoFireWithMadHandAttack()
        {
            // Unarmed attack with no target and no down variant. The charge still decides power.
            bool isPowerAttack = ChargeProgress >= 1f;
            string firstAttackId = isPowerAttack ? "EmptyHandPowerAttack" : "EmptyHandAttack";
            DoFire(emptyHandWeaponInstance, firstAttackId, null, isPowerAttack, false);
        }

        private void init_attack_detects()
        {
            attackDetector.InitAttackTarget(AttackTargetType.Anling);
            // Detector size and ownership are fixed for this character.
            attackDetector.SetDetectorSize(0.3f, 1.5f, 0.3f);
            attackDetector.Owner = this;
        }

        private void AfterAttackTarget(IAttackTarget attackTarget,
            string weaponId, bool destroyTarget)
        {
            // Hit bonuses apply first. Kill bonuses apply only for destroyed targets, and NPC
            // events only for NPCs. Every target then raises the attack events.
            HandleHitLife(attackTarget);
            if (destroyTarget)
            {
                HandleDestroyTarget(attackTarget, weaponId, _lastHitDirectKill);
            }

            if (attackTarget is NPCController npcController)
            {
                HandleAttackNpc(npcController);
            }

            var target = attackTarget.Entity;
            EventBusSystem.Instance.Trigger(attackEnemyEvent.Value, MemberType.Anling.ToString(), target);

            attackEvent.Raise(new GameObjectPair(gameObject, target));

            EventService.TriggerAttackSuccessEvent(this, attackTarget);

            PlayerAttackAndKillEventService.HandlePlayerAttackEvent(this, attackTarget);
        }

        private void AfterAttack(WeaponBehaviour weapon, IEnumerable<IAttackTarget> attackTargets)
        {
            if (weapon is IWeaponWithMagazine rangeWeaponBehaviour)
            {
                // A bullet is spent on every call, even when nothing was hit.
                rangeWeaponBehaviour.CostBullet();
            }

            // Endurance, smell removal, the BeAttack event and the HP cost below happen only when
            // something was hit.
            if (attackTargets == null || !attackTargets.Any())
            {
                return;
            }

            if (attackModule.ActiveAttack != null && attackModule.ActiveAttack.WeaponBehaviour != null)
            {
                if (weapon is ItemBoundWeaponBehaviour itemBoundWeaponBehaviour)
                {
                    itemBoundWeaponBehaviour.CostEndurance();
                }
            }

            RemoveSmellPotionBuffIfHave();
            EventService.Trigger("BeAttack", attackTargets.First().Entity,
                gameObject);

            var buff = GetBuff("AttackReduceHp");
            if (buff != null)
            {
                AddAttributeValue("Hp", -attackReduceHpValue, AttributeChangeType.GM);
                var symptomId = buff.BuffSource;
                var languageLevel = AnlingService.GetBuffSourceLevel(buff);
                var symptomTips = AnlingService.GetSymptomTitle(symptomId, languageLevel);
                var symptomIcon = AnlingService.GetSymptomIcon(symptomId);
                UIService.ShowInformWithSprite("BuffCauseAttributeChange_HP",
                    new[] { symptomTips, (-attackReduceHpValue).ToString() }, symptomIcon);
            }
        }

        private void HandleDestroyTarget(IAttackTarget attackTarget, string weaponId, bool directKill)
        {
            // Lives give kill rewards only once dead. Destroyed objects give the partner
            // experience in the destroy ability when one is mapped.
            if (attackTarget is ILife lifeTarget)
            {
                if (!lifeTarget.Dead)
                {
                    return;
                }


                EventService.TriggerKillEnemyEvent(lifeTarget, weaponId);
                PlayerAttackAndKillEventService.HandlePlayerKillEvent(this, lifeTarget.Entity);


                // The buffs are copied first, so buffs added by AnlingService.AddBuff inside the
                // loop do not change the sequence being enumerated. Cast throws if a buff is not a
                // CharacterBuffBase.
                List<CharacterBuffBase> buffs = new List<CharacterBuffBase>();
                buffs.AddRange(GameWorldBase.Instance.anling.Buffs.Cast<CharacterBuffBase>());
                foreach (var buff in buffs)
                {
                    var symptomId = buff.BuffSource;
                    var effect = AnlingService.FindEffect(buff.BuffSourceUniqueId);
                    var languageLevel = SymptomLevelType.Severe;
                    if (effect is Symptom symptom)
                    {
                        languageLevel = (SymptomLevelType)symptom.level;
                    }

                    if (buff.GetBuffId() == "KillLifeReduceMovementSpeed")
                    {
                        // Kill slowdowns stack on one ReduceMovementSpeedBuff per symptom source.
                        // Each kill refreshes its time and adds a stack.
                        var movementSpeedBuff = buffs
                                .FirstOrDefault(x => x is ReduceMovementSpeedBuff &&
                                                     x.BuffSourceType == BuffSourceType.Symptom &&
                                                     x.BuffSourceUniqueId == buff.BuffSourceUniqueId) as
                            ReduceMovementSpeedBuff;
                        var remainTime =
                            (int)(AnlingService.GetSymptomConfigFloat(symptomId, "减速持续时间") * 3600);
                        if (movementSpeedBuff == null)
                        {
                            AnlingService.AddBuff(new ReduceMovementSpeedBuff()
                            {
                                BuffSourceType = BuffSourceType.Symptom,
                                BuffSourceUniqueId = buff.BuffSourceUniqueId,
                                remainTime = remainTime,
                                accumulateCount = 1
                            });
                        }
                        else
                        {
                            movementSpeedBuff.remainTime = remainTime;
                            movementSpeedBuff.accumulateCount++;
                        }

                        var increasePercent =
                            AnlingService.GetSymptomConfigFloat(symptomId, "移动速度降低百分比");
                        AnlingService.ShowReduceMovementSpeedPercentInform(symptomId, languageLevel,
                            increasePercent);
                    }

                    if (buff.GetBuffId() == "RecoverHpPercentWhenKillLife")
                    {
                        var hpResumeDelta =
                            AnlingService.GetSymptomConfigFloat(symptomId, "每次击杀生物恢复生命值百分比");
                        // HP recovery is a fraction of maximum HP. For example, 0.1 of 100 gives
                        // 10.
                        var maxHp = AnlingService.GetAttributeRange("Hp").y;
                        var resume = maxHp * hpResumeDelta;
                        AddAttributeValue("Hp", resume, AttributeChangeType.GM);
                        AnlingService.ShowIncreaseHpInform(symptomId, languageLevel, (int)resume);
                    }

                    // A direct kill with this buff restores 1 hunger and 1 thirst.
                    if (directKill && buff.GetBuffId() == "RecoverHungerThirstyWhenDirectKill")
                    {
                        var hungerThirstyResumeDelta = 1;
                        AddAttributeValue("Hunger", hungerThirstyResumeDelta,
                            AttributeChangeType.GM);
                        AddAttributeValue("Thirsty", hungerThirstyResumeDelta,
                            AttributeChangeType.GM);
                        AnlingService.ShowIncreaseHungerInform(symptomId, languageLevel,
                            hungerThirstyResumeDelta);
                        AnlingService.ShowIncreaseThirstyInform(symptomId, languageLevel,
                            hungerThirstyResumeDelta);
                    }

                    if (buff.GetBuffId() == "IncreaseAttackSpeedWhenKillLife")
                    {
                        var remainTimeConfig =
                            AnlingService.GetSymptomConfigFloat(symptomId, "持续时间");
                        var remainTime =
                            remainTimeConfig * 3600;
                        // The attack-speed buff's time is the configured duration scaled by 3600.
                        AnlingService.AddBuff(new CommonBuff()
                        {
                            buffId = "IncreaseAttackSpeed",
                            remainTime = (int)remainTime
                        });
                        var addValue =
                            (float)AnlingService.GetSymptomConfigValue(symptomId, "每次击杀增加的攻击速度百分比");
                        AnlingService.ShowIncreaseAttackSpeedInform(symptomId, languageLevel, addValue);
                    }
                }
            }
            else if (attackTarget is IDestructible destructible && destructible.Destructed)
            {
                var cody = CharacterService.GetPartnerPlayer() as ICody;
                if (cody != null)
                {
                    var abilityType = Undying.GameCharacter.CodyService.GetAbilityType(InteractCategory.Destroy);
                    if (abilityType != null)
                    {
                        var exp = destructible.DestroyExp;
                        cody.AddExp(abilityType.Value, (int)exp);
                    }
                }
            }
        }

        private void HandleHitLife(IAttackTarget attackTarget)
        {
            if (attackTarget is ILife lifeTarget)
            {
                // Hitting a living target triggers the hunger/thirst recovery buff, and the HP
                // recovery buff too while mad.
                foreach (var buff in GameWorldBase.Instance.anling.Buffs)
                {
                    var symptomId = buff.BuffSource;
                    if (buff.GetBuffId() == "HitLifeRecoverHungerThirsty")
                    {
                        var recoverValue =
                            (float)AnlingService.GetSymptomConfigValue(symptomId, "命中生物恢复量");
                        AddAttributeValue("Hunger", recoverValue, AttributeChangeType.GM);
                        AddAttributeValue("Thirsty", recoverValue, AttributeChangeType.GM);
                        var symptomLevel = AnlingService.GetBuffSourceLevel(buff);
                        AnlingService.ShowIncreaseHungerInform(symptomId, symptomLevel, recoverValue);
                        AnlingService.ShowIncreaseThirstyInform(symptomId, symptomLevel, recoverValue);
                    }

                    if (buff.GetBuffId() == "HitLifeRecoverHpWhenMad" && IsMad)
                    {
                        var recoverValue =
                            AnlingService.GetSymptomConfigFloat(symptomId, "击中生物恢复的生命值");
                        AddAttributeValue("Hp", recoverValue, AttributeChangeType.GM);
                        var symptomLevel = AnlingService.GetBuffSourceLevel(buff);
                        AnlingService.ShowIncreaseHpInform(symptomId, symptomLevel, recoverValue);
                    }
                }
            }
        }

        private bool CheckIsLowHp(float lowHpPercent)
        {
            var hPNormalized = AnlingService.GetAttributeNormalizedValue("Hp");
            // The comparison is strict. For example, 0.29 is low for a threshold of 0.3, but 0.3
            // is not.
            if (hPNormalized < lowHpPercent)
            {
                return true;
            }

            return false;
        }

        private void HandleAttackNpc(NPCController npcController)
        {
            // Attacking a non-bad NPC raises the attack event, and the kill event as well if that
            // NPC is now dead.
            if (!npcController.IsBadGuy)
            {
                EventService.TriggerAttackGoodGuyEvent();
                if (npcController.Dead)
                {
                    EventService.TriggerKillGoodGuyEvent();
                }
            }
        }

        private void SetDamageInfo(Vector3 hitDir, bool behind, int hurtLevel)
        {
            new DamageInfo().SetDamageInfo(hitDir, behind, hurtLevel);
        }

        private void OnUpdate_Charging()
        {
            // Charge builds only while aiming with usable weapon data and when aiming is still
            // allowed, never during an attack.
            if (IsAttacking())
            {
                return;
            }

            var weaponData = GetWeaponData();
            if (weaponData == null)
            {
                return;
            }

            if (!Aiming)
            {
                return;
            }

            if (!CheckCanAim())
            {
                return;
            }

            var attackType = weaponData.AttackType;

            var config = SingletonData.PlayerConfig;

            // Remaining time before and after this frame. The effects fire when 1.5 s or 0 is
            // crossed.
            var prevTime = config.maxAimTime - currentAimHeadTime;

            if (HasBuff("PrecisionShootingNotNeedCharge"))
            {
                // The buff jumps straight to full charge, so both thresholds can be crossed in the
                // same frame.
                currentAimHeadTime = config.maxAimTime;
            }
            else
            {
                currentAimHeadTime += Time.deltaTime;
            }
            
            var nowTime = config.maxAimTime - currentAimHeadTime;
            // For example, with maxAimTime 3, the charging effect starts at 1.5 s of aiming and
            // the charged event fires at 3 s.
            if (nowTime <= 1.5f && prevTime > 1.5f)
            {
                var t = transform;
                chargeFx_charging =
                    FXService.CreateChargedHitFX(t.position + new Vector3(0f, 1.2f, 0f), t);
            }

            if (nowTime <= 0f && prevTime > 0)
            {
                EventService.Trigger("WeaponCharged");
                var t = transform;
                FXService.CreateChargeDoneFX(t.position + new Vector3(0f, 1.2f, 0f), t);
            }
        }

        private GameObject chargeFx_charging;

        public void ClearAimHeadTime()
        {
            ClearChargeFx();
            currentAimHeadTime = 0;
        }

        public void ClearChargeFx()
        {
            // The effect is hidden, not destroyed, and the reference is dropped.
            if (chargeFx_charging != null)
            {
                chargeFx_charging.gameObject.SetActive(false);
                chargeFx_charging = null;
            }
        }

        public void SetGunAimEnable(bool enable, Vector3 aimPos)
        {
            // Forwards the enable flag and aim point to the gun aim look controller.
            gunAimLookCtrl.SetEnable(enable, aimPos);
        }
    }
}
