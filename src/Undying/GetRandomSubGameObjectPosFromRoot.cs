/*
 * Action that picks one direct child of the root at random and outputs both its world position and
 * the child GameObject. It fails when root is null or has no children.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace Undying
{
    [TaskCategory("Dungeon")]
    public class GetRandomSubGameObjectPosFromRoot : Action
    {
        public SharedGameObject root;
        
        public SharedVector3 posResult;
        
        public SharedGameObject goResult;
        
        public override TaskStatus OnUpdate()
        {
            if (root.Value == null)
            {
                return TaskStatus.Failure;
            }
            
            if (root.Value.transform.childCount > 0)
            {
                // One index feeds both outputs, so the position and the object always belong to
                // the same child; only direct children are counted.
                int index = UnityEngine.Random.Range(0, root.Value.transform.childCount);
                posResult.Value = root.Value.transform.GetChild(index).position;
                goResult.Value = root.Value.transform.GetChild(index).gameObject;
                return TaskStatus.Success;
            }
            
            return TaskStatus.Failure;
        }
    }
}
