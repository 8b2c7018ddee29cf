/*
 * Counts inventory items with the given id whose Endurance is at least minEndurance, and succeeds
 * when that count reaches minCount.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Undying;
using Undying.Inventory;
using Undying.Service;
using System.Linq;

[TaskCategory("Bag")]
    public class CheckItem : Conditional
    {
        public string itemId;
        public int minEndurance;

        public int minCount = 1;

        public override TaskStatus OnUpdate()
        {
            // A null or empty id fails before the inventory is queried; with minCount 1, one
            // qualifying item is enough.
            if (string.IsNullOrEmpty(itemId))
                return TaskStatus.Failure;
            var count = InventoryService.CommonInventory.GetAllItemWithItemId(itemId).Count(x=>x.Endurance>=minEndurance);

            if (count < minCount)
                return TaskStatus.Failure;
            return TaskStatus.Success;
        }
    }
