/*
 * A queued delegated task whose sub-tasks each hand back their source item, unchanged, as the
 * single output when they finish.
 */
using System;
using Undying.Item;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class EnhanceItemDelegatedTask: StackableDelegatedTask<EnhanceItemDelegatedTask.SubTask>
    {
        [Serializable]
        public class SubTask : StackableSubTaskBase
        {
            public ItemInfo sourceItem;

            protected override void OnFinish()
            {
                var item = sourceItem;
                outputs = new []
                {
                    item
                };
            }
        }
        
        /// <summary>
        /// Enqueues at the back, so sub-tasks run in the order they were added.
        /// </summary>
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
