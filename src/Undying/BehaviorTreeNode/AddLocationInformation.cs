/*
 * Tells the game location service to add the configured information type to the location with the
 * given id, then reports success.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.AI;
using Undying.Service;

namespace Undying.BehaviorTreeNode
{
    public class AddLocationInformation : Action
    {
        public string locationId;
        public LocationInformationType informationType;
        public override TaskStatus OnUpdate()
        {
            GameLocationService.AddInformation(locationId, informationType);
            return TaskStatus.Success;
        }
    }
}
