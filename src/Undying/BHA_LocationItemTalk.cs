/*
 * At task start, finds the location item component on this task's transform and tells the
 * serializable component on the same object that the item was picked. The task then succeeds on
 * its first update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SF.Ext;
using SF;
using Undying;
using UnityEngine.UI;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_LocationItemTalk : BHA_Base
    {
        STimer _timeForGap = new STimer();
        private LocationItemAuthoring locationItem;
        public override void OnStart()
        {
            locationItem = transform.GetComponent<LocationItemAuthoring>();
            locationItem.GetComponent<LocationItemLevelSerializable>().LocationItemPicked();
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}
