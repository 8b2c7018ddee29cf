/*
 * Runs the save service's autosave whenever the task executes and succeeds on the same tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityAtomsCustom;
using Undying.Service;

namespace Undying
{
	[TaskCategory("Undying/Save")]
	public class SaveGame : Action 
	{
		public override TaskStatus OnUpdate()
		{
			SaveService.AutoSave();
			return TaskStatus.Success;
		}
	}
}
