/*
 * Writes a boolean value into a named variable of a named data set held by DataRootInEvent.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityAtomsCustom;

namespace Undying
{
	[TaskCategory("Dungeon")]
	public class SetFlagFromDataRoot : Action 
	{
	    public string dataName;
        public string variableName;
        public bool value;
        public override void OnStart() {
    
        }
        public override TaskStatus OnUpdate() {
            // If either name is null or empty, the task fails without writing anything.
            if(string.IsNullOrEmpty(dataName) || string.IsNullOrEmpty(variableName)) { return TaskStatus.Failure;}
            DataRootInEvent.Instance.SetData(dataName,variableName,value);
            
            return TaskStatus.Success;
        }
	}
}
