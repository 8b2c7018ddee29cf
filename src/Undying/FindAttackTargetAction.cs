/*
 * Conditional that searches a 5-unit sphere on the Character layer for colliders and sorts them
 * nearest first. It stores the first one carrying IPlayer into the shared target and fails when
 * none is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Ludiq;
using UnityEngine;
using Undying.GameCharacter.Player;

namespace Undying
{
	/// <summary>
	/// 查找攻击目标
	/// </summary>
	public class FindAttackTargetAction : Conditional
	{
		public SharedGameObject target;

		int _targetLayerMask;

		public override void OnAwake()
		{
			_targetLayerMask = LayerMask.GetMask("Character");
		}

		public override TaskStatus OnUpdate()
		{
			var findTarget = FindAttackTarget();
			if (findTarget)
			{
				target.Value = findTarget;
				return TaskStatus.Success;
			}
			else
			{
				return TaskStatus.Failure;
			}
		}

		private GameObject FindAttackTarget()
		{
			var center = transform.position;
			var radius = 5f;
			// The pooled buffer holds 10 colliders, so OverlapSphereNonAlloc returns at most 10
			// hits, and any beyond that are never sorted or checked.
			var arr = ArrayPool<Collider>.New(10);
			var count = Physics.OverlapSphereNonAlloc(center, radius, arr, _targetLayerMask);
			var list = ListPool<Collider>.New();
			for (int i = 0; i < count; i++)
			{
				list.Add(arr[i]);
			}
			// The array goes back to the pool once its hits are copied into the pooled list, and
			// the list itself is freed after the search.
			ArrayPool<Collider>.Free(arr);

			//sort
			SortByDistance(CalculateDistance, list);

			GameObject result = null;
			foreach (var item in list)
			{
				if (item.TryGetComponent<IPlayer>(out var player))
				{
					result = item.gameObject;
					break;
				}
			}

			ListPool<Collider>.Free(list);
			return result;
		}

		static void SortByDistance<T>(Func<T, float> distanceGetter, List<T> list)
		{
			list.Sort((a, b) =>
			{
				return Comparer<float>.Default.Compare(distanceGetter.Invoke(a), distanceGetter.Invoke(b));
			});
		}

		private float CalculateDistance(Collider collider)
		{
			return Vector3.Distance(collider.transform.position, transform.position);
		}
	}
}
