/*
 * Succeeds when the common inventory holds at least one non-empty slot whose item id equals
 * itemId, and fails otherwise.
 */
using BehaviorDesigner.Runtime.Tasks;
using Undying.Inventory;
using Undying.Service;
using System.Collections.Generic;

public class CheckInventoryItem : Conditional
{
    public string itemId;
    List<ItemReference> _result;

    public override void OnAwake()
    {
        // Created once here and handed to EndQueryNoAlloc on every update.
        _result = new List<ItemReference>();
    }

    public override TaskStatus OnUpdate()
    {
        InventoryService.CommonInventory
            .BeginQuery()
            .Where((x) => !x.IsEmpty() && x.GetItemId() == itemId)
            .EndQueryNoAlloc(_result);

        if (_result.Count > 0)
        {
            return TaskStatus.Success;
        }

        return TaskStatus.Failure;
    }
}
