/*
 * Behavior tree action that shows or hides the rescue-day display according to isShow and always
 * succeeds at once.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Undying
{
    public class BHC_ShowRescueDay : BehaviorDesigner.Runtime.Tasks.Action
    {
        [SerializeField] private bool isShow;
        public override TaskStatus OnUpdate()
        {
            World.GameWorldBase.Instance.ShowRescueDay(isShow);
            return TaskStatus.Success;
        }
    }
}
