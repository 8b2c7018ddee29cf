/*
 * Action that outputs the world position of the parent's direct child at a fixed index. It fails
 * when parent is null or the index is out of range.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    [TaskCategory("Dungeon")]
    public class GetSubGameObjectPosByIndex : Action
    {
        public SharedGameObject parent;
        
        public int index;

        public SharedVector3 posResult;
        
        public override TaskStatus OnUpdate()
        {
            if (parent.Value == null)
            {
                return TaskStatus.Failure;
            }
            
            // Valid indices run from 0 to childCount - 1; with 4 children, index 4 fails.
            if (index < 0 || index >= (parent.Value.transform.childCount))
            {
                return TaskStatus.Failure;
            }

            posResult.Value = parent.Value.transform.GetChild(index).position;
            
            return TaskStatus.Success;
        }
    }
}
