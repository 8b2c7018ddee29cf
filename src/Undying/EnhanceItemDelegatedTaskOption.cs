/*
 * Stages item-enhancement jobs as (item, time, energy) tuples and turns them into an
 * EnhanceItemDelegatedTask. It follows the same staging, assign and receive flow as the
 * disassembly option.
 */
using System.Collections.Generic;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/NPC Delegated Task/EnhanceItem")]
    public class EnhanceItemDelegatedTaskOption : DelegatedTaskOption<EnhanceItemDelegatedTask>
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
        
        private void AddSubTask(ItemInfo item, int timeCost, int energyCost)
        {
            _subTasks.Add((item, timeCost, energyCost));
        }
        
        /// <summary>
        /// Removes the oldest entry and returns its item in a one-element array, or null when
        /// nothing is staged.
        /// </summary>
        private ItemInfo[] RemoveSubTask()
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
        
        /// <summary>
        /// Copies every staged tuple into a new task in staging order, and keeps the staging list
        /// until Clear. An empty list gives a task with no sub-tasks.
        /// </summary>
        public override DelegatedTask GetTask()
        {
            var task = new EnhanceItemDelegatedTask();
            foreach (var x in _subTasks)
            {
                (var item, int timeCost, int energyCost) = x;
                task.AddSubTask(item, timeCost, energyCost);
            }

            return task;
        }

        public override void Clear()
        {
            _subTasks.Clear();
        }

        /// <summary>
        /// Stages one fixed item with the Indifference time and energy costs, passed in the tuple's
        /// time-then-energy order.
        /// </summary>
        private void Add()
        {
            AddSubTask(
                ItemService.CreateItemInfo("Item_Weapon_Melee_Crowbar_T01", 1),
                GetTimeCost(NpcRelationshipV2.Indifference),
                GetEnergyCost(NpcRelationshipV2.Indifference)
            );
        }
        
        private void Remove()
        {
            RemoveSubTask();
        }

        /// <summary>
        /// Sets the actor's energy to the staged total and assigns this option before clearing, so
        /// both happen while the entries still exist.
        /// </summary>
        private void Assign()
        {
            NpcActor.energyValue = EnergyCost;
            NPCUpdateSystem.AssignDelegatedTask(NpcActor, this);
            Clear();
        }

        private void Receive()
        {
            NPCUpdateSystem.ReceiveDelegatedTaskOutput(NpcActor);
            NPCUpdateSystem.ClearDelegatedTask(NpcActor);
        }
    }
}
