/*
 * Drives a raven that hides, flies to a wander spot, idles there and flees back to its spawn
 * position when threatened, and that can be killed and then gathered. Awake wires the attack
 * detector and the scene-change hook, and Start builds a two-level state machine. FixedUpdate
 * refreshes the enemy check, ticks the hide cooldown and steps that machine, while Update only
 * mirrors its current state into animator flags. Many properties read the inner machine's active
 * state name, so they rely on Start having run StateMachineSetup.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Undying.Constants;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Service;

namespace Undying.Animal
{
    public class RavenBehaviour : Animal, IInteractTarget, IAttackTarget, IExistable, IHurtBoxOwner
    {
        [SerializeField] private AttackDetector _attackDetector;
        [SerializeField] private float enemyCheckRadius = 3f;
        [SerializeField] private GameObject attackTargetObj;
        [SerializeField] private SearchTargetController targetUser;
        [SerializeField] private LayerMask enemyLayer;
        [SerializeField] private Animator animator;
        [SerializeField] private GameObject gatherObject;
        [SerializeField] [FormerlySerializedAs("ModelTransform")]
        private Transform modelTransform;
        /// <summary>
        /// Buffer for the overlap query; up to five hits are written, but only whether the count is
        /// above zero is used.
        /// </summary>
        private readonly Collider[] _result = new Collider[5];
        /// <summary>
        /// Refreshed each FixedUpdate before the state machine runs, so transitions see the current
        /// physics step's result.
        /// </summary>
        private bool _enemyAround;
        /// <summary>
        /// Outer machine with the Normal and Die states; _normalStateMachine is nested inside its
        /// Normal state.
        /// </summary>
        private HFSM.StateMachine _stateMachine;
        private HFSM.StateMachine _normalStateMachine;
        /// <summary>
        /// Five-second minimum stay in Hide, restarted on each entry to Hide.
        /// </summary>
        private Cooldown _overHideTimeCooldown;


        private static readonly int Fly = Animator.StringToHash("Fly");
        private static readonly int Escape = Animator.StringToHash("Escape");
        private static readonly int DieHash = Animator.StringToHash("Die");

        public Transform HeadTransform
        {
            get { return this.transform; }
        }

        public Transform FootTransform
        {
            get { return this.transform; }
        }

        public AttackTargetType AttackTargetType
        {
            get { return AttackTargetType.Animal; }
        }

        public int HitCostEndurance
        {
            get { return 1; }
        }

        /// <summary>
        /// Ignores hits from an ICody attacker in any inner state other than Idle, and any hit once
        /// Dead. Otherwise it applies common damage, kills the raven, raises OnDieEvent and, when
        /// the attacker is a player or null, counts toward the animal-kill achievement.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            //逃跑状态炸弹无法炸到他
            if (!_normalStateMachine.ActiveState.name.Equals("Idle") && attackDamage.Attacker is ICody)
            {
                return;
            }

            // Checked after the ICody filter, so a further hit on a dead raven does not kill it
            // again or re-fire the event.
            if (Dead)
                return;


            DamageService.CommonOnDamage(attackDamage);
            Kill();
            OnDieEvent?.Invoke();

            //击杀动物统计
            var attacker = attackDamage.Attacker;
            if (attacker is IPlayer || attacker == null)
            {
                AchievementService.TriggerAchievement("Ach_Fight_AnimalsKilled50");
            }
        }

        public bool Available
        {
            get { return false; }
        }

        public float InteractDistance
        {
            get { return 10; }
        }

        public int Priority
        {
            get { return 0; }
        }

        public string GetDialogTitle()
        {
            return string.Empty;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        public bool TryCast<T>(out T target) where T : class
        {
            target = default;
            return false;
        }

        public bool IsActive => true;

        /// <summary>
        /// Entering death hides the attack-target object and clears and disables the hatred search;
        /// passing false re-enables the search. The Die state sets this to true on entry.
        /// </summary>
        public bool DieState
        {
            set
            {
                attackTargetObj.SetActive(value == false);
                if (value == true)
                {
                    targetUser.ClearAndCloseHatred();
                }
                else
                {
                    targetUser.EnableHatred(true);
                }
            }
        }

        public object Die_Box => GameConstants.Wrap(Dead);
        public object EnemyAround_Box => GameConstants.Wrap(_enemyAround);

        /// <summary>
        /// True while moving either toward the wander position or back to spawn; drives the Fly
        /// animator flag.
        /// </summary>
        public bool Flying => _normalStateMachine.ActiveState.name.Equals("MoveToIdlePosition") ||
                              _normalStateMachine.ActiveState.name.Equals("Escape");

        private void Awake()
        {
            _overHideTimeCooldown = new Cooldown(5f);

            _attackDetector.Owner = this;
            _attackDetector.OnAimEvent = OnAim;
            _attackDetector.OnAimCancelEvent = OnAimCancel;

            EventService.Register("Change_Scene_Pre", OnPreChangeScene);
        }

        private void Start()
        {
            StateMachineSetup();
        }

        private void OnDestroy()
        {
            EventService.UnRegister("Change_Scene_Pre", OnPreChangeScene);
        }

        private void Update()
        {
            // Animator flags follow the state machine every frame, but the transitions themselves
            // happen in FixedUpdate.
            animator.SetBool(Fly, Flying);
            animator.SetBool(Escape, _normalStateMachine.ActiveState.name.Equals("Escape"));
            animator.SetBool(DieHash, Dead);
        }

        private void FixedUpdate()
        {
            // The enemy check must run before OnLogic so the Idle-to-Escape transition uses this
            // step's overlap result.
            _enemyAround = CheckEnemyAround();
            float fixedDeltaTime = Time.fixedDeltaTime;
            _overHideTimeCooldown.OverTime(fixedDeltaTime);
            _stateMachine.OnLogic();
        }

        /// <summary>
        /// Counts as in the nest only while alive: the outer machine must be in Normal and the
        /// inner one in Hide.
        /// </summary>
        public override bool InNest => _stateMachine.ActiveState.name.Equals("Normal") &&
                                       _normalStateMachine.ActiveState.name.Equals("Hide");

        public override Vector3 Position
        {
            get { return transform.position; }
            // Writes through this property are ignored.
            set { }
        }

        public override bool CanBeAttack
        {
            // Cannot be attacked while escaping.
            get { return base.CanBeAttack && !_normalStateMachine.ActiveState.name.Equals("Escape"); }
        }

        public override bool CanBeHunt
        {
            // Only an idle raven can be hunted.
            get { return base.CanBeHunt && _normalStateMachine.ActiveState.name.Equals("Idle"); }
        }

        /// <summary>
        /// Enables the gatherable object and records the nearest NavMesh point (any area, unlimited
        /// distance) as the spot the Die state glides toward; if sampling fails, _diePos keeps its
        /// previous value.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            gatherObject.SetActive(true);
            if (NavMesh.SamplePosition(transform.position, out NavMeshHit hit, Mathf.Infinity, -1))
            {
                _diePos = hit.position;
            }
        }

        private void StateMachineSetup()
        {
            _stateMachine = new HFSM.StateMachine();
            _normalStateMachine = new HFSM.StateMachine();
            // Flies toward WanderPosition at 5 units per second. With a 0.02 s fixed step that is
            // 0.1 units per tick, and MoveTowards never overshoots, so the 0.1 arrival check is
            // reached.
            _normalStateMachine.AddState("MoveToIdlePosition", onLogic: state =>
            {
                var deltaTime = Time.fixedDeltaTime;
                transform.position = Vector3.MoveTowards(transform.position, WanderPosition, 5f * deltaTime);
                transform.LookAt(WanderPosition);
            });
            // Levels the raven by clearing the pitch and roll left by LookAt during flight.
            _normalStateMachine.AddState("Idle", onEnter: state =>
            {
                var eulerAngles = transform.eulerAngles;
                eulerAngles.x = 0;
                eulerAngles.z = 0;
                transform.eulerAngles = eulerAngles;
            });
            // Flees to SpawnPosition at twice the approach speed.
            _normalStateMachine.AddState("Escape", onLogic: state =>
            {
                var deltaTime = Time.fixedDeltaTime;
                transform.position = Vector3.MoveTowards(transform.position, SpawnPosition, 10f * deltaTime);
                transform.LookAt(SpawnPosition);
            });
            // Hiding disables the model and starts the five-second cooldown; leaving Hide shows
            // the model again.
            _normalStateMachine.AddState("Hide", onEnter: state =>
            {
                _overHideTimeCooldown.EnterCooldown();
                modelTransform.gameObject.SetActive(false);
            }, onExit: state => { modelTransform.gameObject.SetActive(true); });
            // Leaves Hide only after the cooldown has run out and while the level has neither rain
            // nor poison fog.
            _normalStateMachine.AddTransition("Hide", "MoveToIdlePosition", t =>
            {
                return _overHideTimeCooldown.IsOver && !WeatherService.CheckCurrentLevelIsRaining() &&
                       !PoisonFogService.CheckCurrentLevelHasPoisonFog();
            });
            _normalStateMachine.AddTransition("MoveToIdlePosition", "Idle",
                t => { return Vector3.Distance(transform.position, WanderPosition) < 0.1f; });
            // Fires on an enemy in range, rain or poison fog.
            _normalStateMachine.AddTransition("Idle", "Escape", t =>
            {
                return _enemyAround || WeatherService.CheckCurrentLevelIsRaining() ||
                       PoisonFogService.CheckCurrentLevelHasPoisonFog();
            }, forceInstantly: true);
            // Coming within 1 unit of spawn returns the raven to Hide, closing the cycle Hide,
            // MoveToIdlePosition, Idle, Escape, Hide.
            _normalStateMachine.AddTransition("Escape", "Hide",
                t => { return Vector3.Distance(transform.position, SpawnPosition) < 1f; });
            // A new raven starts hidden, so it appears only after the first cooldown and in clear
            // weather.
            _normalStateMachine.SetStartState("Hide");

            _stateMachine.AddState("Normal", _normalStateMachine);
            // Die's logic is stepped from FixedUpdate, where Time.deltaTime equals the fixed step,
            // so the body slides toward _diePos at 2 units per second.
            _stateMachine.AddState("Die", onEnter: state => { DieState = true; }, onLogic: state =>
            {
                gameObject.transform.position =
                    Vector3.MoveTowards(transform.position, _diePos, Time.deltaTime * 2);
            });
            // Any inner state is abandoned as soon as Dead becomes true.
            _stateMachine.AddTransition("Normal", "Die", t => Dead, forceInstantly: true);
            _stateMachine.SetStartState("Normal");


            // Must run before the first OnLogic in FixedUpdate; Update and the state-based
            // properties also read the active states set here.
            _stateMachine.Init();
        }

        private bool CheckEnemyAround()
        {
            // Counts any collider on enemyLayer within enemyCheckRadius, which is 3 units by
            // default.
            return Physics.OverlapSphereNonAlloc(transform.position, enemyCheckRadius, _result, enemyLayer) > 0;
        }


        /// <summary>
        /// Before a scene change, a dead raven whose gatherable is fully grown drops that
        /// gatherable's output at the raven's position.
        /// </summary>
        private void OnPreChangeScene(object[] args)
        {
            GatherObjectBehaviour behaviour = gatherObject.GetComponent<GatherObjectBehaviour>();
            if (Dead && behaviour.GetGrowthProgress() >= 100)
            {
                ItemService.DropItemNoInstance(behaviour.Output, transform.position);
            }
        }

        /// <summary>
        /// Catching and gathering both just deactivate the raven's GameObject.
        /// </summary>
        public void Catch()
        {
            gameObject.SetActive(false);
        }

        public void OnGathered()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Renderers are looked up once and cached for both highlighting and unhighlighting, so
        /// renderers added under the model later are not included.
        /// </summary>
        private void OnAim()
        {
            if (_renderers == null)
            {
                _renderers = modelTransform.GetComponentsInChildren<Renderer>();
            }

            for (int i = 0; i < _renderers.Length; i++)
            {
                PlayerLockOnService.EnableMeshHighlight(_renderers[i]);
            }
        }

        private void OnAimCancel()
        {
            if (_renderers == null)
            {
                _renderers = modelTransform.GetComponentsInChildren<Renderer>();
            }

            for (int i = 0; i < _renderers.Length; i++)
            {
                PlayerLockOnService.DisableMeshHighlight(_renderers[i]);
            }
        }


        private void PrintStates()
        {
            _stateMachine.PrintStates();
        }

        private Vector3 _diePos;
        private Renderer[] _renderers;
    }
}
