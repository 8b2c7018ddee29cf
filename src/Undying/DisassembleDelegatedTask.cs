/*
 * A queued delegated task that takes items apart one at a time. Each sub-task produces the
 * disassembly output for its source item when it finishes.
 */
using System;
using Undying.Item;

namespace Undying
{
    [Serializable]
    public class DisassembleDelegatedTask: StackableDelegatedTask<DisassembleDelegatedTask.SubTask>
    {
        [Serializable]
        public class SubTask : StackableSubTaskBase
        {
            public ItemInfo sourceItem;

            /// <summary>
            /// Looks up the disassemble recipe by the source item's id and stores the output it
            /// gives for a count of 1.
            /// </summary>
            protected override void OnFinish()
            {
                var recipe = DisassembleService.GetRecipe(sourceItem.itemId);
                var r = recipe.GetDisassembleOutput(1);
                outputs = r;
            }
        }
        
        public void AddSubTask(ItemInfo item, int timeCost, int energyCost)
        {
            TaskQueue.Enqueue(new SubTask
            {
                sourceItem = item,
                remainTime = timeCost,
                costEnergyValue = energyCost
            });
        }
    }
}
