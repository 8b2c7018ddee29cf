/*
 * Plays a named Animator state as a behavior-tree action, finishing near its end and blending back
 * to Locomotion.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
	/// <summary>
	/// 播放动画
	/// </summary>
	public class AnimationAction : Action
	{
		public string stateName;

		Cooldown _checkFinishCooldown;
		Animator _animator;

		public override void OnAwake()
		{
			_checkFinishCooldown = new Cooldown(0.2f);
			_animator = GetComponent<Animator>();
		}

		public override void OnStart()
		{
			_animator.CrossFade(stateName, 0.1f);
			_checkFinishCooldown.EnterCooldown();
		}

		public override TaskStatus OnUpdate()
		{
			// The check waits for the cooldown because right after CrossFade, layer 0 may still
			// report the previous state, which could already be past 0.95.
			if (_checkFinishCooldown.OverTime(Time.deltaTime))
			{
				if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.95f)
				{
					return TaskStatus.Success;
				}
			}
			return TaskStatus.Running;
		}

		public override void OnEnd()
		{
			_animator.CrossFade("Locomotion", 0.1f);
		}
	}
}
