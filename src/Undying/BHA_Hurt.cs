/*
 * Plays a hurt animation, "hurt" unless another is set, and finishes through the base update when
 * it nears its end. While running it listens for OnDamage and replays the animation unless the
 * enemy's HP is zero. OnEnd clears the shared hurt flag and unregisters the listener.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine.AI;
using Undying;

namespace Undying
{
	[TaskCategory("AI")]
	public class BHA_Hurt : BHA_PlayAnima
	{
        public SharedBool _hurtflag;

        public override void OnAwake()
        {
            if (string.IsNullOrEmpty(_animaName))
            {
                _animaName = "hurt";
            }
        }

        public override void OnEnd()
        {
            _hurtflag.Value = false;
            Owner.UnregisterEvent("OnDamage", OnDamage);
        }

        public override void OnStart()
        {
            base.OnStart();
            Owner.RegisterEvent("OnDamage", OnDamage);
        }

        public void OnDamage()
        {
            // The cast assumes the user is an EnemyController.
            if (!(user as EnemyController).Enemy.HpZero)
            {
                PlayAnima(_animaName, 0.15f);
            }
        }
    }
}
