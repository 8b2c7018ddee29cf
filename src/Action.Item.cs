/*
 * Drops the configured item at a position, then succeeds. With local set, the position is an
 * offset from this task's own transform; otherwise it is a world position.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Undying;
using Undying.Item;
using Undying.Service;

[TaskCategory("Undying/Item")]
public class DropItem : Action
{
    public ItemInfo DroppedItemInfo;
    public SharedVector3 position;
    public bool local;
    public override TaskStatus OnUpdate()
    {
        var dropPos = local ? transform.position + position.Value : position.Value;
        
        ItemService.DropItemAtCircleRandom(DroppedItemInfo, dropPos, 1, true);
        
        return TaskStatus.Success;
    }
}
