/*
 * Plays a fire animation, spawns a smoke effect near its end and then moves the character to the
 * next point in a shared list of transforms, cycling through the list with a shared index. A
 * shared counter gates the whole task. Zero skips straight to Success, a positive value is
 * decremented after each teleport, and a negative value is never changed, so the task teleports on
 * every run. The attack detector is switched off while the animation plays and back on when the
 * task ends.
 */
using UnityEngine;
using UnityEngine.Events;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF;
using Undying;
using Undying.Service;

namespace Undying
{
    public class BHAE_Teleport : BHA_PlayAnima
    {

		#region 字段

		[SerializeField] SharedTransformList targetPoint;
		[SerializeField] SharedInt currentIndex;
		[SerializeField] SharedInt forceTeleportCount;

		#endregion

		#region 属性

		private bool skip => forceTeleportCount.Value == 0;

		#endregion

		public override void OnStart()
		{
			bombed = false;
			if(!skip)
            {
				enter_state_attack();
			}
		}

		public override void OnEnd()
		{
			user.AttackDetector.SetDetectorActive(true);
		}

		public override TaskStatus OnUpdate()
		{
			if (skip)
				return TaskStatus.Success;

			if (update_state_attack())
			{
				// The NavMeshAgent is disabled around SetPosition so the agent does not hold the
				// character to its old navmesh position, then re-enabled at the new spot.
				user.Locomotion.navMeshAgent.enabled = false;
				user.SetPosition(targetPoint.Value[GetNextIndex()].position);
				user.Locomotion.navMeshAgent.enabled = true;
				user.AttackDetector.SetDetectorActive(true);
				if (forceTeleportCount.Value > 0)
					forceTeleportCount.Value--;
				return TaskStatus.Success;
			}

			return TaskStatus.Running;
		}

		private int GetNextIndex()
        {
			int count = targetPoint.Value.Count;
			int index = currentIndex.Value;
			// Wraps to the start: with 3 points, index 2 gives 0 and index 0 gives 1, so the first
			// teleport goes to currentIndex + 1, not to currentIndex itself.
			int nextIndex = ((index + 1) >= count) ? 0 : index + 1;
			currentIndex.Value = nextIndex;
			return nextIndex;
		}

		#region 状态切换

		private void enter_state_attack()
		{
			_animaName = "aim_fire_longarms";
			SetAnimPara("atk_fireWeapon", 2f);
			PlayAnima(_animaName, 0.15f);
			if (!string.IsNullOrEmpty(_eventsName))
			{
				InitEvents(_eventsName);
			}
			if (_stopPathFinding)
			{
				user.Locomotion.StopPathFind();
			}
			StartEvents();
			user.AttackDetector.SetDetectorActive(false);
		}

		/// <summary>
		/// Reset in OnStart so the smoke effect fires once per run, on the first frame the
		/// normalized time passes 0.8.
		/// </summary>
		private bool bombed = false;
		private bool update_state_attack()
		{
			if (CurrentAnimationIsName("aim_fire_longarms"))
			{
				if(animatorProxy.GetAnimationNormalizedTime_noNext() > 0.8f && !bombed)
                {
					bombed = true;
					FXService.CreateAnyFX("P_VFX_SmokeBomb", user.transform.position + new Vector3(0f, 1f, 0f), null);
				}
				if (animatorProxy.GetAnimationNormalizedTime_noNext() > 0.99f)
				{
					return true;
				}
            }
			return false;
		}

		#endregion
	}
}
