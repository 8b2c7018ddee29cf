/*
 * Behavior tree check that succeeds when locationId is among the world's unlocked locations and
 * fails otherwise, within a single tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace Undying
{
    public class BHC_CheckLocationUnlocked : Action
    {
        [SerializeField] private string locationId;
        public override TaskStatus OnUpdate()
        {
            if (World.GameWorldBase.Instance.hasUnlockedLocations.Contains(locationId))
            {
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
