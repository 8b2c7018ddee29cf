/*
 * A queued delegated task that repairs items. Each finished sub-task outputs its source item with
 * endurance raised to the item's maximum.
 */
using System;
using System.Collections.Generic;
using Undying.Item;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [Serializable]
    public class MendItemDelegatedTask: StackableDelegatedTask<MendItemDelegatedTask.SubTask>
    {
        [Serializable]
        public class SubTask : StackableSubTaskBase
        {
            public ItemInfo sourceItem;

            protected override void OnFinish()
            {
                var item = sourceItem;
                item.endurance = sourceItem.GetMaxEndurance();

                outputs = new []
                {
                    item
                };
            }
        }

        /// <summary>
        /// A list kept beside the inherited TaskQueue. AddSubTask writes here with only the source
        /// item set, leaving time and energy at zero.
        /// </summary>
        [SerializeField] 
        private List<SubTask> subTasks;
        
        public MendItemDelegatedTask()
        {
            subTasks = new List<SubTask>();
        }

        public void AddSubTask(ItemInfo item)
        {
            subTasks.Add(new SubTask
            {
                sourceItem = item
            });
        }
    }
}
