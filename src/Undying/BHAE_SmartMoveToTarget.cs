/*
 * Chases a shared target along navmesh paths and, once close, either backs off to a set distance
 * or circles beside the target, depending on the enemy's GetCloseType. OnStart reads DistanceCtrl
 * from enemy data, picks a circle side and offset, issues the first move, starts the walk
 * animation and subscribes to enemy events. Each update then re-plans the move, drifts a run blend
 * parameter between random targets, and returns Success on arrival. Smart enemies also get leg
 * control and the aim layer switched on for the task's duration; ExitState undoes this and removes
 * the subscription.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.AI;
using SF;
using Undying.GameCharacter.Enemy;
using Undying.Weather;
using Undying.AI;

namespace Undying
{
    [TaskCategory("AI/ENEMY")]
    [TaskDescription("自动寻路系统， 可以绕过僵尸")]
    public class BHAE_SmartMoveToTarget : BHA_PlayAnima
    {
        public float _timeCheckDetourInterval = 0.2f;
        public float _timeMoveToInterval = 1.5f;
        STimer _timerForRestartDetour = new STimer();
        STimer _timerForMoveToInterval = new STimer();

        /// <summary>
        /// When true, update returns Success as soon as the target is closer than _arrivedDistance.
        /// </summary>
        public bool exitWhenArrived = true;
        /// <summary>
        /// _arrivedDistance is replaced in OnStart by DistanceCtrl.y, so the inspector value does
        /// not survive a start.
        /// </summary>
        [Header("极限贴近距离，所有攻击《这个")]
        public float _arrivedDistance = 0.5f;

        public SharedTransform _targetTrans;
        /// <summary>
        /// Index into the user's move data, used for every path request; a negative value keeps the
        /// previous path settings.
        /// </summary>
        public SharedInt _speedIndexMove;


        STimer _timerForChangeStep = new STimer();
        /// <summary>
        /// Possible values for the run blend parameter; one is chosen at random every 3 to 6
        /// seconds by default.
        /// </summary>
        float[] _blendTargets = new float[3] { 0, 0.5f, 1f };
        public float minTimeChangeStep = 3;
        public float maxTimeChangeStep = 6;
        float _currentBlend;
        float _targetBlend;
        private string _fullAnimationName;

        /// <summary>
        /// direct starts at -1 and is flipped by SetRotateDirect, so the first start sets it to 1;
        /// it alternates on later starts and whenever GenTargetPos retries.
        /// </summary>
        [Header("DistanceCtrl")]
        int direct = -1;
        float rotateOffset;
        Vector2 distanceCtrl;
        public string[] _walkAnims;

        bool _interrupt;

        public override void OnStart()
        {
            // The walk list holds a single entry, so select_walk_anima always returns
            // FoundWalkAnimId.
            _walkAnims = new string[1];
            _walkAnims[0]=user.FoundWalkAnimId;
            _animaName = _walkAnims[0];
            RunAnimSetting();
            _fullAnimationName = user.GetAnimName(_animaName);
            distanceCtrl = user.GetEnemyData().DistanceCtrl;
            SetRotateDirect();
            SetRotateOffset();
            // DistanceCtrl.x is the back-off distance for Line and DistanceCtrl.y the arrival
            // distance; the circle offset is drawn between the two.
            _arrivedDistance = distanceCtrl.y;

            enter_move_to();
            if (CurrentAnimationIsName(_animaName) == false)
            {
                PlayAnima(select_walk_anima(), 0.2f);
            }

            if (user.GetEnemyData().EnemyType == EnemyType.Smart)
            {
                user.legControl.SetWeight(1f);
                user.AnimatorProxy.animator.Play(FullName.enemy.aim, 1, 0);
            }

            LegacyZombieAndNPCCharacter usr=user;

            usr._enemyCallbacks += EnemyEventsHandler;
            _interrupt = false;
        }

        public override void OnEnd()
        {
            ExitState();
            base.OnEnd();
        }

        void ExitState()
        {
            LegacyZombieAndNPCCharacter usr = user;

            usr._enemyCallbacks -= EnemyEventsHandler;
            
            if (user.GetEnemyData().EnemyType == EnemyType.Smart)
            {
                user.legControl.SetWeight(0f);
                user.AnimatorProxy.animator.Play(FullName.enemy.aim, 1);
            }
            user.Locomotion.StopRotYTo();
            user.Locomotion.StopPathFind();
        }

        string select_walk_anima()
        {
            // Random.Range with ints excludes the upper bound, so every index is valid.
            var animName = _walkAnims[UnityEngine.Random.Range(0,_walkAnims.Length)];

            var speed = user.GetEnemyData().FoundWalkAnimSpeed;
            
            // In rain the speed is multiplied by RainWalkFactor; e.g. 1.2 × 0.5 gives a 0.6
            // animator multiplier.
            if (WeatherSystem.GetIsRaining())
            {
                speed *=user.GetEnemyData().RainWalkFactor;
            }
            
            SetAnimPara(VariableProp.mm_multiFactor,speed);
            return animName;
        }

        void start_path_find(Vector3 targetPos, int index, float stopDis = 0, bool autoRotate = true)
        {
            // Speed is move data x times MoveSpeedScale, while y and z pass through unscaled.
            if (index >= 0)
            {
                var data = user.GetMoveData(index);
                var scale = user.GetComponent<IEnemyController>().MoveSpeedScale;
                user.Locomotion.SetPathFind(data.x*scale, data.y, data.z, stopDis);
            }
            user.Locomotion.StartPathFind(targetPos, autoRotate, null, 5f);
        }

        void SetRotateOffset()
        {
            Vector2 limite = user.GetEnemyData().DistanceCtrl;
            rotateOffset = UnityEngine.Random.Range(limite.x, limite.y);
        }

        void SetRotateDirect()
        {
            // Toggles between 1 and -1; any other stored value becomes 1.
            direct = direct == 1 ? -1 : 1;
        }

        void RunAnimSetting()
        {
            _timerForChangeStep.Restart(UnityEngine.Random.Range(minTimeChangeStep, maxTimeChangeStep));
            _targetBlend = _blendTargets[UnityEngine.Random.Range(0, _blendTargets.Length)];
        }

        void enter_move_to()
        {
            Enter_MoveDirect();

            _timerForRestartDetour.Restart(_timeCheckDetourInterval);
            _timerForMoveToInterval.Restart(_timeMoveToInterval);
        }

        public override TaskStatus OnUpdate()
        {
            if (_targetTrans.Value == null)
            {
                return TaskStatus.Failure;
            }

            if (_interrupt)
            {
                return TaskStatus.Failure;
            }

            return update();
        }

        TaskStatus update()
        {
            var deltaTime = user.DeltaTime;

            if (_targetTrans.Value == null)
            {
                return TaskStatus.Failure;
            }

            // Arrival uses straight-line distance, not path length.
            if (
                exitWhenArrived &&
                Vector3.Distance(_targetTrans.Value.position, user.transform.position) < _arrivedDistance
                )
            {
                return TaskStatus.Success;
            }

            // If another state has taken over the animator, the walk animation is replayed and a
            // new blend target and timer are drawn.
            if (animatorProxy.IsName(_fullAnimationName) == false)
            {
                PlayAnima(select_walk_anima(), 0.2f);
                RunAnimSetting();
            }


            // When the timer runs out, a new target is drawn and the blend is not advanced that
            // frame. Otherwise the blend moves at 1 unit per second, so going from 0 to 1 takes
            // one second.
            if (_timerForChangeStep.overTime)
            {
                _timerForChangeStep.Restart(UnityEngine.Random.Range(minTimeChangeStep, maxTimeChangeStep));
                _targetBlend = _blendTargets[UnityEngine.Random.Range(0, _blendTargets.Length)];
            }
            else
            {
                _currentBlend = Mathf.MoveTowards(_currentBlend, _targetBlend, deltaTime);
                SetAnimPara(VariableProp.mm_runAnimIndex, _currentBlend);
            }
            
            
            // Movement is re-planned on every update, so path requests follow the target as it
            // moves.
            Enter_MoveDirect();

            return TaskStatus.Running;
        }
        



        Vector3 GenTargetPos(float factor, float angle = 0)
        {
            // pos lies factor units from the target, offset against the XZ direction that AIUtils
            // returns.
            var dirNormalized = AIUtils.GetDirectXZNormalized(user.transform, _targetTrans.Value);
            var pos = _targetTrans.Value.transform.position - dirNormalized * factor; // 反方向向量
            // An angle of 0, as the Line case uses, returns that point without any obstacle
            // search.
            if (angle == 0)
            {
                return pos;
            }

            // The angle is signed by direct and converted to radians; e.g. 20 with direct = -1
            // gives about -0.349 rad. The last argument is 120 degrees in radians, and .Value
            // throws if the helper returns null.
            var posOpt = AIUtils.GetEmptyPosRaycastCircle(_targetTrans.Value, pos, factor, direct * angle * Mathf.Deg2Rad, Mathf.Deg2Rad * 120).Value;
            NavMeshHit navHit;
            // Sampling uses an unlimited distance over all areas. After the sampled height is
            // copied, any remaining difference means the point lies off the navmesh in XZ, so the
            // side is flipped, a new offset drawn and the search repeated once from the same pos
            // and factor.
            NavMesh.SamplePosition(posOpt, out navHit, float.MaxValue, -1);
            posOpt.y = navHit.position.y;
            if (navHit.position != posOpt)
            {
                SetRotateDirect();
                SetRotateOffset();
                posOpt = AIUtils.GetEmptyPosRaycastCircle(_targetTrans.Value, pos, factor, direct * angle * Mathf.Deg2Rad, Mathf.Deg2Rad * 120).Value;
            }
            return posOpt;

        }

        bool CheckHasEnemyBlock()
        {
            // Returns true whenever CheckRaycastEnemy gives a non-null result.
            var emptyPos = AIUtils.CheckRaycastEnemy(user.transform.parent, _targetTrans.Value.position);
            if (emptyPos == null)
            {
                return false;
            }
            return true;
        }

        void Enter_MoveDirect()
        {
            // A trapped enemy gets no new path or rotation this frame.
            if (user.IsTrapped)
            {
                return;
            }
            var target = _targetTrans.Value;
            if (target == null)
            {
                return;
            }
            var dis = UnityEngine.Vector3.Distance(target.position, user.transform.position);
            // Beyond arrival range the enemy paths to the target itself with auto-rotation,
            // stopping at _arrivedDistance, and skips the close-range handling below.
            if (dis > _arrivedDistance)
            {
                user.Locomotion.StopRotYTo();
                start_path_find(target.position, _speedIndexMove.Value, _arrivedDistance);
                return;
            }




            // Inside arrival range, Line retreats to a point distanceCtrl.x from the target only
            // when nearer than that, e.g. x = 2 and dis = 1.2. Circle always heads for a point
            // rotateOffset away, with an angle of 20. Both pass autoRotate false, so StartRotYTo
            // below does the turning.
            switch (user.GetEnemyData().GetCloseType)
            {
                case GetCloseType.Line:
                    float xDis = distanceCtrl.x;
                    if (dis < xDis)
                    {
                        start_path_find(GenTargetPos(xDis), _speedIndexMove.Value,0,false);
                    }
                    break;
                case GetCloseType.Circle:
                    start_path_find(GenTargetPos(rotateOffset, 20), _speedIndexMove.Value,0, false);
                    break;
            }


            user.Locomotion.StartRotYTo(target.position);
        }

        void EnemyEventsHandler(string ev, params object[] args)
        {
            // Both branches act the same way: the flag makes OnUpdate return Failure, and
            // ExitState runs at once so locomotion stops before OnEnd repeats it. Removing an
            // already removed handler is a no-op.
            if (ev == "catch")
            {
                _interrupt = true;
                ExitState();
            }
            else if(ev == EnemyEvents.hurt || ev == EnemyEvents.enemy_stop || ev == EnemyEvents.lose || ev == EnemyEvents.zeroHurtLevelHurt)   //更多的事件
            {
                _interrupt = true;
                ExitState();
            }
        }
    }
}
