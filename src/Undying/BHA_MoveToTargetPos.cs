/*
 * Moves the user to a shared Vector3, either by path finding or by a direct MoveTo. OnStart picks
 * walk and idle animations from enemy data or the trapped state, sets the speed, starts the move
 * and subscribes to enemy callbacks. OnUpdate succeeds within the arrival range on the XZ plane or
 * when the chosen mover stops. It fails after an interrupting event and otherwise keeps the walk
 * animation playing. OnEnd unsubscribes.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using SF.Ext;
using UnityEngine.AI;

namespace Undying
{
    [TaskCategory("AI")]
    [TaskDescription("移动到指定目标点（Vector3）")]
    public class BHA_MoveToTargetPos : BHA_PlayAnima
    {
        /// <summary>
        /// True moves with StartPathFind; false moves with Locomotion.MoveTo at the nav agent's
        /// current speed.
        /// </summary>
        public bool _nativeFlag = true;

        public SharedVector3 _targetV3;
        /// <summary>
        /// Scales the base speed from move data; e.g. 0.5 halves it.
        /// </summary>
        public SharedFloat _veloRate = 1.0f;
		public SharedFloat _arrivedRange;
        public string _idleAnim = "idle";

        public SharedInt _speedIndex;

        STimer _timerforAnim = new STimer(0.05f);

        /// <summary>
        /// Raised by enemyEventsHandler on hurt, enemy_stop, lose or zeroHurtLevelHurt, and cleared
        /// in OnStart and when OnUpdate acts on it.
        /// </summary>
        bool _interrupt = false;

		public override void OnAwake()
        {
            if (string.IsNullOrEmpty(_animaName))
            {
				_animaName = "walk";
			}

            if(user is EnemyController ctrlC && ctrlC.IsTrapped)
            {
                _idleAnim = _animaName = "idle_stuck";
            }
        }

        public override void OnStart()
        {

            // Enemy data overrides both animation names on every start, replacing inspector
            // values.
            if (user is EnemyController easyEnemyCtrl)
			{
				_idleAnim = easyEnemyCtrl.GetEnemyData().WanderWaitAnimId;
				_animaName = easyEnemyCtrl.GetEnemyData().WanderWalkAnimId;
            }

            // A trapped enemy only keeps the stuck animation playing and returns early. It skips
            // base.OnStart, the speed setup, the move and the subscription, so OnUpdate succeeds
            // at once.
            if (user is EnemyController ctrlC && ctrlC.IsTrapped)
            {

                _idleAnim = _animaName = "idle_stuck";
                if (!user.AnimatorProxy.IsName(user.GetAnimName(_animaName)))
                {
                    PlayAnima(_animaName, 0.15f);
                }

                return;
            }

			base.OnStart();
			PlayAnima(_animaName, 0.15f);

            // A negative speed index keeps the current path-finding settings.
            if (_speedIndex.Value >= 0)
            {
                var data = user.GetMoveData(_speedIndex.Value);
                user.Locomotion.SetPathFind(data[0]*_veloRate.Value, data[1], data[2]);
            }

            if (_nativeFlag)
			{
                user.Locomotion.StartPathFind(_targetV3.Value, true);
            }
            else
			{
				user.Locomotion.MoveTo(_targetV3.Value, user.Locomotion.navMeshAgent.speed);
			}

            _timerforAnim.Restart(-1);

            // Removing before adding leaves exactly one subscription, even if OnStart runs twice
            // without OnEnd.
            user._enemyCallbacks -= enemyEventsHandler;
            user._enemyCallbacks += enemyEventsHandler;

            _interrupt = false;
        }

		public override void OnEnd()
		{
            base.OnEnd();
			user._enemyCallbacks -= enemyEventsHandler;
		}

		public override TaskStatus OnUpdate()
        {

            if (user is EnemyController ctrl)
            {
				if (ctrl.IsTrapped)
				{
					return TaskStatus.Success;
				}
			}

			base.OnUpdate();

            // get res
            var agent = user.Locomotion.navMeshAgent;
            // The arrival test waits while the agent computes a path and ignores height; e.g. an
            // offset of (3,7,4) gives 5, compared with _arrivedRange.
            if (!agent.pathPending)
            {
                var curDest = agent.destination;
                var tVec = user.transform.position - curDest;

                tVec.y = 0.0f;
                var arrived = tVec.magnitude;
				if (arrived < _arrivedRange.Value)
				{
                    if (!string.IsNullOrEmpty(_idleAnim))
                    {
                        PlayAnima(_idleAnim, 0.15f);
                    }
                    return TaskStatus.Success;
                }
			}

            // Success also comes when the active mover has stopped, whether or not the range was
            // reached.
            if (_nativeFlag)
			{
				if (!user.Locomotion.IsPathFindRunning())
				{
                    if (!string.IsNullOrEmpty(_idleAnim))
                    {
                        PlayAnima(_idleAnim, 0.15f);
                    }

					return TaskStatus.Success;
				}
            }
			else
			{
				if (!user.Locomotion.IsMoveToRunning())
				{
                    if (!string.IsNullOrEmpty(_idleAnim))
                    {
                        PlayAnima(_idleAnim, 0.15f);
                    }
					return TaskStatus.Success;
				}
			}

            // An interrupt re-crossfades the walk animation and fails the task; clearing the flag
            // keeps one event from failing it twice.
            if (_interrupt)
            {
                PlayAnima(_animaName, 0.15f);
                _interrupt = false;
                return TaskStatus.Failure;
            }

            // Once the timer has expired, the walk animation is restored whenever something else
            // replaced it.
            if(_timerforAnim.overTime && !CurrentAnimationIsName(_animaName))
            {
                PlayAnima(_animaName, 0.15f);
            }

            return TaskStatus.Running;
        }

        void enemyEventsHandler(string ev, object[] args)
        {
            if (ev == "hurt" 
                || ev == "enemy_stop" 
                || ev == "lose"  
                || ev == "zeroHurtLevelHurt")
            {
                _interrupt = true;
            }
        }
    }
}
