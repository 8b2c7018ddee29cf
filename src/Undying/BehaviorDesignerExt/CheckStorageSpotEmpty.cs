/*
 * Behavior tree action that succeeds only when the shared game object carries an IStorageSpot
 * component that reports itself empty. A missing object, a missing component or a spot that is not
 * empty each give Failure.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying.Actor;
using UnityEngine;

//检查存储点是否为空

namespace Undying.BehaviorDesignerExt
{
    [global::BehaviorDesigner.Runtime.Tasks.TaskCategoryAttribute("Undying/StorageSpot")]
    public class CheckStorageSpotEmpty : Action
    {
        public BehaviorDesigner.Runtime.SharedGameObject storageSpotObj;

        public override TaskStatus OnUpdate()
        {
            if (storageSpotObj.Value == null)
            {
                return TaskStatus.Failure;
            }

            var storageSpot = storageSpotObj.Value.GetComponent<IStorageSpot>();
            if (storageSpot == null)
            {
                return TaskStatus.Failure;
            }

            return storageSpot.IsEmpty() ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
