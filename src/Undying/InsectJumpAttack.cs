/*
 * Leaps an insect onto a target and attaches it. AttackStart plays a timeline and disables the nav
 * agent. When OnSignalAttack is invoked, it validates the target and tweens the insect along an
 * arc to the target's current position. On landing, the insect either gives up or joins the
 * target's insect catch context, creating the proxy and context when none exists; it is then
 * parented to a mount point and enters Mount. AttackEnd and Abort stop the timeline and kill any
 * jump still in flight.
 */
using System;
using UnityEngine;

namespace Undying
{
    using DG.Tweening;
    using UnityEngine.AI;
    using UnityEngine.Playables;
    using Undying.GameCharacter.Player;
    using UnityEngine.AddressableAssets;

    public class InsectJumpAttack : InsectAttackBase
    {
        [SerializeField]
        private float jumpTime = 0.5f;

        [SerializeField]
        private AnimationCurve heightCurve;

        [SerializeField]
        private PlayableDirector playableDirector;

        private Tweener _tweener;

        private GameObject _target;

        private InsectBehaviour _insect;

        private Animator _animator;

        private InsectCatchContext _catchContext;

        /// <summary>
        /// This component sits on a child of the insect; the InsectBehaviour and Animator are
        /// expected on the parent.
        /// </summary>
        private void Awake()
        {
            _insect = transform.parent.GetComponent<InsectBehaviour>();

            _animator = transform.parent.GetComponent<Animator>();

            playableDirector.stopped += OnPlayableDirectorStopped;
        }

        private void OnPlayableDirectorStopped(PlayableDirector director)
        {

        }

        /// <summary>
        /// Both failure paths stop the timeline and mark the attack finished without jumping.
        /// </summary>
        public void OnSignalAttack()
        {
            var target = GetAttackTarget();

            var attackTarget = target.GetComponent<IAttackTarget>();

            if (!(attackTarget is ICatcherTarget catcherTarget))
            {
                Debug.LogError("目标不是ICatcherTarget");

                playableDirector.Stop();
                this.currentState = State.Finished;
                return;
            }

            if (!InsectBehaviour.CheckTargetCanBeCaught(catcherTarget))
            {
                Debug.LogError("目标不能被Catch");

                playableDirector.Stop();
                this.currentState = State.Finished;
                return;
            }

            var parent = transform.parent;
            var t = 0f;
            var jumpStartPosition = parent.position;
            var attackTargetTrans = target.transform;
            // t runs from 0 to 1 over jumpTime. Each step lerps from the fixed start point to the
            // target's current position, so the jump follows a moving target, and heightCurve adds
            // the vertical lift. Example: at t = 0.5 the insect sits at the midpoint plus
            // heightCurve(0.5).
            _tweener = DOTween.To(() =>
                    {
                        return t;
                    }, x =>
                    {
                        t = x;

                        var targetPosition = attackTargetTrans.position;
                        parent.position = Vector3.Lerp(jumpStartPosition,
                            targetPosition, t) + new Vector3(0, heightCurve.Evaluate(t), 0);
                    }, 1, jumpTime)
                .OnComplete(() =>
                {
                    _tweener = null;

                    // The check is repeated on landing because the target may have been caught
                    // during the jump; a target with no context goes straight to Catch.
                    if (catcherTarget.CatchContext != null)
                    {
                        // Gives up when the target is held by something else or already carries 3
                        // insects; the attack is then finished without a catch.
                        if (!(catcherTarget.CatchContext is InsectCatchContext insectCatchContext) || (insectCatchContext.Catcher as InsectCatchProxy).SubCatcherCount >= 3)
                        {
                            playableDirector.Stop();
                            currentState = State.Finished;
                            return;
                        }
                    }

                    // 成功附着目标

                    // 1. 不需要伤害

                    // 2. 执行捕获逻辑
                    Catch(catcherTarget);

                    playableDirector.Stop();

                    currentState = State.Finished;
                });
        }

        public override void SetTarget(GameObject target)
        {
            _target = target;
        }

        public override void AttackStart()
        {
            Debug.Log("AttackStart");

            base.AttackStart();

            playableDirector.Play();

            this.currentState = State.Attacking;
            _insect.SetNavmeshAgentEnable(false);
        }

        public override void AttackEnd()
        {
            Debug.Log("AttackEnd");

            base.AttackEnd();

            // Stop is called only when the timeline has started.
            if (playableDirector.time > 0)
            {
                playableDirector.Stop();
            }

            // A live tweener means the jump was cut off mid-air. The insect is warped to a NavMesh
            // point within 10 units of a spot up to 1 unit away, so the agent can resume on the
            // mesh.
            if (_tweener != null)
            {
                _tweener.Kill();
                _tweener = null;

                // Jump中断之后，自动切换到一个随机的位置
                var randomPos = UnityEngine.Random.insideUnitCircle;
                if(NavMesh.SamplePosition(transform.position + new Vector3(randomPos.x, 0, randomPos.y), out var hit, 10, NavMesh.AllAreas))
                {
                    transform.parent.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(hit.position);
                }
            }

            _animator.Play("Locomotion");
            _insect.SetNavmeshAgentEnable(true);
        }

        public override bool AttackFinished => currentState == State.Finished;

        private enum State
        {
            None,

            Attacking,

            Finished,
        }

        private State currentState;

        public override void Abort()
        {
            if (_tweener != null)
            {
                _tweener.Kill();

                _tweener = null;
            }

            playableDirector.Stop();
            currentState = State.Finished;
            _catchContext = null;
        }

        private GameObject GetAttackTarget()
        {
            return _target;
        }

        /// <summary>
        /// Joins the target's existing insect context or builds a new one. The proxy prefab is
        /// instantiated synchronously through WaitForCompletion and placed at the target's origin.
        /// CatchStart runs before AddCatcher so the proxy already has a context to hand to the
        /// insect.
        /// </summary>
        private void Catch(ICatcherTarget catcherTarget)
        {
            InsectCatchContext context = null;

            if (catcherTarget.CatchContext is InsectCatchContext insectCatchContext)
            {
                context = insectCatchContext;
            }

            if (context == null)
            {
                var catchProxyObj = Addressables.InstantiateAsync("Assets/_GameAssets/Groups/Character_Zombie/Insect/InsectCatchProxy.prefab").WaitForCompletion();
                catchProxyObj.transform.SetParent(catcherTarget.Entity.transform);
                catchProxyObj.transform.localPosition = Vector3.zero;
                catchProxyObj.transform.localRotation = Quaternion.identity;

                context = new InsectCatchContext(catchProxyObj.GetComponent<InsectCatchProxy>(), catcherTarget, _insect.transform);

                context.CatchStart();
            }

            var catcher = transform.parent;
            context.AddCatcher(catcher.GetComponent<ICatcher>());


            var mountPoint = catcherTarget.Entity.transform;
            if (catcherTarget is IInsectMountTarget insectMountTarget)
            {
                // 获取挂载点
                var index = (context.Catcher as InsectCatchProxy).SubCatcherCount - 1;
                mountPoint = insectMountTarget.GetMountPoint(index);
            }

            // 挂载虫子
            _insect.transform.SetParentAndReset(mountPoint);

            _insect.EnterMountState();

            // Playing Explode here also makes InsectBehaviour.Hurt skip its Hurt state while this
            // clip plays.
            catcher.GetComponent<Animator>().CrossFade("Explode", 0.1f);

            _catchContext = context;
        }
    }
}
