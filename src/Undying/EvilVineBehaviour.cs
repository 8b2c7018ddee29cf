/*
 * Drives a stationary vine enemy. Once the game reaches InGame, it fills its hit points, binds the
 * health bar to them and builds a small state machine, which FixedUpdate ticks while AI is
 * enabled. From Idle it turns toward targets, counts down attack cooldowns and starts either a
 * catch (CatchAttack, Hold, PushBack, then Idle) or one of three whip attacks; any state moves to
 * Die once hit points reach zero. A catch shares one EvilVineCatchContext between these states,
 * Update and the damage path, and whips share an AttackContext and the chosen whip id.
 */
using System;
using Bolt;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using DG.Tweening;
using FMODUnity;
using Undying.Actor;
using Undying.HFSM;
using Undying.Item;
using Undying.Service;
using Undying.Sound;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;

namespace Undying
{
    /// <summary>
    /// One component fills the catcher, attack target, aim target, weak point and minimap roles,
    /// and most of those members read the shared hit points or the state machine instead of keeping
    /// state of their own.
    /// </summary>
    public class EvilVineBehaviour : MonoActorBehaviour<EvilVine>, ICatcher, IExistable, IAttacker, IAttackTarget, IHurtBoxOwner,
        ILife, IDestructible, IAimTarget, IWeakPointOwner, IMinimapActor
    {
        /// <summary>
        /// CanBeAttack also needs the vine to be alive and active in the hierarchy, so clearing
        /// this only adds a further block.
        /// </summary>
        [SerializeField] private bool canBeAttack = true;

        [SerializeField] private EvilVineAlertRange alertRange;
        [SerializeField] private EvilVineAttackRange attackRange;
        [SerializeField] private Transform characterAnchor;
        [SerializeField][Tooltip("建议差y-0.4f")] private Vector3 characterPosOffset;
        [SerializeField] private GameObject main;
        [SerializeField] private DurableIndicator hpBar;
        [SerializeField] private SkinnedMeshRenderer[] skins;
        [SerializeField] private Animator animator;
        [SerializeField] private Animator smallAnimator;
        [SerializeField] private Collider lockOnCollider;
        [SerializeField] private ItemMaterial dropItem;
        [SerializeField] private bool isSummon;
        [SerializeField] private Transform releaseDirTrans;

        /// <summary>
        /// Base value only: MaxHp scales it by the zombie hit point multiplier, while HpUpperLimit
        /// reports it unscaled.
        /// </summary>
        [SerializeField] private uint maxHp = 100;
        private float _catchAttackCoolDownTimer;
        [SerializeField] private float whipDamage = 10f;
        [SerializeField] private float catchDamage = 10f;
        [SerializeField] private float pushBackSpeed = 1f;
        [SerializeField] private bool canAim = true;
        /// <summary>
        /// Die rolls Random.Range(0,1) against this; with 0.3, a roll of 0.25 drops the item and a
        /// roll of 0.6 does not.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField] private float dropProbability = 1f;
         
        [SerializeField] private float catchAnimationTime = 2f;
        [Range(0f, 1f)]
        [SerializeField] private float takeOverPositionNormalizedTime = 0.4f;
        
        [SerializeField] private float damageFXOffset = 1.7f;

        [SerializeField] private AttackMethod catchAttack;
        [FormerlySerializedAs("whipAttack")] [SerializeField] private AttackMethod whipAttack1;
        [SerializeField] private AttackMethod whipAttack2;
        [SerializeField] private AttackMethod whipAttack3;

        /// <summary>
        /// Reactive so every change reaches the health bar; until Start assigns MaxHp it stays 0,
        /// which IsDead reads as dead.
        /// </summary>
        private readonly AsyncReactiveProperty<int> _hp = new(0);
        /// <summary>
        /// Paces catch damage during Hold: Hold resets it on entry and, each time OverTime reports
        /// it elapsed, re-enters cooldown and deals one catch hit.
        /// </summary>
        private Cooldown _catchDamageCooldown = new Cooldown(1f);

        /// <summary>
        /// Enable switches an attack on or off in the inspector; Cooldown is runtime only, so it
        /// starts at 0 and the attack is ready as soon as a target is in range.
        /// </summary>
        [Serializable]
        public class AttackMethod
        {
            public bool Enable;
            [NonSerialized] public float Cooldown;
            public float CooldownDuration = 3f;

            public void PassTime(float deltaTime)
            {
                // Only counts down while positive, so it can end slightly below zero (0.01 minus a
                // 0.02 step gives -0.01); callers test for <= 0.
                if (Cooldown > 0)
                {
                    Cooldown -= deltaTime;
                }
            }
        }
        
        #region Interface Implement
        
        /// <summary>
        /// Start reads this actor's alive flag to stay hidden when the actor was already killed,
        /// and the Die transition clears that flag.
        /// </summary>
        public override void Bind(EvilVine actor)
        {
            _evilVine = actor;
        }

        /// <summary>
        /// A fresh actor is alive, so a newly created vine starts active.
        /// </summary>
        public override EvilVine Get_NewActor()
        {
            return new EvilVine()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                alive = true,
            };
        }
        
