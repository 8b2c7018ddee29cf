/*
 * Stages item-repair jobs as (item, time, energy) tuples and builds a MendItemDelegatedTask by
 * enqueuing sub-tasks straight into its TaskQueue with time and energy set. Its adding and
 * removing methods are public. It offers add, remove and assign editor actions but no receive
 * step.
 */
using System.Collections.Generic;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/NPC Delegated Task/MendItem")]
    public class MendItemDelegatedTaskOption : DelegatedTaskOption<MendItemDelegatedTask>
    {
        /// <summary>
        /// Tuple order is item, time cost, energy cost; EnergyCost sums Item3.
        /// </summary>
        private readonly List<(ItemInfo, int, int)> _subTasks = new List<(ItemInfo, int, int)>();

        public int EnergyCost
        {
            get
            {
                int sum = 0;
                foreach (var x in _subTasks)
                {
                    sum += x.Item3;
                }

                return sum;
            }
        }
        
        public void AddSubTask(ItemInfo item, int timeCost, int energyCost)
        {
            _subTasks.Add((item, timeCost, energyCost));
        }
        
        /// <summary>
        /// Removes the oldest entry and returns its item in a one-element array, or null when
        /// nothing is staged.
        /// </summary>
        public ItemInfo[] RemoveSubTask()
        {
            if (_subTasks.Count > 0)
            {
                (var item, int _, int _) = _subTasks[0];
                _subTasks.RemoveAt(0);
                
                return new []
                {
                    item
                };
            }

            return null;
        }
        
        public override DelegatedTask GetTask()
        {
            var task = new MendItemDelegatedTask();
            foreach (var x in _subTasks)
            {
                (var item, int timeCost, int energyCost) = x;
                // Enqueued directly rather than through the task's AddSubTask, which takes only an
                // item, so each sub-task keeps its staged time and energy.
                task.TaskQueue.Enqueue(new MendItemDelegatedTask.SubTask
                {
                    sourceItem = item,
                    remainTime = timeCost,
                    costEnergyValue = energyCost
                });
            }

            return task;
        }

        public override void Clear()
        {
            _subTasks.Clear();
        }

        private void Add()
        {
            AddSubTask(
                ItemService.CreateItemInfo("Item_Weapon_Melee_Crowbar_T01", 1, 0, 0),
                GetTimeCost(NpcRelationshipV2.Indifference),
                GetEnergyCost(NpcRelationshipV2.Indifference)
            );
        }
        
        private void Remove()
        {
            RemoveSubTask();
        }

        /// <summary>
        /// Reads the energy total and assigns before Clear empties the staging list.
        /// </summary>
        private void Assign()
        {
            NpcActor.energyValue = EnergyCost;
            NPCUpdateSystem.AssignDelegatedTask(NpcActor, this);
            Clear();
        }
    }
}
