/*
 * Holds a trapped enemy in the idle_stuck animation for as long as its IsTrapped flag stays set,
 * and fails as soon as the flag clears. OnStart subscribes to the character's enemy callbacks and
 * turns look on, and OnEnd undoes both, so the handler only runs while the task is active. A hurt,
 * enemy_stop, lose or zeroHurtLevelHurt event sets a flag that makes the next update return
 * Success.
 */
using UnityEngine;
using UnityEngine.Events;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using Undying;
using Undying.Service;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;

namespace Undying
{
    public class BHAE_Trapped : BHA_PlayAnima
    {

		#region 字段

		private IEnemyController enemy;
        private string _fullAnimationName;
		private string _walkStuckFullName;
		private bool _interrupt;

		#endregion

		public override void OnAwake()
		{
			base.OnAwake();
			enemy = user as IEnemyController;
			_fullAnimationName = user.GetAnimName("run_blend");
			_walkStuckFullName = user.GetAnimName("idle_stuck");
		}

		public override void OnStart()
		{
            user._enemyCallbacks += enemyEventsHandler;
			_interrupt = false;
			enemy.SetEnableLook(true);
		}

		public override void OnEnd()
		{
            user._enemyCallbacks -= enemyEventsHandler;
			_interrupt = false;
			enemy.SetEnableLook(false);
		}

		public override TaskStatus OnUpdate()
		{
			if (_interrupt)
				return TaskStatus.Success;

			return UpdateState();
		}

		private TaskStatus UpdateState()
		{
			// A null enemy (a user that is not an IEnemyController) fails this pattern, and the
			// task returns Failure.
			if(enemy is { IsTrapped: true })
			{
                if (!CurrentAnimationIsName("idle_stuck"))
				{
                    PlayAnima("idle_stuck", 0.2f);
                }
				return TaskStatus.Running;
			}

            return TaskStatus.Failure;
		}

        private void enemyEventsHandler(string ev, object[] args)
        {
			if ((ev == "hurt") || (ev == "enemy_stop") || (ev == "lose") 
				|| (ev == "zeroHurtLevelHurt"))
            {
				_interrupt = true;
			}
		}
	}
}
