/*
 * Drives an enemy straight at a target, ignoring navmesh paths, for as long as the navmesh path to
 * that target is longer than the enemy's MaxPathLength. OnStart measures the path once, picks run
 * and crawl speeds from move data and subscribes to enemy events, or else marks the task CantMove.
 * OnUpdate then fails, succeeds on an interrupting event, or defers to UpdateState. UpdateState
 * turns the parent transform toward the target, re-measures the path each frame and moves the
 * NavMeshAgent directly, switching to a crawl animation and speed when a navmesh raycast toward
 * the target is blocked within 0.5 units.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using Undying.GameCharacter.Enemy;
using Undying.AI;
using Undying;

namespace Undying
{
    [TaskCategory("AI/ENEMY")]
    [TaskDescription("不考虑路径移动")]
    public class BHAE_DirectMove : BHA_PlayAnima
    {
        /// <summary>
        /// Shared target; a missing variable or a null Value makes OnStart pick CantMove.
        /// </summary>
        public SharedTransform _targetTrans;
        /// <summary>
        /// Overwritten in OnStart by enemyData.MaxPathLength, so the serialized 99 only holds until
        /// the task first starts.
        /// </summary>
        [SerializeField] float _MaxPathLength = 99;
        [SerializeField] float _runSpeed;
        [SerializeField] float _crawSpeed;

        /// <summary>
        /// Holds the latest result of GetPathLengthNonAlloc; it is written in OnStart and on each
        /// UpdateState call and read nowhere in this class.
        /// </summary>
        [SerializeField] float _DebugPathLength;

        Vector3 targetAtPos;
        private DirectMoveState state;
        /// <summary>
        /// Set by enemyEventsHandler; OnUpdate turns it into Success rather than Failure.
        /// </summary>
        private bool _interrupt;
        
        EnemyEffectStateController effectStateCtrl;

        string _fullAnimationName;
        string _walkStuckFullName;
        public override void OnAwake()
        {
            base.OnAwake();
            // Full animator state names are resolved once here, so later IsName checks compare
            // against the same strings.
            _fullAnimationName = user.GetAnimName(FullName.enemy.run_blend);
            _walkStuckFullName = user.GetAnimName(FullName.enemy.walk_stuck);
        }

        public override void OnStart()
        {
            if (_targetTrans == null)
            {
                state = DirectMoveState.CantMove;
                return;
            }
            if (_targetTrans.Value == null)
            {
                state = DirectMoveState.CantMove;
                return;
            }

            // The cast result is used without a null check, so the user must be an EnemyController
            // here and in UpdateState.
            var enemyCtrl = user as EnemyController;
            effectStateCtrl = enemyCtrl.GetEffectStateController as EnemyEffectStateController;

            var enemyData = user.GetEnemyData();
            _MaxPathLength = enemyData.MaxPathLength;
            targetAtPos = _targetTrans.Value.position;
            _animaName = enemyData.FoundWalkAnimId;

            if (user.Locomotion.navMeshAgent.enabled == false)
            {
                user.Locomotion.navMeshAgent.enabled = true;
            }
            // Direct movement is chosen only when the path is longer than the limit. For example,
            // with MaxPathLength 20 a 35-unit path starts GoMove, while a 12-unit path clears the
            // calculated path and yields CantMove, so the first OnUpdate returns Failure.
            if ((_DebugPathLength = user.Locomotion.GetPathLengthNonAlloc(targetAtPos)) > _MaxPathLength)
            {
                if (animatorProxy.IsName(_fullAnimationName) == false)
                {
                    _currAnima = FullName.enemy.run_blend;
                }
                // The other locomotion modes are stopped so they do not compete with the agent
                // moves issued in UpdateState.
                user.Locomotion.StopRotYTo();
                user.Locomotion.StopPathFind();
                user.Locomotion.StopDirectXZ();
                user.Locomotion.StopDirectXZ();
                user.Locomotion.StopMoveTo();
                var pathFindData = user.GetMoveData(1);
                var moveSpeedScale = user.GetComponent<Undying.GameCharacter.Enemy.IEnemyController>().MoveSpeedScale;
                // Move data index 1 gives the run speed and index 0 the crawl speed, both scaled
                // by MoveSpeedScale; e.g. x = 4 with a scale of 0.5 gives 2 units per second.
                float speedForPathFind = pathFindData.x * moveSpeedScale;
                user.Locomotion.SetPathFind( speedForPathFind, pathFindData.y, pathFindData.z,0);
                _runSpeed = speedForPathFind;
                _crawSpeed = user.GetMoveData(0).x * moveSpeedScale;
                LegacyZombieAndNPCCharacter usr=user;
                // The handler is subscribed only on the GoMove branch; OnEnd unsubscribes in every
                // case, which is a no-op for a delegate that was never added.
                usr._enemyCallbacks += enemyEventsHandler;
                _interrupt = false;
                state = DirectMoveState.GoMove;
            }
            else
            {
                user.Locomotion.ResetCalculatedPath();
                state = DirectMoveState.CantMove;
            }
        }

        public override void OnEnd()
        {
            var usr = user;
            usr.Locomotion.ResetCalculatedPath();
            usr._enemyCallbacks -= enemyEventsHandler;
        }

        readonly string[] _animId = new string[3];
        readonly float[] tt = new float[3]{0,0.5f,1f};
        
        readonly STimer _timerForChangeStep = new STimer();

        public override TaskStatus OnUpdate()
        {
            if (_targetTrans.Value == null)
            {
                return TaskStatus.Failure;
            }

            if (state == DirectMoveState.CantMove)
            {
                return TaskStatus.Failure;
            }
            else
            {
                // An interrupting event ends this task with Success, unlike the CantMove case.
                if (_interrupt)
                {
                    return TaskStatus.Success;
                }
                else
                {
                    return UpdateState();
                }
            }
        }

        private TaskStatus UpdateState()
        {
            var deltaTime = user.DeltaTime;
            targetAtPos = _targetTrans.Value.position;

            //转向
            var lookRot = (targetAtPos - user.transform.parent.position).normalized;
            lookRot.y=0;

            var targetRot =Quaternion.LookRotation(lookRot);
            // The slerp factor is 5 × deltaTime, so at 0.02 s per frame each update covers 10% of
            // the remaining angle.
            var lerpRot = Quaternion.Slerp(user.transform.parent.rotation, targetRot, 5 * deltaTime);
            user.transform.parent.rotation = lerpRot;

            // Once the path drops to MaxPathLength or below, the task returns Failure and stops
            // steering.
            if ((_DebugPathLength = user.Locomotion.GetPathLengthNonAlloc(targetAtPos)) > _MaxPathLength)
            {

                NavMeshHit navMeshHit;

                EnemyController enemyCtrl =user as EnemyController;

                // The hit position of this navmesh raycast toward the target is compared below to
                // tell whether something blocks the straight line close to the body.
                enemyCtrl.GetAgent.Raycast(targetAtPos, out navMeshHit);
                
                var dirCtrl = (targetAtPos - user.transform.position).normalized;

                // Within 0.5 units of that point the enemy plays walk_stuck and moves at crawl
                // speed; otherwise it uses the found-walk animation and run speed. Both moves are
                // direction × deltaTime × speed along the unflattened direction from the body to
                // the target.
                if (Vector3.Distance(navMeshHit.position,user.transform.position)<=0.5f) //接近碰撞区域
                {
                    if (animatorProxy.IsName(_walkStuckFullName) == false)
                    {
                        _currAnima = FullName.enemy.walk_stuck;
                        animatorProxy.CrossFade(_walkStuckFullName, 0.15f);
                    }
                    enemyCtrl.GetAgent.Move(dirCtrl*deltaTime*_crawSpeed);
                }
                else
                {
                    if (!CurrentAnimationIsName(_animaName))
                    {
                        PlayAnima(_animaName);
                    }
                    user.Locomotion.StartRotYTo(targetAtPos);
                    enemyCtrl.GetAgent.Move(dirCtrl * deltaTime * _runSpeed);
                }

                return TaskStatus.Running;
            }
            else
            {
                return TaskStatus.Failure;
            }
        }

        void enemyEventsHandler(string ev, params object[] args)
        {
            // Any of these four events sets the interrupt; other events are ignored.
            if (ev == EnemyEvents.hurt || ev == EnemyEvents.enemy_stop || ev==EnemyEvents.lose|| ev== EnemyEvents.zeroHurtLevelHurt)   //更多的事件
            {
                _interrupt = true;
            }
        }

        private enum DirectMoveState : int { GoMove, CantMove };
    }
}