        public Vector3 Position => transform.position;
        public bool CanBeAttack => canBeAttack && !Destructed && gameObject.activeInHierarchy;

        // ICatcher
        public CatchContextBase CatchContext => _catchContext;
        
        public void OnCatchStart(CatchContextBase context)
        {
        }

        public void OnCatchStartExit()
        {
        }

        public void OnCatchEnd()
        {
        }

        /// <summary>
        /// The catcher wants the caught character placed at the anchor plus the inspector offset.
        /// </summary>
        public Vector3 GetDesiredCatcherTargetPosition()
        {
            return characterAnchor.position + characterPosOffset;
        }

        public float GetCatchTime()
        {
            // 告诉主角该演哪种 Time To Catch NPC 动画
            return 1F;
        }
        public Transform HeadTransform => transform;
        public Transform FootTransform => transform;

        // IAttackTarget
        public AttackTargetType AttackTargetType => AttackTargetType.Enemy;
        public int HitCostEndurance => 1;

        /// <summary>
        /// Dead vines ignore hits; otherwise a hit shortens any running catch, applies and consumes
        /// a weak point, updates hit points, and spawns blood and hit sound at the aim height.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            if (IsDead)
            {
                return;
            }

            // ReduceRemainTimePercent is called with 0.1 on every hit, so hitting the vine during
            // Hold speeds the release.
            if (_catchContext != null)
            {
                _catchContext.ReduceRemainTimePercent(0.1f);
            }

            float multiplier = 1;
            var config = SingletonData.PlayerConfig;
            // A pending weak point boosts only this hit and is then cleared.
            if (WithWeakPoint)
            {
                multiplier *= config.weakPointDamageMutiply;
                CostWeakPoint();
            }

            // Truncates and clamps to [0, MaxHp]: 50 hp, 20 damage, multiplier 1.5 gives 50 - 30 =
            // 20; 50 - 12.6 = 37.4 becomes 37.
            _hp.Value = Mathf.Clamp((int) ((int) _hp - attackDamage.DamageValue * multiplier), 0, MaxHp);
            // Set after the damage is applied, so the hit that opens a weak point gets no bonus;
            // the next hit does.
            if (attackDamage.CauseWeakPoint)
            {
                CauseWeakPoint();
            }

