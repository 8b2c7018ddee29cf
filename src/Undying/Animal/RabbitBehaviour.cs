/*
 * Drives a rabbit that wanders on a NavMesh, flees and hides in a nest when enemies or bad weather
 * appear, and dies when hit or trapped. Awake wires the hatred search, the hurt box and the
 * scene-change listener, and Start builds a nested state machine: a top level of Normal and Die,
 * with Normal holding Wander (itself Idle and Move), RandomEscape, EscapeToNest, ReturnNest and
 * Hide. Each FixedUpdate counts nearby enemies, ticks three cooldowns and then runs the machine,
 * whose transitions read that count and those cooldowns. Update only mirrors agent speed and death
 * into the animator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Undying.Actor;
using Undying.Constants;
using Undying.GameCharacter.Player;
using Undying.Item;
using Undying.HFSM;
using Undying.Service;

namespace Undying.Animal
{
    public class RabbitBehaviour : Animal, IAttackTarget, IExistable, IHurtBoxOwner, ITrapTarget
    {
        [SerializeField] private NavMeshAgent navMeshAgent;
        [SerializeField] private Animator animator;
        [SerializeField] private LayerMask enemyLayer;
        [SerializeField] private LayerMask foodLayer;
        [SerializeField] private SkinnedMeshRenderer modelRenderer;
        [SerializeField] private GameObject attackTargetObj;
        [SerializeField] private GameObject gatherObj;

        [SerializeField] private float enemyCheckRadius = 3;
        [SerializeField] private float foodFindRadius = 3;

        [SerializeField] private float wanderRadius = 3;
        [SerializeField] private bool disableEnemyDetect;

        [FormerlySerializedAs("ModelTransform")] [SerializeField] private Transform modelTransform;
        private AttackDetector           _attackTarget;
        private Vector3                  _targetWanderPos;
        private Vector3                  _hidePos;
        /// <summary>
        /// Shared overlap buffer for enemy and food queries, so at most five colliders are seen per
        /// query and the enemy count never exceeds five.
        /// </summary>
        private readonly Collider[]      _result = new Collider[5];
        /// <summary>
        /// Reused path and corner buffers let each path query run without allocating; the last
        /// filled corner is taken as the reachable end point.
        /// </summary>
        private          NavMeshPath     _path;
        private          Vector3[]       _corners;
        [FormerlySerializedAs("_targetUser")] [SerializeField] private SearchTargetController targetUser;

        private bool                    _lastEnemyAround;
        private Undying.HFSM.StateMachine _stateMachine;
        private Undying.HFSM.StateMachine _normalStateMachine;
        private Undying.HFSM.StateMachine _wanderStateMachine;

        private Cooldown _overHideTimeCooldown;
        private Cooldown OverIdleTimeCooldown;
        private Cooldown _overEscapeReturnNestTimeCooldown;
        private int      _surroundingEnemyCount;
        private GameObject _food;
        /// <summary>
        /// Food objects already eaten, skipped by FindFood so the same item is not chosen twice.
        /// </summary>
        private HashSet<GameObject> eatenFoods;

        private static readonly int SpeedHash = Animator.StringToHash("Speed");
        private static readonly int DieHash = Animator.StringToHash("Die");

        public Transform HeadTransform => transform;
        public Transform FootTransform => transform;

        public AttackTargetType AttackTargetType => AttackTargetType.Animal;
        public int HitCostEndurance => 1;

        /// <summary>
        /// Damage is ignored while the rabbit is hidden in its nest; otherwise any hit is lethal,
        /// and the achievement counts kills by a player or by no attacker.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            if (InNest)
            {
                return;
            }

            DamageService.CommonOnDamage(attackDamage);
            Kill();

            if (attackDamage.Attacker is IPlayer || attackDamage.Attacker == null)
            {
                AchievementService.TriggerAchievement("Ach_Fight_AnimalsKilled50");
            }
        }

        #region AttackEvent

        public event Action<GameObject, float> OnAttackEvent;
        #endregion

        #region HFSM

        /// <summary>
        /// The 0.1 tolerance is tight, so Move only ends once the agent has nearly reached the
        /// point; when no path was found the point is the current position and Move ends on the
        /// next tick.
        /// </summary>
        public bool AroundWanderPosition => (transform.position - _targetWanderPos).magnitude < 0.1f;

        /// <summary>
        /// Returns one of two cached boxed objects, so reading the condition as an object does not
        /// box a new bool each time.
        /// </summary>
        public object AroundWanderPosition_Box => AroundWanderPosition ? TrueBox : FalseBox;

        public bool AroundHidePosition => (transform.position - _hidePos).magnitude < 0.15f;
        public bool AroundFood => _food == null ? false : (transform.position - _food.transform.position).magnitude < 0.1f;
        public bool  EnemyAround     => _surroundingEnemyCount > 0;
        public bool  FoundFood       => _food != null;

        /// <summary>
        /// The hidden flag lives in the renderer's enabled state: hiding turns off the model and
        /// the hurt-box object and clears hatred, showing restores both, and InNest reads the same
        /// flag.
        /// </summary>
        public bool HideState
        {
            get => !modelRenderer.enabled;
            set
            {
                modelRenderer.enabled = !value;
                attackTargetObj.SetActive(!value);
                if (value)
                {
                    targetUser.ClearAndCloseHatred();
                }
                else
                {
                    targetUser.EnableHatred();
                }
            }
        }

        /// <summary>
        /// Entered and left by the Die state: stops the agent and turns off the hurt box and hatred
        /// on death, and re-enables them if that state is ever left.
        /// </summary>
        public bool DieState
        {
            set
            {
                attackTargetObj.SetActive(!value);
                if (value)
                {
                    navMeshAgent.isStopped = true;
                    targetUser.ClearAndCloseHatred();
                }
                else
                {
                    targetUser.EnableHatred();
                }
            }
        }

        public object Die_Box => Dead ? TrueBox : FalseBox;

        public object EnemyAround_Box => EnemyAround ? TrueBox : FalseBox;

        /// <summary>
        /// Checks isOnNavMesh first so remainingDistance is never queried on an agent without a
        /// mesh, and waits for pathPending so a freshly requested path is not read as arrival.
        /// </summary>
        public bool Arrived => navMeshAgent.isOnNavMesh && !navMeshAgent.pathPending &&
                    navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance;

        public object Arrived_Box => Arrived.Wrap();

        #endregion

        private static object TrueBox = true;
        private static object FalseBox = false;

        /// <summary>
        /// Runs before Start, so the search targets and hurt-box callbacks exist before the state
        /// machine first runs and toggles hatred or the hurt box.
        /// </summary>
        void Awake()
        {
            Dead                         = false;
            _path                        = new NavMeshPath();
            _corners                     = new Vector3[6];
            eatenFoods                   = new HashSet<GameObject>();
            // These cooldowns are ticked by fixedDeltaTime in FixedUpdate, so 3 and 15 are in the
            // same units as that delta.
            _overHideTimeCooldown        = new Cooldown(3);
            OverIdleTimeCooldown         = new Cooldown(3);
            _overEscapeReturnNestTimeCooldown = new Cooldown(15);

            targetUser.InitSearchTargets(transform, SearchDetectorUserType.Animal);
            _attackTarget = attackTargetObj.GetComponent<AttackDetector>();
            _attackTarget.Owner = this;
            _attackTarget.OnAimEvent = OnAim;
            _attackTarget.OnAimCancelEvent = OnAimCancel;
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

        /// <summary>
        /// Speed is horizontal velocity over the agent's top speed; for a velocity of (3, 1, 4) and
        /// speed 2.5 the y is dropped, the magnitude is 5 and the animator gets 2.0.
        /// </summary>
        private void Update()
        {
            var velocity = navMeshAgent.velocity;
            velocity.y = 0f;
            var speed = velocity.magnitude / navMeshAgent.speed;
            animator.SetFloat(SpeedHash, speed);
            animator.SetBool(DieHash, Dead);
        }

        private void FixedUpdate()
        {
            // The enemy count is refreshed before the machine runs so every transition this tick
            // sees the same value.
            _surroundingEnemyCount = CalculateEnemyCount();

            var deltaTime = Time.fixedDeltaTime;
            _overHideTimeCooldown.OverTime(deltaTime);
            OverIdleTimeCooldown.OverTime(deltaTime);
            _overEscapeReturnNestTimeCooldown.OverTime(deltaTime);
            _stateMachine.OnLogic();
        }

        public override bool InNest => HideState;

        /// <summary>
        /// Parents the rabbit to the nest and caches the first hide position; MoveToHidePosition
        /// later recomputes it.
        /// </summary>
        public override void SetNest(GameObject nest)
        {
            _nest = nest;
            transform.parent = nest.transform;
            CalculateHidePosition();
        }

        public override void ForceLeaveNest()
        {
            _normalStateMachine.RequestStateChange("RandomEscape", false);
        }

        /// <summary>
        /// Beyond the base kill, raises the death event, drops hatred and shows the gather object;
        /// the top-level machine reacts to Dead on its next tick.
        /// </summary>
        public override void Kill()
        {
            base.Kill();
            OnDieEvent?.Invoke();
            targetUser.ClearAndCloseHatred();
            gatherObj.SetActive(true);
        }

        public override Vector3 Position
        {
            get => transform.position;
            // Warp moves the agent itself, so the NavMeshAgent and transform stay in agreement
            // instead of the agent snapping back.
            set => navMeshAgent.Warp(value);
        }

        private void StateMachineSetup()
        {
            _stateMachine = new Undying.HFSM.StateMachine();

            _normalStateMachine = new Undying.HFSM.StateMachine();

            _wanderStateMachine = new Undying.HFSM.StateMachine();
            // Idle restarts its cooldown on entry, so the rabbit pauses for one full cooldown each
            // time before picking a new wander point.
            _wanderStateMachine.AddState("Idle", x =>
            {
                OverIdleTimeCooldown.EnterCooldown();
            });
            // Move picks its target once on entry and then re-issues SetDestination every tick
            // until AroundWanderPosition holds.
            _wanderStateMachine.AddState("Move", x =>
            {
                CalculateNextWanderPosition();
            }, x =>
            {
                MoveToWanderPosition();
            });
            _wanderStateMachine.AddTransition("Idle", "Move", t =>
            {
                return OverIdleTimeCooldown.IsOver;
            });
            _wanderStateMachine.AddTransition("Move", "Idle", t =>
            {
                return AroundWanderPosition;
            });
            _wanderStateMachine.SetStartState("Idle");
            
            _normalStateMachine.AddState("Wander", _wanderStateMachine);
            // Entering RandomEscape starts the 15-unit escape timer and clears any path, so
            // Arrived holds right away and a first random point is chosen on the next tick; each
            // later arrival picks another one.
            _normalStateMachine.AddState("RandomEscape", x =>
            {
                _overEscapeReturnNestTimeCooldown.EnterCooldown();
                if(navMeshAgent.isOnNavMesh)
                    navMeshAgent.ResetPath();
            }, x =>
            {
                if (!Arrived)
                {
                    return;
                }
                MoveToRandomPosition(5, 10);
            });
            // EscapeToNest has no enter action and keeps steering to the nest until
            // AroundHidePosition lets it become Hide.
            _normalStateMachine.AddState("EscapeToNest", null, x =>
            {
                MoveToHidePosition();
            });
            // ReturnNest moves the agent toward the nest each tick. It only leaves through
            // AroundHidePosition, which is computed from the current _hidePos.
            _normalStateMachine.AddState("ReturnNest", null, x =>
            {
                MoveToHidePosition();
            }, null);
            // While hidden, any enemy in range restarts the hide cooldown, so the rabbit stays in
            // until no enemy has been near for a full cooldown.
            _normalStateMachine.AddState("Hide", x =>
            {
                HideState = true;
                _overHideTimeCooldown.EnterCooldown();
            }, x =>
            {
                if (EnemyAround)
                {
                    _overHideTimeCooldown.EnterCooldown();
                }
            }, x =>
            {
                HideState = false;
            });
            // Enemy detection only leaves Wander; Hide ignores the count for leaving and only uses
            // it to extend its timer.
            _normalStateMachine.AddTransition("Wander", "RandomEscape", (t =>
            {
                return _surroundingEnemyCount > 0;
            }),  true);
            _normalStateMachine.AddTransition("RandomEscape", "EscapeToNest", t =>
            {
                return _overEscapeReturnNestTimeCooldown.IsOver;
            });
            _normalStateMachine.AddTransition("EscapeToNest", "Hide", (t =>
            {
                return AroundHidePosition;
            }));
            // Rain or poison fog sends a wandering rabbit home, and the Hide-to-Wander check below
            // keeps it hidden while either lasts.
            _normalStateMachine.AddTransition("Wander", "ReturnNest", t =>
            {
                return WeatherService.CheckCurrentLevelIsRaining() || PoisonFogService.CheckCurrentLevelHasPoisonFog();
            });
            _normalStateMachine.AddTransition("ReturnNest", "Hide", t =>
            {
                return AroundHidePosition;
            });
            _normalStateMachine.AddTransition("Hide", "Wander", t =>
            {
                return _overHideTimeCooldown.IsOver && !WeatherService.CheckCurrentLevelIsRaining() && !PoisonFogService.CheckCurrentLevelHasPoisonFog();
            });
            _normalStateMachine.SetStartState("Wander");

            _stateMachine.AddState("Normal", _normalStateMachine);
            _stateMachine.AddState("Die", x =>
            {
                DieState = true;
            }, null, x =>
            {
                DieState = false;
            });
            // Death overrides every Normal substate, since this transition is from the whole
            // Normal machine.
            _stateMachine.AddTransition("Normal", "Die", t =>
            {
                return Dead;
            }, true);
            _stateMachine.SetStartState("Normal");
            _stateMachine.Init();
        }
        /// <summary>
        /// A found food item takes priority over a random point; otherwise a horizontal direction
        /// is scaled by a length between 1 and wanderRadius, for example 1 to 3 with the default.
        /// </summary>
        public void CalculateNextWanderPosition()
        {
            if (FoundFood)
            {
                _targetWanderPos = _food.transform.position;
                return;
            }

            var current = transform.position;
            var orgPos = current;

            var normalized = UnityEngine.Random.insideUnitSphere;
            normalized.y = 0;
            normalized = normalized.normalized;
            var random = normalized * UnityEngine.Random.Range(1, wanderRadius);
            random.y = 0f;
            var target = orgPos + random;
            if (!navMeshAgent.isOnNavMesh)
            {
                return;
            }
            navMeshAgent.CalculatePath(target, _path);
            var cornerCount = _path.GetCornersNonAlloc(_corners);
            // An invalid path keeps the rabbit where it is; a partial path ends at its last
            // corner, the closest reachable point toward the target.
            _targetWanderPos = _path.status == NavMeshPathStatus.PathInvalid
                ? current
                : _corners[cornerCount - 1];
        }

        /// <summary>
        /// Uses the same last-corner rule as the wander point, so the hide position is the nearest
        /// reachable point to the nest or, if no path exists, the current position.
        /// </summary>
        public void CalculateHidePosition()
        {
            if (!navMeshAgent.isOnNavMesh)
            {
                return;
            }
            var agentPosition = transform.position;
            var nestPosition = _nest.transform.position;
            navMeshAgent.CalculatePath(nestPosition, _path);
            var cornerCount = _path.GetCornersNonAlloc(_corners);
            _hidePos = _path.status == NavMeshPathStatus.PathInvalid
                ? agentPosition
                : _corners[cornerCount - 1];
        }

        public void MoveToWanderPosition()
        {
            if (!navMeshAgent.isOnNavMesh)
            {
                return;
            }
            navMeshAgent.SetDestination(_targetWanderPos);
        }
        
        public void MoveToHidePosition()
        {
            // Without a nest, or with the agent disabled or off the mesh, the call does nothing
            // and the state keeps waiting.
            if (_nest == null)
            {
                return;
            }
            if (!navMeshAgent.isActiveAndEnabled)
            {
                return;
            }
            if(!navMeshAgent.isOnNavMesh)
            {
                return;
            }
            // The hide position is recomputed as the last reachable corner toward the nest, so
            // AroundHidePosition can become true even when the nest sits off the NavMesh.
            CalculateHidePosition();
            navMeshAgent.SetDestination(_hidePos);
        }

        public void MoveToFoodPosition()
        {
            navMeshAgent.SetDestination(_food.transform.position);
        }

        public void SetAroundFoodEaten()
        {
            eatenFoods.Add(_food);
            _food = null;
        }

        /// <summary>
        /// The offset is a point inside the unit circle times a length in the range, so it may be
        /// shorter than minRadius: (0.3, 0.4) times 8 gives (2.4, 3.2), 4 units away. Only fully
        /// reachable targets are accepted, within 100 tries.
        /// </summary>
        public void MoveToRandomPosition(float minRadius, float maxRadius)
        {
            var attempts = 0;
            while (attempts < 100)
            {
                var rand = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(minRadius, maxRadius);
                var target = transform.position + new Vector3(rand.x, 0, rand.y);
                if (navMeshAgent.CalculatePath(target, _path) && _path.status == NavMeshPathStatus.PathComplete)
                {
                    navMeshAgent.SetDestination(target);
                    break;
                }
                attempts++;
            }

            // attempts reaches 100 only when every try failed, because a success breaks out before
            // the increment; an error is logged and no destination is set.
            if (attempts >= 100)
            {
                Debug.LogError("兔子尝试100次没有找到可达点");
            }
        }
        
        /// <summary>
        /// The return value is the number of colliders written into the shared buffer, capped by
        /// its length of five.
        /// </summary>
        private int CalculateEnemyCount()
        {
            if (disableEnemyDetect)
            {
                return 0;
            }

            return Physics.OverlapSphereNonAlloc(transform.position, enemyCheckRadius, _result, enemyLayer);
        }

        /// <summary>
        /// Returns the first collider in range that is not yet eaten and whose item prototype
        /// carries the Food extension type; other colliders are passed over.
        /// </summary>
        private GameObject FindFood()
        {
            var count = Physics.OverlapSphereNonAlloc(transform.position, foodFindRadius, _result, foodLayer);
            for (var i = 0; i < count; i++)
            {
                var collider = _result[i];
                if (eatenFoods.Contains(collider.gameObject))
                {
                    continue;
                }
                if (collider.TryGetComponent<IItemInstance>(out var itemInstance))
                {
                    var itemPrototype = ItemService.GetItemPrototypeByItemId(itemInstance.ItemId);
                    if (itemPrototype.CheckExtType(ExtType.Food))
                    {
                        return itemInstance.Entity;
                    }
                }
            }
            return null;
        }
        #region event listeners

        /// <summary>
        /// Before a scene change, a dead rabbit whose gather object has reached 100 growth drops
        /// its output at its position.
        /// </summary>
        private void OnPreChangeScene(object[] args)
        {
            var gatherObject = gatherObj.GetComponent<GatherObjectBehaviour>();
            if (Dead && gatherObject.GetGrowthProgress() >= 100)
            {
                ItemService.DropItemNoInstance(gatherObject.Output, transform.position);
            }
        }

        /// <summary>
        /// Renderers are gathered lazily on the first aim event and cached, so both aim handlers
        /// share one lookup.
        /// </summary>
        private Renderer[] _renderers;
        private void OnAim()
        {
            if (_renderers == null)
                _renderers = modelTransform.GetComponentsInChildren<Renderer>();
            for (var i = 0; i < _renderers.Length; i++)
            {
                PlayerLockOnService.EnableMeshHighlight(_renderers[i]);
            }
        }

        private void OnAimCancel()
        {
            if (_renderers == null)
                _renderers = modelTransform.GetComponentsInChildren<Renderer>();
            for (var i = 0; i < _renderers.Length; i++)
            {
                PlayerLockOnService.DisableMeshHighlight(_renderers[i]);
            }
        }
        #endregion

        #region Cheat

        private void PrintStates()
        {
            _stateMachine.PrintStates();
        }
        #endregion

        /// <summary>
        /// Any trap kills the rabbit outright through the normal Kill path.
        /// </summary>
        public void Trap(TrapBehaviour trap)
        {
            Kill();
        }

        public void Release()
        {
        }

        public bool IsActive => true;
        /// <summary>
        /// Trapping follows the same rule as being attacked.
        /// </summary>
        public bool CanTrap => CanBeAttack;
    }
}
