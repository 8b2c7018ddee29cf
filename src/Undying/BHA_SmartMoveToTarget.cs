/*
 * Moves the character toward a shared target transform by issuing path-find requests, and finishes
 * when it is within _arrivedDistance on the XZ plane. OnAwake waits for the enemy data and picks
 * the walk clip, OnStart begins the first MoveTo leg, and each OnUpdate runs update() before the
 * base animation update. A MoveTo leg re-paths every _timeMoveToInterval seconds and ends the task
 * once a block is reported after _timeCheckDetourInterval. A Detour leg walks to _detourTargetPos
 * for _timeDetourDuration and then returns to MoveTo. Both states share _timer, so each enter_
 * method restarts it with its own duration.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SF;
using UnityEngine;
using Undying.GameData;
using Undying.GameCharacter.Enemy;
using Undying.Service;

namespace Undying
{
    [TaskCategory("AI")]
    [TaskDescription("自动寻路系统， 可以绕过僵尸")]
    public class BHA_SmartMoveToTarget : BHA_PlayAnima
    {
        public SharedTransform _targetTrans;
        public float _timeCheckDetourInterval = 0.2f;

        public float _timeDetourDuration = 3f;

        public float _timeMoveToInterval = 1.5f;

        public SharedFloat _checkDis = 1.2f;

        public SharedFloat _checkRadius = 0.3f;


        public SharedFloat _userSize = 0.6f;


        public SharedInt _iterCount = 2;


        public SharedInt _speedIndexMove;

        public SharedInt _speedIndexDetour;

        public string _idleAnim = "idle";


        public string[] _walkAnims;


        public float _walkAnimSpeed = 1f;

        /// <summary>
        /// Current leg; it starts as MoveTo, the enum's default, until enter_detour changes it.
        /// </summary>
        private SubState _state;


        /// <summary>
        /// Measures the block-check delay in MoveTo and the detour length in Detour, depending on
        /// which enter_ method last restarted it.
        /// </summary>
        private STimer _timer = new STimer();


        private STimer _timerForMoveToInterval = new STimer();


        private Vector3 _detourTargetPos;

        public enum SubState
        {
            MoveTo,
            Detour
        }

        public float _veloRate = 1f;


        public SharedFloat _arrivedDistance = 0.5f;

        /// <summary>
        /// Unity calls this async void method once, and it resumes after each yield until
        /// GetEnemyData returns non-null. If the data is late, the clip choice below can land after
        /// OnStart has already run.
        /// </summary>
        public override async void OnAwake()
        {
#pragma warning disable CS0618
            IEnemyRuntimeData data = user.GetEnemyData();
#pragma warning restore CS0618
            while (data == null)
            {
                await System.Threading.Tasks.Task.Yield();
                #pragma warning disable CS0618
                data = user.GetEnemyData();
                #pragma warning restore CS0618
            }

            // Falls back to the walk clip when no name was set; a non-empty FoundWalkAnimId then
            // replaces the clip list, its playback speed and the current clip name.
            if (string.IsNullOrEmpty(_animaName))
                _animaName = "walk";

            if (data != null)
            {
                if (string.IsNullOrEmpty(data.FoundWalkAnimId))
                    _animaName = "walk";
                else
                {
                    _walkAnims = new[] { data.FoundWalkAnimId };
                    _walkAnimSpeed = data.FoundWalkAnimSpeed;
                    _animaName = _walkAnims[0];
                }
            }
        }

        public override void OnStart()
        {
            // No path is started when the target is missing or already within arrival range; the
            // first OnUpdate then fails or succeeds straight away.
            if (_targetTrans.Value != null && !SUtils.CheckNearby_XZ(_targetTrans.Value.position, user.transform.position, _arrivedDistance.Value))
                enter_move_to();
        }

        public override TaskStatus OnUpdate()
        {
            if (_targetTrans.Value == null)
                return TaskStatus.Failure;
            
            // update() runs first so the animation it requests is in place for the base update;
            // the base return value is discarded.
            var status = update();
            base.OnUpdate();
            return status;
        }

        public override void OnEnd()
        {
            user.Locomotion.StopPathFind();
        }

        /// <summary>
        /// Picks one name from _walkAnims uniformly and sets the speed multiplier. Integer
        /// Random.Range excludes its upper bound, so three names give index 0, 1 or 2. The array
        /// must hold at least one entry.
        /// </summary>
        private string select_walk_anima()
        {
            var index = Random.Range(0, _walkAnims.Length);
            var animaName = _walkAnims[index];
            SetAnimPara("mm_multiFactor", _walkAnimSpeed);
            return animaName;
        }


        /// <summary>
        /// A negative speed index keeps the locomotion's current speed settings. Otherwise the x
        /// component of the move data is scaled by _veloRate, so 3 with a rate of 0.5 gives 1.5.
        /// </summary>
        private void start_path_find(Vector3 targetPos, int index, bool replayAnim = true)
        {
            if (index >= 0) // read useless
            {
                Vector3 moveData = user.GetMoveData(index);
                user.Locomotion.SetPathFind(moveData[0] * _veloRate, moveData[1], moveData[2], 0f);
            }

            if (replayAnim)
            {
                var animaName = select_walk_anima();
                PlayAnima(animaName);
            }
            user.Locomotion.StartPathFind(targetPos, true, null, 5f);
        }


        /// <summary>
        /// Aims at the target's position at call time; later moves of the target are picked up only
        /// by the periodic re-path in update().
        /// </summary>
        private void enter_move_to()
        {
            Transform target = _targetTrans.Value;
            _state = SubState.MoveTo;
            start_path_find(target.position, _speedIndexMove.Value);
            _timer.Restart(_timeCheckDetourInterval);
            _timerForMoveToInterval.Restart(_timeMoveToInterval);
        }


        private void enter_detour()
        {
            _state = SubState.Detour;
            start_path_find(_detourTargetPos, _speedIndexDetour.Value);
            _timer.Restart(_timeDetourDuration);
        }

        private TaskStatus update()
        {
            Transform target = _targetTrans.Value;
            // Arrival takes priority over both legs. It stops the path and faces the target, and
            // plays idle only if idle isn't already playing, so the clip is not restarted.
            if (SUtils.CheckNearby_XZ(target.position, user.transform.position, _arrivedDistance.Value))
            {
                if (!CurrentAnimationIsName(_idleAnim))
                    PlayAnima(_idleAnim);
                user.Locomotion.StopPathFind();
                user.Locomotion.StartRotYTo(target.position);

                return TaskStatus.Success;
            }

            switch (_state)
            {
                case SubState.MoveTo:
                    // Block checks wait until the first _timeCheckDetourInterval has passed; a
                    // non-null result ends the task with Success rather than starting a detour.
                    if (_timer.overTime && AIUtils.CheckBlock(user.transform.parent, target.position, _checkDis.Value, _userSize.Value) != null)
                        return TaskStatus.Success;
                    // Re-paths toward the moving target once the interval has run out, then
                    // restarts the interval timer.
                    if (_timerForMoveToInterval.overTime)
                    {
                        start_path_find(target.position, _speedIndexMove.Value);
                        _timerForMoveToInterval.Restart(_timeMoveToInterval);
                    }
                    // A finished path-find also ends the leg with Success, even when the target
                    // was not reached.
                    if (!user.Locomotion.IsPathFindRunning())
                        return TaskStatus.Success;
                    break;
                case SubState.Detour:
                    // The detour ends only when its duration is over and the path-find has
                    // stopped, so a long path keeps the Detour state past _timeDetourDuration.
                    if (_timer.overTime && !user.Locomotion.IsPathFindRunning())
                    {
                        PlayAnima(_idleAnim);
                        enter_move_to();
                    }
                    break;
            }

            return TaskStatus.Running;
        }
    }
}