            // Kept as the default for effect types the switch does not list.
            var fxName = "P_VFX_BloodSplatter_Bat_PoisonedVein";
            switch (attackDamage.AtkEffectType)
            {
                case AttackEffectType.Melee:
                    fxName = "P_VFX_BloodSplatter_Bat_PoisonedVein";
                    break;
                case AttackEffectType.Gun:
                    fxName = "P_VFX_BloodSplatter_GunShot_PoisonedVein";
                    break;
                case AttackEffectType.Bullet:
                    fxName = "P_VFX_BloodSplatter_PoisonedVein";
                    break;
            }
            FXService.CreateAnyFX(fxName, transform.position + new Vector3(0, damageFXOffset, 0), null);
            SoundPlayer.PlayOneShot("event:/SFX/Zombie/Zombie Hit", transform.position);
        }
        
        // IAttackTarget
        public GameObject Entity => gameObject;

        public bool IsActive => !IsDead;
        public IAttackTarget AttackTarget => this;
        public void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo)
        {
        }
        public void HandleAttack(IAttackDamage damage)
        {
        }
        public string GetAttackerId => "EvilVine";
        public AttackerType GetAttackerType => AttackerType.Object;

        public Transform GetTransform()
        {
            return transform;
        }

        /// <summary>
        /// Unscaled maxHp, unlike the MaxHp used for clamping and the health bar.
        /// </summary>
        public int HpUpperLimit => (int)maxHp;
        public bool Dead => IsDead;

        public Vector3 GetAimHeadPosition => transform.position + new Vector3(0, damageFXOffset, 0);
        public Vector3 GetAimBodyPosition => transform.position + new Vector3(0, damageFXOffset, 0);
        public Vector3 GetAimTrianglePosition => GetAimHeadPosition + new Vector3(0, 0.5f, 0);
        public Transform Transform => transform;
        public int AimPriority => 0;
        /// <summary>
        /// Raises the Bolt "Aimed" event, highlights every skin and shows the health bar;
        /// OnBeAimedCancel undoes each step.
        /// </summary>
        public void OnBeAimed()
        {
            CustomEvent.Trigger(gameObject, "Aimed");
            foreach (var skin in skins)
            {
                PlayerLockOnService.EnableMeshHighlight(skin);
            }

            hpBar.OnManualShow(true);
        }

        public void OnAimedUpdate()
        {
        }

        public void OnBeAimedCancel()
        {
            CustomEvent.Trigger(gameObject, "AimCanceled");
            foreach (var skin in skins)
            {
                PlayerLockOnService.DisableMeshHighlight(skin);
            }

            hpBar.OnManualShow(false);
        }

        public bool Aimable => canAim && !Dead;
        public bool Destructed => Dead;
        public float DestroyExp => 0f;
        public bool CanBeAttackWhenDestructed => false;
        /// <summary>
        /// Set by a hit whose damage causes a weak point, cleared by the next hit that lands.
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

        public bool MinimapProxyActive => !Dead;

        #endregion

        [SerializeField] private AudioSource _audioSource_AttackHit;

        /// <summary>
        /// 出现
        /// </summary>
        [SerializeField] private PlayableDirector _director_appear;

        /// <summary>
        /// 消失
        /// </summary>
        [SerializeField] private PlayableDirector _director_disappear;

        /// <summary>
        /// FixedUpdate skips the state machine while false; summons start with it off,
        /// Signal_Appear turns it on and VineHide turns it off.
        /// </summary>
        private bool _enableAi;
        /// <summary>
        /// Set only after the state machine exists, so FixedUpdate never ticks a missing machine.
        /// </summary>
        private bool _initialized;
        private int _targetLayer;

        /// <summary>
        /// Non-null only between StartCatch and EndCatch; Update, OnDamage, Hold and PushBack all
        /// read it.
        /// </summary>
        private EvilVineCatchContext _catchContext;
        private AttackContext _attackContext;

        private StateMachine _stateMachine;

        private EvilVine _evilVine;

        public int TargetLayer => _targetLayer;

        /// <summary>
        /// True either when hit points are 0 or after the machine entered Die.
        /// </summary>
        public bool IsDead => Hp == 0 || _stateMachine.ActiveState.name == "Die";

        public bool IsNormal => _stateMachine.ActiveState.name == "Idle";

        public int Hp
        {
            get => _hp.Value;
            set => _hp.Value = value;
        }

        /// <summary>
        /// With maxHp 100 and a multiplier of 1.5, the vine gets 150 hit points.
        /// </summary>
        public int MaxHp => (int) (maxHp * ZombieService.GetHpMultiplier());

        /// <summary>
        /// With the defaults, 2 x 0.4 = 0.8 seconds into CatchAttack the vine takes over the
        /// character position.
        /// </summary>
        public float TakeOverPositionTimeOffset => catchAnimationTime * takeOverPositionNormalizedTime;

        private string CurrentState => _stateMachine == null ? string.Empty : _stateMachine.ActiveState.name;

        /// <summary>
        /// Waits until the game state is InGame, cancelled if the object is destroyed, before
        /// touching hit points.
        /// </summary>
        private async UniTaskVoid Start()
        {
            _targetLayer = LayerMask.GetMask("Character", "Enemy");
            await UniTask.WaitUntil(() => GameStateService.CurrentGameState == GameState.InGame,
                PlayerLoopTiming.Update, this.GetCancellationTokenOnDestroy());
            _hp.Value = MaxHp;
            // Pushes each hit point change to the bar as a fraction of MaxHp, so 75 of 150 shows
            // half.
            _hp.ForEachAsync(x => { hpBar.SetValue((float) x / MaxHp); }, this.GetCancellationTokenOnDestroy())
                .Forget();

            // Hides the vine when its actor was already killed, or when it is not a summon and the
            // level has no poison fog.
            if ((_evilVine != null && !_evilVine.alive)
                || (!isSummon && !PoisonFogService.CheckCurrentLevelHasPoisonFog()))
            {
                // Start keeps running after this, so the state machine is still built and ready if
                // the vine is activated again.
                gameObject.SetActive(false);
            }

            // Summons wait for Signal_Appear; placed vines think at once.
            _enableAi = !isSummon;

            StateMachineSetup();

            _initialized = true;
        }

        /// <summary>
        /// Returns the machine to Idle and releases any catch so a hidden vine does not keep
        /// holding its target.
        /// </summary>
        private void OnDisable()
        {
            // Before setup there is no machine, which is the case when Start deactivates the
            // object.
            if (_stateMachine?.ActiveState == null)
            {
                return;
            }

            if (_stateMachine.ActiveState.name != "Idle")
            {
                // Leaving PushBack this way runs its exit, which already ends the catch and makes
                // the check below skip.
                _stateMachine.RequestStateChange("Idle", true);
            }

            if (_catchContext != null)
            {
                EndCatch();
            }
        }
        
        private void StateMachineSetup()
        {
            _stateMachine = new StateMachine();

            // Idle is the only state that picks attacks and the only one where cooldowns tick, so
            // time spent attacking does not count toward them.
            _stateMachine.AddState("Idle", new State(onLogic: _ =>
            {
                // The attack range takes priority for facing; copying the vine's own height keeps
                // the turn horizontal.
                if (attackRange.HasTargetInRange())
                {
                    Vector3 pos = attackRange.GetTargetInRange().transform.position;
                    pos.y = transform.position.y;
                    main.transform.LookAt(pos, Vector3.up);
                }
                else if (alertRange.HasTargetInRange())
                {
                    var collider = alertRange.GetTargetInRange();
                    if (collider != null)
                    {
                        Vector3 pos = collider.transform.position;
                        pos.y = transform.position.y;
                        main.transform.LookAt(pos, Vector3.up);
                    }
                }

                // Uses the fixed step because this logic runs from FixedUpdate.
                var deltaTime = Time.fixedDeltaTime;
                catchAttack.PassTime(deltaTime);
                whipAttack1.PassTime(deltaTime);
                whipAttack2.PassTime(deltaTime);
                whipAttack3.PassTime(deltaTime);

                // At most one attack starts per tick, tried in order: catch, then whips 1, 2 and
                // 3.
                if (attackRange.HasTargetInRange())
                {
                    var target = attackRange.GetTargetInRange();
                    // Only characters whose IAnling is also an ICatcherTarget can be caught; other
                    // targets fall through to the whips.
                    if (catchAttack.Enable && catchAttack.Cooldown <= 0 && CheckTargetCanBeCatch(target))
                    {
                        // The context must exist before the state change, because CatchAttack's
                        // logic reads it.
                        StartCatch(target.GetComponent<ICatcherTarget>());
                        _stateMachine.RequestStateChange("CatchAttack", true);
                        // The cooldown starts when the attack begins, so CooldownDuration covers
                        // the attack's own length.
                        catchAttack.Cooldown = catchAttack.CooldownDuration;
                    }
                    else if (whipAttack1.Enable && whipAttack1.Cooldown <= 0)
                    {
                        StartWhipAttack(target.GetComponent<IAttackTarget>());
                        // whipAttackId is set before RequestStateChange, so WhipAttack's onEnter
                        // reads the new id even when the forced change runs it at once.
                        whipAttackId = "WhipAttack1";
                        _stateMachine.RequestStateChange("WhipAttack", true);
                        whipAttack1.Cooldown = whipAttack1.CooldownDuration;
                    }
                    else if (whipAttack2.Enable && whipAttack2.Cooldown <= 0)
                    {
                        StartWhipAttack(target.GetComponent<IAttackTarget>());
                        whipAttackId = "WhipAttack2";
                        _stateMachine.RequestStateChange("WhipAttack", true);
                        whipAttack2.Cooldown = whipAttack2.CooldownDuration;
                    }
                    else if (whipAttack3.Enable && whipAttack3.Cooldown <= 0)
                    {
                        StartWhipAttack(target.GetComponent<IAttackTarget>());
                        whipAttackId = "WhipAttack3";
                        _stateMachine.RequestStateChange("WhipAttack", true);
                        whipAttack3.Cooldown = whipAttack3.CooldownDuration;
                    }
                }
            }));

            // Plays the catch animation, takes over the character position once, and hands off to
            // Hold after 1.1 seconds.
            _stateMachine.AddState("CatchAttack", new State(onEnter: _ =>
            {
                animator.SetTrigger("CatchAttack");
                SoundService.PlaySFX3DOneShot("event:/SFX Robin/Evil Vine SFX/Main Attack 0", transform.position);
            }, onLogic: state =>
            {
                // The flag check makes the take-over start only once per catch.
                if (state.timer > TakeOverPositionTimeOffset && !_catchContext.IsTakingOverCharacterPosition)
                {
                    StartTakeOverCharacterPosition();
                }

                if (state.timer > 1.1f)
                {
                    _stateMachine.RequestStateChange("Hold", true);
                }
            }));

            // Holds for 3 seconds, dealing catch damage each time the damage cooldown runs out.
            _stateMachine.AddState("Hold", new State(onEnter: _ =>
            {
                _catchContext.CatchRemainTime = 3;
                _catchContext.CatchTotalTime = 3;
                _catchDamageCooldown.Reset();
            }, onLogic: state =>
            {
                // Hits on the vine also cut this time through OnDamage, so Hold can end early.
                _catchContext.CatchRemainTime -= Time.fixedDeltaTime;
                if (_catchDamageCooldown.OverTime(Time.fixedDeltaTime))
                {
                    _catchDamageCooldown.EnterCooldown();
                    CauseCatchDamage();
                }

                if (_catchContext.CatchRemainTime <= 0)
                {
                    _stateMachine.RequestStateChange("PushBack", true);
                }
            }));

            // _pushed makes the push happen once, at 0.68 seconds; after 1.467 seconds the vine
            // returns to Idle.
            _stateMachine.AddState("PushBack", new State(onEnter: _ =>
            {
                _pushed = false;
                animator.SetTrigger("Release");
                SoundService.PlaySFX3DOneShot("event:/SFX Robin/Evil Vine SFX/Main Attack end", transform.position);
            }, onLogic: state =>
            {
                if (!_pushed && state.timer > 0.68f)
                {
                    _pushed = true;
                    PushTargetBack();
                }

                if (state.timer > 1.467f)
                {
                    _stateMachine.RequestStateChange("Idle", true);
                }
            }, onExit: _ => { EndCatch(); }));

            // The trigger and sound come from whipAttackId, which Idle sets before requesting this
            // state.
            _stateMachine.AddState("WhipAttack", new State(onEnter: _ =>
            {
                _whipAttackDamaged = false;
                animator.SetTrigger(whipAttackId);
                
                var fmodId = whipAttackId switch
                {
                    "WhipAttack1" => "event:/SFX Robin/Evil Vine SFX/Main Attack 1",
                    "WhipAttack2" => "event:/SFX Robin/Evil Vine SFX/Main Attack 2",
                    "WhipAttack3" => "event:/SFX Robin/Evil Vine SFX/Main Attack 3",
                    _ => string.Empty
                };
                SoundService.PlaySFX3DOneShot(fmodId, transform.position);
            }, onLogic: state =>
            {
                if (!_whipAttackDamaged)
                {
                    // Damage lands once, after a per-whip delay: 0.6 s for whip 1, 0.478 s for
                    // whip 2, 0.15 s for whip 3; the state always lasts 1 second.
                    var timerThreshold = whipAttackId switch
                    {
                        "WhipAttack1" => 0.6f,
                        "WhipAttack2" => 0.478f,
                        "WhipAttack3" => 0.15f,
                        _ => 0f
                    };
                    
                    if (state.timer > timerThreshold)
                    {
                        _whipAttackDamaged = true;
                        CauseWhipDamage(whipAttackId);
                    }
                }

                if (state.timer > 1.0f)
                {
                    _stateMachine.RequestStateChange("Idle", true);
                }
            }));

            // Disables lock-on, sets both animators dying, rolls the drop, and releases any caught
            // target.
            _stateMachine.AddState("Die", new State(onEnter: _ =>
            {
                lockOnCollider.enabled = false;
                animator.SetBool("Die", true);
                smallAnimator.SetBool("Die", true);

                var random = UnityEngine.Random.Range(0f, 1f);
                if (random < dropProbability)
                {
                    ItemService.DropItemAtCircleRandom(ItemService.CreateItemInfo(dropItem.itemId, dropItem.count),
                        transform.position).SetPickAddExp();
                }

                if (_catchContext != null)
                {
                    EndCatch();
                }
            }));

            // Checked from any state; on death it also marks the bound actor not alive, so Start
            // hides the vine next time.
            _stateMachine.AddTransitionFromAny("Die", t =>
            {
                if (Hp <= 0)
                {
                    if (_evilVine != null)
                    {
                        _evilVine.alive = false;
                    }
                    return true;
                }

                return false;
            });

            _stateMachine.SetStartState("Idle");
            _stateMachine.Init();
        }

        /// <summary>
        /// Runs the catch context every frame with the frame delta, apart from the fixed-step state
        /// logic.
        /// </summary>
        private void Update()
        {
            _catchContext?.CatchUpdate(Time.deltaTime);
        }

        private void FixedUpdate()
        {
            if (!_initialized || !_enableAi)
            {
                return;
            }

            _stateMachine.OnLogic();
        }

        #region Collider Event Callback

        public void OnTargetEnterAlertRange(Collider other)
        {
        }

        public void OnTargetExitAlertRange(Collider other)
        {
        }

        public void OnTargetEnterAttackRange(Collider other)
        {
        }

        public void OnTargetExitAttackRange(Collider other)
        {
        }

        #endregion

        #region Catch

        /// <summary>
        /// Each catch gets a fresh context carrying the push-back speed; CatchStart runs before the
        /// vine turns.
        /// </summary>
        public void StartCatch(ICatcherTarget target)
        {
            _catchContext = new EvilVineCatchContext
            {
                Catcher = this,
                CatcherTarget = target,
                _pushBackSpeed = pushBackSpeed
            };
            _catchContext.CatchStart();
            
            // Faces the optional release direction, replacing the facing Idle set toward the
            // target.
            if (releaseDirTrans != null)
            {
                main.transform.LookAt(releaseDirTrans, Vector3.up);
            }
        }

        /// <summary>
        /// Safe to call repeatedly: after the first call the context is null and nothing happens.
        /// </summary>
        public void EndCatch()
        {
            if (_catchContext != null)
            {
                _catchContext.CatchEnd();
                _catchContext = null;
            }
        }

        #endregion

        #region Whip Attack

        /// <summary>
        /// GetComponent may give null; CauseWhipDamage then does nothing.
        /// </summary>
        private void StartWhipAttack(IAttackTarget target)
        {
            _attackContext = new AttackContext()
            {
                AttackTarget = target
            };
        }

        private void EndWhipAttack()
        {
            _attackContext = null;
        }

        #endregion

        #region Reaction

        /// <summary>
        /// Both reaction methods forward to the live catch context and need StartCatch to have run.
        /// </summary>
        public void StartTakeOverCharacterPosition()
        {
            _catchContext.StartTakeOverCharacterPosition();
        }

        public void PushTargetBack()
        {
            _catchContext.PushTargetBack();
        }

        /// <summary>
        /// Read by WhipAttack's enter and logic to choose the trigger, sound, damage delay and
        /// damage.
        /// </summary>
        private string whipAttackId = "WhipAttack1";

        public void CauseWhipDamage(string attackMethodId)
        {
            if (_attackContext.AttackTarget == null)
            {
                return;
            }

            // All four branches assign whipDamage, so the id does not change the amount.
            float damage;
            switch (attackMethodId)
            {
                case "WhipAttack1":
                    damage = whipDamage;
                    break;
                case "WhipAttack2":
                    damage = whipDamage;
                    break;
                case "WhipAttack3":
                    damage = whipDamage;
                    break;
                default:
                    damage = whipDamage;
                    break;
            }

            // With whipDamage 10 and a multiplier of 1.2, the target takes 12.
            damage *= ZombieService.GetDamageMultiplier();
            var info = new AttackDamage(this, characterAnchor.position, damage);
            info.SetAttackDamage(this, characterAnchor.position, damage, 10);
            _attackContext.AttackTarget.OnDamage(info);
        }

        /// <summary>
        /// Damages the caught target only if it is also an attack target, tagging the hit as Bullet
        /// along the anchor's forward direction.
        /// </summary>
        public void CauseCatchDamage()
        {
            if (_catchContext.CatcherTarget is IAttackTarget target)
            {
                float damage = catchDamage * ZombieService.GetDamageMultiplier();
                var attackPos = characterAnchor.position;
                var info = new AttackDamage(this, attackPos, damage);
                info.SetAttackDamage(this, attackPos, damage, 10);
                info.SetSubInfo(AttackEffectType.Bullet, attackPos, characterAnchor.forward, null);
                target.OnDamage(info);
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Requires an IAnling component that also implements ICatcherTarget.
        /// </summary>
        private bool CheckTargetCanBeCatch(Collider target)
        {
            return target.TryGetComponent<Undying.GameCharacter.IAnling>(out var anling) &&
                   anling is ICatcherTarget;
        }

        /// <summary>
        /// Gates that make push-back and whip damage happen once per state entry; each enter clears
        /// its flag.
        /// </summary>
        private bool _pushed;
        private bool _whipAttackDamaged;

        #endregion

        #region Easy Adjust

        /// <summary>
        /// Sets unscaled bases; the zombie damage multiplier is applied at each hit.
        /// </summary>
        public void SetDamage(float baseCatchDamage, float baseWhipDamage)
        {
            catchDamage = baseCatchDamage;
            whipDamage = baseWhipDamage;
        }

        /// <summary>
        /// 藏身
        /// </summary>
        public void VineHide()
        {
            // Clears all cooldowns so every attack is ready on return, empties both ranges, stops
            // AI and plays the disappear timeline.
            catchAttack.Cooldown = 0;
            whipAttack1.Cooldown = 0;
            whipAttack2.Cooldown = 0;
            whipAttack3.Cooldown = 0;
            
            attackRange.Clear();
            alertRange.Clear();
            
            _enableAi = false;
            _director_disappear.Play();
        }

        /// <summary>
        /// 召唤
        /// </summary>
        public void VineSummon()
        {
            // Activates and plays the appear timeline; AI stays off until Signal_Appear.
            gameObject.SetActive(true);
            _director_appear.Play();
        }

        public void Signal_Appear()
        {
            _enableAi = true;
        }
        
        /// <summary>
        /// Deactivating runs OnDisable, which returns the machine to Idle and ends any catch.
        /// </summary>
        public void Signal_Disappear()
        {
            gameObject.SetActive(false);
        }
        
        #endregion
        
        #region Debug

        private void Kill()
        {
            // The Die transition notices this on the next state machine tick, which needs AI
            // enabled.
            Hp = 0;
        }

        #endregion
    }
}
