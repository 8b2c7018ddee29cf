/*
 * Conditional that succeeds only when the shared target exists, has an ICatcherTarget component
 * and passes InsectBehaviour's static catch check; otherwise it fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
	/// <summary>
	/// 感染体捕捉目标
	/// </summary>
	public class CheckInsectCanCatchTarget : Conditional
	{
		public SharedGameObject target;

		public override TaskStatus OnUpdate()
		{
			if (target.Value == null)
				return TaskStatus.Failure;

			if (!target.Value.TryGetComponent<ICatcherTarget>(out var catcherTarget))
				return TaskStatus.Failure;

			if (!InsectBehaviour.CheckTargetCanBeCaught(catcherTarget))
				return TaskStatus.Failure;

			return TaskStatus.Success;
		}
	}
}
