/*
 * Provides the shared base for zombie and NPC characters by combining a hierarchical state
 * machine, a Behavior Designer tree, a buff list, movement data and timed status effects.
 * Initialize locates the behavior tree and weapon node and builds the state machine. Its "Normal"
 * state enables the tree on enter and disables it on exit, and StateMachineSetup adds
 * Counterattack, Hurt, Die, Blind and Stun. Slow motion, blind, stun and the elbow-strike counter
 * are plain fields that the protected Update and Clear helpers count down with a supplied delta
 * time, and the state machine's transition conditions read those same fields. Animation events
 * arrive through OnStateEvent and OnCatchEvent and drive locomotion, FX, sound and a melee
 * detector that is pushed and popped around each attack. Trap and Release swap the move data and
 * adjust the NavMeshAgent on the parent object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SF;
using Undying.GameCharacter.Buff;
using Undying.GameCharacter.Enemy;
using Undying.HFSM;
using Undying.Inventory;
using Undying.Sound;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using static Undying.WeaponOffsetConfigAsset.WeaponOffsetConfig;

namespace Undying
{
    /// <summary>
    /// Abstract base for zombie and NPC characters. GetEnemyData returns null here, so every member
    /// that dereferences it (the FoundWalkAnimId fallback, FoundWalkAnimSpeed, Trap, Release and
    /// the cooldown built in Initialize) needs a derived class that overrides it.
    /// </summary>
    public abstract class LegacyZombieAndNPCCharacter : Character, ICharacterBuffOwner, ISearchTargetUserProvider, IWeakPointOwner, ISlowMotion, IBlindable, ISearchDetectorProvider, ITrapTarget, IPushTarget, DetectorUser
    {
        #region WeaponDrop & BuffSetting (if need, should use Interface to request parameter)
        public float WeaponDropProbability { get; set; } = 1;
        public Vector2Int WeaponDropEnduranceRange { get; set; } = new Vector2Int(5, 10);
        public int ElbowAttackCounterCount { get; set; } = 3;
        public List<ICharacterBuff> Buffs { get; } = new List<ICharacterBuff>();

        /// <summary>
        /// Scans Buffs in insertion order and returns the first entry whose runtime type is or
        /// derives from T. On an empty list or when nothing matches, buff is null and the result is
        /// false.
        /// </summary>
        public bool TryGetBuff<T>(out IBuff buff)
        {
            buff = null;

            foreach (var b in Buffs)
            {
                if (b is T)
                {
                    buff = b;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Stores only instances that also implement ICharacterBuff and ignores any other IBuff.
        /// Duplicates are not checked, so adding the same instance twice lists it twice.
        /// </summary>
        public void AddBuff(IBuff buffInstance)
        {
            if (buffInstance is ICharacterBuff characterBuff)
            {
                Buffs.Add(characterBuff);
            }
        }


        #endregion

        /// <summary>
        /// Movement vectors read by index through GetMoveData; the default has a single entry. Trap
        /// replaces the array with zero vectors and Release puts back the enemy data's
        /// SpeedDataArray.
        /// </summary>
        [SerializeField] protected Vector3[] _moveData = { new Vector3(1.6f, 180f, 5f) };
        public Transform weaponNode;
        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the old field name when existing
        /// scenes and prefabs load.
        /// </summary>
        [FormerlySerializedAs("_targetDetector")] [SerializeField] protected AttackDetector _attackDetect;
        public float _handGunSpeed = 1F;
        public float _LGunSpeed = 2F;
        public float _pathPointStopTime;
        public bool _pathOneWay;
        public SearchTargetController searchTargetCtrl;
        public SearchTargetUser GetSearchTargetUser()
        {
            return searchTargetCtrl;
        }
        /// <summary>
        /// Starts false. CauseWeakPoint sets it and CostWeakPoint clears it; nothing else in this
        /// class changes it.
        /// </summary>
        public bool WithWeakPoint { get; private set; }
        public void CostWeakPoint()
        {
            WithWeakPoint = false;
        }
        public void CauseWeakPoint()
        {
            WithWeakPoint = true;
        }

        /// <summary>
        /// Swapped into _bt while the Counterattack state is active; the tree that was running
        /// before is kept in _btBeforeElbowStrike and restored on exit.
        /// </summary>
        public ExternalBehavior elbowStrikeBehaviorTree;


        /// <summary>
        /// When these are left empty, StateMachineSetup finds or creates them. Hurt and Die get
        /// Init(this) only when created there, while Blind and Stun are initialised in every case.
        /// </summary>
        [SerializeField]protected ZombieAndNPCHurtState hurtState;
        [SerializeField]protected ZombieAndNPCDieState dieState;
        [SerializeField]protected ZombieAndNPCBlindState blindState;
        [SerializeField]protected ZombieAndNPCStunState stunState;
        protected StateController _stateController;
        protected CompLocomotion _locomotion;
        public CompLocomotion Locomotion => _locomotion;
        private Action<GameStateEvent> _gameStateCallback;
        private NPC_Blackboard _npcBlackboard;
        private CharacterBlackboard _blackboard;
        protected Transform WeaponNode => weaponNode;

        public AttackDetector AttackDetector => _attackDetect;

        /// <summary>
        /// 取得该角色可侦测的对象种类
        /// </summary>
        public override AttackTargetType AttackTargetType => _attackDetect.AtkTargetType;

        public SPath Path { get; private set; }

        /// <summary>
        /// Created lazily on first access, so this property never returns null.
        /// </summary>
        public NPC_Blackboard NpcBlackboard => _npcBlackboard ?? (_npcBlackboard = new NPC_Blackboard());

        /// <summary>
        /// Created lazily on first access; the SetArmor and ResetArmor events write _armor into it.
        /// </summary>
        public CharacterBlackboard CharacterBlackboard => _blackboard ?? (_blackboard = new CharacterBlackboard());
        #region 动作控制

        public Animator AnimaController { get; protected set; }

        public SF.Ext.AnimatorProxy AnimatorProxy { get; protected set; }
        public LegAnimationController legControl { get; protected set; }

        /// <summary>
        /// True only when Hp is exactly 0. Trap and the Die transition instead test Hp &lt;= 0.
        /// </summary>
        public override bool Dead => Hp == 0;

        public virtual float DeltaTime => Time.deltaTime;

        /// <summary>
        /// Maps three specific right-hand weapon ids to aim animation ids. For example, a
        /// WeaponBehaviour with id "Melee_Baseball_Bat_T01" yields "aim_shortarms". Any other id,
        /// or no weapon in the right hand, falls back to the enemy data's FoundWalkAnimId.
        /// </summary>
        public virtual string FoundWalkAnimId
        {
            get
            {
                if(RightHandEquipment is WeaponBehaviour weaponBehaviour)
                {
                    var id = weaponBehaviour.WeaponData.WeaponId;
                    switch(id)
                    {
                        case "Range_Handgun_T01":
                            return "aim_handgun";
                        case "Melee_Metal_Pipe_T01":
                        case "Melee_Baseball_Bat_T01":
                            return "aim_shortarms";
                        case "Range_Shotgun_T01":
                            return "aim_shotgun";
                    }
                }
                return GetEnemyData().FoundWalkAnimId;
            }
        }
        public float FoundWalkAnimSpeed => GetEnemyData().FoundWalkAnimSpeed;

        protected BehaviorTree _bt;
        protected HFSM.StateMachine _stateMachine;
        public virtual bool CanMoveBack => !IsTrapped;

        /// <summary>
        /// Returns null before Initialize or while no state is active. When the active state is
        /// itself a sub-machine it returns one nested level as "Outer/Inner"; otherwise it returns
        /// just the state name, such as "Normal".
        /// </summary>
        public string CurrentState
        {
            get
            {
                if (_stateMachine == null)
                    return null;
                if (_stateMachine.ActiveState == null)
                    return null;
                if (_stateMachine.ActiveState is HFSM.StateMachine subMachine)
                    return _stateMachine.ActiveState.name + "/" + subMachine.ActiveState.name;
                return _stateMachine.ActiveState.name;
            }
        }
        #endregion

        #region 攻击目标追踪
        /// <summary>
        /// Holds the tree that was assigned before Counterattack swapped in
        /// elbowStrikeBehaviorTree, so that the exit callback can put it back.
        /// </summary>
        private ExternalBehavior _btBeforeElbowStrike;

        protected GameObject _tempTarget;
        /// <summary>
        /// Sets the target used by the melee move and pre-attack events and by AttackPrediction;
        /// those events do nothing while it is null.
        /// </summary>
        public void set_tempTarget(GameObject target)
        {
            _tempTarget = target;
        }

        /// <summary>
        /// ClearElbowStrikeDamageCounter resets this to 0 once its cooldown elapses; the cooldown
        /// is created in Initialize from the enemy data's ElbowAttackCounterClearTime.
        /// </summary>
        protected int damageCounterForElbowStrike = 0;
        protected Cooldown damageCounterForElbowStrikeClearTimer;
        #endregion

        #region 慢动画
        /// <summary>
        /// A positive value means slow motion is running. SlowMotion sets it, UpdateSlowMotion
        /// counts it down, and AnimationSpeedScale and IsAtkSlowMotion read it.
        /// </summary>
        protected float _slowMotionTimer;
        private bool IsAtkSlowMotion => _slowMotionTimer > 0f;
        #endregion

        #region weapon data

        private EnemyWeaponData _currWeaponData;
        public EnemyWeaponData enemyWeaponData => _currWeaponData;
        #endregion

        public virtual void OnAttack(IHurtBox hurtBox) { }
        public virtual void OnRaycastHit(IHurtBox hurtBox, RaycastHit info) { }
        public void OnBePushedStart() { }
        public virtual void OnBePushed() { }

        #region blind
        /// <summary>
        /// Non-null while the character is blind; the Normal and Blind transitions test this field.
        /// </summary>
        private BlindEffect _blindEffect = null;
        #endregion
        public SearchDetect GetSearchDetector => _searchDetector;

        #region stun

        /// <summary>
        /// A stun is active while a stun effect object exists. UpdateStunEffect sets it to null on
        /// expiry, which lets the Stun to Normal transition fire.
        /// </summary>
        public bool IsStun => _stunEffect != null;
        protected CompHumanDetect _searchDetector;
        #endregion

        private HeadInfo _tempHeadInfo;

        #region trap
        public virtual bool CanTrap => !IsTrapped && !Dead;
        /// <summary>
        /// Does nothing once Hp &lt;= 0. It fills the move data with one zero vector per entry of
        /// the enemy's SpeedDataArray, so three entries give three Vector3.zero. It then fires the
        /// "hurt" callback, stops all three locomotion modes and halts the parent's NavMeshAgent
        /// with avoidance priority 0. A NavMeshAgent on the parent is required.
        /// </summary>
        public void Trap(TrapBehaviour trap)
        {
            if (Hp <= 0)
                return;
            IsTrapped = true;
            var _enemyRuntimeData = GetEnemyData();
            var mds = _enemyRuntimeData.SpeedDataArray;
            var stoppedMoveData = new Vector3[_enemyRuntimeData.SpeedDataArray.Length];
            for(var i = 0; i < _enemyRuntimeData.SpeedDataArray.Length; i++)
            {
                stoppedMoveData[i] = Vector3.zero;
            }
            SetMoveData(stoppedMoveData);
            callEnemy("hurt");
            var parent = this.transform.parent;
            _locomotion.StopDirectXZ();
            _locomotion.StopMoveTo();
            _locomotion.StopPathFind();
            var navAgent = parent.GetComponent<NavMeshAgent>();
            navAgent.ResetPath();
            navAgent.isStopped = true;
            navAgent.avoidancePriority = 0;
        }
        /// <summary>
        /// Restores the move data to the enemy's SpeedDataArray, clears IsTrapped and sets
        /// avoidance priority back to 50. The agent's isStopped flag stays as Trap left it.
        /// </summary>
        public void Release()
        {
            var mds = GetEnemyData().SpeedDataArray;
            SetMoveData(mds);
            IsTrapped = false;
            var parent = this.transform.parent;
            var navAgent = parent.GetComponent<NavMeshAgent>();
            navAgent.avoidancePriority = 50;
        }
        #endregion
        #region IPushTarget

        /// <summary>
        /// Closes search-target hatred through searchTargetCtrl, then clears the human detector
        /// when one is present.
        /// </summary>
        public virtual void OnEnterDead()
        {
            DisableSearchTarget();
            ClearHatred();         
        }

        /// <summary>
        /// Passes the event name and arguments to every subscriber of _enemyCallbacks and does
        /// nothing when there are none.
        /// </summary>
        public void callEnemy(string ev, params object[] args)
        {
            _enemyCallbacks?.Invoke(ev, args);
        }

        protected void ClearHatred()
        {
            if (_searchDetector != null)
            {
                _searchDetector.Clear();
            }
        }

        public void DisableSearchTarget()
        {
            // Needs searchTargetCtrl to be assigned; unlike ClearHatred, there is no null check
            // here.
            searchTargetCtrl.ClearAndCloseHatred();
        }

        private void CounterattackTest()
        {
            _stateMachine.RequestStateChange("Counterattack");
        }
        #endregion

        /// <summary>
        /// Returns 1 when no slow motion is running. Otherwise it picks the player or enemy
        /// slowdown from PlayerConfig by CharacterType; for example, a timer of 0.2 on a Zombie
        /// gives pauseSlowDown_Enemy.
        /// </summary>
        public float AnimationSpeedScale
        {
            get
            {
                var playerConfig = SingletonData.PlayerConfig;

                if (_slowMotionTimer <= 0.0F)
                    return 1.0F;

                if (this.CharacterType == CharacterType.Player)
                    return playerConfig.pauseSlowDown;
                return playerConfig.pauseSlowDown_Enemy;
            }
        }

        #region 面具、帽子、头盔

        /// <summary>
        /// 不同帽子产生的受击部位不同
        /// </summary>
        public EnemyAttackDef[] AttackDef { get; set; }
        /// <summary>
        ///受影响时的惩罚
        /// </summary>
        public EnemyWeaponData BlindWeapon => AttackDef[0]._enemyWeapon;

        #endregion

        /// <summary>
        /// Overwrites any running timer instead of adding to it, scaling by the global factor. For
        /// example, 2 with a SlowMotionTimeScale of 0.5 sets the timer to 1.
        /// </summary>
        public void SlowMotion(float time)
        {
            time *= SlowMotionService.SlowMotionTimeScale;
            _slowMotionTimer = time;
        }

        public virtual void set_CurrWeapon(EnemyWeaponData data)
        {
            _currWeaponData = data;
        }

        /// <summary>
        /// Makes sure a "States" child exists, even when a state is then found elsewhere. It looks
        /// for T on this object or its ancestors through GetComponentInParent, not under States.
        /// Only when none is found does it create a GameObject named after the type under States
        /// and add T to it.
        /// </summary>
        private T GetOrCreateState<T>() where T : GeneralState
        {
            Transform statesParent = transform.Find("States");
            if (statesParent == null)
            {
                statesParent = new GameObject("States").transform;
                statesParent.SetParent(transform);
            }

            T state = GetComponentInParent<T>();
            if (state == null)
            {
                GameObject stateObj = new GameObject(typeof(T).Name);
                stateObj.transform.SetParent(statesParent);
                state = stateObj.AddComponent<T>();
            }

            return state;
        }
        public bool IsTrapped { get; set; }
        /// <summary>
        /// Counts down the blind effect and drops it once the remaining time reaches zero or below.
        /// For example, 0.05 left with a 0.1 delta gives -0.05 and clears it, so Blind can return
        /// to Normal. It also matches the stun particle's visibility to _stunEffect, calling
        /// SetActive only when the two differ.
        /// </summary>
        protected void UpdateBlindEffect(float deltaTime)
        {
            if (_blindEffect != null)
            {
                _blindEffect.remainTime -= deltaTime;
                if (_blindEffect.remainTime <= 0)
                {
                    _blindEffect = null;
                }
            }
            if (_particleStun != null)
            {
                if (_stunEffect != null && !_particleStun.activeSelf)
                {
                    _particleStun.SetActive(true);
                }
                else if (_stunEffect == null && _particleStun.activeSelf)
                {
                    _particleStun.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Replaces any current blind effect, so a repeated call restarts the duration instead of
        /// adding to it.
        /// </summary>
        public void Blind(float time)
        {
            _blindEffect = new BlindEffect(time);
        }

        /// <summary>
        /// Counts a running stun down by f and clears it at zero or below, mirroring the blind
        /// countdown.
        /// </summary>
        protected void UpdateStunEffect(float f)
        {
            if (IsStun)
            {
                _stunEffect.remainTime -= f;
                if (_stunEffect.remainTime <= 0)
                {
                    _stunEffect = null;
                }
            }
        }
        /// <summary>
        /// The base handler always runs first; HandleDamage is reached only while the character is
        /// alive and CanBeAttack is true.
        /// </summary>
        public override void OnDamage(IAttackDamage damage)
        {
            base.OnDamage(damage);
            if (Dead)
                return;
            if (!CanBeAttack)
                return;
            HandleDamage(damage);
        }
        /// <summary>
        /// Hook for derived classes; empty here.
        /// </summary>
        protected virtual void HandleDamage(IAttackDamage damage)
        {
        }

        /// <summary>
        /// Returns false for a null target or a missing detector; otherwise it asks the search
        /// detector whether the target's transform is tracked.
        /// </summary>
        public bool CheckTargetIsDetected(GameObject target)
        {
            if (target == null)
            {
                return false;
            }
            if (GetSearchDetector == null)
            {
                return false;
            }
            return GetSearchDetector.ContainsTarget(target.transform);
        }
        /// <summary>
        /// Hides the previous marker if it is still active, then takes a fresh one from the pool.
        /// QuestionMark shows the question sprite and any other type shows the exclamation sprite,
        /// placed 2 units above this transform.
        /// </summary>
        protected void RefreshHeadInfo(HeadInfo.HeadInfoType headInfoType)
        {
            if (_tempHeadInfo != null && _tempHeadInfo.gameObject.activeSelf)
            {
                _tempHeadInfo.gameObject.SetActive(false);
                _tempHeadInfo = null;
            }

            _tempHeadInfo = HeadInfo.GetHeadInfoFromPool();
            var sprite = headInfoType == HeadInfo.HeadInfoType.QuestionMark ? _tempHeadInfo.QuestionMark : _tempHeadInfo.ExclamatoryMark;
            _tempHeadInfo.Show(
                sprite
                , 1
                , transform
                , new Vector3(0, 2f, 0));
        }
        /// <summary>
        /// 检查对火器伤害的击退
        /// </summary>
        /// <param name="damageRate">对火器伤害的击退倍率 0~1</param>
        /// <param name="pushBackForce">原本击退力道</param>
        /// <param name="weight">重量</param>
        /// <param name="modify">修正</param>
        /// <returns>memo: 值小于0表示会被过肩摔, 值>=0 为伸肘攻击距离</returns>
        protected static int CheckHurtResult(float damageRate, float pushBackForce, float weight, float modify)
        {
            // Example with damageRate 0.5, pushBackForce 10, weight 2, modify 1 and tough scale 1:
            // 5 - 3 = 2, so the result is 2. The int cast truncates toward zero, so a value such
            // as -0.5 becomes 0 and counts as non-negative.
            var toughValueScale = DifficultyService.GetToughValueScale();
            var hurtDistance = damageRate * pushBackForce - (weight + modify) * toughValueScale;
            Undying.Service.LogService.Log($"{ damageRate * pushBackForce} - {weight} - {modify} = {hurtDistance}", Undying.Service.LogLabelType.Normal);
            return (int)hurtDistance;
        }

        private void TestStun()
        {
            AddStunEffect(2f);
        }
        /// <summary>
        /// Applies the offsets only while the tree exists, has an IsAttacking variable and that
        /// variable is true. The offsets themselves come from EquipRightHand.
        /// </summary>
        protected void UpdateWeaponAnchorTransform()
        {
            if (_bt == null)
                return;

            var isAttacking = _bt.GetVariable("IsAttacking");

            if (isAttacking == null) return;

            if (!((bool)isAttacking.GetValue())) return;


            weaponNode.transform.localPosition = _weaponPositionOffset;
            weaponNode.transform.localEulerAngles = _weaponRotationOffset;
        }

        /// <summary>
        /// Both offsets stay zero until EquipRightHand finds a matching config entry for the
        /// equipped weapon.
        /// </summary>
        protected Vector3 _weaponPositionOffset = Vector3.zero;
        protected Vector3 _weaponRotationOffset = Vector3.zero;

        [HideInInspector] public int CurrentSkillIndex;

        /// <summary>
        /// After the base equip, it looks up the first offset config entry whose animaType matches
        /// the weapon. When there is no match, the offsets keep their previous values.
        /// </summary>
        protected override void EquipRightHand(ItemReference itemRef)
        {
            base.EquipRightHand(itemRef);

            if (RightHandEquipment is WeaponBehaviour weaponBehaviour)
            {
                var animaTyoe = weaponBehaviour.WeaponData.AnimaType;
                var state = SingletonData.HumanWeaponOffsetConfig.Config.configItems.FirstOrDefault(x => x.animaType == animaTyoe);

                if (state != null)
                {
                    _weaponPositionOffset = state.position;
                    _weaponRotationOffset = state.rotation;
                }
            }
        }
        private bool equipmentVisibleFlag;
        /// <summary>
        /// The flag is stored even when no weapon is equipped. With a weapon, it toggles a
        /// MeshRenderer on the weapon root, or if there is none, the first MeshRenderer among its
        /// children.
        /// </summary>
        public bool EquipmentVisible
        {
            get => equipmentVisibleFlag;
            set
            {
                equipmentVisibleFlag = value;
                if (CurrentWeapon == null)
                    return;
                var renderer = CurrentWeapon.GetComponent<MeshRenderer>();
                if (renderer != null)
                    renderer.enabled = value;
                else
                    CurrentWeapon.GetComponentInChildren<MeshRenderer>().enabled = value;
            }
        }


        /// <summary>
        /// The weapon node is searched under _modelTransform when that is set, otherwise under this
        /// transform. "Normal" is registered before StateMachineSetup adds the other states, and
        /// Init runs only after all of them exist. The stun FX is parented to this transform at
        /// PlayerConfig's Lock_On_Icon_Offset and is later shown or hidden by UpdateBlindEffect.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _bt = GetComponent<BehaviorTree>();
            weaponNode = SUtils.FindTransformRecurse(_modelTransform != null ? _modelTransform : transform, _weaponNodeName);

            _stateMachine = new HFSM.StateMachine();
            // The behavior tree is enabled only while in Normal and disabled on leaving it, so the
            // other states run without the regular tree.
            _stateMachine.AddState("Normal", 
                (state) =>
                {
                    if (_bt != null)
                    {
                        BehaviorManager.instance.EnableBehavior(_bt);
                    }
                },
                null,
                (state) =>
                {
                    if (_bt != null)
                    {
                        BehaviorManager.instance.DisableBehavior(_bt);
                    }
                });

            StateMachineSetup();
            _stateMachine.Init();


            // Requires GetEnemyData to return a value here, or construction fails.
            damageCounterForElbowStrikeClearTimer = new Cooldown(GetEnemyData().ElbowAttackCounterClearTime);

            var playerConfig= SingletonData.PlayerConfig;
            var body = this.transform;
            var pos = body.position + playerConfig.Lock_On_Icon_Offset;
            _particleStun= Undying.Service.FXService.CreateFX("VFX_Gameplay_StunnedCirclingStar", pos, body);
        }
        /// <summary>
        /// Virtual; an override that calls this base gets all the default states, and the start
        /// state is set at the very end.
        /// </summary>
        protected virtual void StateMachineSetup()
        {
            // On enter, the current external tree is saved, the elbow-strike tree is swapped in
            // and restarting on completion is turned off. The update tick drives the tree
            // manually, because leaving Normal disabled it. After 0.5 s in the state, once no task
            // is active, the state requests exit. The exit callback restores the saved tree and
            // turns restarting back on.
            _stateMachine.AddState("Counterattack", (state) => 
            {
                OnEnterCounterattack();

                _btBeforeElbowStrike = _bt.ExternalBehavior;
                _bt.ExternalBehavior = elbowStrikeBehaviorTree;
                _bt.RestartWhenComplete = false;
            }, (state) => 
            {
                
                BehaviorManager.instance.Tick(_bt);
                if (state.timer > 0.5f)
                {
                    var tasks = _bt.GetActiveTasks();

                    if (tasks==null||tasks.Count == 0)
                    {
                        state.OnExitRequest();
                        _stateMachine.StateCanExit();
                    }
                }
            }, (state) => 
            {
                Debug.Log("退出 Counterattack");
                _bt.ExternalBehavior = _btBeforeElbowStrike;
                _bt.RestartWhenComplete = true;
            }, null, true
            );

            // Counterattack returns to Normal unconditionally once it is allowed to exit.
            _stateMachine.AddTransition("Counterattack", "Normal");

            if (hurtState == null)
            {
                hurtState = GetOrCreateState<ZombieAndNPCHurtState>();
                hurtState.Init(this);
            }
            _stateMachine.AddState("Hurt", hurtState.State);

            if (dieState == null)
            {
                dieState = GetOrCreateState<ZombieAndNPCDieState>();
                dieState.Init(this);
            }
            _stateMachine.AddState("Die", dieState.State);

            _stateMachine.AddTransition("Hurt", "Normal");
            // Die can be entered from any state when Hp <= 0, except while in Hurt when hurtState
            // reports that it cannot switch to Die yet.
            _stateMachine.AddTransitionFromAny("Die", (state) => 
            {
                if (_stateMachine.ActiveState == hurtState.State)
                {
                    if (!hurtState.CanTranslationToDie())
                    {
                        return false;
                    }
                }

                var hpZero = Hp <= 0;

                if (hpZero)
                {
                    UnityEngine.Debug.Log("HpZero");
                }
                return hpZero; 
            }, true);


            // A blind state is only created when none was assigned in the inspector; either way
            // it is bound to this character and it and its transitions are added to the machine.
            if (blindState == null)
            {
                blindState = GetOrCreateState<ZombieAndNPCBlindState>();
            }
            blindState.Init(this);
            _stateMachine.AddState("Blind", blindState.State);

            // Blind and Stun are only entered from Normal, so an effect applied during Hurt takes
            // hold only after the machine is back in Normal.
            _stateMachine.AddTransition("Normal", "Blind", (t) => { return _blindEffect != null; },false);
            _stateMachine.AddTransition("Blind", "Normal", (t) => { return _blindEffect == null; }, false);
            // Same rule as Blind: the Stun state is created only when none was serialized.
            if (stunState == null)
            {
                stunState = GetOrCreateState<ZombieAndNPCStunState>();
            }
            stunState.Init(this);
            _stateMachine.AddState("Stun", stunState.State);

            _stateMachine.AddTransition("Normal", "Stun", (t) => { return _stunEffect != null; } , false);
            _stateMachine.AddTransition("Stun", "Normal", (t) => { return _stunEffect == null; }, false);

            
            _stateMachine.SetStartState("Normal");
        }

        protected virtual void OnEnterCounterattack()
        {
        }

        /// <summary>
        /// Falls back to this transform when no weapon node was found in Initialize.
        /// </summary>
        protected override Transform GetWeaponParentNode()
        {
            if (WeaponNode == null)
                return this.transform;

            return WeaponNode;
        }

        #region 敌人的数据

        /// <summary>
        /// Base returns null; derived classes supply the runtime data that Trap, Release,
        /// Initialize and the walk-animation members dereference.
        /// </summary>
        public virtual IEnemyRuntimeData GetEnemyData()
        {
            return null;
        }

        public virtual string GetWanderWaitAnimId()
        {
            return "idle";
        }
        #endregion
        /// <summary>
        /// Prefers the locomotion's agent, then an agent on the parent. Warp moves the agent
        /// without pathing; with no agent, the parent transform is moved directly.
        /// </summary>
        public void SetPosition(Vector3 pos)
        {
            NavMeshAgent agent = null;
            if (Locomotion != null && Locomotion.navMeshAgent != null)
            {
                agent = Locomotion.navMeshAgent;
            }
            else if (transform.parent != null)
            {
                transform.parent.TryGetComponent(out agent);
            }

            if (agent != null)
            {
                agent.Warp(pos);
            }
            else
            {
                // Fallback: Directly move the parent transform
                transform.parent.position = pos;
            }
        }
        /// <summary>
        /// Returns 0 when no state controller is set.
        /// </summary>
        public virtual int CallStateTrans(int cmd)
        {
            if (_stateController != null)
            {
                return _stateController.CallStateTrans(cmd);
            }
            return 0;
        }

        public virtual string GetAnimName(string animId)
        {
            return animId;
        }

        /// <summary>
        /// When ShouldClearSlowMotion is true (by default, when Dead), it zeroes the timer and
        /// restores speed 1. Otherwise the timer is only counted down while AnimatorProxy is set.
        /// For example, a timer of 0.1 with a 0.16 delta becomes -0.06, the scale reads 1 on that
        /// same frame, and pauseFlag turns false.
        /// </summary>
        protected void UpdateSlowMotion(float deltaTime)
        {
            if (ShouldClearSlowMotion())
            {
                _slowMotionTimer = 0;
                // The animator proxy may be unassigned, so it is checked before use.
                AnimatorProxy?.SetSpeed(1);
            }
            else
            {
                if (AnimatorProxy != null)
                {
                    if (_slowMotionTimer > 0)
                    {
                        _slowMotionTimer -= deltaTime;
                    }
                    var speed = AnimationSpeedScale;
                    AnimatorProxy.SetSpeed(speed);
                    _locomotion.pauseFlag = speed < 1;
                }
            }
        }

        protected virtual bool ShouldClearSlowMotion()
        {
            return Dead;
        }

        /// <summary>
        /// While slow motion is running the knockback is frozen, so the remaining push continues
        /// once the timer runs out.
        /// </summary>
        protected override void UpdateMoveBackEffect(float deltaTime)
        {
            if (IsAtkSlowMotion)
            {
                return;
            }
            base.UpdateMoveBackEffect(deltaTime);
        }

        /// <summary>
        /// Skipped when the agent is off the NavMesh, because NavMeshAgent.Move requires a placed
        /// agent. Each frame moves direction × speed × delta; for example, speed 4 at 0.02 s moves
        /// 0.08 units.
        /// </summary>
        protected override void ApplyMoveBackEffect(float deltaTime)
        {
            if (!_locomotion.navMeshAgent.isOnNavMesh)
            {
                return;
            }
            _locomotion.navMeshAgent.Move(_moveBackEffect.direction * (_moveBackEffect.speed * deltaTime));
        }

        /// <summary>
        /// Flattens the direction onto the XZ plane before normalizing and replaces any current
        /// effect. A vertical or zero direction normalizes to zero, which gives no movement.
        /// </summary>
        public void AddMoveBackEffect(Vector3 direction, float speed, float time)
        {
            direction.y = 0;
            _moveBackEffect = new MoveBackEffect(direction.normalized, speed, time);
        }

        /// <summary>
        /// Replaces any running stun, restarting its duration.
        /// </summary>
        protected void AddStunEffect(float time)
        {
            _stunEffect = new StunEffect(time);
        }

        /// <summary>
        /// The registered callback receives every event before the switch runs.
        /// </summary>
        public virtual void OnStateEvent(GameStateEvent e, Character t)
        {
            if (_gameStateCallback != null)
            {
                _gameStateCallback(e);
            }
            switch (e._eventType)
            {
                case GameStateEventType.ZombieGunAttack:
                    {
                        // The gun attack spawns muzzle FX only when a "muzzle" child exists. It
                        // fires a bullet 1.2 units up along forward with range 6, plays a sound
                        // and creates a sound target that auto-destroys with argument 3.
                        const float range = 6.0f;
                        const string anim = "type_gun";
                        if (WeaponNode)
                        {
                            var eff = "P_GunShot";
                            var muzzle = SUtils.FindTransformRecurse(weaponNode, "muzzle");
                            if (muzzle != null)
                            {
                                Undying.Service.FXService.CreateFX(eff, muzzle.position);
                            }

                        }
                        var enemyTrans = transform;
                        Bullet.Shot(this, "enemy_detector", enemyTrans.position + new Vector3(0, 1.2f, 0), enemyTrans.forward, range, anim);

                        var position = transform.position;
                        SoundPlayer.PlayOneShot("event:/SFX/Weapons/Guns/Pistol Shoot", position);
                        var config = SingletonData.EnemyConfig;
                        var police = GameSpawn.CreateSoundTarget(config._soundRange, position);
                        police.SetAutoDestroy(3);

                        break;
                    }
                case GameStateEventType.ZombieMeleeAttack:
                    OnStateEvent_Attack();
                    break;
                case GameStateEventType.ZombieMeleeAttackEnd:
                    OnStateEvent_AttackEnd();
                    break;
                case GameStateEventType.ZombieMeleeAtkMove:
                    {
                        if (_tempTarget == null)
                            break;
                        // Null when this character does not implement IEnemyController, in which
                        // case the trap and blind checks are skipped.
                        var enemy = this as IEnemyController;
                        if (enemy != null && (enemy.IsTrapped || enemy.GetEffectStateController.IsBlind))
                        {
                            break;
                        }
                        // Moves at the predicted velocity toward the flattened target direction
                        // while rotating to face the target.
                        Locomotion.MoveDirectXZ(AttackPrediction());
                        Locomotion.StartRotYTo(_tempTarget.transform.position);
                        break;
                    }
                case GameStateEventType.ZombieMeleeAttackStopMove:
                    {
                        Locomotion.StopDirectXZ();
                        break;
                    }
                case GameStateEventType.ZombieMeleeAtkPre:
                    {
                        if (_tempTarget == null)
                            break;
                        var tempTargetPos = _tempTarget.transform.position;
                        var selfPosition = transform.position;
                        // The distance is reduced by 1, clamped to the configured maximum, and
                        // covered within meleeAtkPre_time. For example, with a distance of 3, a
                        // maximum of 1.5 and a time of 0.25, the value 2 clamps to 1.5, so the
                        // velocity is 6 for 0.25 s.
                        var dis = Vector3.Distance(selfPosition, tempTargetPos) - 1F;

                        var constSet = SingletonData.PlayerConfig;
                        dis = Mathf.Clamp(dis, 0F, constSet.meleeAtkPre_maxDis);
                        var dir = tempTargetPos - selfPosition;
                        dir = dir.normalized;
                        var finalVel = dir * dis * (1F / constSet.meleeAtkPre_time);
                        Locomotion.MoveDirectXZ(finalVel, constSet.meleeAtkPre_time);
                        break;
                    }
                case GameStateEventType.SetArmor:
                    {
                        CharacterBlackboard._armor = e._argFloat;
                        break;
                    }
                case GameStateEventType.ResetArmor:
                    {
                        CharacterBlackboard._armor = 0;
                        break;
                    }
                case GameStateEventType.ParticleEffect:
                    Undying.Service.FXService.CreateAnyFX(e._argString, transform.position + new Vector3(0, e._argFloat, 0));
                    break;
                case GameStateEventType.ParticleEffectBind:
                    {
                        string fxName = e._argString;
                        // The FX is positioned once at the given height above the character and is
                        // not parented, so it does not follow later movement.
                        var fx = GameSpawn.Instance.GetFX(fxName);
                        fx.transform.position = transform.position + new Vector3(0, e._argFloat, 0);
                        fx.Play();
                        break;
                    }
            }
        }

        /// <summary>
        /// Only ElbowBackDynamic is handled. It is skipped when an EnemyController on this object
        /// is trapped; otherwise it moves opposite the cached forward of the Enemy ancestor, scaled
        /// by _argVector3.x, over 0.7.
        /// </summary>
        public void OnCatchEvent(CatchStateEvent e, Character u)
        {
            switch (e._eventType)
            {
                case CatchStateEventType.ElbowBackDynamic:
                    {
                        var enemy = GetComponent<EnemyController>();
                        if (enemy && enemy.IsTrapped)
                        {
                            break;
                        }
                        var forward = GetComponentInParent<Enemy>().EnemyTransCache.forward;
                        forward = -forward;
                        Locomotion.MoveDirectXZParallel(forward * e._argVector3.x, 0.7f);
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// The attack detector is created once and reused. Only Zombie and NPC types create it;
        /// other types log an error. Each call reparents it to the weapon node or this transform at
        /// local zero and enables it.
        /// </summary>
        protected Detector pushDetector(bool useWeaponNode = false)
        {
            if (!_attack)
            {
                switch (CharacterType)
                {
                    case CharacterType.Zombie:
                    case CharacterType.NPC:
                        _attack = GameSpawn.CreateEnemyAttack(transform, default);
                        _attack.SetDetectorUser(this);
                        _attack.InitAttacker(GetAttackerType);
                        break;
                    default:
                        SLog.Error("????", CharacterType);
                        break;
                }
            }
            if (useWeaponNode)
            {
                var attackTransform = _attack.transform;
                attackTransform.SetParent(weaponNode);
                attackTransform.localPosition = Vector3.zero;
            }
            else
            {
                var attackTransform = _attack.transform;
                attackTransform.SetParent(transform);
                attackTransform.localPosition = Vector3.zero;
            }
            _attack.EnableAttacker(true);
            return _attack;
        }

        /// <summary>
        /// Disables the detector but keeps it so that the next pushDetector call can reuse it.
        /// </summary>
        public virtual void popDetector()
        {
            if (_attack)
            {
                _attack.EnableAttacker(false);
            }
        }

        /// <summary>
        /// Sizes the reused detector as a box placed 0.3 up and 0.7 forward in local space, then
        /// plays the swing sound.
        /// </summary>
        protected virtual void OnStateEvent_Attack()
        {
            var detectorAttack = pushDetector();
            detectorAttack.SetDetectorSize(new Vector3(0.6f, 0.6f, 0.8f));
            detectorAttack.SetDetectorPosition(0, 0.3f, 0.7f);
            SoundPlayer.PlayOneShot("event:/SFX/Weapons/Melee/AxeSwing", transform.position);
        }

        protected virtual void OnStateEvent_AttackEnd()
        {
            popDetector();
        }

        /// <summary>
        /// Turning god mode on disables the attack detector, and turning it off re-enables it.
        /// </summary>
        public void GodMode(bool god)
        {
            _attackDetect.SetDetectorActive(!god);
        }

        /// <summary>
        /// Stores the array reference itself, so Release shares the enemy data's SpeedDataArray
        /// instead of holding a copy.
        /// </summary>
        protected void SetMoveData(params Vector3[] mds)
        {
            _moveData = mds;
        }

        /// <summary>
        /// The index must lie within the current move data; with the default array, only 0 is
        /// valid.
        /// </summary>
        public Vector3 GetMoveData(int index = 0)
        {
            return _moveData[index];
        }

        public void SetPath(SPath thePath)
        {
            Path = thePath;
        }



        /// <summary>
        /// Speed used by AttackPrediction; it is set from outside through set_tempSpeed.
        /// </summary>
        private float _tempSpeed;
        public void set_tempSpeed(float speed)
        {
            _tempSpeed = speed;
        }

        /// <summary>
        /// Example: a target 3 ahead and 4 to the side with _tempSpeed 2 gives direction (0.6, 0,
        /// 0.8) and velocity (1.2, 0, 1.6). Requires _tempTarget to be non-null, which the only
        /// caller checks.
        /// </summary>
        private Vector3 AttackPrediction()
        {
            var dir = _tempTarget.transform.position - transform.position;
            dir.y = 0;
            return dir.normalized * _tempSpeed;
        }

        /// <summary>
        /// Destroys the parent GameObject, which takes this character and its siblings with it; a
        /// parent must exist.
        /// </summary>
        public virtual void Destroy()
        {
            Destroy(transform.parent.gameObject);
        }

        /// <summary>
        /// Multicast delegate that callEnemy invokes with an event name such as "hurt" plus
        /// arguments.
        /// </summary>
        public Action<string, object[]> _enemyCallbacks;

        /// <summary>
        /// Advances the cooldown only while the counter is non-zero, and resets the counter when
        /// OverTime reports that the time has elapsed.
        /// </summary>
        protected void ClearElbowStrikeDamageCounter(float deltaTime)
        {
            if(damageCounterForElbowStrike > 0)
            {
                if(damageCounterForElbowStrikeClearTimer.OverTime(deltaTime))
                {
                    damageCounterForElbowStrike = 0;
                }
            }
        }

        /// <summary>
        /// Created in Initialize and toggled by UpdateBlindEffect to follow whether a stun is
        /// active.
        /// </summary>
        private GameObject _particleStun;
    }
}
