/*
 * Action that picks one element of a shared GameObject list at random and stores it in
 * storeResult. It fails on a null or empty list.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    [TaskCategory("Basic/SharedVariable")]
    public class GetRandomGameObjectFromList : Action
    {
        public SharedGameObjectList list;

        public SharedGameObject storeResult;
        
        public override TaskStatus OnUpdate()
        {
            if (list.Value == null)
            {
                return TaskStatus.Failure;
            }
            
            if (list.Value.Count > 0)
            {
                // Random.Range with int bounds excludes the upper bound, so a list of 3 yields
                // index 0, 1 or 2.
                storeResult.Value = list.Value[Random.Range(0, list.Value.Count)];
                return TaskStatus.Success;
            }
            
            return TaskStatus.Failure;
        }
    }
}
