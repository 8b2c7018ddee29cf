/*
 * Stages crafting sub-tasks for an NPC and turns them into a CraftDelegatedTask. GetCraftRecipe
 * looks up the recipe named by craftId. It takes materials either from that recipe or from the
 * per-relationship arrays, and it stamps every output with an extra max-endurance value scaled by
 * the relationship percentage. Staged sub-tasks sit in _subTasks in the order they were added:
 * GetTask copies them into a new task, and Clear empties the list. The editor actions Add, Remove,
 * Assign and Receive drive this flow. Assign copies the summed energy onto the actor before
 * handing the option over, and clears the list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;
using Undying.Inventory;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/NPC Delegated Task/Craft")]
    public sealed class CraftDelegatedTaskOption : DelegatedTaskOption<CraftDelegatedTask>
    {
        /// <summary>
        /// Result of GetCraftRecipe: the materials to consume and the items produced. Both default
        /// to empty arrays rather than null.
        /// </summary>
        [Serializable]
        public class CraftRecipe
        {
            public ItemMaterial[] materials = Array.Empty<ItemMaterial>();
            public ItemInfo[] outputs = Array.Empty<ItemInfo>();
        }
        
        /// <summary>
        /// Key that GetCraftRecipe looks up in SingletonData.CraftDatabase; that recipe also
        /// supplies the target item id and count.
        /// </summary>
        [SerializeField]
        private string craftId = string.Empty;
        /// <summary>
        /// When false, the recipe's own materials are used and the seven relationship arrays below
        /// are ignored.
        /// </summary>
        [SerializeField] 
        private bool enableCustomMaterials;

        /// <summary>
        /// One material list per relationship level; GetCraftRecipe picks from these only when
        /// enableCustomMaterials is set.
        /// </summary>
        [SerializeField] private ItemMaterial[] hatredMaterials = Array.Empty<ItemMaterial>();
        [SerializeField] private ItemMaterial[] hostilityMaterials = Array.Empty<ItemMaterial>()
            ;
        [SerializeField] private ItemMaterial[] indifferenceMaterials = Array.Empty<ItemMaterial>();
        [SerializeField] private ItemMaterial[] neutralMaterials = Array.Empty<ItemMaterial>();
        [SerializeField] private ItemMaterial[] friendlyMaterials = Array.Empty<ItemMaterial>();
        [SerializeField] private ItemMaterial[] respectMaterials = Array.Empty<ItemMaterial>();
        [SerializeField] private ItemMaterial[] intimacyMaterials = Array.Empty<ItemMaterial>();
        
        /// <summary>
        /// Fractions of the target item's prototype endurance that are added as extra max
        /// endurance; negative values lower it. With a prototype endurance of 100, hatred gives -50
        /// and intimacy gives 50.
        /// </summary>
        [SerializeField] private float hatredAdditionalEndurancePercent = -0.5f;
        [SerializeField] private float hostilityAdditionalEndurancePercent = -0.3f;
        [SerializeField] private float indifferenceAdditionalEndurancePercent = 0.1f;
        [SerializeField] private float neutralAdditionalEndurancePercent = + 0.0f;
        [SerializeField] private float friendlyAdditionalEndurancePercent = 0.1f;
        [SerializeField] private float respectAdditionalEndurancePercent = 0.3f;
        [SerializeField] private float intimacyAdditionalEndurancePercent = 0.5f;

        /// <summary>
        /// Staged sub-tasks in the order they were added; GetTask copies them in this order and
        /// RemoveSubTask takes from the front.
        /// </summary>
        private List<CraftDelegatedTask.SubTask> _subTasks = new List<CraftDelegatedTask.SubTask>();

        public int SubTaskCount => _subTasks.Count;

        /// <summary>
        /// Sum of costEnergyValue across the staged sub-tasks; 0 when nothing is staged.
        /// </summary>
        public int EnergyCost
        {
            get
            {
                int retVal=0;
                foreach (var o in _subTasks)
                {
                    retVal += o.costEnergyValue;
                }
                return retVal;
            }
        }
        
        /// <summary>
        /// Appends a sub-task, storing energyCost as its costEnergyValue and timeCost as its
        /// remainTime.
        /// </summary>
        private void AddSubTask(ItemInfo[] materials, ItemInfo[] outputs, int energyCost, int timeCost)
        {
            _subTasks.Add(new CraftDelegatedTask.SubTask
            {
                materials = materials,
                targetOutputs = outputs,
                costEnergyValue = energyCost,
                remainTime = timeCost
            });
        }
        
        /// <summary>
        /// Drops the oldest staged sub-task and returns its material items. With nothing staged it
        /// returns an empty array, not null.
        /// </summary>
        private ItemInfo[] RemoveSubTask()
        {
            if (_subTasks.Count > 0)
            {
                var subTask = _subTasks[0];
                // Remove deletes the first matching entry, which is the index-0 element just read.
                _subTasks.Remove(subTask);
                
                return subTask.materials;
            }
            
            return Array.Empty<ItemInfo>();
        }

        public override void Clear()
        {
            _subTasks.Clear();
        }

        /// <summary>
        /// Builds a fresh CraftDelegatedTask from the staged sub-tasks without clearing them, so
        /// the staging survives the call and Clear must be called separately. Throws when nothing
        /// is staged.
        /// </summary>
        public override DelegatedTask GetTask()
        {
            if (_subTasks.Count == 0)
                throw new Exception("SubTask数量不能为零");
            
            var task = new CraftDelegatedTask();
            foreach (var subTask in _subTasks)
            {
                task.AddSubTask(subTask);
            }

            return task;
        }
        
        /// <summary>
        /// Builds the recipe for the given relationship. The extra endurance is the target
        /// prototype's _Endurance times the relationship percentage, cast to int so it truncates
        /// toward zero: 7 times 0.1 is 0.7 and becomes 0, and 7 times -0.3 is -2.1 and becomes -2.
        /// Throws ArgumentOutOfRangeException for a relationship outside the seven handled values.
        /// </summary>
        public CraftRecipe GetCraftRecipe(NpcRelationshipV2 friendShipType)
        {
            var recipe = SingletonData.CraftDatabase.GetData(craftId);
            var additionalMaxEnduranceFromDelegatedTask = (int)(ItemService.GetItemPrototypeByItemId(recipe._targetItemId)._Endurance *
                                         GetAdditionalEndurancePercent(friendShipType));

            CraftRecipe craftRecipe;
            
            // Both branches produce one output item holding _targetItemNum of the target; only the
            // materials differ.
            if (!enableCustomMaterials)
            {
                var targetItem = ItemService.CreateItemInfo(recipe._targetItemId, recipe._targetItemNum);

                craftRecipe = new CraftRecipe
                {
                    materials = recipe.GetMaterials(),
                    outputs = new []{targetItem}
                };
            }
            else
            {
                ItemMaterial[] materials;
            
                switch (friendShipType)
                {
                    case NpcRelationshipV2.Hatred:
                        materials = hatredMaterials;
                        break;
                    case NpcRelationshipV2.Hostility:
                        materials = hostilityMaterials;
                        break;
                    case NpcRelationshipV2.Indifference:
                        materials = indifferenceMaterials;
                        break;
                    case NpcRelationshipV2.Neutral:
                        materials = neutralMaterials;
                        break;
                    case NpcRelationshipV2.Friendly:
                        materials = friendlyMaterials;
                        break;
                    case NpcRelationshipV2.Respect:
                        materials = respectMaterials;
                        break;
                    case NpcRelationshipV2.Intimacy:
                        materials = intimacyMaterials;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(friendShipType), friendShipType, null);
                }
            
                craftRecipe = new CraftRecipe
                {
                    materials = materials,
                    outputs = new []
                    {
                        ItemService.CreateItemInfo(recipe._targetItemId, recipe._targetItemNum)
                    }
                };
            }

            // Every output gets the same computed value under this property name, whether or not
            // custom materials are used.
            foreach (var itemInfo in craftRecipe.outputs)
            {
                itemInfo.SetMutablePropertyValue("AdditionalMaxEnduranceFromDelegatedTask", additionalMaxEnduranceFromDelegatedTask);
            }

            return craftRecipe;
        }

        /// <summary>
        /// Maps each relationship to its configured percentage; any other value throws.
        /// </summary>
        private float GetAdditionalEndurancePercent(NpcRelationshipV2 friendShipType)
        {
            switch (friendShipType)
            {
                case NpcRelationshipV2.Hatred:
                    return hatredAdditionalEndurancePercent;
                case NpcRelationshipV2.Hostility:
                    return hostilityAdditionalEndurancePercent;
                case NpcRelationshipV2.Indifference:
                    return indifferenceAdditionalEndurancePercent;
                case NpcRelationshipV2.Neutral:
                    return neutralAdditionalEndurancePercent;
                case NpcRelationshipV2.Friendly:
                    return friendlyAdditionalEndurancePercent;
                case NpcRelationshipV2.Respect:
                    return respectAdditionalEndurancePercent;
                case NpcRelationshipV2.Intimacy:
                    return intimacyAdditionalEndurancePercent;
                default:
                    throw new ArgumentOutOfRangeException(nameof(friendShipType), friendShipType, null);
            }
        }

        #region ForEditor
        /// <summary>
        /// Stages one sub-task using Indifference for the recipe, energy and time. The recipe's
        /// materials are turned into item instances by id and count.
        /// </summary>
        private void Add()
        {
            var craftRecipe = GetCraftRecipe(NpcRelationshipV2.Indifference);
            AddSubTask(
                craftRecipe.materials.Select(x => ItemService.CreateItemInfo(x.itemId, x.count)).ToArray()
                , craftRecipe.outputs
                , GetEnergyCost(NpcRelationshipV2.Indifference)
                , GetTimeCost(NpcRelationshipV2.Indifference)
            );
        }

        private void Remove()
        {
            RemoveSubTask();
        }

        /// <summary>
        /// Copies the staged energy total to the actor and hands this option to the update system.
        /// Clear comes last, so the staged sub-tasks are still present during the assignment call.
        /// </summary>
        private void Assign()
        {
            NpcActor.energyValue = EnergyCost;
            NPCUpdateSystem.AssignDelegatedTask(NpcActor, this);
            Clear();
        }

        /// <summary>
        /// Collects the finished task's output for the actor, then removes the task from it.
        /// </summary>
        private void Receive()
        {
            NPCUpdateSystem.ReceiveDelegatedTaskOutput(NpcActor);
            NPCUpdateSystem.ClearDelegatedTask(NpcActor);
        }
        #endregion
    }
}
