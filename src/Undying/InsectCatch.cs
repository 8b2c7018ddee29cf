/*
 * Defines an insect enemy and the two exit animators that end an insect's hold on a caught target.
 * InsectBehaviour runs a state machine with Normal, Hurt, Die and Mount states, stepped from
 * FixedUpdate, where Normal ticks the behavior tree by hand and Mount is entered after a jump
 * attack attaches the insect to a target. While an insect holds a catch context that is not
 * exiting, each FixedUpdate checks the context's explode and QTE progress and, when one is full,
 * registers and plays the matching exit animator and skips the state machine for that step. The
 * explode exit damages the target once, marks every insect in the proxy as exploded, and each
 * marked insect then destroys its own GameObject once its FixedUpdate gets past the catch checks.
 */
namespace Undying
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.AI;
    using DG.Tweening;
    using BehaviorDesigner.Runtime;
    using Undying.Service;
    using Undying.HFSM;
    using Newtonsoft.Json;
    using UnityEngine.AddressableAssets;

    /// <summary>
    /// Exit animator for a catch that ends in an explosion. Finished comes from a fixed 1.0 s
    /// cooldown, not from any animation state, so the exit lasts about one second whatever clips
    /// are playing.
    /// </summary>
    public class InsectExplodeExitCatchAnimator : ICatchExitAnimator
    {
        private InsectCatchContext _catchContext;
        /// <summary>
        /// Set only when the caught target is an AnlingMainCharacterController; for any other
        /// target it stays null and Play skips the hurt clip.
        /// </summary>
        private Animator _catchTargetAnimator;
        private Cooldown _checkFinishedCooldown;
        private bool _exploded;

        public bool Finished { get; private set; }

        /// <summary>
        /// Damage is dealt once per explosion, not once per insect: only the first sub-catcher
        /// calls CauseDamage with 50, so a target carrying three insects still takes 50. The
        /// constructor must have run first, because the final step uses the cooldown it creates.
        /// </summary>
        public void Play()
        {
            _exploded = true;

            // 对虫子进行伤害
            if (_catchContext.Catcher is InsectCatchProxy insectCatchProxy)
            {
                ((InsectBehaviour)insectCatchProxy.SubCatchers.First()).CauseDamage(_catchContext.CatcherTarget as IAttackTarget, _catchContext.CatcherTarget.Position, 50.0f);
            }

            // 打开虫子的爆炸动画
            if (_catchContext.Catcher is InsectCatchProxy insectCatchProxy2)
            {
                // Marking does not destroy anything here; each marked InsectBehaviour destroys
                // itself later from its own FixedUpdate.
                foreach (var subCatcher in insectCatchProxy2.SubCatchers)
                {
                    if (subCatcher is InsectBehaviour insectBehaviour)
                    {
                        insectBehaviour.MarkExploded();
                    }
                }
            }

            // 捕获目标播放受伤动画
            if (_catchTargetAnimator)
            {
                // The fade time is given in seconds (0.1 s), independent of the animator's
                // playback speed.
                _catchTargetAnimator.CrossFadeInFixedTime("mom_normal_hurt_1", 0.1f);
            }

            // The effect spawns at the caught target's position, not at the insects' positions.
            FXService.CreateAnyFX("VFX_Enemy_FatZombie_Explodsion", _catchContext.CatcherTarget.Position);

            // Starts the 1.0 s window that Update counts down toward Finished.
            _checkFinishedCooldown.EnterCooldown();
        }

        public void Update(float deltaTime)
        {
            // Nothing ever clears Finished, so an instance of this animator is used for a single
            // exit only.
            if (_checkFinishedCooldown.OverTime(deltaTime))
            {
                Finished = true;
            }
        }

        public InsectExplodeExitCatchAnimator(InsectCatchContext catchContext)
        {
            this._catchContext = catchContext;

            if (catchContext.CatcherTarget is AnlingMainCharacterController mainCharacterController)
            {
                this._catchTargetAnimator = mainCharacterController.Animator;
            }

            _checkFinishedCooldown = new Cooldown(1.0f);
        }
    }

    /// <summary>
    /// Exit animator for a catch that ends because the QTE progress is full. Play and Update do
    /// nothing, so Finished becomes true only when SetFinished is called.
    /// </summary>
    public class InsectStruggleFreeExitCatchAnimator : ICatchExitAnimator
    {
        private InsectCatchContext _catchContext;

        public bool Finished { get; private set; }

        public void Update(float deltaTime)
        {
        }

        public InsectStruggleFreeExitCatchAnimator(InsectCatchContext catchContext)
        {
            this._catchContext = catchContext;
        }

        public void Play()
        {
        }

        public void SetFinished()
        {
            Finished = true;
        }
    }

    /// <summary>
    /// 虫子的行为
    /// </summary>
    public class InsectBehaviour : MonoBehaviour, IAttackTarget, IExistable, IAttacker, ICatcher, IHurtBoxOwner, IAimTarget, IDestructible
    {
        /// <summary>
        /// Starting health and the upper bound for _currentHp. The bar shows the ratio: 60 of 100
        /// displays 0.6.
        /// </summary>
        [SerializeField]
        private float maxHp = 100;

        /// <summary>
        /// The tree is not left to run by itself. The Normal state enables it, ticks it through
        /// BehaviorManager on every state-machine step, and disables it on exit. Update also skips
        /// the speed parameter when no tree is assigned.
        /// </summary>
        [SerializeField]
        private BehaviorTree behaviorTree;

        /// <summary>
        /// Searched in order by FindAttack; the first entry with a matching AttackId wins.
        /// </summary>
        [SerializeField]
        private InsectAttackBase[] attacks;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private NavMeshAgent navMeshAgent;

        [SerializeField]
        private HurtBox hurtBox;

        [SerializeField]
        private ProgressBarUI progressBar;

        [SerializeField]
        private bool printLog;

        /// <summary>
        /// OnDamage keeps this value clamped to 0..maxHp. Exactly 0 means dead: the Normal to Die
        /// transition and Destructed both test it.
        /// </summary>
        private float _currentHp;

        /// <summary>
        /// A 0.2 s cooldown that, together with the Hurt clip reaching 95%, gates the Hurt to
        /// Normal transition.
        /// </summary>
        private Cooldown _checkFinishCooldown;

        /// <summary>
        /// The 10 s wait in Die before the body starts sinking away.
        /// </summary>
        private Cooldown _disappearCooldown;

        /// <summary>
        /// Set by MarkExploded. FixedUpdate destroys the GameObject when it is true, but only after
        /// the catch exit checks have not returned early.
        /// </summary>
        private bool _exploded;

        private HFSM.StateMachine _stateMachine;

        /// <summary>
        /// Captured in Start so that leaving Mount can reparent the insect back after it was
        /// attached to a target's mount point.
        /// </summary>
        private Transform _startParent;

        /// <summary>
        /// Non-null once sinking has begun, so Die's onLogic starts Disappear only once.
        /// </summary>
        private Coroutine _disappearCoroutine;

        // IAttackTarget
        public Transform HeadTransform => transform;

        public Transform FootTransform => transform;

        public AttackTargetType AttackTargetType => AttackTargetType.Monster;

        public int HitCostEndurance => 0;

        /// <summary>
        /// Hits are ignored in Die (with a warning) and in Mount, so a mounted insect cannot be
        /// hurt or killed. Otherwise HP drops and the insect goes to Hurt or Die. Example: at 30
        /// HP, a hit of 50 clamps to 0 and forces Die; a hit of 10 leaves 20 and tries Hurt.
        /// </summary>
        public void OnDamage(IAttackDamage attackDamage)
        {
            if (_stateMachine.ActiveState.name == "Die")
            {
                Debug.LogWarning("虫子已经死亡");
                return;
            }

            if (_stateMachine.ActiveState.name == "Mount")
            {
                return; // 处于Mount状态下虫子不受伤害
            }

            var damage = attackDamage.DamageValue;

            _currentHp = Mathf.Clamp(_currentHp - damage, 0, maxHp);

            progressBar.SetValueAndShow(_currentHp / maxHp);

            if (_currentHp > 0)
            {
                Hurt();
            }
            else
            {
                // The change is forced rather than left to transitions, because only Normal has a
                // transition to Die; a death while in Hurt would otherwise never take effect.
                _stateMachine.RequestStateChange("Die", true);
            }
        }

        // IExistable
        public GameObject Entity => gameObject;

        // IMonobehaviourObject
        public Vector3 Position => transform.position;

        // IAttackTarget
        public bool CanBeAttack => _stateMachine.ActiveState.name != "Die";

        public void OnPreAttackHit(PreAttackHitInfo preAttackHitInfo)
        {
        }

        public void HandleAttack(IAttackDamage attackDamage)
        {
        }

        // IAttacker
        public string GetAttackerId => name;

        public AttackerType GetAttackerType => AttackerType.Monster;

        public Transform GetTransform()
        {
            return transform;
        }


        // 捕获目标

        // ICatcher

        public CatchContextBase CatchContext { get; private set; }

        /// <summary>
        /// The proxy's AddSubCatcher passes its own context, so every insect on one target holds
        /// the same context object.
        /// </summary>
        public void OnCatchStart(CatchContextBase context)
        {
            this.CatchContext = context;
        }

        public void OnCatchStartExit()
        {
        }

        /// <summary>
        /// Clearing the context is what lets the Mount to Normal transition fire.
        /// </summary>
        public void OnCatchEnd()
        {
            this.CatchContext = null;
        }

        public Vector3 GetDesiredCatcherTargetPosition()
        {
            return Vector3.zero;
        }

        public float GetCatchTime()
        {
            return 1.0f;
        }

        public bool IsActive => true;

        public IAttackTarget AttackTarget => this;

        // 瞄准目标

        public Vector3 GetAimHeadPosition => transform.position;

        public Vector3 GetAimBodyPosition => transform.position;

        public Vector3 GetAimTrianglePosition => GetAimHeadPosition + new Vector3(0, 0.5f, 0);

        public Transform Transform => transform;

        public int AimPriority => 0;

        public void OnBeAimed()
        {
        }

        public void OnAimedUpdate()
        {
        }

        public void OnBeAimedCancel()
        {
        }

        public bool Aimable => CanBeAttack;

        /// <summary>
        /// True only when HP is exactly 0, which OnDamage's clamp guarantees on any lethal hit.
        /// </summary>
        public bool Destructed => _currentHp == 0;

        public float DestroyExp => 0;

        public bool CanBeAttackWhenDestructed => false;

        /// <summary>
        /// Returns an empty string until Start has built the state machine.
        /// </summary>
        public string CurrentState
        {
            get
            {
                if (_stateMachine == null)
                {
                    return string.Empty;
                }

                return _stateMachine.ActiveState.name;
            }
        }

        /// <summary>
        /// Order matters: HP is set before the bar reads it, and both cooldowns exist before
        /// StateMachineSetup, whose state callbacks use them.
        /// </summary>
        void Start()
        {
            _startParent = transform.parent;

            _currentHp = maxHp;

            // 血条
            progressBar.SetValueWithoutAnimation(_currentHp / maxHp);

            _checkFinishCooldown = new Cooldown(0.2f);

            _disappearCooldown = new Cooldown(10f);

            StateMachineSetup();
        }

        void Update()
        {
            if (!behaviorTree)
            {
                return;
            }

            // Speed is the agent's speed ratio clamped to 0..1. Example: a velocity of 1.5 with an
            // agent speed of 3 gives 0.5.
            animator.SetFloat("Speed", Mathf.Clamp01(navMeshAgent.velocity.magnitude / navMeshAgent.speed));
        }

        /// <summary>
        /// The state machine is stepped here rather than in Update, which is why Die's timer
        /// advances by Time.fixedDeltaTime.
        /// </summary>
        void FixedUpdate()
        {
            // Explode is checked before QTE, so when both are full the explosion wins. Returning
            // skips the exploded check and the state machine for this step.
            if (this.CatchContext != null && !this.CatchContext.Exiting)
            {
                if (this.CatchContext is InsectCatchContext context)
                {
                    if (context.ExplodeProgressFull)
                    {
                        var animator = new InsectExplodeExitCatchAnimator(context);

                        this.CatchContext.AddCatchExitAnimator(animator);

                        animator.Play();

                        return;
                    }

                    if (context.QTEProgressFull)
                    {
                        var animator = new InsectStruggleFreeExitCatchAnimator(context);
                        this.CatchContext.AddCatchExitAnimator(animator);
                        animator.Play();
                        return;
                    }
                }
            }

            if (_exploded)
            {
                // Unity defers the destruction to the end of the frame, so OnLogic below still
                // runs this step.
                Destroy(this.gameObject);
            }

            _stateMachine.OnLogic();
        }

        private void StateMachineSetup()
        {
            _stateMachine = new StateMachine(true, false);

            // Normal alone owns the hurt box and the behavior tree: both are switched on at entry
            // and off at exit, so in every other state the insect has no hurt box and no running
            // tree.
            _stateMachine.AddState("Normal", onEnter: (state) =>
            {
                hurtBox.gameObject.SetActive(true);

                // 恢复行为树的执行
                behaviorTree.enabled = true;

                animator.CrossFade("Locomotion", 0.1f);
            }, onLogic: (state) =>
            {
                BehaviorManager.instance.Tick(behaviorTree);
            }, onExit: (state) =>
            {
                hurtBox.gameObject.SetActive(false);
                behaviorTree.enabled = false;
            });

            // 状态：Die
            _stateMachine.AddState("Die", (state) =>
            {
                // 播放倒地动画
                animator.Play("KnockDown");

                // 播放倒地音效
                SoundService.PlaySFX3DOneShot("event:/SFXV2/Zombie/Insectdie", transform.position);
                // Drops the walking sound instance that was registered under this transform's
                // name.
                SoundService.DropSFXInstance(this.transform.name, "event:/SFXV2/Zombie/InsectWalking");

                // 如果是生成出来的Actor，发送消息
                if (TryGetComponent<GeneratedActor>(out var generatedActor))
                {
                    // The GeneratedActor is reported destroyed when death begins, about 10 s plus
                    // the 2 s sink before the GameObject is actually removed.
                    generatedActor.MarkDestroyed();
                }

                _disappearCooldown.EnterCooldown();
            }, onLogic: (state) =>
            {
                // Each step advances the 10 s cooldown. Once it is over, the sinking coroutine
                // starts exactly once.
                if (_disappearCoroutine == null)
                {
                    if (_disappearCooldown.OverTime(Time.fixedDeltaTime))
                    {
                        _disappearCoroutine = StartCoroutine(Disappear());
                    }
                }
            });

            // 状态：Hurt
            _stateMachine.AddState("Hurt", (state) =>
            {
                // 目前只有一个受伤动画，故先播放，不分方向
                animator.Play("Hurt");
            });

            // Normal -> Die
            _stateMachine.AddTransition(from: "Normal", to: "Die", (t) => _currentHp == 0);

            // Hurt -> Normal
            _stateMachine.AddTransition(from: "Hurt", to: "Normal", (t) => _checkFinishCooldown.IsOver && animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.95f);

            // Disabling the agent stops it from driving the transform while the insect is parented
            // to a mount point.
            _stateMachine.AddState("Mount", onEnter:(state) =>
            {
                this.SetNavmeshAgentEnable(false);
                SoundService.PlaySFX3DOneShot("event:/SFXV2/Zombie/InsectJump", transform.position);
            }, onExit:(state) =>
            {
                // The parent is restored before the agent is re-enabled, so the agent resumes from
                // a world position rather than from inside the target's hierarchy.
                transform.SetParent(_startParent);
                this.SetNavmeshAgentEnable(true);
                animator.Play("Locomotion");
            });
            // Mount has no other exit. The insect stays mounted until the proxy or context ends
            // its catch, for example when the proxy removes it on damage.
            _stateMachine.AddTransition(from: "Mount", to: "Normal", t => this.CatchContext == null || this.CatchContext.Ended);

            _stateMachine.SetStartState("Normal");

            // Init runs after the start state is set, so Normal's onEnter enables the hurt box and
            // tree right away.
            _stateMachine.Init();
        }

        /// <summary>
        /// By this point HP has already been reduced; only the Hurt state change is skipped while
        /// the JumpAttack or Explode clip plays on layer 0, so those clips are not interrupted.
        /// </summary>
        private void Hurt()
        {
            var info = animator.GetCurrentAnimatorStateInfo(0);

            if (!info.IsName("JumpAttack") && !info.IsName("Explode"))
            {
                _stateMachine.RequestStateChange("Hurt", true);
            }
        }

        /// <summary>
        /// Returns null when no attack has the given id.
        /// </summary>
        public InsectAttackBase FindAttack(string attackId)
        {
            foreach (var attack in this.attacks)
            {
                if (attack.AttackId == attackId)
                {
                    return attack;
                }
            }

            return null;
        }

        /// <summary>
        /// Wraps this insect as the attacker so the target receives the hit position and amount in
        /// one damage object.
        /// </summary>
        public void CauseDamage(IAttackTarget attackTarget, Vector3 position, float damage)
        {
            var attackDamage = new AttackDamage(this, position, damage);

            attackTarget.OnDamage(attackDamage);
        }

        public void SetExplodeProgress(float progress)
        {
            animator.SetFloat("ExplodeProgress", progress);
        }

        public void MarkExploded()
        {
            _exploded = true;
            SoundService.PlaySFX3DOneShot("event:/SFXV2/Zombie/InsectExplode", transform.position);
        }

        public void Destroy()
        {
            Destroy(this.gameObject);
        }

        /// <summary>
        /// A target that is not currently catchable is still accepted when it is already held by
        /// insects, so more insects can pile on. Every accepted target must also be an
        /// IInsectMountTarget with a free mount point left.
        /// </summary>
        public static bool CheckTargetCanBeCaught(ICatcherTarget catcherTarget)
        {
            if (!catcherTarget.CanBeCaught && !(catcherTarget.CatchContext is InsectCatchContext))
            {
                // 既不处于可被捕获状态，也不是已被虫子抓住的目标，则不可能被虫子抓住
                return false;
            }

            if (!(catcherTarget is IInsectMountTarget insectMountTarget))
            {
                return false;
            }

            if (insectMountTarget.RemainMountPointCount == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sinks the body 0.5 units over 2 s, then destroys it.
        /// </summary>
        private IEnumerator Disappear()
        {
            var y = this.transform.position.y;
            var tweener = this.transform.DOMoveY(y - 0.5f, 2.0f);
            yield return tweener.WaitForCompletion();
            Destroy(this.gameObject);
        }

        /// <summary>
        /// Called by the jump attack after it has parented the insect to its mount point.
        /// </summary>
        public void EnterMountState()
        {
            _stateMachine.RequestStateChange("Mount");
        }

        public void SetNavmeshAgentEnable(bool enable)
        {
            navMeshAgent.enabled = enable;
        }
        
        
        public void PlayFindTargetAudio()
        {
            SoundService.PlaySFX3DOneShot("event:/SFXV2/Zombie/InsectFindEnemy", transform.position);
        }
        
        /// <summary>
        /// Uses 1000 damage with no attacker and goes through OnDamage, so the Die and Mount guards
        /// still apply.
        /// </summary>
        private void Kill()
        {
            var attackDamage = new AttackDamage(null, transform.position, 1000);
            this.OnDamage(attackDamage);
        }
    }
}
