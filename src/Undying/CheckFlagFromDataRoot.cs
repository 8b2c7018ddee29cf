/*
 * Reads a named variable from a named data entry in DataRootInEvent and succeeds only when its
 * stored value equals flag.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Undying;
using Undying.Service;

namespace Undying
{
    [TaskCategory("Dungeon")]
    public class CheckFlagFromDataRoot : Conditional
    {
        public string dataName;
        public string variableName;
        public bool flag;
        public override void OnStart()
        {
  
        }
        public override TaskStatus OnUpdate()
        {
            // Missing names or a null value fail; a non-null value that is not a bool makes the
            // unboxing cast throw.
            if (string.IsNullOrEmpty(dataName) || string.IsNullOrEmpty(variableName))
            {
                return TaskStatus.Failure;
            }

            object data = DataRootInEvent.Instance.GetData(dataName, variableName);

            if (data == null)
            {
                return TaskStatus.Failure;
            }

            if (flag != (bool)data)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
