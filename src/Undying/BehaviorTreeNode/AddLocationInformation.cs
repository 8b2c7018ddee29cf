using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Unity.UnityGameObject;
using BehaviorDesigner.Runtime.Tasks.Unity.UnityTransform;
using BehaviorDesigner.Runtime.Tasks.Unity.UnityVector3;
using UnityEngine;
using UnityEngine.AI;
using Undying.Service;

namespace Undying.BehaviorTreeNode
{
    public class AddLocationInformation : Action
    {
        public string locationId;
        public LocationInformationType informationType;
        /// <summary>
        /// Records the information on every tick it runs and always succeeds.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            GameLocationService.AddInformation(locationId, informationType);
            return TaskStatus.Success;
        }
    }
}
