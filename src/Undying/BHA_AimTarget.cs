/*
 * Turns the character on Y toward a shared target transform, optionally playing an animation
 * through the base class while it turns, with walk as the default. It fails if the target is
 * missing or inactive and succeeds once the locomotion rotation has finished.
 */
using UnityEngine;
using UnityEngine.Events;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using Undying;
using Undying.GameCharacter.Enemy;

namespace Undying
{
	[TaskCategory("AI")]
	public class BHA_AimTarget : BHA_PlayAnima
	{
		#region 字段

		public SharedTransform _targetTrans;
		public bool _noAnimation;

        #endregion

        #region Override
        
		public override void OnAwake()
        {
			if (string.IsNullOrEmpty(_animaName))
				_animaName = "walk";
		}

		public override void OnStart()
        {
			Transform t = _targetTrans.Value;
			if (t != null)
				user.Locomotion.StartRotYTo(t.position, false);

			// With _noAnimation the base start is skipped entirely, so this task plays no
			// animation.
			if (_noAnimation)
				return;

			base.OnStart();
		}

		public override TaskStatus OnUpdate()
        {
			Transform t = _targetTrans.Value;
			if (t == null || !t.gameObject.activeSelf)
				return TaskStatus.Failure;

			if (!_noAnimation)
				base.OnUpdate();

			if (!user.Locomotion.IsRotateYRunning())
				return TaskStatus.Success;
			return TaskStatus.Running;
        }

        #endregion
    }
}
