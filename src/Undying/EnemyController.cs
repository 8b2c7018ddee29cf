/*
 * Drives one AI enemy, whether a zombie or a hostile human, by wiring its parent Enemy object,
 * navigation agent, locomotion, detection, behaviour tree and animator into a state machine.
 * Initialize gathers components from the parent and attaches to it, after which an outside updater
 * calls LogicUpdate, PresentationUpdate and PresentationLateUpdate each frame. LogicUpdate steps
 * detection, the behaviour tree, rain-dependent detectors and the manually driven animator.
 * Incoming hits go through HandleDamage, which applies armor, HP, hatred, buffs, effects,
 * counterattacks and hurt states; outgoing hits are built by CreateDamage and filtered by
 * HandleAttack. Death triggers sounds, an optional slice and loot drops through OnDrop.
 */
using Bolt;
using SF;
using Sirenix.OdinInspector;
using UnityEngine;
using System.Linq;
using Undying.Service;
using System;
using Cinemachine;
using UnityEngine.Playables;
using DynamicMeshCutter;
using SF.Ext;
using Object = UnityEngine.Object;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Buff;
using Undying;
using Random = UnityEngine.Random;
using Undying.UI;
using Undying.Sound;
using UnityEngine.InputSystem;
using Undying.EnemyNS;
using BehaviorDesigner.Runtime;
using Undying.Utils;
using Undying.Inventory;
using Undying.Item;
using Undying.GameData;
using UnityEngine.AI;
using UnityEngine.AddressableAssets;
using Undying.Weather;
using Undying.HFSM;
using Undying.Interaction;
using Undying.Buff;

namespace Undying
{
    /// <summary>
    /// Lives on a child of the Enemy object: Initialize and AttachTarget read the NavMeshAgent,
    /// Enemy and CompLocomotion from transform.parent, while detection and animation components are
    /// taken from this object or the model.
    /// </summary>
    public abstract class EnemyController : LegacyZombieAndNPCCharacter, Undying.GameCharacter.Enemy.IEnemyController, Undying.GameCharacter.ICharacter, ILife, IDestructible, IAimTarget, IExistable, IDurableSource, IHurtBoxOwner
    {        
        public const string HIGHLIGHT_ON = "_HIGHLIGHT_ON";

        [SerializeField] 
        private Undying.UI.Icon3D paralyzedProgressBar;
        /// <summary>
        /// Used only while paralyzed: shown on enter, hidden on exit, and its Progress set from
        /// SetParalyzedProgressBarValue.
        /// </summary>
        private Undying.UI.Icon3D ParalyzedProgressBar => paralyzedProgressBar;

        /// <summary>
        /// Seconds between ground-item searches in OnUpdate_PickableItemSearch; also the first
        /// delay, applied when the sensor is bound.
        /// </summary>
        [SerializeField]
        private float searchPickableInterval = 0.5f;

        [SerializeField] 
        private bool _canKill;
        public bool CanKill => _canKill;
        
        /// <summary>
        /// Serialized starting value copied into IsTrapped during Initialize.
        /// </summary>
        [SerializeField]
        private bool  _isTrapped;

        /// <summary>
        /// AI enemy data description.
        /// </summary>
        public Enemy Enemy { get; protected set; }


        [SerializeField] private Animator _animator;

        public NavMeshAgent GetAgent => NavAgent;

        /// <summary>
        /// Reads the max HP from the runtime enemy data, so it throws if Enemy is not yet assigned.
        /// </summary>
        public override int HpUpperLimit => GetEnemyData().MaxHp;

        /// <summary>
        /// Set by OnAddToUpdateList and OnRemoveFromUpdateList; HandleDamage ignores
        /// distance-limited AttackDamage while this is false.
        /// </summary>
        public bool InUpdateList { get; private set; }

        [SerializeField]
        private bool alwaysUpdate;

        /// <summary>
        /// Setting this also refreshes the animator culling mode, which only switches to
        /// CullUpdateTransforms when the value is true and an animator is attached.
        /// </summary>
        public bool AlwaysUpdate
        {
            get
            {
                return alwaysUpdate;
            }
            set
            {
                alwaysUpdate = value;
                RefreshCullingMode();
            }
        }

        [SerializeField] 
        private ProgressBarUI hpBar;

        /// <summary>
        /// Filled from the enemy data's AttackDef during Initialize; SelectWeapon picks entries
        /// from it in sequence or by weight.
        /// </summary>
        protected EnemyAttackDef[] _attacks;

        /// <summary>
        /// Layer 0 state of the StateController, or null before Initialize has created the
        /// controller.
        /// </summary>
        public StateBase CurrentState => _stateController != null ? _stateController.GetCurrentState(0) : null;
        
        private EnemyAIController _aiController = null;

        protected NavMeshAgent NavAgent;

        public string enemyHurtVoiceId;
        public string enemyDeadVoiceId;

        /// <summary>
        /// Parent transform this controller is attached to; null after UnattachTarget.
        /// </summary>
        private Transform _targetTrans;

        /// <summary>
        /// True only between AttachTarget and UnattachTarget; LogicUpdate still refreshes its delta
        /// time while this is false but does nothing else.
        /// </summary>
        private bool _attachFlag = false;

        /// <summary>
        /// Records which detector set was last applied, so LogicUpdate swaps detectors and move
        /// speeds only when the raining state changes rather than every frame.
        /// </summary>
        private bool _isUsingRainDetect = false;

        [HideInInspector]
        public Vector3? _overrideInitPos;

        [HideInInspector]
        public bool _needPushDown = false;

        /// <summary>
        /// Home position chosen in AttachTarget; its offset from the generation base becomes the AI
        /// controller direction.
        /// </summary>
        private Vector3 _initPos;

        public bool isForBWZEvent = false;
        public bool IsForBWZEvent { get { return isForBWZEvent; } set { isForBWZEvent = value; } }        
        
