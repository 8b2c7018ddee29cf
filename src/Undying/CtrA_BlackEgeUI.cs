/*
 * Shows or hides the movie mask according to isHide; showing waits in Running while any game UI
 * dialog is open, and hiding happens at once.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using UnityEngine.SceneManagement;
using SF;

namespace Undying
{
    [TaskCategory("Control")]
    public class CtrA_BlackEgeUI : BehaviorDesigner.Runtime.Tasks.Action
	{
		public bool isHide;
		public override TaskStatus OnUpdate()
		{
			if (!isHide)
			{
				if (GameUI.GetShowingDialogCount() > 0)
					return TaskStatus.Running;
			}
			MovieMask.Instance.gameObject.Equals(!isHide);
			if (isHide)
				MovieMask.Instance.Hide();
			else
				MovieMask.Instance.Show();
			return TaskStatus.Success;
		}
	}
}