        /// <summary>
        /// Detector set used instead of the enemy data's detectors while IsForBWZEvent is true;
        /// GetDetects checks that flag before the weather.
        /// </summary>
        [HideInInspector]
        public SearchDetect.SearchDetectorInfo[] detectsForBWZEvent =
        {
            SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Smell, 1000f, 1f, false, 360),
            SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Sound, 1000f, 1f, false, 360),
            SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Sight, 1000f, 1f, false, 360),
        };

        [HideInInspector]
        public SearchDetectFields detectFieldsForBWZEvent = new SearchDetectFields()
            .SetFrom(SearchDetectFields.CreateInstance(1f, 1.5f, 10f));

        /// <summary>
        /// Applied only by SetSearchDetectForAggressive, which bypasses GetDetects and the weather
        /// check.
        /// </summary>
        [HideInInspector]
        public SearchDetect.SearchDetectorInfo[] detectsForAggressive =
        {
            SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Smell, 1000f, 1f, false, 360),
            SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Sound, 1000f, 1f, false, 360),
            SearchDetect.SearchDetectorInfo.CreateInstance(SearchSourceType.Sight, 1000f, 1f, false, 360),
        };

        [HideInInspector]
        public SearchDetectFields detectFieldsForAggressive = new SearchDetectFields()
            .SetFrom(SearchDetectFields.CreateInstance(1f, 1.5f, 10f));


        [HeaderAttribute("WeakFriendly")]
        private DialogBubble _bubble;
        

        [HeaderAttribute("Transform")]
        private const string nodeName_head = "Bip001 Head";
        private Transform trans_head;
        private Transform trans_foot;

        /// <summary>
        /// Guards Initialize against running twice and keeps the update methods idle until setup
        /// has finished.
        /// </summary>
        private bool _initialized;

        private bool foundTargetCanExit;

        private int _currPathIndex;
        private Vector3 _pathOffset;

        /// <summary>
        /// Hurt level passed to the hurt state when the enemy is pushed down.
        /// </summary>
        private const int PushDownHurtLevel = 4;

        /// <summary>
        /// Builds a damage object aimed at the owner of the struck hurt box and routes it through
        /// HandleAttack, which may drop it for allies.
        /// </summary>
        public override void OnAttack(IHurtBox hurtBox)
        {
            var attackTarget = hurtBox.Owner as IAttackTarget;
            var damage = CreateDamage(attackTarget) as AttackDamage;
            HandleAttack(damage);
        }

        /// <summary>
        /// Raycast hits are handled the same way as direct hurt-box hits; the RaycastHit details
        /// are not used.
        /// </summary>
        public override void OnRaycastHit(IHurtBox hurtBox, RaycastHit info)
        {
            var attackTarget = hurtBox.Owner as IAttackTarget;
            var damage = CreateDamage(attackTarget) as AttackDamage;
            HandleAttack(damage);
        }

        public bool IsActive => true;

        /// <summary>
        /// Adds to the base rule that a stunned or down enemy cannot be attacked, the same two
        /// states that make Aimable false.
        /// </summary>
        public override bool CanBeAttack
        {
            get
            {
                if (!base.CanBeAttack)
                {
                    return false;
                }
                var effectState = GetEffectStateController.GetCurrentState;
                if (effectState == EnemyState.Stun || effectState == EnemyState.Down)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Adds a FoundTarget state on top of the base states. Entering it shows an exclamation
        /// mark, raises the detect event, may speak a random line from the found-call-friend talk
        /// group, and cross-fades to the found-target animation with the weapon take-out parameter
        /// set.
        /// </summary>
        protected override void StateMachineSetup()
        {
            base.StateMachineSetup();
            _stateMachine.AddState("FoundTarget",
                (state) =>
                {
                    RefreshHeadInfo(HeadInfo.HeadInfoType.exclamatory_mark);
                    SF.SUtils.Trigger("Any_Enemy_Detect_State_Change", state, transform);
                    NPCData_TalkGroup foundCallFriendTalkGroup = GetEnemyData().FoundCallFriendTalkGroup;
                    if (foundCallFriendTalkGroup != null)
                    {
                        string term = foundCallFriendTalkGroup._terms[UnityEngine.Random.Range(0, foundCallFriendTalkGroup._terms.Count)];
                        DialogueService.ShowDialogueBubble(gameObject, term, new Vector3(0f, 0f, 0f), 3f);
                    }
                    var idName = "foundTarget";
                    idName = GetEnemyData().AnimName_FoundTarget;
                    AnimaController.CrossFade(GetAnimName(idName), 0.1f);
                    AnimatorProxy.SetAnimPara("atk_weaponTakeOut", 1);
                },
                null,
                null,
                (state) =>
                {
                    var normalizedTime = AnimaController.GetCurrentAnimatorStateInfo(0).normalizedTime;
                    return state.timer > 0.5f && normalizedTime > 0.99f && normalizedTime >= 0.99f;
                });

            _stateMachine.AddTransition("FoundTarget", "Normal");
        }
        /// <summary>
        /// Order matters here: components are read from the parent first, the StateController and
        /// effect state controller are created before base.Initialize, and attaching happens only
        /// when an Enemy component exists. The enemy starts in the Stun effect state until WakeUp
        /// moves it to Normal.
        /// </summary>
        public override void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            var targetTrans = transform.parent;
            NavAgent = targetTrans.GetComponent<UnityEngine.AI.NavMeshAgent>();
            Enemy = targetTrans.GetComponent<Enemy>();
            _locomotion = targetTrans.GetComponent<CompLocomotion>();
            _searchDetector = GetComponent<CompHumanDetect>();
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
            // from Animator.SetAnimPara, _animator must be enabled.
            _animator.keepAnimatorStateOnDisable = true;
            // The animator is enabled only while the StateController is built, then disabled
            // again; from then on it advances only through the manual _animator.Update call in
            // LogicUpdate.
            _animator.enabled = true;
            _stateController = new StateController(this, this._animator);
            _animator.enabled = false;
            enemyEffectStateController = gameObject.AddComponent<EnemyEffectStateController>();
            enemyEffectStateController.Set(_stateController, this);
            base.Initialize();
            if (this.Enemy)
            {
                SetMoveData(this.Enemy.MoveDatas);
                // Makes the detector ignore NPCs when the enemy data marks this enemy as
                // NPC-friendly.
                _searchDetector.SetIgnore(GetEnemyData().NpcFriendly, SearchDetectorUserType.NPC);
                AttachTarget(this.transform.parent);
                _attacks = GetEnemyData().AttackDef;
            }
            Service.BuffService.RegisterBuffOwner(this);
            IsTrapped = _isTrapped;
            // Unity's integer Random.Range excludes its maximum, hence the +1: a range of (2, 4)
            // yields 2, 3 or 4 hits before a counterattack.
            ElbowAttackCounterCount = UnityEngine.Random.Range(GetEnemyData().ElbowAttackCounterCountRange.x, GetEnemyData().ElbowAttackCounterCountRange.y + 1);
            enemyEffectStateController.TryChangeState(EnemyState.Stun, 0);
            AttackDef = GetEnemyData().AttackDef;
            if (ModelTransform != null)
            {
                CharacterHeight moduleHeight;
                // When the model carries a CharacterHeight, its height replaces the 1.8 default
                // used for the aim triangle position.
                if (ModelTransform.TryGetComponent(out moduleHeight))
                {
                    _modelHeight = moduleHeight.Height;
                }
            }

            _initialized = true;
        }
        /// <summary>
        /// Plays a death sound by type: zombies use a fixed FMOD event, bad humans their configured
        /// dead voice id, and other types stay silent.
        /// </summary>
        public override void OnEnterDead()
        {
            base.OnEnterDead();
            switch (GetEnemyType)
            {
                case EnemyType.Zombie:
                    SoundPlayer.PlayOneShot("event:/SFX/Zombie/Zombie Die", transform.position);
                    break;
                case EnemyType.Human_Bad:
                    SoundPlayer.PlayOneShot(enemyDeadVoiceId, transform.position);
                    break;
                default:
                    break;
            }

            // Clears the bar's remaining display time on death.
            if (hpBar)
            {
                hpBar.ClearRemainLifeTime();
            }
        }

        public void WakeUp()
        {
            enemyEffectStateController.TryChangeState(EnemyState.Normal, 0);
        }

        protected virtual void OnEnable()
        {

        }
        
        /// <summary>
        /// Hatred is cleared whenever the object is disabled, so a re-enabled enemy starts without
        /// old targets.
        /// </summary>
        protected virtual void OnDisable()
        {
            ClearHatred();
        }
        
        /// <summary>
        /// Balances the RegisterBuffOwner call made in Initialize.
        /// </summary>
        private void OnDestroy()
        {
            BuffService.UnregisterBuffOwner(this);
        }
        
        /// <summary>
        /// Detaches first so the attack detector object is destroyed and the behaviour tree is
        /// disabled before the base teardown runs.
        /// </summary>
        public override void Destroy()
        {
            UnattachTarget();
            base.Destroy();
        }

        public void DisableBT()
        {
            if (_bt != null)
            {
                _bt.DisableBehavior();
            }
        }

        public void EnableBT()
        {
            if (_bt != null)
            {
                _bt.EnableBehavior();
            }
        }

        /// <summary>
        /// Turns the nav agent on or off and records herd membership; NavAgent must already be
        /// assigned by Initialize.
        /// </summary>
        public virtual void Setup(bool navmeshEnable, bool inHerd = false)
        {
            NavAgent.enabled = navmeshEnable;
            _inHerd = inHerd;
        }

        /// <summary>
        /// Reparents the bar under this enemy, resetting its local transform, only when it is not
        /// already a direct child.
        /// </summary>
        public void SetHpBar(ProgressBarUI hpProgress)
        {
            hpBar = hpProgress;
            if (hpProgress.transform.parent != transform)
            {
                hpProgress.transform.SetParentAndReset(transform);
            }
        }

        /// <summary>
        /// Visual effect timers advance here using the caller's delta, separate from the logic
        /// delta measured in LogicUpdate.
        /// </summary>
        public void PresentationUpdate(float deltaTime)
        {
            if (!_initialized)
                return;
            UpdateMoveBackEffect(deltaTime);
            UpdateSlowMotion(deltaTime);
            UpdateBlindEffect(deltaTime);
            UpdateStunEffect(deltaTime);
        }

        public void PresentationLateUpdate(float deltaTime)
        {
            UpdateWeaponAnchorTransform();
        }

        private float _lastUpdateTime;
        private float _deltaTime;

        /// <summary>
        /// Time between the last two LogicUpdate calls, not the frame delta, so an enemy that is
        /// ticked less often sees a larger value.
        /// </summary>
        public override float DeltaTime => _deltaTime;

        /// <summary>
        /// Computes its own delta from Time.time between calls; the very first call yields 0
        /// because the last time is seeded with the current time. Dead or non-Normal effect states
        /// reset slow motion to speed 1 and skip detection, AI and weather handling, but the
        /// animator, state machine and elbow-strike counter still advance every tick.
        /// </summary>
        public virtual void LogicUpdate()
        {
            if (!_initialized)
                return;
            if (_lastUpdateTime == 0)
            {
                _lastUpdateTime = Time.time;
            }
            _deltaTime = Time.time - _lastUpdateTime;
            _lastUpdateTime = Time.time;
            if (!_attachFlag)
            {
                return;
            }
            if (this.gameObject != null && this.gameObject.activeInHierarchy)
            {
                var shouldClearSlowMotion = Dead || GetEffectStateController.GetCurrentState != EnemyState.Normal;
                if(shouldClearSlowMotion)
                {
                    _slowMotionTimer = 0;
                    AnimatorProxy.SetSpeed(1);
                }
                if (!shouldClearSlowMotion)
                {
                    var effectState = GetEffectStateController.GetCurrentState;
                    // Detection, the behaviour tree and item search tick only in the Normal
                    // machine state ("CounterAttack" names no state; the Counterattack state ticks
                    // its own tree). They are skipped while a Normal-effect enemy is still asleep
                    // or waking up.
                    if ((_stateMachine.ActiveState.name == "Normal" || _stateMachine.ActiveState.name == "CounterAttack") && !(effectState == EnemyState.Normal && (CurrentState is Enemy_State_Awaking || CurrentState is Enemy_State_Sleep)))
                    {
                        if (_searchDetector.enabled)
                        {
                            _searchDetector.SearchUpdate(_deltaTime);
                        }
                        BehaviorManager.instance.Tick(_bt);
                        OnUpdate_PickableItemSearch();
                    }
                    // On the transition into rain the detectors switch to the rain set and every
                    // move data vector is scaled by RainWalkFactor, for example (2, 4, 6) with
                    // factor 0.5 becomes (1, 2, 3); leaving rain restores the unscaled
                    // Enemy.MoveDatas.
                    if (WeatherSystem.GetIsRaining())
                    {
                        if (!_isUsingRainDetect)
                        {
                            _isUsingRainDetect = true;
                            GetSearchDetector.SetDetectors(GetDetects());
                            Vector3[] moveDatas = new Vector3[Enemy.MoveDatas.Length];
                            for (int i = 0; i < moveDatas.Length; i++)
                            {
                                moveDatas[i] = Enemy.MoveDatas[i] * GetEnemyData().RainWalkFactor;
                            }
                            SetMoveData(moveDatas);
                        }
                    }
                    else
                    {
                        if (_isUsingRainDetect)
                        {
                            _isUsingRainDetect = false;
                            GetSearchDetector.SetDetectors(GetDetects());
                            SetMoveData(Enemy.MoveDatas);
                        }
                    }
                    legControl.OnUpdate();                    
                }
                // The animator is disabled after Initialize, so this manual step with the measured
                // delta is what advances its animations.
                _animator.Update(_deltaTime);
                _stateMachine.OnLogic();
                ClearElbowStrikeDamageCounter(_deltaTime);
            }
        }

        /// <summary>
        /// Reads HP from the Enemy component; 0 when none is attached.
        /// </summary>
        public override int Hp => Enemy == null ? 0 : Enemy.Hp;

        /// <summary>
        /// Negative deltas deal damage; the HP bar and durable-value listeners are refreshed after
        /// every change, with no clamping here.
        /// </summary>
        public void AddHP(int delta)
        {
            if (Enemy == null)
            {
                return;
            }
            Enemy.Hp += delta;
            OnHpBarChange();
        }

        /// <summary>
        /// Returns null before an Enemy is attached, and callers that dereference the result
        /// directly assume one is present.
        /// </summary>
        public override IEnemyRuntimeData GetEnemyData()
        {
            if (!Enemy)
            {
                return null;
            }
            return Enemy.enemyData;
        }
        public override string GetWanderWaitAnimId()
        {
            string name = GetEnemyData().WanderWaitAnimId;
            return GetAnimName(name);
        }
        
        /// <summary>
        /// Reverses AttachTarget: drops references, unhooks the detector callback, destroys the
        /// attack detector object, resets the behaviour tree variables and disables it. Clearing
        /// _attachFlag stops LogicUpdate from doing more than timing.
        /// </summary>
        private void UnattachTarget()
        {
            _targetTrans = null;
            NavAgent = null;
            _locomotion = null;
            if (_searchDetector != null)
            {
                _searchDetector._stateChangeCallback = null;
            }
            _searchDetector = null;
            if (_attackDetect != null)
            {
                Destroy(_attackDetect.gameObject);
            }
            _attackDetect = null;
            AnimaController = null;
            legControl = null;
            if (_bt)
            {
                _bt.SetVariableValue("targetTrans", null);
                _bt.SetVariableValue("followTarget", null);
                _bt.SetVariableValue("hurtFlag", false);
                _bt.DisableBehavior();
            }
            _attachFlag = false;
        }

        /// <summary>
        /// Parents this object under the target with a zero local pose, builds the animator proxy,
        /// leg control, search target controller, AI controller and attack detector, then hooks
        /// detection. _bt is used without a null check, so the behaviour tree must already be
        /// assigned.
        /// </summary>
        private void AttachTarget(Transform target)
        {
            _targetTrans = target;
            Enemy = _targetTrans.GetComponent<Enemy>();
            transform.SetParent(_targetTrans);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            NavAgent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
            var animator = ModelTransform.GetComponentInChildren<Animator>();
            // from Animator.SetAnimPara, _animator must be enabled.
            animator.keepAnimatorStateOnDisable = true;
            AnimaController = animator; 

            AnimatorProxy = new AnimatorProxy();            
            AnimatorProxy.InitAsAnimator(animator);
            RefreshCullingMode();
            legControl = animator.GetComponent<LegAnimationController>();
            if (legControl == null)
            {
                legControl = animator.gameObject.AddComponent<LegAnimationController>();
            }
            var searchObject = SAssetsManager.Instance.Instantiate("SearchTargetController.prefab");
            var search = searchObject.GetComponent<SearchTargetController>();
            search.transform.SetParent(transform);
            search.transform.localPosition = Vector3.zero;
            searchTargetCtrl = search;
            
            var searchType = SearchDetectorUserType.Zombie;
            // Zombies search as Zombie users; every other enemy type searches as VolunteeredHuman.
            searchType = GetEnemyData().EnemyType == EnemyType.Zombie ? SearchDetectorUserType.Zombie : SearchDetectorUserType.VolunteeredHuman;
            searchTargetCtrl.InitSearchTargets(transform, searchType);
            
            if (_overrideInitPos == null)
            {
                _initPos = transform.position;
                _bt.SetVariableValue("initPos", transform.position);     
            }
            else
            {
                _initPos = _overrideInitPos.Value;
                _bt.SetVariableValue("initPos", _overrideInitPos);
            }
            _bt.EnableBehavior();
            _aiController = gameObject.AddComponent<EnemyAIController>();
            // The AI direction is the offset of the home position from the generation base, or
            // zero when there is no generation base.
            var dir = _initPos;
            if (Enemy.GetGenBase != null)
            {
                dir = _initPos - Enemy.GetGenBase.Transform.position;
            }
            else
            {
                dir = Vector3.zero;
            }
            _aiController.SetAIController(this, _initPos, dir);

            _attackDetect = CreateEnemyAT();
            // Zombies register as Enemy_Zombie targets and every other type as Enemy_BadGuy, which
            // HandleAttack later uses to spare same-kind allies.
            AttackTargetType at_type = GetEnemyType == EnemyType.Zombie ? AttackTargetType.Enemy_Zombie : AttackTargetType.Enemy_BadGuy;
            _attackDetect.InitAttackTarget(at_type);
            _attackDetect.Owner = this;
            _locomotion.SetupLocomotion(_targetTrans); 
            
            _searchDetector._stateChangeCallback = onDetectStateChange;
            
            _searchDetector._detectFields = GetDetectFields();
            
            // Records the weather at attach time so LogicUpdate only reacts to later changes.
            _isUsingRainDetect = WeatherSystem.GetIsRaining();
            _searchDetector.SetDetectors(GetDetects());

            // Set only after every component is wired, so LogicUpdate never runs against a
            // half-attached enemy.
            _attachFlag = true;
            EnemyTryEquipWeapon();
            OnHpBarChange();
            _lookController = _modelTransform.GetComponentInChildren<LookController>();
            SetEnableLook(false);
            OnPickableItemSensorBind();
            RendererSetting();
        }

        /// <summary>
        /// Reapplies detection fields and detectors through the same selection used at attach time,
        /// so it takes effect after IsForBWZEvent has been set.
        /// </summary>
        public void SetSearchDetectForBWZEvent()
        {
            _searchDetector._detectFields = GetDetectFields();
            _searchDetector.SetDetectors(GetDetects());        
        }

        /// <summary>
        /// Priority is event first, then weather: the event set wins even in rain, otherwise the
        /// data's Detects when dry and DetectsInRain when raining.
        /// </summary>
        private SearchDetect.SearchDetectorInfo[] GetDetects()
        {
            if (IsForBWZEvent)
            {
                return detectsForBWZEvent;
            }
            if (!WeatherSystem.GetIsRaining())
            {
                return GetEnemyData().Detects;
            }
            return GetEnemyData().DetectsInRain;
        }

        private SearchDetectFields GetDetectFields()
        {
            if (IsForBWZEvent)
            {
                return detectFieldsForBWZEvent;
            }
            return Enemy.detectFields;
        }

        
        /// <summary>
        /// Replaces detection with the fixed aggressive set; a later weather change in LogicUpdate
        /// will swap back to GetDetects.
        /// </summary>
        public void SetSearchDetectForAggressive()
        {
            _searchDetector._detectFields = detectFieldsForAggressive;
            _searchDetector.SetDetectors(detectsForAggressive);    
        }

        /// <summary>
        /// Overridable factory for the attack detector placed on the model; AttachTarget configures
        /// its target type and owner.
        /// </summary>
        protected virtual AttackDetector CreateEnemyAT()
        {
            return GameSpawn.CreateEnemyTargetV2(this.ModelTransform);            
        }
        /// <summary>
        /// A random weapon id is picked from the data and equipped in the right hand through a
        /// temporary single-item container keyed by a fresh Guid. Decorative equipment is then
        /// loaded synchronously and parented to bones found by name.
        /// </summary>
        protected void EnemyTryEquipWeapon()
        {
            var idList = GetEnemyData().WeaponIds;
            if (idList != null && idList.Length > 0)
            {
                var weaponId = idList[UnityEngine.Random.Range(0, idList.Length)];
                var weaponNameId = SingletonData.WeaponDatabase.GetData(weaponId).NameId;
                var container = new TempItemContainer();
                var itemId = Guid.NewGuid();
                container.AddItem(itemId, ItemService.CreateItemInfo(weaponNameId, 1));
                var itemRef = ItemReference.CreateItemReference(container, itemId);
                EquipRightHand(itemRef);
                EquipmentVisible = true;
            }

            var equipData = GetEnemyData().EnemyEquipData;
            if (equipData != null)
            {
                foreach (var d in equipData)
                {
                    var equipSlot = d.equipSlot;
                    var equipItemId = d.equipItemId;
                    Transform anchor = null;
                    switch (equipSlot)
                    {
                        case EnemyEquipSlot.Head:
                            anchor = SUtils.FindTransformRecurse((_modelTransform != null ? _modelTransform : transform), nodeName_head);
                            break;
                        case EnemyEquipSlot.LeftHand:
                            anchor = SUtils.FindTransformRecurse((_modelTransform != null ? _modelTransform : transform), "Bip001 L Hand");
                            break;
                        case EnemyEquipSlot.Spine:
                            var spine = SUtils.FindTransformRecurse((_modelTransform != null ? _modelTransform : transform), "Bip001 Pelvis");
                            if (spine != null)
                            {
                                anchor = spine.transform;
                            }
                            break;
                    }
                    // A missing anchor ends the whole loop, so later entries are not attached
                    // either.
                    if (anchor == null)
                    {
                        return;
                    }
                    // WaitForCompletion makes this asset load synchronous; the instance starts
                    // unparented and is then placed under the anchor.
                    var asset = Addressables.InstantiateAsync($"Assets/_GameAssets/Groups/Item/ItemPrefabs/Prefab_{equipItemId}.prefab", null, false, true).WaitForCompletion();
                    asset.transform.SetParent(anchor, false);
                    // A child named Anchor_ plus the slot name supplies the local offset and
                    // rotation for the equipment relative to the bone.
                    var anchorTrans = SUtils.FindTransformRecurse(asset.transform, $"Anchor_{equipSlot}");
                    if (anchorTrans)
                    {
                        asset.transform.localPosition = anchorTrans.localPosition;
                        asset.transform.localEulerAngles = anchorTrans.localEulerAngles;
                    }
                    // Tracked so OnDrop can hide these models when the enemy drops its loot.
                    decoEquipments.Add(asset);
                }
            }
        }

        /// <summary>
        /// Callback installed on the search detector in AttachTarget. Found moves the state machine
        /// into FoundTarget, which shows its own icon; Focus and Active_Search show a question
        /// mark, and only Focus may also speak a lost-target line.
        /// </summary>
        private void onDetectStateChange(SearchDetectState state)
        {
            switch (state)
            {
                case SearchDetectState.Active_Found:
                    // change state to FoundTarget
                    _stateMachine.RequestStateChange("FoundTarget");
                    break;
                case SearchDetectState.Focus:
                    RefreshHeadInfo(HeadInfo.HeadInfoType.question_mark);
                    SF.SUtils.Trigger("Any_Enemy_Detect_State_Change", state, transform);
                    var talkGroup = GetEnemyData().LostTalkSelfGroup;
                    if (talkGroup != null)
                    {
                        string term = talkGroup._terms[UnityEngine.Random.Range(0, talkGroup._terms.Count)];
                        DialogueService.ShowDialogueBubble(gameObject, term, new Vector3(0f, 0f, 0f), 3f);
                    }
                    break;
                case SearchDetectState.Active_Search:
                    RefreshHeadInfo(HeadInfo.HeadInfoType.question_mark);
                    SF.SUtils.Trigger("Any_Enemy_Detect_State_Change", state, transform);
                    break;
            }
        }

        /// <summary>
        /// Null while no search detector is attached.
        /// </summary>
        public override SearchTargetUser FindTarget()
        {
            if (GetSearchDetector == null)
            {
                return null;
            }
            return GetSearchDetector.GetCurrentTarget();
        }

        protected bool _inHerd;
        public bool InHerd => _inHerd;

        /// <summary>
        /// Leaving the update list also clears hatred, matching the behaviour on disable.
        /// </summary>
        public void OnRemoveFromUpdateList()
        {
            InUpdateList = false;
            ClearHatred();
        }

        public void OnAddToUpdateList()
        {
            InUpdateList = true;
        }

        /// <summary>
        /// Forces the StateController back to Normal, then sets up a level-4 hurt directed
        /// backwards from the enemy's facing and requests the Hurt state.
        /// </summary>
        public override void OnBePushed()
        {
            _needPushDown = true;
            _stateController.ChangeState("Normal");
            hurtState.Setup(PushDownHurtLevel, false, -transform.forward);
            _stateMachine.RequestStateChange("Hurt");
        }

        /// <summary>
        /// Subtracts the knife's base attack directly through AddHP, skipping armor, hurt levels
        /// and the rest of HandleDamage, then plays a hurt animation and blood effect at chest
        /// height.
        /// </summary>
        public void OnBeKnifeAttack()
        {
            Debug.Log("OnBeKnifeAttack");
            var data = SingletonData.WeaponDatabase.GetData("Melee_Knife_T01");
            AddHP((int)-data.BaseAtk);
            AnimatorProxy.get_animator().CrossFade("zombie_normal_hurt_1", 0.1f);
            var attackTargetType = AttackTargetType;
            var transform = this.transform;
            var attackEffectType = AttackEffectType.Blood;
            Damages.PlayHitEffect(this, attackTargetType, attackEffectType, transform.position + new Vector3(0f, 1.5f, 0f), -transform.forward, transform);
        }

        public IEnemyAiController GetEnemyAiController => _aiController;
        /// <summary>
        /// Falls back to Zombie when no enemy data is present.
        /// </summary>
        public EnemyType GetEnemyType
        {
            get
            {
                var data = GetEnemyData();
                if (data != null)
                    return data.EnemyType;
                return EnemyType.Zombie;
            }
        }

        /// <summary>
        /// Compares GameObjects, so the target must be the exact object whose transform the
        /// detector reports, not a child or parent of it.
        /// </summary>
        public bool CheckTargetIsFound(GameObject target)
        {
            if (target == null)
            {
                return false;
            }
            if (GetSearchDetector == null)
            {
                return false;
            }
            var foundTarget = GetSearchDetector.GetCurrent_FoundTarget();
            if (foundTarget == null)
            {
                return false;
            }
            return foundTarget.GetTransform().gameObject == target;
        }
        
        /// <summary>
        /// The head bone is looked up by name once and cached; the model is searched when present,
        /// otherwise this transform.
        /// </summary>
        public Transform GetTransform_Head()
        {
            if(trans_head == null)
            {
                trans_head = SUtils.FindTransformRecurse((_modelTransform != null ? _modelTransform : transform), nodeName_head).transform;

            }
            return trans_head;
        }

        public Transform GetTransform_Foot()
        {
            return transform;
        }

        private EnemyEffectStateController enemyEffectStateController;
        public IEnemyEffectStateController GetEffectStateController => enemyEffectStateController;

        /// <summary>
        /// Starts from the effect state's movement factor and subtracts 0.3 per accumulated stack
        /// of every movement-reduction buff, never going below 0. For example a factor of 1 with
        /// stacks of 1 and 2 gives 1 - 0.3 - 0.6 = 0.1; four stacks would clamp to 0.
        /// </summary>
        public float MoveSpeedScale
        {
            get
            {
                var factor = enemyEffectStateController.GetMovementFactor;
                foreach (var b in Buffs)
                {
                    if (b is ReduceMovementSpeedBuff reduceBuff)
                    {
                        factor -= 0.3f * reduceBuff.accumulateCount;
                    }
                }

                if (factor < 0)
                {
                    factor = 0;
                }
                return factor;
            }
        }

        private Transform patrolRoot;

        /// <summary>
        /// The AI controller reads the new root immediately, so AttachTarget must have created it
        /// first.
        /// </summary>
        public void SetPatrolRoot(Transform root)
        {
            patrolRoot = root;
            _aiController.SetPatrolPoints();
        }
        public Transform GetPatrolRoot()
        {
            return patrolRoot;
        }

        public Vector3 GetAimHeadPosition => _attackDetect.AimPosition(true);

        public Vector3 GetAimBodyPosition => _attackDetect.AimPosition(false);

        /// <summary>
        /// Point above the model top: position plus model height plus 0.5, so 2.3 units up with the
        /// 1.8 default.
        /// </summary>
        public Vector3 GetAimTrianglePosition => transform.position + new Vector3(0, _modelHeight, 0) + new Vector3(0, 0.5f, 0);
        
        private Renderer[] aimRelevantRenderers = Array.Empty<Renderer>();        
        private float _modelHeight = 1.8f;

        public Transform Transform => transform;

        public int AimPriority => 0;

        /// <summary>
        /// Collects the renderers to highlight while aimed; without an OcclusionRendererReference
        /// the array stays empty and aiming highlights nothing.
        /// </summary>
        protected void RendererSetting()
        {
            if (ModelTransform.TryGetComponent(out OcclusionRendererReference reference))
            {
                aimRelevantRenderers = reference.Renderers.ToArray();
            }
        }

        /// <summary>
        /// Highlights each collected renderer and asks listeners to show the durable bar.
        /// </summary>
        public virtual void OnBeAimed()
        {
            for (int i = 0; i < aimRelevantRenderers.Length; i++)
            {
                Service.PlayerLockOnService.EnableMeshHighlight(aimRelevantRenderers[i]);
            }
            OnManualShowDurableBar(true);
        }

        public void OnAimedUpdate()
        {

        }

        public virtual void OnBeAimedCancel()
        {
            DisableMeshHighlight();
            OnManualShowDurableBar(false);
        }

        protected void DisableMeshHighlight()
        {
            for (int i = 0; i < aimRelevantRenderers.Length; i++)
            {
                Service.PlayerLockOnService.DisableMeshHighlight(aimRelevantRenderers[i]);
            }
        }

        /// <summary>
        /// The this == null check relies on Unity's overloaded equality, which reports destroyed
        /// objects as null; dead, stunned or down enemies cannot be aimed at.
        /// </summary>
        public bool Aimable
        {
            get
            {
                if (this == null)
                {
                    return false;
                }
                if (Dead)
                {
                    return false;
                }
                var effectState = GetEffectStateController.GetCurrentState;
                if(effectState == EnemyState.Stun || effectState == EnemyState.Down)
                {
                    return false;
                }
                return true;
            }
        }

        private LookController _lookController;

        public override Transform HeadTransform => GetTransform_Head();
        public override Transform FootTransform => GetTransform_Foot();
        /// <summary>
        /// Fraction of HP remaining, e.g. 30 of 120 gives 0.25; 0 when no Enemy is attached.
        /// </summary>
        public float DurableValue => Enemy == null ? 0 : (float)Enemy.Hp / Enemy.MaxHp;
        public event Action OnDurableValueChange;
        public event Action<bool> OnManualShowDurable;
        public bool DurableValueDirty { get; set; }
        public void OnManualShowDurableBar(bool enable)
        {
            OnManualShowDurable?.Invoke(enable);
        }

        /// <summary>
        /// Notifies durable-value listeners and updates the attached HP bar with the current
        /// fraction.
        /// </summary>
        protected void OnHpBarChange()
        {
            OnDurableValueChange?.Invoke();
            if (hpBar)
            {
                hpBar.SetValueAndShow(DurableValue);
            }
        }

        /// <summary>
        /// Enables or disables head look; when enabling with a current target, the look controller
        /// aims at that target's object.
        /// </summary>
        public void SetEnableLook(bool enable)
        {
            if (_lookController == null)
            {
                return;
            }
            _lookController.LookEnable = enable;
            var targetTrans = GetSearchDetector.CurrTargetTrans;
            if (targetTrans != null && enable)
            {
                _lookController.AimTarget = targetTrans.gameObject;
            }
        }

        private PickableItemSensor _pickableItemSensor;
        
        /// <summary>
        /// Called at the end of AttachTarget; item searching stays off unless a PickableItemSensor
        /// sits on this object.
        /// </summary>
        private void OnPickableItemSensorBind()
        {
            if (TryGetComponent(out PickableItemSensor sensor))
            {
                _pickableItemSensor = sensor;
                timer_searchPickableItem.Restart(searchPickableInterval);
            }
        }

        private STimer timer_searchPickableItem = new STimer();
        
        private GameObject currentPickableItem;
        
        /// <summary>
        /// While no item is tracked, searches the ground at most once per interval; once an item is
        /// found it is tracked until it is deactivated or moves beyond the sensor radius, then
        /// cleared with an EnemyLostItem event.
        /// </summary>
        private void OnUpdate_PickableItemSearch()
        {
            if (Hp <= 0)
            {
                return;
            }
            if(_pickableItemSensor == null)
            {
                return;
            }
            if(currentPickableItem == null)
            {
                if(timer_searchPickableItem.OverTime())
                {
                    timer_searchPickableItem.Restart(searchPickableInterval);
                    if (_pickableItemSensor.SearchGroundItem(transform.position, out var itemInScene))
                    {
                        currentPickableItem = itemInScene;
                    }
                }
            }
            else
            {
                var targetDis = Vector3.Distance(transform.position, currentPickableItem.transform.position);
                if (!currentPickableItem.gameObject.activeSelf || targetDis > _pickableItemSensor.radius)
                {
                    currentPickableItem = null;
                    CallEvent("EnemyLostItem");
                }
            }
        }
        
        public GameObject PickableItem => currentPickableItem;
        
        /// <summary>
        /// Notifies the Enemy component of death and, for a mad enemy whose model has a red-eye
        /// controller, fades the red eyes.
        /// </summary>
        public override void OnDead()
        {
            this.Enemy.OnDeath();

            if (_isMad && ModelTransform.TryGetComponent(out CommonBoneReference reference) &&
                reference.RedEye != null && reference.RedEye.TryGetComponent(out RedEyeController redEye))
            {
                redEye.Fade();
            }

        }

        /// <summary>
        /// Only EnemyLookItem is handled: all locomotion is stopped and the enemy turns toward the
        /// tracked item, which must be set when this is called.
        /// </summary>
        public void CallEvent(string eventName)
        {
            switch (eventName)
            {
                case "EnemyLookItem":
                    Locomotion.StopPathFind();
                    Locomotion.StopDirectXZ();
                    Locomotion.StopMoveTo();
                    Locomotion.StopRotYTo();
                    Locomotion.StartRotYTo(currentPickableItem.transform.position);
                    break;
            }
        }

        public void SetIgnorePlayer(bool ignore)
        {
            GetSearchDetector.SetIgnore(ignore, SearchDetectorUserType.Player);
        }
        
        public override string GetAttackerId => Enemy.enemyData.EnemyId;

        /// <summary>
        /// Non-player characters report Zombie for zombie data and NPC for any other enemy type.
        /// </summary>
        public override AttackerType GetAttackerType
        {
            get
            {
                if (CharacterType != CharacterType.Player)
                {
                    return GetEnemyData().EnemyType == EnemyType.Zombie ? AttackerType.Zombie : AttackerType.NPC;
                }
                else
                {
                    return AttackerType.Player;
                }
            }
        }
        
        /// <summary>
        /// Drops the damage when it would hit an ally: zombies spare zombie targets and bad humans
        /// spare bad-guy targets and bad-guy NPCs. A blind enemy skips these checks and hits
        /// anyone.
        /// </summary>
        public override void HandleAttack(IAttackDamage damage)
        {
            var at = damage.AttackTarget;
            switch (at.AttackTargetType)
            {
                case AttackTargetType.Enemy_Zombie:
                    if (GetEnemyType == EnemyType.Zombie && !enemyEffectStateController.isBlind)
                    {
                        return;
                    }
                    break;
                case AttackTargetType.Enemy_BadGuy:
                    if (GetEnemyType == EnemyType.Human_Bad && !enemyEffectStateController.isBlind)
                    {
                        return;
                    }
                    break;
                case AttackTargetType.Volunteered_NPC:
                    if (GetEnemyType == EnemyType.Human_Bad)
                    {
                        if (at is NPCController npc && npc.IsBadGuy && !enemyEffectStateController.isBlind)
                        {
                            return;
                        }
                    }
                    break;
            }
            at.OnDamage(damage);
        }

        /// <summary>
        /// Damage is the weapon's base attack times the global zombie multiplier, further scaled by
        /// the game setting when the target is not the player. Hit position is the midpoint between
        /// attacker and target raised by 1 unit, and the hit direction points from attacker to
        /// target.
        /// </summary>
        protected virtual IAttackDamage CreateDamage(IAttackTarget attackTarget)
        {
            var damageValue = enemyWeaponData.BaseAtk * ZombieService.GetDamageMultiplier();
            if (CharacterService.CheckIsNonePlayerCharacter(attackTarget))
            {
                damageValue *= SingletonData.GameSetting.damageMultiplierBetweenEnemies;
            }
            var ret = new AttackDamage(this, transform.position, damageValue);
            // Returns null when the target is already recorded on this damage object.
            if (ret.ContainsTarget(attackTarget.Entity.transform))
            {
                return null;
            }
            ret.SetAttackTarget(attackTarget);
            ret.SetAttackDamage(this, transform.position, damageValue, enemyWeaponData.Power);
            ret.AddTarget(attackTarget.Entity.transform);
            var targetPos = attackTarget.Entity.transform.position;
            Vector3 hitPosition = (ret.FromPosition + targetPos) / 2 + new Vector3(0, 1, 0);
            Vector3 hitDir = targetPos - ret.FromPosition;
            ret.SetSubInfo(enemyWeaponData._attackEffectType, hitPosition, hitDir, attackTarget.Entity.transform);
            ret.CanTriggerElbowStrike = true;
            return ret;
        }

        private GameObject _currentMegaPhoneTower;

        public GameObject GetCurrentMegaPhoneTower => _currentMegaPhoneTower;

        /// <summary>
        /// Stores the tower and signals the enemy to move.
        /// </summary>
        public void SetMegaPhoneTower(GameObject tower)
        {
            _currentMegaPhoneTower = tower;
            callEnemy("move");
        }

        public override bool Destructed
        {
            get
            {
                if (Dead)
                {
                    return true;
                }
                if (IsDown())
                {
                    return true;
                }
                return false;
            }
        }

        bool IsDown()
        {
            return false;
        }

        protected override bool ShouldClearSlowMotion() => base.ShouldClearSlowMotion() || IsDown();

        public override bool CanBeAttackWhenDestructed => true;

        /// <summary>
        /// Plays the stop animation and shows the paralysis bar, which SetParalyzedProgressBarValue
        /// then fills.
        /// </summary>
        public void OnEnterParalyzed()
        {
            AnimatorProxy.Play(GetAnimName("stop"));
            ParalyzedProgressBar.gameObject.SetActive(true);
        }

        public void OnExitParalyzed()
        {
            ParalyzedProgressBar.gameObject.SetActive(false);
        }

        public void SetParalyzedProgressBarValue(float value)
        {
            ParalyzedProgressBar.Progress = value;
        }

        /// <summary>
        /// True only while the detector is in its Normal state, meaning no target is noticed or
        /// being searched for.
        /// </summary>
        public bool IsStealth => GetSearchDetector.GetCurrentDetectState == SearchDetectState.Normal;
        public string AnimNameSleep { get; set; }

        /// <summary>
        /// Records madness and toggles the red-eye object on the model when the model has one.
        /// </summary>
        public void SetIsMad(bool value)
        {
            _isMad = value;
            var redEyeObj = _modelTransform.GetComponent<CommonBoneReference>()?.RedEye;
            if (redEyeObj != null)
            {
                redEyeObj.gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// Returns null when there are no attacks. Sequence mode cycles through the attacks in
        /// order and wraps, so with three entries it returns 0, 1, 2, 0 and so on. Weight mode
        /// compares a random value with the running share of each weight: weights 1 and 3 give
        /// shares 0.25 and 1.0, so a roll of 0.2 selects the first attack and 0.6 the second.
        /// </summary>
        public virtual EnemyWeaponData SelectWeapon()
        {
            if(_attacks == null || _attacks.Length == 0)
            {
                return null;
            }

            var enemyData = GetEnemyData();
            var selectType = enemyData.AttackDefSelectType;
            EnemyWeaponData enemyWeaponData = null;
            switch (selectType)
            {
                case AttackDefSelectType.Sequence:
                    var length = _attacks.Length;
                    enemyWeaponData = _attacks[CurrentSkillIndex]._enemyWeapon;
                    CurrentSkillIndex++;
                    if(CurrentSkillIndex >= length)
                    {
                        CurrentSkillIndex = 0;
                    }
                    break;
                case AttackDefSelectType.Weight:
                    var total = 0f;
                    for(var i = 0; i < _attacks.Length; i++)
                    {
                        total += _attacks[i]._weight;
                    }
                    var value = GameUtils.RandomValue;
                    var current = 0f;
                    for (var i = 0; i < _attacks.Length; i++)
                    {
                        var attackDef = _attacks[i];
                        current += attackDef._weight / total;
                        if (value <= current)
                        {
                            enemyWeaponData = attackDef._enemyWeapon;
                            break;
                        }
                    }
                    break;
            }
            return enemyWeaponData;
        }

        public void SetCanKill(bool value)
        {
            _canKill = value;
        }

        public bool SliceFlag { get; private set; }
        public Vector3 SliceDirection { get; private set; }

        /// <summary>
        /// Distance-limited hits are ignored while the enemy is outside the update list. Damage is
        /// scaled by the weak-point multiplier (consuming the weak point), reduced by data armor
        /// plus weapon armor and clamped at 0; for example 30 damage with a multiplier of 2 and
        /// armor 10 + 5 deals 45. The hurt level is fixed before HP changes.
        /// </summary>
        protected override void HandleDamage(IAttackDamage damage)
        {
            if (damage is AttackDamage attackDamage)
            {
                if (attackDamage.DistanceLimit && !InUpdateList)
                {
                    return;
                }
            }

            var data = GetEnemyData();
            float damageMultiplier = 1;
            var armorValue = data.Armor;
            var weaponArmorValue = WeaponArmor;
            var armor = armorValue + weaponArmorValue;
            var config = SingletonData.PlayerConfig;
            if (WithWeakPoint)
            {
                damageMultiplier *= config.weakPointDamageMutiply;
                CostWeakPoint();
            }

            var delta = damage.DamageValue * damageMultiplier - armor;
            delta = delta >= 0 ? delta : 0;
            var toughValue = ToughValue;
            var hurtLevel = 0;
            if (damage is AttackDamage aDamage && aDamage.ForceHurtLevel)
            {
                hurtLevel = aDamage.ForceHurtLevelValue;
            }
            else
            {
                // Unless the damage forces a level, the hurt level is derived from push-back
                // force, enemy weight and the current tough value.
                hurtLevel = CalculateHurtLevel(damage, data, toughValue);
            }
            AddHP(-(int)delta);

            if (damage.AddHatred)
            {
                var attacker = damage.Attacker;
                var currentEnemy = this;
                // Zombies hurting zombies never build hatred; otherwise the attacker's search
                // user, when it provides one, gains 5 attack hatred.
                if(!(attacker is IZombie && currentEnemy is IZombie))
                {
                    SearchTargetUser target = null;
                    if (damage.Attacker is ISearchTargetUserProvider provider)
                    {
                        target = provider.GetSearchTargetUser();
                    }
                    if (target != null)
                    {
                        GetSearchDetector.AddAtkHatred(target, 5, GetSearchTargetUser());
                    }
                }
            }

            // Any hit removes paralysis. New movement-reduction buffs are skipped only when one
            // was already present before this hit; other buffs are always added.
            Buffs.RemoveAll(x => x is ParalyzedBuff);
            if (damage is AttackDamage paralyzedDamage)
            {
                var buffs = paralyzedDamage.Buffs;
                var hasBuff = Buffs.Any(x => x is ReduceMovementSpeedBuff);
                foreach (var buff in buffs)
                {
                    if (buff is ReduceMovementSpeedBuff && hasBuff)
                    {
                        continue;
                    }
                    Buffs.Add(buff);
                }
            }
            
            if (damage.CauseWeakPoint)
            {
                CauseWeakPoint();
            }

            // Poison-buff damage on bad humans shows no hit effect; a hit that deals no damage
            // shows the AIM effect type instead of the enemy's own.
            if (!(damage.Attacker is PoisoningBuffHandler && GetEnemyType == EnemyType.Human_Bad))                           
            {
                var attackTargetType = delta != 0 ? AttackTargetType : AttackTargetType.AIM;
                Damages.PlayHitEffect(this, attackTargetType, damage.AtkEffectType, damage.HitPosition, damage.HitDir, damage.AttachedTarget);
            }
            if (GetEnemyType == EnemyType.Zombie)
            {
                SoundPlayer.PlayOneShot("event:/SFX/Zombie/Zombie Hit", transform.position);
            }
            else if(GetEnemyType == EnemyType.Human_Bad)
            {
                SoundPlayer.PlayOneShot(enemyHurtVoiceId, transform.position);
            }

            // Killing a mad enemy with a poison-effect weapon, or with a poisoning buff whose
            // source is Anling, unlocks an achievement.
            if (Dead && _isMad)
            {
                if ((damage.DamageSource is ItemBoundWeaponBehaviour weapon &&
                     Service.ItemService.CheckWeaponWithPoisonDamageEffect(weapon.ItemRef
                         .GetItemInfo())) ||
                    (damage.DamageSource is PoisoningBuff poisoning
                     && poisoning.BuffSource == "Anling"))
                {
                    Service.AchievementService.TriggerAchievement("Ach_Fight_PoisonWeaponKillZombie");
                }
            }

            DamageNumberService.PopupDamageNumber((int)delta, damage.HitPosition);

            // Both the attacker, when it is the Anling main character, and this enemy receive the
            // damage's slow-motion time.
            if (damage.Attacker is AnlingMainCharacterController anlingController)
            {
                anlingController.SlowMotion(damage.SlowMotionTime);
            }
            SlowMotion(damage.SlowMotionTime);

            // On death a slice is recorded only while fewer than 8 body parts exist and the model
            // can create a sliceable ragdoll; the hurt state is still entered unless a
            // counterattack is running.
            if(Dead)
            {
                var canSlice = false;
                if (BodyPart.BodyParts.Count < 8)
                {
                    if (damage.Slice && ModelTransform.TryGetComponent(out SliceableRagdollCreator ragdollCreator))
                    {
                        canSlice = true;
                    }
                }
                if(canSlice)
                {
                    SliceFlag = true;
                    SliceDirection = damage.HitDir;
                }
                if(_stateMachine.ActiveState.name != "Counterattack")
                {
                    if(hurtLevel > 0)
                    {
                        hurtState.Setup(hurtLevel, SUtils.PointBehindTarget(damage.FromPosition, transform), damage.HitDir);
                        _stateMachine.RequestStateChange("Hurt");
                    }
                }
            }
            else
            {
                // Hits that can trigger an elbow strike are counted, and each one restarts the
                // counter's clear cooldown.
                if(damage.CanTriggerElbowStrike)
                {
                    damageCounterForElbowStrike++;
                    damageCounterForElbowStrikeClearTimer.EnterCooldown();
                }
                var counterattackTriggered = false;
                // A counterattack fires only from Normal or a Hurt state that is not down, once
                // the count reaches the random threshold; the counter is reset and a new threshold
                // rolled.
                if(_stateMachine.ActiveState.name == "Normal" || (_stateMachine.ActiveState.name == "Hurt" && !hurtState.IsDown))
                {
                    if(damageCounterForElbowStrike >= ElbowAttackCounterCount)
                    {
                        _stateMachine.RequestStateChange("Counterattack");
                        damageCounterForElbowStrike = 0;
                        ElbowAttackCounterCount = UnityEngine.Random.Range(data.ElbowAttackCounterCountRange.x, data.ElbowAttackCounterCountRange.y + 1);
                        counterattackTriggered = true;
                    }
                }
                // Without a counterattack, a positive hurt level either re-triggers the down hurt
                // state or starts a fresh Hurt; a zero level only signals the enemy.
                if (!counterattackTriggered)
                {
                    if (hurtLevel > 0 && _stateMachine.ActiveState.name != "Counterattack")
                    {
                        if (_stateMachine.ActiveState.name == "Hurt" && hurtState.IsDown)
                        {
                            hurtState.OnTriggerHurt();
                        }
                        else
                        {
                            hurtState.Setup(hurtLevel, SUtils.PointBehindTarget(damage.FromPosition, transform), damage.HitDir);
                            _stateMachine.RequestStateChange("Hurt");
                        }
                    }
                    else if (hurtLevel == 0)
                    {
                        callEnemy("zeroHurtLevelHurt");
                    }
                }

                // Stun
                if(damage.StealthStun > 0)
                {
                    AddStunEffect(damage.StealthStun);
                }
            }
        }

        /// <summary>
        /// Picks one of five slice types at random (Unity's integer Random.Range excludes 5), cuts
        /// along the given direction and spawns blood at the cutter plane.
        /// </summary>
        public void Cut(SliceableRagdollCreator sliceableRagdollCreator, Vector3 direction)
        {
            UnityEngine.Debug.Log("Cut");
            DisableMeshHighlight();
            var sliceType = (SliceType)UnityEngine.Random.Range(0, 5);
            sliceableRagdollCreator.Cut(sliceType, direction);
            Service.FXService.CreateAttackFX(AttackEffectType.Blood, AttackTargetType.Player,
                sliceableRagdollCreator.CutterPlane.transform.position, direction, transform);
        }

        /// <summary>
        /// The base check turns push-back force, enemy weight and toughness into a result, which
        /// the enemy config maps to a hurt level.
        /// </summary>
        protected virtual int CalculateHurtLevel(IAttackDamage damage, IEnemyRuntimeData enemyData, float toughDelta)
        {
            int hurtResult = 0;
            hurtResult = LegacyZombieAndNPCCharacter.CheckHurtResult(1,
                damage.PushBackForce,
                enemyData.Weight, 
                toughDelta);
            return SingletonData.EnemyConfig._info.GetHurtLevel(hurtResult);
        }

        /// <summary>
        /// A counterattack also forces the effect state back to Normal.
        /// </summary>
        protected override void OnEnterCounterattack()
        {
            base.OnEnterCounterattack();
            GetEffectStateController.TryChangeState(EnemyState.Normal, 0);
        }

        /// <summary>
        /// Every enemy animation id is prefixed, so "stop" becomes "zombie_normal_stop".
        /// </summary>
        public override string GetAnimName(string animId)
        {
            return "zombie_normal_" + animId;
        }

        /// <summary>
        /// Only switches culling on; setting AlwaysUpdate back to false leaves the current mode
        /// unchanged.
        /// </summary>
        private void RefreshCullingMode()
        {
            if (AlwaysUpdate && AnimaController != null)
            {
                AnimaController.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            }
        }

        #region Buff
        private void AddPoisoningBuff()
        {
            Buffs.Add(new PoisoningBuff
            {
                buffId = "TestPoisoningBuff",
                updateInterval = 60,
                remainTime = 600,
                damage = 10,
            });
        }

        private void AddParalyzedBuff()
        {
            Buffs.Add(BuffService.GetBuffInstance("Paralyzed"));
        }

        #endregion

        #region DropItem

        bool _isMad = false;

        /// <summary>
        /// Hides decorative equipment, then drops loot. With a LootItemValue, random items are
        /// dropped until their summed value reaches the target, for example a target of 100 with
        /// items worth 40, 40 and 30 drops three items totalling 110; without one the drop
        /// controller places its own drop.
        /// </summary>
        public override void OnDrop()
        {
            foreach (var model in decoEquipments)
            {
                model.gameObject.SetActive(false);
            }
            if(Enemy._dropController != null)
            {
                if (TryGetComponent(out LootItemValue lootInfo))
                {
                    // 如果没有物品掉落,那么总价值为0
                    if (Enemy._dropController.GenerateShouldDrop())
                    {
                        var dropValue = 0;
                        while (dropValue < lootInfo.Value)
                        {
                            // 随机一次掉落
                            var item = Enemy._dropController.GenerateDropItem();

                            this.DropItem(item);

                            var itemValue = ItemService.CalculateItemItemValue(item);

                            dropValue += itemValue;

                            Debug.Log($"随机一次,掉落物品:{item.itemId} 价值:{itemValue} 总价值:{dropValue}");
                        }
                    }
                }
                else
                {
                    Enemy._dropController.TriggerDrop(transform.position);
                }
            }
            
            if(Enemy._hideDropController != null)
            {
                Enemy._hideDropController.TriggerDrop(transform.position);
            }

            // The held weapon drops with the configured probability and a durability drawn from an
            // inclusive integer range.
            if (RightHandEquipment is ItemBoundWeaponBehaviour boundWeapon && Random.Range(0f, 1f) < WeaponDropProbability)
            {
                var durability = Random.Range(WeaponDropEnduranceRange.x, WeaponDropEnduranceRange.y + 1);
                var item = ItemService.CreateItemInfo(boundWeapon.ItemRef.ItemId, 1, durability, default);
                DropItem(item);
            }

            // Only whether the fog service returns a non-null item matters here; what drops is a
            // fixed poisoned-blood item.
            if (_isMad)
            {
                var item = PoisonFogService.GetZombieSpecialDropInFog();
                if (!item.Equals(ItemInfo.Null))
                {
                    DropItem(ItemService.CreateItemInfo("Item_Material_PoisonedBlood_T01", 1, 100));
                }
            }

            if (TryGetComponent(out DynamicLootItems dynamicLootItems))
            {
                var items = dynamicLootItems.Items;
                for (int i = 0; i < items.Count; i++)
                {
                    DropItem(items[i]);
                }
            }
        }

        /// <summary>
        /// Drops the item at a random spot around the enemy and marks it to grant experience when
        /// picked up.
        /// </summary>
        private void DropItem(ItemInfo item)
        {
            var droppableItem = ItemService.DropItemAtCircleRandom(item, transform.position);
            droppableItem.SetPickAddExp();
        }
        #endregion

        #region Anim Event

        protected override void OnStateEvent_Attack()
        {
            AttackEvent();
        }

        /// <summary>
        /// Ranged weapons fire their projectile; melee weapons push a detector sized and placed
        /// from the enemy data and play the weapon's attack sound when one is set.
        /// </summary>
        private void AttackEvent()
        {
            if (enemyWeaponData.AttackType == AttackType.Range)
            {
                FireProjectile(enemyWeaponData.ProjectileType);
            }
            else
            {
                var d = pushDetector(false);
                var enemyData = GetEnemyData();
                d.SetDetectorSize(enemyData.AttackDetectorSize);
                d.SetDetectorPosition(enemyData.AttackDetectorPos);
                string fmodId = enemyWeaponData._attackFmodId;
                if(!string.IsNullOrEmpty(fmodId))
                {
                    SoundPlayer.PlayOneShot(fmodId, transform.position);
                }

            }
        }


        private void FireProjectile(ProjectileType _projectileType)
        {

            switch (_projectileType)
            {
                //PukeProjectile
                case ProjectileType.PukeProjectile:
                    {
                        // This direction is the enemy's forward vector, passed as the projectile's
                        // aim with a range of the weapon's attack start distance plus 1.
                        var targetHeight = transform.forward;
                        var projectileObj = SAssetsManager.Instance.Instantiate("Assets/_GameAssets/Groups/Item/ItemPrefabs/Prefab_Item_Weapon_Range_Spit.prefab");
                        var projectile = projectileObj.GetComponent<IProjectile>();
                        projectile.FireProjectile(this, enemyWeaponData, HeadTransform.position, targetHeight, enemyWeaponData._attackStartDistance + 1f);
                    }
                    break;
                //CountDownBomb
                case ProjectileType.CountDownBomb:
                    {
                        GameObject projectileObj = SAssetsManager.Instance.Instantiate("Assets/_GameAssets/Groups/Item/ItemPrefabs/Prefab_Item_Weapon_Range_CountDownBomb.prefab");
                        
                        // The bomb flies from the weapon node to the current detector target's
                        // position, so a target must exist when this fires.
                        Vector3 startPos = WeaponNode.position;
                        Vector3 targetPos = _searchDetector.GetCurrTarget().transform.position;

                        if(projectileObj.TryGetComponent(out IProjectile projectile))
                        {
                            projectile.SetProjectile(this, startPos, targetPos);
                            projectile.FireProjectile(this, enemyWeaponData, startPos, targetPos);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Fires a 5-unit bullet from the muzzle, or the weapon node when no muzzle exists, along
        /// the horizontal direction from the enemy's body to that point. A sound target is spawned
        /// at the enemy even when there is no weapon node.
        /// </summary>
        public void GunShot()
        {
            var distance = 5f;
            string hitEffect = null;
            hitEffect = "type_gun";
            SoundPlayer.PlayOneShot("event:/SFX/Weapons/Guns/Pistol Shoot", transform.position);
            if (WeaponNode)
            {
                var muzzle = SUtils.FindTransformRecurse(WeaponNode, "muzzle");
                if (muzzle != null)
                {
                    FXService.CreateFX("P_GunShot", muzzle.position, null);
                }
                var from = muzzle != null ? muzzle.position : WeaponNode.position;
                var dir = from - transform.position;
                dir.y = 0;
                dir = dir.normalized;
                Bullet.Shot(this, "enemy_detector", from, dir, distance, hitEffect);
            }
            GameSpawn.CreateSoundTarget(10, transform.position).SetAutoDestroy(3);
        }

        #endregion

    }
}
